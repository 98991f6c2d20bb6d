/*
 * Turns rows of checklist data collected from a form into three Excel data sheets (templates,
 * question categories and questions), then imports those sheets as record tables through project
 * diffs. The expected order is Initialize, then setting the public arrays and calling Preprocess
 * (which cuts them into private copies), then PreGenerationCheck and GenerateData. GenerateData
 * queries existing template names, and its completion callback runs the three generate steps and
 * FinalizeGeneration in that order. All steps share static state: _cxMap holds one Question per
 * array index that each generate step enriches in turn, _errorMap collects row errors, and
 * _importMap records which sheets were written. Any error stops every later sheet and produces an
 * ERROR sheet instead. Importing first checks that all three sheets exist; each Import method then
 * maps sheet columns to record fields and queues a project diff.
 */
using System;
using System.Windows.Forms;

using System.Collections.Generic;
using System.Linq;

using Microsoft.Office.Interop.Excel;

using ExcelVEOEngine;
using Scaffold_CSharp;
using M6Geometry.ObjectProperties;

using m6pb_cs;
using DateTime = System.DateTime;
using Google.ProtocolBuffers;

using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;

namespace ExcelVEOAddIn.Checklists
{
    /// <summary>
    /// All members are static, so one generation and import run shares a single set of maps, and
    /// the generate steps expect Initialize to have created them.
    /// </summary>
    class ChecklistTemplateTool
    {
        /// <summary>
        /// To be used as collection of new Checklist template data before import.
        /// The order is not guaranteed/predictable when using methods like Keys and ElementCount
        /// </summary>
        static private Dictionary<int, Question> _cxMap = null;

        /// <summary>
        /// To be converted as Excel 'ERROR' sheet to inform users during Excel generation stage.
        /// </summary>
        static private Dictionary<int, string> _errorMap = null;

        /// <summary>
        /// Dictionary of [record metadata : worksheet] to be imported into CxAddIn
        /// </summary>
        static private Dictionary<RecordMetadata, Microsoft.Office.Interop.Excel.Worksheet> _importMap = null;


        /// <summary>
        /// Initialize all the static variables.
        /// </summary>
        internal static void Initialize()
        {
            // The maps are replaced with new ones, so a new run starts without the rows or errors
            // of an earlier one.
            _cxMap = new Dictionary<int, Question>();
            _errorMap = new Dictionary<int, string>();
            // Each of the three record types starts mapped to null. A generate step replaces its
            // entry with the sheet it wrote, and PreImportCheck passes only when no entry is null.
            _importMap = new Dictionary<RecordMetadata, Microsoft.Office.Interop.Excel.Worksheet>()
            {
                { ChecklistTemplateRecord.RecordMetadata, null },
                { ChecklistQuestionCategoryRecord.RecordMetadata, null },
                { ChecklistQuestionRecord.RecordMetadata, null }
            };
            // The import helper is fetched here and used later by doImport and FinalizeImport.
            importManager = Globals.ThisAddIn.ImportHelper;
        }

        /// <summary>
        /// This function will query for existing checklist templates first, and then 
        /// generate data worksheets.
        /// </summary>
        internal static void GenerateData()
        {
            // Only the checklist template table is queried; its names feed the in-use check in
            // GenerateChecklistTemplateData.
            List<Guid> tableIdList = new List<Guid>();
            tableIdList.Add(ChecklistTemplateRecord.RecordMetadataId);

            // queryTaskComplete is passed as the completion callback, so the generation steps run
            // when the query finishes, not when GenerateData returns.
            QueryTask qt = new QueryTask(Globals.ThisAddIn, tableIdList, queryTaskComplete);
            // The per-table action builds a new existingTemplateNames list from each response,
            // reading the template name field of every returned record.
            qt.SetActionForTable((Msg_RecordQueryResponse rqr) =>
            {
                existingTemplateNames = new List<string>();
                foreach (m6pb_cs.Record record in rqr.RecordList)
                {
                    M6Geometry.ObjectProperties.Record rp = 
                        M6Geometry.ObjectProperties.Record.FromRecord(record);
                    existingTemplateNames.Add(rp.GetField(
                        ChecklistTemplateRecord.FMD_TEMPLATE_NAME).ValueString);
                }
            }, ChecklistTemplateRecord.RecordMetadataId);
            Globals.ThisAddIn.RecordTableManager.ExecuteQueryTask(qt);
        }

        /// <summary>
        /// The order is fixed. The category step reads the Template objects that the template step
        /// put in _cxMap, and the question step reads the category ids that the category step set.
        /// FinalizeGeneration comes last because it inspects the errors all three steps left in
        /// _errorMap. The guid argument is not read.
        /// </summary>
        private static void queryTaskComplete(Guid guid)
        {
            GenerateChecklistTemplateData();
            GenerateChecklistQuestionCategoryData();
            GenerateChecklistQuestionData();
            FinalizeGeneration();
        }


        /// <summary>
        /// Generate the Checklist Template worksheet's data, and add it to _importMap.
        /// </summary>
        public static void GenerateChecklistTemplateData()
        {
            // Null means Preprocess has not filled the cut arrays, so nothing is generated and the
            // _importMap entry stays null.
            if (templateNames == null)
            {
                return;
            }

            // Maps each distinct cleaned template name to one new id, so a name repeated across
            // rows shares an id and produces a single sheet row.
            Dictionary<string, Guid> tempMap = new Dictionary<string, Guid>();

            // Starts at 1, so index 0 of every array is skipped here and in the other generate
            // steps.
            for (int i = 1; i < templateNames.Length; i++)
            {
                string v = templateNames[i];

                // Null entries get no _cxMap entry.
                if (v == null)
                {
                    continue;
                }

                string name = cleanString(v);

                // Rows that fail a check keep the default id but are still added to _cxMap below.
                Guid id = Guid.Empty;
                if (string.IsNullOrEmpty(name))
                {
                    // Each row gets at most one of the two template messages.
                    _errorMap.Add(i, "Template name is empty/cannot be parsed.");
                } 
                else if (existingTemplateNames.Contains(name))
                {
                    // The trimmed name is compared with the stored names using List.Contains,
                    // which is case-sensitive.
                    _errorMap.Add(i, "Template name is already in use.");
                }
                else if (!tempMap.ContainsKey(name))
                {
                    // Example: rows 1, 2 and 3 named 'A', 'B' and 'A' give two ids, and rows 1 and
                    // 3 share the id of 'A'.
                    id = Guid.NewGuid();
                    tempMap.Add(name, id);
                }
                else
                {
                    id = tempMap[name];
                }
                // Each row starts as a Question holding only its Category and Template. The later
                // steps fill in category and question data on this same object.
                Question map = new Question()
                {
                    Category = new Category()
                    {
                        Template = new Template() { Id = id, Name = name }
                    }
                };
                // Keyed by the array index, which the later steps use to look up the same row.
                _cxMap.Add(i, map);
            }

            // Counts every error collected so far, including any added by Preprocess, so one bad
            // row blocks the sheet for all rows.
            if (_errorMap.Count == 0)    // no error
            {
                // generate worksheet
                Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                // Excel rejects a duplicate sheet name, so the fixed name set next relies on
                // PreGenerationCheck having deleted an earlier sheet with that name.
                Microsoft.Office.Interop.Excel.Worksheet worksheet = workbook.Worksheets.Add()
                    as Microsoft.Office.Interop.Excel.Worksheet;
                worksheet.Name = CHECKLIST_TEMPLATE_DATA_WORKSHEET_NAME;

                // row 1
                Microsoft.Office.Interop.Excel.Range Col0_R0 = worksheet.get_Range("A1");
                Col0_R0.Value2 = "Template ID";
                Microsoft.Office.Interop.Excel.Range Col1_R0 = worksheet.get_Range("B1");
                Col1_R0.Value2 = "Template Name";
                Microsoft.Office.Interop.Excel.Range Col2_R0 = worksheet.get_Range("C1");
                Col2_R0.Value2 = "Read Access Group";
                Microsoft.Office.Interop.Excel.Range Col3_R0 = worksheet.get_Range("D1");
                Col3_R0.Value2 = "Write Access Group";

                // data
                for (int i = 0; i < tempMap.Count; i++)
                {
                    // One row per distinct template, in the dictionary's enumeration order. Data
                    // starts on sheet row 2, below the headers.
                    KeyValuePair<string, Guid> pair = tempMap.ElementAt(i);

                    // Id
                    Microsoft.Office.Interop.Excel.Range col0 = worksheet.Cells[i + 2, 1] as Microsoft.Office.Interop.Excel.Range;
                    col0.Value2 = pair.Value.ToString();

                    // Name
                    Microsoft.Office.Interop.Excel.Range col1 = worksheet.Cells[i + 2, 2] as Microsoft.Office.Interop.Excel.Range;
                    col1.Value2 = pair.Key;

                    // Read Access Group
                    Microsoft.Office.Interop.Excel.Range col2 = worksheet.Cells[i + 2, 3] as Microsoft.Office.Interop.Excel.Range;
                    // Both access-group columns get the same fixed GUID text for every template.
                    col2.Value2 = "00000000-0000-0000-0000-000000000000";

                    // Write Access Group
                    Microsoft.Office.Interop.Excel.Range col3 = worksheet.Cells[i + 2, 4] as Microsoft.Office.Interop.Excel.Range;
                    col3.Value2 = "00000000-0000-0000-0000-000000000000";
                }

                VEOExcelUtil.AutoFit();

                // Registering the sheet here is what lets PreImportCheck pass for the template
                // record type.
                _importMap[ChecklistTemplateRecord.RecordMetadata] = worksheet;
            }
        }




        /// <summary>
        /// Generate the Checklist Question Category worksheet's data, and add it to _importMap.
        /// </summary>
        internal static void GenerateChecklistQuestionCategoryData()
        {
            // Null arrays mean Preprocess did not run; this step then writes no sheet, and its
            // _importMap entry stays null.
            if (pCatNames == null || catNames == null)
            {
                return;
            }

            // to verify the number of parentCat names match that of the Category names
            if (pCatNames.Length != catNames.Length)
            {
                // Nothing is added to _errorMap here, and the category sheet is not written.
                MessageBox.Show("ERROR: Parent Category count doesn't match Category count.");
                return;
            }

            // Key: StringTriple of Template Name + Parent Category Name + Category Name
            Dictionary<StringTriple, Guid> tempMap = new Dictionary<StringTriple, Guid>();

            // Index 0 is skipped as in the template step. pCatNames[i] is read at the same index,
            // and the length check above keeps it in range.
            for (int i = 1; i < catNames.Length; i++)
            {
                string v = catNames[i];

                if (v == null)
                {
                    continue;
                }

                // Both names are trimmed, so differences in surrounding spaces do not create
                // separate categories.
                string pName = cleanString(pCatNames[i]);
                string name = cleanString(v);

                if (string.IsNullOrEmpty(name))
                {
                    // The error is recorded, but the row is still processed below, so its Category
                    // still receives an id and a name.
                    addErrorToMap(i, "Category name is empty/cannot be parsed.");
                }

                // start populating
                Category category = _cxMap[i].Category;
                // Reads the template name that the template step stored for this row.
                string templateName = category.Template.Name;

                // Rows whose template name was empty get no category data; the template step has
                // already recorded their error.
                if (string.IsNullOrEmpty(templateName))
                {
                    continue;
                }
                // A level-1 row (no parent name, or a parent equal to its own name) keeps the
                // default parent id.
                Guid parentId = Guid.Empty;
                if (!string.IsNullOrEmpty(pName) && pName != name)  // parent category(level 1) isn't it
                {
                    // Example: a row with parent 'A' and category 'A' in template 'T' is keyed (T,
                    // '', A). A row with parent 'A' and category 'B' looks up its parent with that
                    // same key, so both use one id, whichever row comes first.
                    StringTriple stKey = new StringTriple() {
                        s1 = templateName, s2 = "", s3 = pName };
                    if (!tempMap.ContainsKey(stKey))
                    {
                        parentId = Guid.NewGuid();
                        tempMap.Add(stKey, parentId);
                    }
                    else
                    {
                        parentId = tempMap[stKey];
                    }
                }

                // A new parent Category is built for every row. Its id and name are what the sheet
                // writes when a tempMap entry is matched only through a child's parent.
                Category pCategory = new Category()
                {
                    Id = parentId,
                    Name = pName,
                    ParentCat = null,
                    Template = category.Template
                };
                category.ParentCat = pCategory;

                Guid id = Guid.Empty;
                // The key includes template and parent, so the same category name under a
                // different parent or template gets a separate id. A level 1 row is keyed with an
                // empty parent part, as its children key it.
                StringTriple st = new StringTriple() {
                    s1 = templateName, s2 = pName == name ? "" : pName, s3 = name };
                // Lookups with a newly built key rely on StringTriple keys with equal parts
                // counting as the same key.
                if (!tempMap.ContainsKey(st))
                {
                    id = Guid.NewGuid();
                    tempMap.Add(st, id);
                }
                else
                {
                    id = tempMap[st];
                }

                // These writes update the Category object inside _cxMap[i], which the question
                // step reads for its category id.
                category.Id = id;
                category.Name = name;
            }

            // Counts all errors so far, including those from the template step.
            if (_errorMap.Count == 0)    // no error
            {
                // generate worksheet
                Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                Microsoft.Office.Interop.Excel.Worksheet worksheet = workbook.Worksheets.Add()
                    as Microsoft.Office.Interop.Excel.Worksheet;
                worksheet.Name = CHECKLIST_QUESTION_CATEGORY_DATA_WORKSHEET_NAME;

                // row 1
                worksheet.get_Range("A1").Value2 = "Template ID";
                worksheet.get_Range("B1").Value2 = "Category ID";
                worksheet.get_Range("C1").Value2 = "Category Name";
                worksheet.get_Range("D1").Value2 = "Parent Category ID";
                worksheet.get_Range("E1").Value2 = "Sort Order";

                // to keep track of the index of the dictionary
                int ind = 0;
                // One sheet row per tempMap entry, parents and categories alike, in enumeration
                // order.
                for (int i = 0; i < tempMap.Count; i++)
                {
                    KeyValuePair<StringTriple, Guid> pair = tempMap.ElementAt(i);
                    Guid cId = pair.Value;

                    // 0 doubles as 'not found', which works because _cxMap keys start at 1.
                    int cxIndex = 0;
                    Category c = new Category();
                    // The search resumes at ind, the position of the previous match, and ind is
                    // not moved past that match. A parent and a category created on the same row
                    // therefore both match that row, but the scan relies on each entry's first
                    // matching row lying at or after the previous entry's match.
                    for (int u = ind; u < _cxMap.Count; u++)
                    {
                        KeyValuePair<int, Question> kvp = _cxMap.ElementAt(u);
                        Question question = kvp.Value;

                        // The category itself is checked before its parent. A level-1 row that
                        // shares its id with a parent key is therefore written from its own
                        // Category object.
                        if (question.Category.Id == cId)
                        {
                            ind = u;
                            cxIndex = kvp.Key;
                            c = kvp.Value.Category;
                            break;
                        } 
                        else if (question.Category.ParentCat.Id == cId)
                        {
                            ind = u;
                            cxIndex = kvp.Key;
                            c = kvp.Value.Category.ParentCat;
                            break;
                        }
                    }

                    // An entry with no matching row leaves the sheet unregistered, so its
                    // _importMap entry stays null and PreImportCheck returns false.
                    if (cxIndex == 0)
                    {
                        MessageBox.Show("ERROR: Category ID " + cId + " not found in _cxMap.");
                        return;
                    }

                    // Template Id
                    Guid templateId = c.Template.Id;
                    Microsoft.Office.Interop.Excel.Range col0 = worksheet.Cells[i + 2, 1] as Microsoft.Office.Interop.Excel.Range;
                    col0.Value2 = templateId.ToString();

                    // Id
                    Microsoft.Office.Interop.Excel.Range col1 = worksheet.Cells[i + 2, 2] as Microsoft.Office.Interop.Excel.Range;
                    col1.Value2 = cId.ToString();

                    // Name
                    Microsoft.Office.Interop.Excel.Range col2 = worksheet.Cells[i + 2, 3] as Microsoft.Office.Interop.Excel.Range;
                    col2.Value2 = c.Name;

                    // Parent Category ID
                    Microsoft.Office.Interop.Excel.Range col3 = worksheet.Cells[i + 2, 4] as Microsoft.Office.Interop.Excel.Range;
                    // Left blank for level-1 categories, and for parents found only through a
                    // child, whose ParentCat is null.
                    if (c.ParentCat != null && !(c.ParentCat.Id.Equals(Guid.Empty)))
                    {
                        col3.Value2 = c.ParentCat.Id.ToString();
                    }

                    // Sort Order
                    Microsoft.Office.Interop.Excel.Range col4 = worksheet.Cells[i + 2, 5] as Microsoft.Office.Interop.Excel.Range;
                    // Sort Order is the array index of the first matching row. Example: a parent
                    // named only as the parent of row 4's category gets 4, the same as that
                    // category.
                    col4.Value2 = cxIndex.ToString();
                }

                VEOExcelUtil.AutoFit();

                _importMap[ChecklistQuestionCategoryRecord.RecordMetadata] = worksheet;
            }
        }



        /// <summary>
        /// Generate the Checklist Question worksheet's data, and add it to _importMap.
        /// </summary>
        internal static void GenerateChecklistQuestionData()
        {
            // All four arrays are needed; if any is null, this step writes nothing.
            if (questionTexts == null || questionTypes == null || 
                questionInputs == null || questionCriterias == null)
            {
                return;
            }

            // to verify the number of category names match that of the question texts
            int qTextLength = questionTexts.Length;
            // Only lengths are compared with questionTexts; the category arrays were checked in
            // the previous step.
            if (questionTypes.Length != qTextLength || questionInputs.Length != qTextLength ||
                questionCriterias.Length != qTextLength)
            {
                MessageBox.Show("ERROR: Question columns' count doesn't match.");
                return;
            }

            // Key: parent Category, Value: List of Question names
            Dictionary<Guid, List<string>> dupQnCheckMap = new Dictionary<Guid, List<string>>();

            for (int i = 1; i < qTextLength; i++)
            {
                string v = questionTexts[i];

                if (v == null)
                {
                    continue;
                }

                string name = cleanString(v);

                // The type is lowercased so that it matches the lowercase names in
                // questionTypeCollection.
                string qType = cleanString(questionTypes[i]).ToLower();
                string qInput = cleanString(questionInputs[i]);
                string qCriteria = cleanString(questionCriterias[i]);

                // Each check calls addErrorToMap, so one row can collect several messages joined
                // by spaces.
                if (string.IsNullOrEmpty(name))
                {
                    addErrorToMap(i, "Question Text is empty/cannot be parsed.");
                }
                // The 750-character limit is checked on the trimmed text.
                if (name.Length > 750)
                {
                    addErrorToMap(i, "Question Text has more than 750 characters.");
                }
                if (string.IsNullOrEmpty(qType))
                {
                    addErrorToMap(i, "Question Type is empty/cannot be parsed.");
                }
                // An empty type fails this check too, so it gets both the empty message and the
                // not-recognized message.
                if (!questionTypeCollection.Contains(qType))
                {
                    addErrorToMap(i, "Question Type is not recognized: " + qType);
                }
                if (qType.Equals("choice", StringComparison.InvariantCultureIgnoreCase) && 
                    string.IsNullOrEmpty(qInput))
                {
                    addErrorToMap(i, "Question Input Range cannot be empty if Question Type is Choice.");
                }
                // Input and criteria are comma lists compared item by item after trimming.
                // Example: input 'Yes, No' with criteria 'Yes' passes; criteria 'Yes, Maybe' adds
                // an error naming 'Maybe'.
                if (qType.Equals("choice", StringComparison.InvariantCultureIgnoreCase))
                {
                    var trimmedInputs = from x in qInput.Split(',') select x.Trim();
                    var trimmedCriterias = from x in qCriteria.Split(',') select x.Trim();

                    foreach (string item in trimmedCriterias)
                    {
                        if (!trimmedInputs.Contains(item))
                        {
                            addErrorToMap(i, string.Format("Question Resolution '{0}' not found in Input Range '{1}'", item, qInput));
                        }
                    }
                }

                // to detect any duplicate question texts within the same level 2 category
                Guid cId = _cxMap[i].Category.Id;
                // Texts are compared after trimming and case-sensitively, within one category id;
                // the same text under a different category is allowed.
                if (dupQnCheckMap.Keys.Contains(cId) && dupQnCheckMap[cId].Contains(name))
                {
                    addErrorToMap(i, "Duplicate Question Text found.");
                    // A duplicate row is not populated, and because an error was added, the
                    // question sheet is not written either.
                    continue;
                }
                else
                {
                    if (!dupQnCheckMap.Keys.Contains(cId))
                    {
                        dupQnCheckMap.Add(cId, new List<string>());
                    }
                    dupQnCheckMap[cId].Add(name);
                }

                // start populating
                _cxMap[i].Id = Guid.NewGuid();
                // Accepted rows get the cleaned values on the Question already in _cxMap, with the
                // type stored lowercased.
                _cxMap[i].Text = name;
                _cxMap[i].Type = qType;
                _cxMap[i].Input = qInput;
                _cxMap[i].Criteria = qCriteria;

            }

            // Written only if no step so far has left an error.
            if (_errorMap.Count == 0)    // no error
            {
                // generate worksheet
                Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                Microsoft.Office.Interop.Excel.Worksheet worksheet = workbook.Worksheets.Add()
                    as Microsoft.Office.Interop.Excel.Worksheet;
                worksheet.Name = CHECKLIST_QUESTION_DATA_WORKSHEET_NAME;

                // row 1
                worksheet.get_Range("A1").Value2 = "Template ID";
                worksheet.get_Range("B1").Value2 = "Question ID";
                worksheet.get_Range("C1").Value2 = "Question Text";
                worksheet.get_Range("D1").Value2 = "Question Type";
                worksheet.get_Range("E1").Value2 = "Input Range";
                worksheet.get_Range("F1").Value2 = "Resolution Criteria";
                worksheet.get_Range("G1").Value2 = "Category ID";
                worksheet.get_Range("H1").Value2 = "Sort Order";

                // Every _cxMap entry becomes one row, placed by its key rather than by a running
                // counter. Array index i lands on sheet row i + 1, so index 1 is row 2, below the
                // headers.
                foreach (KeyValuePair<int, Question> kvp in _cxMap)
                {
                    int qId = kvp.Key;
                    Question q = kvp.Value;

                    Category c = q.Category;
                    Template t = c.Template;

                    // The eight values follow the header order A to H, and Sort Order is the array
                    // index as text.
                    object[] row = { 
                        t.Id.ToString(), q.Id.ToString(), q.Text, q.Type, q.Input, q.Criteria, 
                        c.Id.ToString(), qId.ToString() };

                    // Assigning the object array to a one-row range writes all eight cells in one
                    // call.
                    Microsoft.Office.Interop.Excel.Range qRow = worksheet.get_Range(
                        worksheet.Cells[qId + 1, 1], worksheet.Cells[qId + 1, 8]);
                    qRow.Value2 = row;
                }

                VEOExcelUtil.AutoFit();

                _importMap[ChecklistQuestionRecord.RecordMetadata] = worksheet;
            }
        }


        /// <summary>
        /// At the end of generating worksheet data, this function will verify there's no error, then
        /// re-enable the "Import Checklists" ribbon control.
        /// If there's an error, it generates ERROR worksheet for users.
        /// </summary>
        internal static void FinalizeGeneration()
        {
            // Enabling the import button needs both no errors and a logged-in user; otherwise the
            // button is left as it was.
            if (_errorMap.Count == 0)
            {
                if (Globals.ThisAddIn.NetworkManager.UserLoggedIn)
                {
                    Globals.Ribbons.ManageTaskPaneRibbon.buttonImportChecklists.Enabled = true;
                }
            }
            else    // something wrong
            {
                // Sorted by row key so that the ERROR sheet lists rows in ascending order; the
                // dictionary gives no order of its own.
                var errorSortedAscending = from kvp in _errorMap orderby kvp.Key ascending select kvp;

                MessageBox.Show("Error found. Please check the ERROR sheet for details.");

                // generate worksheet
                Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                Microsoft.Office.Interop.Excel.Worksheet worksheet = workbook.Worksheets.Add()
                    as Microsoft.Office.Interop.Excel.Worksheet;
                // A fixed sheet name is used here; PreGenerationCheck removes an earlier ERROR
                // sheet.
                worksheet.Name = "ERROR";

                // row 1
                Microsoft.Office.Interop.Excel.Range Col0_R0 = worksheet.get_Range("A1");
                Col0_R0.Value2 = "ERROR";
                Microsoft.Office.Interop.Excel.Range Col1_R0 = worksheet.get_Range("B1");
                Col1_R0.Value2 = "Row";
                Microsoft.Office.Interop.Excel.Range Col2_R0 = worksheet.get_Range("C1");
                Col2_R0.Value2 = "Description";

                // One sheet row per erroring index, starting at row 2, with the index shown in the
                // Row column.
                for (int i = 0; i < errorSortedAscending.Count(); i++)
                {
                    KeyValuePair<int, string> kvp = errorSortedAscending.ElementAt(i);

                    // ERROR
                    Microsoft.Office.Interop.Excel.Range col0 = worksheet.Cells[i + 2, 1] as Microsoft.Office.Interop.Excel.Range;
                    col0.Value2 = "ERROR";

                    // Row
                    Microsoft.Office.Interop.Excel.Range col1 = worksheet.Cells[i + 2, 2] as Microsoft.Office.Interop.Excel.Range;
                    col1.Value2 = kvp.Key.ToString();

                    // Description
                    Microsoft.Office.Interop.Excel.Range col2 = worksheet.Cells[i + 2, 3] as Microsoft.Office.Interop.Excel.Range;
                    col2.Value2 = kvp.Value;
                }

                VEOExcelUtil.AutoFit();
            }
        }

        /// <summary>
        /// Removed the leading and trailing whitespaces of the given string.
        /// </summary>
        /// <param name="s">to be cleaned up</param>
        static private string cleanString(string s)
        {
            // Only trims, so inner spaces and letter case are kept; 'A  B' and 'a  b' stay
            // distinct names.
            return s.Trim();
        }

        /// <summary>
        /// This function will:
        /// 1. check if there is already an error with the given row number as key.
        /// 2. If yes, append the error message at the end of the existing string.
        ///    If no, simply add the error to the error map.
        /// </summary>
        /// <param name="key">row number in Excel</param>
        /// <param name="error">error string</param>
        static private void addErrorToMap(int key, string error)
        {
            // Example: messages 'X' then 'Y' for key 4 leave 'X Y' under key 4.
            if (_errorMap.Keys.Contains(key))
            {
                _errorMap[key] += " " + error;
            }
            else
            {
                _errorMap.Add(key, error);
            }
        }

        /****************************************************/
        /*            TO BE POPULATED IN FORM               */
        /****************************************************/

        #region Properties
        public static string[] TemplateNames { get; set; }
        /// <summary>
        /// These raw arrays are read only by Preprocess, which stores cut-down versions in the
        /// private fields that the generate steps use.
        /// </summary>
        public static string[] PCatNames { get; set; }
        public static string[] CatNames { get; set; }
        public static string[] QuestionTexts { get; set; }
        public static string[] QuestionTypes { get; set; }
        public static string[] QuestionInputs { get; set; }
        public static string[] QuestionCriterias { get; set; }

        #endregion

        /// <summary>
        /// The scan over TemplateNames stops at the first index beyond CatNames or QuestionTexts,
        /// or at the first row whose template, category and question text are all blank. The usable
        /// end is the index before that stop, and all seven arrays are then cut to it.
        /// </summary>
        internal static void Preprocess()
        {            
            // 0 doubles as 'no stop found'. A stop at i = 1 also yields 0 and is then handled as
            // if no stop had been found.
            int actualEndIndex = 0;

            for (int i = 0; i < TemplateNames.Length; i++)
            {
                // Example: 6 template names but only 4 question texts stops at i = 4, records an
                // error under key 4 and sets the end to 3.
                if (i >= CatNames.Length || i >= QuestionTexts.Length)
                {
                    _errorMap.Add(i, "Category name or Question Text is empty/cannot be parsed.");
                    actualEndIndex = i - 1;
                    break;
                }

                string tn = TemplateNames[i];
                string cn = CatNames[i];
                string qt = QuestionTexts[i];

                // A null template name never counts as a blank row, so the scan continues past it.
                if (tn != null && string.IsNullOrEmpty(tn.Trim()) && 
                    string.IsNullOrEmpty(cn.Trim()) && string.IsNullOrEmpty(qt.Trim()))
                {
                    MessageBox.Show("All empty row detected on row " + i + 
                        ". The following content, if any, is discarded.");
                    actualEndIndex = i - 1;
                    break;
                }
            }

            // With no stop, the end is the last template index. A non-blank category or question
            // text at the next index marks a row without a template name.
            if (actualEndIndex == 0)
            {
                actualEndIndex = TemplateNames.Length - 1;
                // Example: 5 template names and 6 category names, with CatNames[5] non-blank, give
                // an end of 4 and an error under key 5.
                if ((CatNames.Length > TemplateNames.Length && !string.IsNullOrEmpty(CatNames[actualEndIndex + 1].Trim())) ||
                    (QuestionTexts.Length > TemplateNames.Length && !string.IsNullOrEmpty(QuestionTexts[actualEndIndex + 1].Trim())))
                {
                    _errorMap.Add(actualEndIndex + 1, "Template name is empty/cannot be parsed.");
                }
            }

            // actual data collections
            templateNames = subarray(TemplateNames, actualEndIndex);
            // Every array is cut to the same end, so the later steps can index them together; each
            // must have at least end + 1 entries.
            pCatNames = subarray(PCatNames, actualEndIndex);
            catNames = subarray(CatNames, actualEndIndex);
            questionTexts = subarray(QuestionTexts, actualEndIndex);
            questionTypes = subarray(QuestionTypes, actualEndIndex);
            questionInputs = subarray(QuestionInputs, actualEndIndex);
            questionCriterias = subarray(QuestionCriterias, actualEndIndex);
        }

        /// <summary>
        /// Returns the input itself when it already has endIndex + 1 entries; otherwise returns a
        /// copy of its first endIndex + 1 entries. Example: 10 entries and an endIndex of 4 give a
        /// new 5-entry array.
        /// </summary>
        private static string[] subarray(string[] stringArray, int endIndex)
        {
            // no particular sense to create new arrays if there are no difference
            if (stringArray.Length == endIndex + 1)
            {
                return stringArray;
            }

            string[] newArray = new string[endIndex + 1];
            for (int i = 0; i < newArray.Length; i++)
            {
                newArray[i] = stringArray[i];
            }

            return newArray;
        }


        /// <summary>
        /// Cut-down copies made by Preprocess. The generate steps read only these and return early
        /// while they are null.
        /// </summary>
        private static string[] templateNames = null;
        private static string[] pCatNames = null;
        private static string[] catNames = null;
        private static string[] questionTexts = null;
        private static string[] questionTypes = null;
        private static string[] questionInputs = null;
        private static string[] questionCriterias = null;

        /// <summary>
        /// Deletes any earlier data sheets with the three generated names and an earlier ERROR sheet,
        /// but only after the user agrees, so the new Worksheets.Add names do not clash.
        /// </summary>
        internal static bool PreGenerationCheck(string[] headers)
        {
            // Keyed by sheet name; workbook sheet names are unique, so no key repeats.
            Dictionary<string, Microsoft.Office.Interop.Excel.Worksheet> duplicateSheetMap = 
                new Dictionary<string, Microsoft.Office.Interop.Excel.Worksheet>();

            Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            foreach (Microsoft.Office.Interop.Excel.Worksheet s in workbook.Worksheets)
            {
                if (s.Name == CHECKLIST_TEMPLATE_DATA_WORKSHEET_NAME ||
                    s.Name == CHECKLIST_QUESTION_CATEGORY_DATA_WORKSHEET_NAME ||
                    s.Name == CHECKLIST_QUESTION_DATA_WORKSHEET_NAME ||
                    s.Name == "ERROR")
                {
                    duplicateSheetMap.Add(s.Name, s);
                }
            }

            // present warning message if duplicate worksheet(s) found
            if (duplicateSheetMap.Count > 0)
            {
                // Lists the sheets to be replaced; answering No returns false with nothing
                // deleted.
                DialogResult result = MessageBox.Show(
                    string.Format("The following sheets will be replaced if you choose to continue:\r\n\t{0}\rAre you sure you want to continue?", 
                    string.Join("\n\t", duplicateSheetMap.Keys.ToArray())), 
                    "Existing worksheets will be replaced", 
                    MessageBoxButtons.YesNo);

                if (result == DialogResult.No)
                {
                    return false;
                }
                else
                {
                    // Excel's own delete confirmation is switched off for the deletions and
                    // switched back on afterwards.
                    workbook.Application.DisplayAlerts = false;

                    foreach (Microsoft.Office.Interop.Excel._Worksheet worksheet in duplicateSheetMap.Values)
                    {
                        worksheet.Delete();
                    }

                    workbook.Application.DisplayAlerts = true;
                }
            }


            // This header check comes after the deletions. It returns true as soon as one header
            // is non-null and non-empty.
            foreach (string header in headers)
            {
                if (!string.IsNullOrEmpty(header))
                {
                    return true;
                }
            }

            MessageBox.Show("ERROR: Excel headers are all empty.");
            return false;
        }



        /****************************************************/
        /*                IMPORT HELPER STUFF               */
        /****************************************************/

        /// <summary>
        /// in-house ImportHelper to be used for import process.
        /// </summary>
        static private ImportHelper importManager = null;

        #region ChecklistTemplate/Question/QuestionCategory worksheet names
        /// <summary>
        /// Fixed names shared by the generate steps and PreGenerationCheck, which deletes old
        /// sheets by these names.
        /// </summary>
        private static readonly string CHECKLIST_TEMPLATE_DATA_WORKSHEET_NAME = "Checklist Template Data";
        private static readonly string CHECKLIST_QUESTION_CATEGORY_DATA_WORKSHEET_NAME = "Question Category Data";
        private static readonly string CHECKLIST_QUESTION_DATA_WORKSHEET_NAME = "Checklist Question Data";
        #endregion

        /// <summary>
        /// Collection of existing template names
        /// </summary>
        private static List<string> existingTemplateNames = null;

        /// <summary>
        /// Collection of supported Question Types
        /// </summary>
        static private List<string> questionTypeCollection = new List<string>() {
            "text", "user", "signature", "choice", "date", "dateandtime", "numeric" };

        /// <summary>
        /// Perform /w pre-import check to make sure all worksheets are generated.
        /// </summary>
        internal static bool PreImportCheck()
        {
            // Passes only when all three generate steps have written their sheets.
            foreach (KeyValuePair<RecordMetadata, Microsoft.Office.Interop.Excel.Worksheet> pair in _importMap)
            {
                if (pair.Value == null)
                {
                    return false;
                }
            }

            return true;
        }



        /// <summary>
        /// Create a ProjectDiff which will import all Checklist Template record(s)
        /// into CxAddIn's Add New Records file.
        /// </summary>
        internal static void ImportChecklistTemplate()
        {
            RecordMetadata rmd = ChecklistTemplateRecord.RecordMetadata;
            Microsoft.Office.Interop.Excel.Worksheet worksheet = _importMap[rmd];

            // ColumnIndex is the worksheet column and FieldIndex the record field index. Field 2 is not mapped
            // here, and columns 3 and 4 go to fields 3 and 4.
            List<IntPair> ColumnToFieldMappingList = new List<IntPair>
            {
                new IntPair() {ColumnIndex = 1, FieldIndex = 0},
                new IntPair() {ColumnIndex = 2, FieldIndex = 1},
                new IntPair() {ColumnIndex = 3, FieldIndex = 3},
                new IntPair() {ColumnIndex = 4, FieldIndex = 4}
            };

            // Data starts on sheet row 2, below the header row that the generate step wrote.
            doImport(rmd, worksheet, ColumnToFieldMappingList, 2, true);
        }


        /// <summary>
        /// Create a ProjectDiff which will import all Checklist Question Category record(s)
        /// into CxAddIn's Add New Records file.
        /// </summary>
        internal static void ImportChecklistQuestionCategory()
        {
            RecordMetadata rmd = ChecklistQuestionCategoryRecord.RecordMetadata;
            Microsoft.Office.Interop.Excel.Worksheet worksheet = _importMap[rmd];

            // Columns 1 to 5 (template id, category id, name, parent id, sort order) map in order
            // to fields 0 to 4.
            List<IntPair> ColumnToFieldMappingList = new List<IntPair>
            {
                new IntPair() {ColumnIndex = 1, 
                    FieldIndex = 0},
                new IntPair() {ColumnIndex = 2, 
                    FieldIndex = 1},
                new IntPair() {ColumnIndex = 3, 
                    FieldIndex = 2},
                new IntPair() {ColumnIndex = 4, 
                    FieldIndex = 3},
                new IntPair() {ColumnIndex = 5, 
                    FieldIndex = 4},
            };

            doImport(rmd, worksheet, ColumnToFieldMappingList, 2, true);
        }


        /// <summary>
        /// Create a ProjectDiff which will import all Checklist Question record(s)
        /// into CxAddIn's Add New Records file.
        /// </summary>
        internal static void ImportChecklistQuestion()
        {
            RecordMetadata rmd = ChecklistQuestionRecord.RecordMetadata;
            Microsoft.Office.Interop.Excel.Worksheet worksheet = _importMap[rmd];

            // Columns 1 to 8 map in order to fields 0 to 7, matching the question sheet layout.
            List<IntPair> ColumnToFieldMappingList = new List<IntPair>
            {
                new IntPair() {ColumnIndex = 1, 
                    FieldIndex = 0},
                new IntPair() {ColumnIndex = 2, 
                    FieldIndex = 1},
                new IntPair() {ColumnIndex = 3, 
                    FieldIndex = 2},
                new IntPair() {ColumnIndex = 4, 
                    FieldIndex = 3},
                new IntPair() {ColumnIndex = 5, 
                    FieldIndex = 4},
                new IntPair() {ColumnIndex = 6, 
                    FieldIndex = 5},
                new IntPair() {ColumnIndex = 7, 
                    FieldIndex = 6},
                new IntPair() {ColumnIndex = 8, 
                    FieldIndex = 7},
            };

            doImport(rmd, worksheet, ColumnToFieldMappingList, 2, true);
        }


        /// <summary>
        /// Assembles RecordTable ProjectDiff object to be parsed into CSV file
        /// which can then be used to add new records in CxAddIn.
        /// </summary>
        /// <param name="rmd">The RecordMetadata type of the target table</param>
        static private void doImport(RecordMetadata rmd,
            Microsoft.Office.Interop.Excel.Worksheet worksheet,
            List<IntPair> columnToFieldMappingList, int startingRow, bool createVeoTable)
        {
            // convert worksheet to record list
            Dictionary<int, string> errorInfo = new Dictionary<int, string>();
            // Rows from startingRow onward become records through the import helper's
            // column-to-field mapping, with an empty list passed as its second mapping argument.
            List<Record> recordList = importManager.ConvertWorksheetRowsToRecords(rmd, worksheet, 
                columnToFieldMappingList, new List<IntPair>(), startingRow, out errorInfo);

            // preprocess records
            string currentUserName = Globals.ThisAddIn.NetworkManager.User.UserName;
            Guid currentUserId = m6pb_cs.Guid.Convert(Globals.ThisAddIn.NetworkManager.User.UserId);
            // One timestamp is shared by all records of this table.
            DateTime createTime = DateTime.Now;
            foreach (Record record in recordList)
            {
                record.SetCreationInfo(currentUserName, currentUserId, createTime);
                // Records without an instance id get a new one, so every added row carries an id.
                if (record.InstanceId == Guid.Empty)
                {
                    record.InstanceId = System.Guid.NewGuid();
                }
            }

            // add records to "Add New Records.csv" and update the VEO file. 
            ProjectDiff_RecordTable.Builder recTableBuilder = ProjectDiff_RecordTable.CreateBuilder();
            // Each import creates its table together with its rows, using rmd as the table
            // definition.
            recTableBuilder.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.CREATE_TABLE_AND_ROWS;

            recTableBuilder.TableId = rmd.Id;
            recTableBuilder.TableDefinition = rmd;

            foreach (Record record in recordList)
            {
                m6pb_cs.Record.Builder recordBuilder = m6pb_cs.Record.CreateBuilder();
                record.ToRecord(recordBuilder);
                recTableBuilder.AddRow(recordBuilder);
            }

            // Project Diff
            ProjectDiff.Builder builder = ProjectDiff.CreateBuilder();
            builder.ProjectDiffId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
            builder.ProjectDiffRecordTable = recTableBuilder.Build();
            // Example: 3 records give 'Imported 3 records for ' followed by the record type name.
            builder.SummaryText = "Imported " + recordList.Count + " records for " + rmd.RecordTypeName;
            builder.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.POST_ADD_RECIEVE_ATTRIB_UPDATE;

            // Add Diff to list
            Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(builder.Build());
        }


        /// <summary>
        /// Displays "Import is successful" message and set CxImportAvailable to true.
        /// </summary>
        internal static void FinalizeImport()
        {
            MessageBox.Show("Import is successful. Please click Save to VEO button to save the changes to VEO.");

            // Marks the helper as ready for the later import and turns the checklist tools off;
            // PostImportInitialize turns them back on.
            importManager.CxImportAvailable = true;
            Globals.Ribbons.ManageTaskPaneRibbon.DisableChecklistTemplateTools();
        }


        internal static void PostImportInitialize()
        {
            Globals.Ribbons.ManageTaskPaneRibbon.EnableChecklistTemplateTools();
        }
    }
}
