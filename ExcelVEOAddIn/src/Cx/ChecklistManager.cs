/*
 * Maps checklist templates onto the phases of the Cx items a user has selected in Excel, using
 * rule rows read from a worksheet named "Checklist Automapping".
 * AutomapChecklistsForSelectedCxItems reads the rules and collects the selected Cx item records.
 * It then asks templatesToInstantiate which template/phase pairs are new, confirms with the user,
 * and builds checklist records and phase-to-checklist link records through createChecklists. The
 * links stay in the instance's itemLinkList, which each run clears first and
 * CreatePhaseToChecklistLinks hands out later, so they belong to the latest run on this instance.
 * A changelog keyed by Cx item id and phase name feeds a summary worksheet written after a
 * confirmed run. CreateChecklistQuestionResponses is a separate entry point that builds response
 * records for a checklist from its template's question list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

using m6debug_cs;
using ExcelVEOEngine;
using M6Geometry.ObjectProperties;
using M6Geometry.Utility;
using Microsoft.Office.Interop.Excel;
using Scaffold_CSharp;
using System.Windows.Forms;
using Field = m6pb_cs.Field;

namespace ExcelVEOAddIn.Cx
{
    /// <summary>
    /// The only per-instance state is itemLinkList. Everything else is looked up at call time
    /// through Globals.ThisAddIn: the Excel application, the Cx manager's maps and the network
    /// user. The methods therefore depend on that add-in state already being loaded.
    /// </summary>
    public class ChecklistManager
    {
        /// <summary>
        /// One logger for the class, shared by all instances. Each private step logs its own method
        /// name on entry.
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ChecklistManager()
        {
        }

        /// <summary>
        /// Links built by createChecklists for the latest run. They are never returned from the
        /// automap call and are only reachable through CreatePhaseToChecklistLinks.
        /// </summary>
        private List<ItemLinkRecord> itemLinkList = new List<ItemLinkRecord>();
        /// <summary>
        /// When true, every automap call shows a warning and returns null before any other work.
        /// Being static, one setting affects every ChecklistManager in the process.
        /// </summary>
        private static bool EMERGENCY_HACK_TO_PREVENT_MULT_AUTOMAPS_IN_SAME_SESSION = false;

        /**
         * Returns a list of IntelChecklistRecords.
         */
        public List<IntelChecklistRecord> AutomapChecklistsForSelectedCxItems()
        {
            // Returns the new, unsaved checklist records, or null whenever the run stops. A run
            // stops on the block flag, unreadable or empty rules, an unqueried or inactive Cx Item
            // table, a bad selection, an unknown template, no new matches, or Cancel. Each stop
            // shows its own message box first, so callers only need to test for null. itemLinkList
            // is emptied right after the block check, so any later stop leaves it empty.
            logger.Info("Beginning checklist auto-map");

            // This check comes before the link list is cleared, so a blocked call leaves an
            // earlier run's links in place.
            if (EMERGENCY_HACK_TO_PREVENT_MULT_AUTOMAPS_IN_SAME_SESSION)
            {
                System.Windows.Forms.MessageBox.Show("There is a temporary limitation to only one Automapping command per session.\r\n" +
                    "Please save your automapping sheet, quit Excel and log in again.\r\n" +
                    "We will remove this limitation as soon as possible.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            // clear any ItemLinks created because of a prior run of the checklist auto-mapper
            itemLinkList.Clear();

            // Load the checklist automapping rules.  Also will check for correct column headers
            List<ChecklistAutomapping> checklistAutomappingList = null;
            // A Sub UPN cell that cannot be parsed surfaces here as ApplicationException. A
            // missing sheet or wrong headers instead show their own message and return null, and
            // the null check below then shows a second message.
            try
            {
                 checklistAutomappingList = createChecklistAutomappingList();
            }
            catch (ApplicationException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message + "\r\n\r\nAborting checklist automap.", "Error");
                return null;
            }
            // An empty list means the sheet had correct headers but no rows below them.
            if (checklistAutomappingList == null || checklistAutomappingList.Count == 0)
            {
                System.Windows.Forms.MessageBox.Show("No checklist automapping rules found.\r\nAborting checklist automap.", "Error");
                return null;
            }

            // make sure user has Cx Items table selected
            VEOTable cxItemTable = Globals.ThisAddIn.getVeoTable(IntelCxItemRecord.RecordMetadataId);
            // The Cx Item table must have been queried into a worksheet, and that sheet must be
            // active, because selected row numbers are read against it.
            if (cxItemTable == null)
            {
                System.Windows.Forms.MessageBox.Show("Please query the Cx Item table first.");
                return null;
            }
            Worksheet activeWorksheet = Globals.ThisAddIn.Application.ActiveSheet as Worksheet;
            if(!cxItemTable.Worksheet.Equals(activeWorksheet)) {
                System.Windows.Forms.MessageBox.Show("Please select rows from the Cx Item table.");
                return null;
            }

            // walk the selection and gather VEO records for each selected row
            Range selection = Globals.ThisAddIn.Application.Selection as Range;
            
            // recordList keeps the selected Cx items in selection order. The two counters are
            // summed over all items and choose which confirmation text is shown later.
            List<IntelCxItemRecord> recordList = new List<IntelCxItemRecord>();
            int existingChecklistCount = 0;
            int newChecklistCount = 0;

            // Dictionary of IntelCxItemPhaseRecords to their list of ChecklistTemplateRecords that are to be applied.
            // Allows for multiple checklists for a given phase.
            Dictionary<IntelCxItemPhaseRecord, List<ChecklistTemplateRecord>> phaseToTemplateListMap = new Dictionary<IntelCxItemPhaseRecord, List<ChecklistTemplateRecord>>();

            // Each area of a multi-area selection is checked on its own. Every area must be
            // exactly one column wide, but any column will do, because the instance id is always
            // read from the table's instance id column of the same row.
            foreach (Range area in selection.Areas)
            {
                int row = area.Row;
                int col = area.Column;
                int colCount = area.Columns.Count;
                if (colCount != 1)
                {
                    System.Windows.Forms.MessageBox.Show("Please select cells in a single column.");
                    return null;
                }
                int rowCount = area.Rows.Count;
                // A selection that starts on the header row is shifted down one row. Example:
                // A1:A5 gives row 2 and rowCount 4, so rows 2 to 5 are read. Selecting only A1 is
                // refused.
                if (row == 1)
                {
                    if (rowCount == 1)
                    {
                        System.Windows.Forms.MessageBox.Show("Error:  Cannot select header row.");
                        return null;
                    }
                    // skip header row
                    row = 2;
                    rowCount--;
                }

                for (int curRow = row; curRow < (row + rowCount); curRow++)
                {
                    // Ends this area at the sheet's used row count, so selecting a whole column
                    // reads only up to the table's filled rows.
                    if (curRow > cxItemTable.Worksheet.UsedRange.Rows.Count)
                    {
                        break;
                    }
                    // Only the row of the selected cell matters here. The instance id always comes
                    // from ColumnIndexUsedForInstanceId.
                    Range instanceIdCell = activeWorksheet.Cells[curRow, cxItemTable.ColumnIndexUsedForInstanceId] as Range;
                    if (instanceIdCell == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Error determining instance id of selected cell.");
                        return null;
                    }

                    // A cell that does not parse as a Guid aborts the run only for rows strictly
                    // between row 1 and the used row count. On the last used row, the lookup below
                    // goes ahead with Guid.Empty.
                    Guid instanceId = Guid.Empty;
                    try
                    {
                        instanceId = new Guid(instanceIdCell.Value2.ToString());
                    }
                    catch (FormatException)
                    {
                        int fullRowCount = cxItemTable.Worksheet.UsedRange.Rows.Count;
                        if (curRow > 1 && curRow < fullRowCount)
                        {
                            System.Windows.Forms.MessageBox.Show("Error determining instance id of selected cell.");
                            return null;
                        }
                    }
                    // Every row read must resolve to a record. One null result aborts the whole
                    // run and discards the records gathered from earlier rows.
                    IntelCxItemRecord rec = cxItemTable.getRecordWithInstanceId(instanceId) as IntelCxItemRecord;
                    if (rec == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Error locating selected record.");
                        return null;
                    }
                    logger.InfoFormat("Checklist Automap: Adding Cx Item '{0}' to list",rec.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString);

                    recordList.Add(rec);
                }
            }
            // should have a list of the IntelCxItemRecords selected by the user at this point.

            // need to gather up the intelCxItemPhase records for each selected item and figure
            // out what checklists need to be instantiated
            string cxItemId;
            // Maps Cx item id to phase name to the template names linked there. It is used only to
            // write the Automap Summary sheet, and an item gets an entry only when it has at least
            // one new pair.
            Dictionary<String, Dictionary<String, List<String>>> changelog = new Dictionary<string, Dictionary<string, List<string>>>();
            // ApplicationException here comes from templatesToInstantiate when a matching rule
            // names a template the Cx manager does not know. One such rule aborts the whole run
            // before anything is created.
            try
            {
                foreach (IntelCxItemRecord cxItem in recordList)
                {
                    cxItemId = cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString;
                    
                    int itemExistingChecklistCount;
                    List<Pair<ChecklistTemplateRecord, IntelCxItemPhaseRecord>> checklistToPhasePairList =
                        templatesToInstantiate(cxItem, checklistAutomappingList, out itemExistingChecklistCount);

                    // The out count is per item. Both totals are summed across all selected items
                    // for the messages below.
                    existingChecklistCount += itemExistingChecklistCount;
                    newChecklistCount += checklistToPhasePairList.Count;

                    if (checklistToPhasePairList.Count > 0 && !changelog.ContainsKey(cxItemId))
                    {
                        changelog[cxItemId] = new Dictionary<string, List<string>>();
                    }

                    foreach (Pair<ChecklistTemplateRecord, IntelCxItemPhaseRecord> checklistPhasePair in checklistToPhasePairList)
                    {
                        IntelCxItemPhaseRecord phase = checklistPhasePair.Second;
                        // Only pairs with a phase are grouped, so one phase can collect several
                        // templates from different rules.
                        if (phase != null)
                        {
                            // add to Phase -> ChecklistList map
                            List<ChecklistTemplateRecord> checklistList = null;
                            // Keys are the phase record objects, so grouping relies on that record
                            // type's equality. The list is written back under the same key after
                            // each addition.
                            if (phaseToTemplateListMap.ContainsKey(phase))
                            {
                                checklistList = phaseToTemplateListMap[phase];
                            }
                            else
                            {
                                checklistList = new List<ChecklistTemplateRecord>();
                            }
                            checklistList.Add(checklistPhasePair.First);
                            phaseToTemplateListMap[phase] = checklistList;

                            // Template and phase names are read only for the summary changelog.
                            // Each pair appends one template name under its phase.
                            string checklistName = checklistPhasePair.First.GetField(ChecklistTemplateRecord.FMD_TEMPLATE_NAME).ValueString;
                            string phaseName = phase.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME).ValueString;

                            if (!changelog[cxItemId].ContainsKey(phaseName))
                            {
                                changelog[cxItemId][phaseName] = new List<string>();
                            }
                            changelog[cxItemId][phaseName].Add(checklistName);
                        }
                    }
                }
            }
            catch (ApplicationException ex)
            {
                System.Windows.Forms.MessageBox.Show(string.Format("Error: {0}.", ex.Message), "Error");
                return null;
            }

            // When nothing is new, the message tells "no rule matched at all" apart from "matches
            // exist but are already linked". Either way the run ends with null.
            if (newChecklistCount == 0)
            {
                if (existingChecklistCount == 0)
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("No automapping matches found for the {0} selected Cx item(s).", recordList.Count), "No checklists to map");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show(string.Format("The {0} selected Cx item(s) have {1} matching checklist(s) linked already. None of these will be changed.\r\n\r\nNo new automapping matches found.", recordList.Count, existingChecklistCount), "No checklists to map");
                }
                return null;
            }
                
            // Example: 3 selected items, 2 already linked and 5 new gives this longer text, which
            // mentions the 2 untouched checklists. With 0 already linked, the shorter text below
            // asks to link 5 checklists to 3 items.
            String confirmationMessage = string.Format("The {0} selected Cx item(s) have {1} matching checklist(s) linked already. None of these will be changed.\r\n\r\nProceed linking {2} checklist(s)?",
                recordList.Count, existingChecklistCount, newChecklistCount);
            if (existingChecklistCount == 0)
            {
                confirmationMessage = String.Format("Proceed linking {0} checklist(s) to the {1} selected Cx item(s)?",
                    newChecklistCount, recordList.Count);
            }


            DialogResult result = System.Windows.Forms.MessageBox.Show(
                confirmationMessage,
                "Proceed with Checklist Automapping?",
                MessageBoxButtons.OKCancel
                );
            // Only OK builds anything. Cancel or closing the dialog returns null, with
            // itemLinkList already cleared.
            if (DialogResult.OK == result)
            {
                // ok to proceed
                List<IntelChecklistRecord> checklistList = createChecklists(phaseToTemplateListMap);
                // This message appears before the summary sheet is written. The sheet is activated
                // once the user closes the box.
                System.Windows.Forms.MessageBox.Show("Please double check the \"Automap Summary\" sheet before saving your changes.", "Checklist Automapping Complete", MessageBoxButtons.OK);
                createAutomapSummarySheet(changelog);
                // The records are returned unsaved. Their phase links wait in itemLinkList for
                // CreatePhaseToChecklistLinks.
                return checklistList;
            }

            // Reached only when the user did not press OK.
            return null;
        }


        /// <summary>
        /// Builds one checklist and one link for each template in each phase's list, in dictionary
        /// enumeration order, so the returned list and the links appended to itemLinkList line up
        /// entry by entry. Links go into the field rather than the return value, which is why each
        /// run clears that field first.
        /// </summary>
        private List<IntelChecklistRecord> createChecklists(Dictionary<IntelCxItemPhaseRecord, List<ChecklistTemplateRecord>> phaseToTemplateListMap)
        {
            logger.Info(MethodBase.GetCurrentMethod().Name);
            List<IntelChecklistRecord> list = new List<IntelChecklistRecord>();
            // For each phase, create Checklist Records
            foreach (IntelCxItemPhaseRecord phase in phaseToTemplateListMap.Keys)
            {
                List<ChecklistTemplateRecord> templateList = phaseToTemplateListMap[phase];
                // if more than 1 checklist to apply
                foreach (ChecklistTemplateRecord template in templateList)
                {
                    // instantiate
                    IntelChecklistRecord checklist = createChecklistForPhase(phase, template);
                    list.Add(checklist);

                    // create ItemLinkRecords between the checklist and the phase
                    ItemLinkRecord itemLink = createChecklistLink(checklist, phase);
                    itemLinkList.Add(itemLink);
                }
            }
            return list;
        }

        /// <summary>
        /// Builds an unsaved checklist from three sources. Ids and access groups come from the
        /// template; team, person and phase name come from the phase; location, numbering and
        /// classification fields come from the owning Cx item. The Cx item is found through the
        /// phase's parent instance id, and the result is used without a null check.
        /// </summary>
        private IntelChecklistRecord createChecklistForPhase(IntelCxItemPhaseRecord phase, ChecklistTemplateRecord template)
        {
            logger.Info(MethodBase.GetCurrentMethod().Name);
            IntelChecklistRecord retVal = new IntelChecklistRecord();
            // A fresh Guid per checklist. The SPIID field below holds the same Guid as text.
            retVal.InstanceId = Guid.NewGuid();

            // get cx item
            Field.Builder parentInstanceId = phase.GetField(IntelCxItemPhaseRecord.FMD_PARENT_INSTANCE_ID);
            Guid parentInstanceIdGuid = m6pb_cs.Guid.Convert(parentInstanceId.ValueGuid);
            IntelCxItemRecord cxItem = Globals.ThisAddIn.CxManager.getCxItemWithCxItemGuid(parentInstanceIdGuid);
            Field.Builder cxItemNumberField = cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID);  // same is field "Cx Item Number" in Checklist

            // get checklist template
            Field.Builder templateNameField = template.GetField(ChecklistTemplateRecord.FMD_TEMPLATE_NAME);  // same is "Checklist Title" in Checklist template

            // set fields in Checklist

            retVal.SetField(IntelChecklistRecord.FMD_READ_ACCESS_GROUP, template.GetField(ChecklistTemplateRecord.FMD_READ_ACCESS_GROUP));
            // Access groups come from the template, so a checklist gets the template's read and
            // write groups, not the Cx item's.
            retVal.SetField(IntelChecklistRecord.FMD_WRITE_ACCESS_GROUP, template.GetField(ChecklistTemplateRecord.FMD_WRITE_ACCESS_GROUP));

            Field.Builder templateIdField = Field.CreateBuilder();
            // Stores the template record's InstanceId. CreateChecklistQuestionResponses later
            // reads this field back to find the template's questions.
            templateIdField.ValueGuid = m6pb_cs.Guid.Convert(template.InstanceId);
            retVal.SetField(IntelChecklistRecord.FMD_TEMPLATE_ID, templateIdField);


            Field.Builder spiidField = Field.CreateBuilder();
            spiidField.ValueString = retVal.InstanceId.ToString();
            retVal.SetField(IntelChecklistRecord.FMD_SPIID, spiidField);

            Field.Builder statusField = Field.CreateBuilder();
            // Every new checklist starts with status "open". The description below is the template
            // name.
            statusField.ValueString = "open";
            retVal.SetField(IntelChecklistRecord.FMD_STATUS, statusField);

            Field.Builder descriptionField = Field.CreateBuilder();
            descriptionField.ValueString = templateNameField.ValueString;
            retVal.SetField(IntelChecklistRecord.FMD_DESCRIPTION, descriptionField);

            Field.Builder createdByField = Field.CreateBuilder();
            // The creator is the logged-in network user's id, and the creation time is local
            // DateTime.Now.
            createdByField.ValueGuid = Globals.ThisAddIn.NetworkManager.User.UserId;
            retVal.SetField(IntelChecklistRecord.FMD_CREATED_BY, createdByField);

            Field.Builder createdAtField = Field.CreateBuilder();
            createdAtField.ValueTimestamp = m6pb_cs.DateTime.Convert(DateTime.Now);
            retVal.SetField(IntelChecklistRecord.FMD_CREATED_AT, createdAtField);

            // Team and person come from the phase, so checklists on different phases of one item
            // can have different owners.
            retVal.SetField(IntelChecklistRecord.FMD_RESPONSIBLE_TEAM, phase.GetField(IntelCxItemPhaseRecord.FMD_RESPONSIBLE_TEAM));
            retVal.SetField(IntelChecklistRecord.FMD_RESPONSIBLE_PERSON, phase.GetField( IntelCxItemPhaseRecord.FMD_RESPONSIBLE_PERSON));
            retVal.SetField(IntelChecklistRecord.FMD_CX_PHASE, phase.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME));
            retVal.SetField(IntelChecklistRecord.FMD_CX_ITEM_NUMBER, cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID));
            retVal.SetField(IntelChecklistRecord.FMD_WORKSPACE, cxItem.GetField(IntelCxItemRecord.FMD_WORKSPACE));
            retVal.SetField(IntelChecklistRecord.FMD_MAJOR_DISCIPLINE, cxItem.GetField(IntelCxItemRecord.FMD_MAJOR_DISCIPLINE));

            // UPN values are ints on the Cx item but are stored as decimal strings on the
            // checklist. For example, a sub UPN of 12 becomes "12".
            int coreUpn = cxItem.GetField(IntelCxItemRecord.FMD_CORE_UPN).ValueInt;
            Field.Builder coreUpnField = Field.CreateBuilder();
            coreUpnField.ValueString = coreUpn.ToString();
            retVal.SetField(IntelChecklistRecord.FMD_CORE_UPN, coreUpnField);

            int subUpn = cxItem.GetField(IntelCxItemRecord.FMD_SUB_UPN).ValueInt;
            Field.Builder subUpnField = Field.CreateBuilder();
            subUpnField.ValueString = subUpn.ToString();
            retVal.SetField(IntelChecklistRecord.FMD_SUB_UPN, subUpnField);

            // The remaining fields are copied unchanged from the Cx item.
            retVal.SetField(IntelChecklistRecord.FMD_DISCIPLINE, cxItem.GetField(IntelCxItemRecord.FMD_DISCIPLINE));
            retVal.SetField(IntelChecklistRecord.FMD_CX_ITEM_DESCRIPTION, cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_DESCRIPTION));
            retVal.SetField(IntelChecklistRecord.FMD_CAMPUS, cxItem.GetField(IntelCxItemRecord.FMD_CAMPUS));
            retVal.SetField(IntelChecklistRecord.FMD_BUILDING, cxItem.GetField(IntelCxItemRecord.FMD_BUILDING));
            retVal.SetField(IntelChecklistRecord.FMD_LEVEL, cxItem.GetField(IntelCxItemRecord.FMD_LEVEL));
            retVal.SetField(IntelChecklistRecord.FMD_ROOM, cxItem.GetField(IntelCxItemRecord.FMD_ROOM));
            retVal.SetField(IntelChecklistRecord.FMD_SPATIAL_HIERARCHY, cxItem.GetField(IntelCxItemRecord.FMD_SPATIAL_HIERARCHY));
            retVal.SetField(IntelChecklistRecord.FMD_SPATIAL_NODE_LOCATION, cxItem.GetField(IntelCxItemRecord.FMD_SPATIAL_NODE_LOCATION));
            retVal.SetField(IntelChecklistRecord.FMD_MILESTONE, cxItem.GetField(IntelCxItemRecord.FMD_MILESTONE));
            retVal.SetField(IntelChecklistRecord.FMD_PACKAGE, cxItem.GetField(IntelCxItemRecord.FMD_PACKAGE));
            retVal.SetField(IntelChecklistRecord.FMD_WBS, cxItem.GetField(IntelCxItemRecord.FMD_WBS));

            return retVal;
        }

        /// <summary>
        /// Side A is always the phase and side B the checklist. Each side is identified by its
        /// instance id plus a fixed type string. Only the record is built here; createChecklists
        /// stores it.
        /// </summary>
        private ItemLinkRecord createChecklistLink(IntelChecklistRecord checklist, IntelCxItemPhaseRecord phase)
        {
            logger.Info(MethodBase.GetCurrentMethod().Name);
            ItemLinkRecord retVal = new ItemLinkRecord();

            Field.Builder keyA = Field.CreateBuilder();
            keyA.ValueGuid = m6pb_cs.Guid.Convert(phase.InstanceId);
            retVal.SetField(ItemLinkRecord.FMD_KEY_A, keyA);

            Field.Builder keyAType = Field.CreateBuilder();
            keyAType.ValueString = "CxItemPhase";
            retVal.SetField(ItemLinkRecord.FMD_ITEM_TYPE_A, keyAType);

            Field.Builder keyB = Field.CreateBuilder();
            keyB.ValueGuid = m6pb_cs.Guid.Convert(checklist.InstanceId);
            retVal.SetField(ItemLinkRecord.FMD_KEY_B, keyB);

            Field.Builder keyBType = Field.CreateBuilder();
            keyBType.ValueString = "Checklist";
            retVal.SetField(ItemLinkRecord.FMD_ITEM_TYPE_B, keyBType);

            return retVal;
        }

        /**
         * For a given Checklist Record, create a coresponding list of ChecklistQuestionResponseRecords.  Match up
         * the checklist's ChecklistTemplateId with a checklist template's list of ChecklistQuestionRecords
         * via the ChecklistManager.ChecklistTemplateIdToQuestionListMap.
         * 
         */
        internal List<ChecklistQuestionResponseRecord> CreateChecklistQuestionResponses(IntelChecklistRecord checklist)
        {
            // An unknown template id and a template with no questions both return an empty list;
            // only the log line differs. The template id is read from the checklist's own template
            // id field, as set by createChecklistForPhase for automapped checklists.
            List<ChecklistQuestionResponseRecord> retVal = new List<ChecklistQuestionResponseRecord>();

            Field.Builder tidField = checklist.GetField(IntelChecklistRecord.FMD_TEMPLATE_ID);
            Guid tid = m6pb_cs.Guid.Convert(tidField.ValueGuid);

            logger.InfoFormat("CreateChecklistQuestionResponses(): template id: {0}", tid);
            if (Globals.ThisAddIn.CxManager.ChecklistTemplateIdToQuestionListMap.ContainsKey(tid))
            {
                List<ChecklistQuestionRecord> questionList = Globals.ThisAddIn.CxManager.ChecklistTemplateIdToQuestionListMap[tid];
                foreach (ChecklistQuestionRecord question in questionList)
                {
                    ChecklistQuestionResponseRecord response = new ChecklistQuestionResponseRecord();
                    // Each response gets a new instance id and copies the checklist's template and
                    // checklist id fields plus the question's id. No other fields are set here.
                    response.InstanceId = Guid.NewGuid();
                    response.SetField(ChecklistQuestionResponseRecord.FMD_TEMPLATE_ID, checklist.GetField(IntelChecklistRecord.FMD_TEMPLATE_ID));
                    response.SetField(ChecklistQuestionResponseRecord.FMD_CHECKLIST_ID, checklist.GetField(IntelChecklistRecord.FMD_CHECKLIST_ID));
                    response.SetField(ChecklistQuestionResponseRecord.FMD_QUESTION_ID, question.GetField(ChecklistQuestionRecord.FMD_QUESTION_ID));

                    retVal.Add(response);
                }
            }
            else
            {
                logger.InfoFormat("CreateChecklistQuestionResponses could not find template id in map: {0}", tid.ToString());
            }

            return retVal;
        }

        /// <summary>
        /// For one Cx item, returns the template/phase pairs that need a new checklist, and counts
        /// through the out parameter the matches skipped because the template is already linked. A
        /// phase matches a rule when four conditions all hold: its status is not "Complete"; the
        /// rule's phase is "*" or equals the phase name; the rule's UPN is -1 or equals the item's
        /// sub UPN; and the rule's equipment type is "*" or equals the item's equipment type.
        /// </summary>
        private List<Pair<ChecklistTemplateRecord, IntelCxItemPhaseRecord>> templatesToInstantiate(IntelCxItemRecord cxItem, List<ChecklistAutomapping> checklistAutomappingList ,out int existingChecklistCount)
        {
            logger.Info(MethodBase.GetCurrentMethod().Name);
            existingChecklistCount = 0;
            // Template ids of checklists already on this item's matched phases. The set is never
            // reset within the call, so it persists across rules and phases.
            HashSet<Guid> existingTemplateHash = new HashSet<Guid>();

            // Maps phase instance id to the ids of checklists already linked to that phase. Each
            // id is then read from ChecklistMap with the indexer, so it must be present there.
            Dictionary<Guid, List<Guid>> phaseIdMap = Globals.ThisAddIn.CxManager.ItemRecordIdToChecklistIdListMap;

            List<Pair<ChecklistTemplateRecord, IntelCxItemPhaseRecord>> list = new List<Pair<ChecklistTemplateRecord, IntelCxItemPhaseRecord>>();
            // Local to this call, so within one Cx item a template id is paired with at most one
            // phase.
            List<Guid> instantiatedTemplateIdList = new List<Guid>();

            // for each checklist automapping rule
            //      create a list of phase records that:
            //          fit the phase name or are *
            //          fit the Upn (optional and can be *)
            //          fit the cx item equipment type (optional)
            //      any hits will then be checked if an instantiated checklist of the same name is already in place
            //      (phase id -> instance of template #)
            //      if not, add to above list
            foreach (ChecklistAutomapping checklistAutomap in checklistAutomappingList)
            {
                // find matching phases for this Cx Item and checklist automapping rule
                List<IntelCxItemPhaseRecord> phaseList = Globals.ThisAddIn.CxManager.GetPhaseRecordsForCxItem(cxItem);
                // The phase list is fetched again for every rule. Phases are checked in the order
                // the Cx manager returns them.
                foreach (IntelCxItemPhaseRecord phase in phaseList)
                {
                    // A phase whose status is exactly "Complete" is skipped. Any other text,
                    // including a different letter case, stays eligible.
                    Field.Builder phaseNameField = phase.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME);
                    Field.Builder statusField = phase.GetField(IntelCxItemPhaseRecord.FMD_STATUS);

                    // completed phases are not assigned checklists
                    if (!statusField.ValueString.Equals("Complete"))
                    {
                        // match phase name
                        if (checklistAutomap.Phase.Equals("*") || checklistAutomap.Phase.Equals(phaseNameField.ValueString))
                        {
                            // match Upn
                            Field.Builder upnField = cxItem.GetField(IntelCxItemRecord.FMD_SUB_UPN);
                            // -1 is the wildcard that createChecklistAutomappingList stores for a
                            // "*" Sub UPN cell. The comparison always uses the item's sub UPN,
                            // never the core UPN.
                            if (checklistAutomap.UPN == -1 || checklistAutomap.UPN == upnField.ValueInt)
                            {
                                // match Cx Item Equipment Type
                                Field.Builder equipmentTypeField = cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_EQUIPMENT_TYPE);
                                // Equipment type and phase name comparisons are exact and
                                // case-sensitive.
                                if (checklistAutomap.EquipmentType.Equals("*") || checklistAutomap.EquipmentType.Equals(equipmentTypeField.ValueString))
                                {
                                    // MATCH!
                                    // Add the matching Checklist Template and Phase to the list, but be sure neither is null.

                                    ChecklistTemplateRecord template = null;
                                    // The lookup is by the rule's template name. An unknown name
                                    // throws, which aborts the caller's whole run rather than just
                                    // this rule.
                                    if (Globals.ThisAddIn.CxManager.ChecklistTemplateMap.ContainsKey(checklistAutomap.ChecklistTemplateName))
                                    {
                                        template = Globals.ThisAddIn.CxManager.ChecklistTemplateMap[checklistAutomap.ChecklistTemplateName];
                                    }
                                    else
                                    {
                                        // Error, no such template
                                        throw new ApplicationException("No checklist template found matching \"" + checklistAutomap.ChecklistTemplateName + "\"");
                                    }

                                    // check if checklist already in place, ie if any of the phase's checklists is instance of the checklist template.
                                    if (phaseIdMap.ContainsKey(phase.InstanceId))
                                    {
                                        List<Guid> phaseChecklistIdList = phaseIdMap[phase.InstanceId];
                                        // Template ids of all checklists on this phase go into the
                                        // set, not only those of the rule's template.
                                        foreach (Guid checklistId in phaseChecklistIdList)
                                        {
                                            IntelChecklistRecord checklist = Globals.ThisAddIn.CxManager.ChecklistMap[checklistId];
                                            Field.Builder checklistTemplateField = checklist.GetField(IntelChecklistRecord.FMD_TEMPLATE_ID);
                                            Guid checklistTemplateGuid = m6pb_cs.Guid.Convert(checklistTemplateField.ValueGuid);
                                            logger.InfoFormat("Checklist Automap: Found existing template {0} for phase {1} of item {2}", template.GetField(ChecklistTemplateRecord.FMD_TEMPLATE_NAME).ValueString,
                                                phase.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME).ValueString,
                                                cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString);
                                            existingTemplateHash.Add(checklistTemplateGuid);
                                        }
                                    }

                                    // Since more than one Cx Item selected might match a particular checklist rule, don't create
                                    // duplicate checklist associations in the instantiatedTemplateIdList
                                    Field.Builder templateIdField = template.GetField(ChecklistTemplateRecord.FMD_TEMPLATE_ID);
                                    Guid currTemplateId = m6pb_cs.Guid.Convert(templateIdField.ValueGuid);
                                    // Example: one rule with phase "*" maps template T, and the
                                    // item has phases Build and Test, neither Complete nor linked
                                    // to T. Build yields (T, Build); Test is then skipped because
                                    // T is already listed, adding nothing to either count. If
                                    // instead Build already had T, Build adds 1 to
                                    // existingChecklistCount, and Test adds another 1 because the
                                    // set still holds T.
                                    if (!instantiatedTemplateIdList.Contains(currTemplateId))
                                    {
                                        if (!existingTemplateHash.Contains(currTemplateId))
                                        {
                                            logger.InfoFormat("Checklist Automap: Adding template {0} to phase {1} of item {2}",
                                            template.GetField(ChecklistTemplateRecord.FMD_TEMPLATE_NAME).ValueString,
                                            phase.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME).ValueString,
                                            cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString);

                                            // Once recorded, later rules or phases of this item
                                            // that name the same template add nothing.
                                            list.Add(new Pair<ChecklistTemplateRecord, IntelCxItemPhaseRecord>(template, phase));
                                            instantiatedTemplateIdList.Add(currTemplateId);
                                        }
                                        else
                                        {
                                            existingChecklistCount++;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Reads the "Checklist Automapping" sheet of whichever workbook is active and makes one
        /// ChecklistAutomapping per data row. Columns are found by their header text in row 1, so
        /// their order does not matter and columns with other headers are ignored. Returns null
        /// after a message when the sheet is absent or any of the four required headers is missing.
        /// </summary>
        private List<ChecklistAutomapping> createChecklistAutomappingList()
        {
            try
            {
                logger.Info(MethodBase.GetCurrentMethod().Name);
                Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                Worksheet worksheet = workbook.Worksheets["Checklist Automapping"] as Worksheet;
                // The bounds come from ExcelUtil.GetActualUsedRange. The first row of that range
                // is taken as the header row.
                Range usedRange = ExcelUtil.GetActualUsedRange(worksheet);
                // Value2 of a multi-cell range is a 1-based object array, which is why both loops
                // start at 1. Empty cells come back as null.
                object[,] spreadsheetData = (object[,])usedRange.Value2;

                // Sized one larger than the column count so headersFound[col] matches the 1-based
                // column. Slot 0 stays null.
                string[] headersFound = new string[usedRange.Columns.Count + 1];
                if (spreadsheetData != null && spreadsheetData.GetLength(0) > 0)
                {
                    for (int col = 1; col <= usedRange.Columns.Count; col++)
                    {
                        string header = spreadsheetData[1, col].ToString();

                        // add to set of available column headers
                        headersFound[col] = header;
                    }
                }

                // Header names must match exactly, including case and spacing. Extra columns are
                // allowed.
                if (!headersFound.Contains("Phase") ||
                    !headersFound.Contains("Sub UPN") ||
                    !headersFound.Contains("Cx Item Equipment Type") ||
                    !headersFound.Contains("Checklist Template Name"))
                {
                    string msg = string.Format("The Checklist Automapping worksheet does not have correct headers.  Please ensure that the worksheet has \"{0}\", \"{1}\", \"{2}\", and \"{3}\" columns.\r\n\r\nAborting checklist automapping.",
                        "Phase", 
                        "Sub UPN", 
                        "Cx Item Equipment Type", 
                        "Checklist Template Name");
                    System.Windows.Forms.MessageBox.Show(msg, "Warning");
                    return null;
                }

                // find rows
                int firstRow = 2;  // row 1 is the header row
                List<ChecklistAutomapping> rowData = new List<ChecklistAutomapping>();
                // Every row from 2 to the used row count becomes a rule, blank rows included.
                // Properties whose cells are empty keep whatever defaults ChecklistAutomapping
                // gives them.
                for (int row = firstRow; row <= usedRange.Rows.Count; row++)
                {
                    ChecklistAutomapping aRow = new ChecklistAutomapping();
                    for (int col = 1; col < headersFound.Length; col++)
                    {
                        string header = headersFound[col];
                        object data = spreadsheetData[row, col];
                        if (data != null)
                        {
                            if ("Phase".Equals(header))
                            {
                                aRow.Phase = data.ToString();
                            }
                            else if ("Sub UPN".Equals(header))
                            {
                                // A "*" cell becomes -1, the wildcard that templatesToInstantiate
                                // tests for.
                                if ("*".Equals(data.ToString()))
                                {
                                    aRow.UPN = -1;
                                }
                                else
                                {
                                    try
                                    {
                                        // Numeric cells arrive from Value2 as double and are
                                        // converted to int. Text that is not a number raises
                                        // FormatException, which is rethrown as
                                        // ApplicationException naming the row. Example: "abc" in
                                        // row 4 gives: row: 4 column: "Sub UPN" value: abc cannot
                                        // be parsed into a UPN.
                                        aRow.UPN = Convert.ToInt32(data);
                                    }
                                    catch (FormatException)
                                    {
                                        throw new ApplicationException(String.Format("row: {0} column: \"{1}\" value: {2} cannot be parsed into a UPN", row, "Sub UPN", data));

                                    }
                                }
                            }
                            else if ("Cx Item Equipment Type".Equals(header))
                            {
                                aRow.EquipmentType = data.ToString();
                            }
                            else if ("Checklist Template Name".Equals(header))
                            {
                                aRow.ChecklistTemplateName = data.ToString();
                            }
                        }
                    }
                    // Each rule is logged as soon as it is parsed, before any template lookup, so
                    // rules with unknown template names still appear in the log.
                    logger.InfoFormat("Checklist automap: Adding ChecklistAutomapping: {0}", aRow.ToString());
                    rowData.Add(aRow);
                }
                return rowData;
            }
            catch (Exception e)
            {
                // A missing sheet is recognised by an exception message starting with "Invalid
                // index". Only that case becomes a message and a null result. Every other
                // exception, including the Sub UPN ApplicationException, goes back to the caller.
                if ( e.Message.StartsWith("Invalid index") )
                {
                    System.Windows.Forms.MessageBox.Show("Could not find \"Checklist Automapping\" worksheet.\r\nAborting checklist automapping.", "Error");
                }
                else
                {
                    throw e;
                }
            }
            return null;
        }

        /**
         * This is called by the XmlManager prior to saving the Cx data, it returns a list of
         * ItemLinkRecords that the ChecklistManager had to create when instantiating the checklist.
         */
        public List<ItemLinkRecord> CreatePhaseToChecklistLinks()
        {
            // Hands out the field itself, not a copy. It holds the links of the latest run on this
            // instance and is emptied when the next run clears it.
            return itemLinkList;
        }

        /**
         * Create a summary sheet of the form:
         * 
         * Summary sheet for checklist automap processed at {datetime}
         * 
         * "Cx Item ID"	"Phase"	    "Checklist Template Name"
         * FOO-1001	    Assembled	FOO Gizmo checklist
         * FOO-1002	    Assembled	FOO Gizmo checklist
         * FOO-1003	    Build	    FOO Telephone pole
         * FOO-1004	    Build	    FOO Coaxial Cable
         */
        private void createAutomapSummarySheet(Dictionary<String, Dictionary<String, List<String>>> changelog)
        {
            // Nothing is written when the changelog is empty. Screen updating and events are
            // switched off while the sheet is built and switched back on in the finally block,
            // even if writing fails.
            if (changelog.Count == 0)
            {
                return;
            }
            try
            {
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;
                Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                // Worksheets.Add inserts the new sheet into the active workbook, so each confirmed
                // run adds another sheet.
                Worksheet worksheet = workbook.Worksheets.Add() as Worksheet;
                DateTime dateTime = DateTime.Now;

                ExcelUtil.ApplyNameToWorksheet("Automap Summary", worksheet);

                // title goes in row 1
                int rowOrigin = 1;

                // Title: "Summary for checklist automap processed at ..."
                Range title = worksheet.get_Range(worksheet.Cells[rowOrigin, 1], worksheet.Cells[rowOrigin, 2]);
                // The title fills A1 with fixed text and B1 with the local run time, both in bold.
                title.Value2 = new String[] { "Summary for checklist automap processed at ", dateTime.ToString() };
                title.Font.Bold = true;

                // start col headers at Row 3
                rowOrigin += 2;

                // Column Headers
                String[] headers = new String[] { "Cx Item ID",
                                                  "Phase",
                                                  "Checklist Template Name" };
                // Headers go in row 3, leaving row 2 empty, and data starts in row 4.
                Range headerCells = worksheet.get_Range(worksheet.Cells[rowOrigin, 1], worksheet.Cells[rowOrigin, headers.Length]);
                headerCells.Value2 = headers;
                headerCells.Font.Bold = true;

                // start data after header (Row 4)
                rowOrigin++;

                // Data - create as list of lists of object
                List<List<Object>> data = new List<List<Object>>();
                // Rows are flattened in dictionary order: item, then phase, then template names in
                // the order they were linked. Example: one item with two phases holding 1 and 2
                // templates gives 3 rows, written to A4:C6.
                foreach (String cxItemId in changelog.Keys)
                {
                    foreach (String phaseName in changelog[cxItemId].Keys)
                    {
                        foreach (String checklistTemplateName in changelog[cxItemId][phaseName])
                        {
                            string[] row = new String[] { cxItemId, phaseName, checklistTemplateName };
                            List<Object> rowAsList = new List<Object>(row);
                            data.Add(rowAsList);
                        }
                    }
                }

                // convert to 2D array of objects
                object[,] sheetData = ExcelUtil.To2dArray(data);

                // find number of rows and columns
                int rowCount = sheetData.GetLength(0);
                // The target range is exactly rowCount by colCount starting at column A, so one
                // assignment writes the whole block.
                int colCount = sheetData.GetLength(1);

                // find cells in worksheet
                Range dataCells = worksheet.get_Range(worksheet.Cells[rowOrigin, 1], worksheet.Cells[rowOrigin + rowCount - 1, colCount]);

                // set the values
                dataCells.Value2 = sheetData;

                rowOrigin += data.Count;

                // autofit columns
                worksheet.UsedRange.Columns.AutoFit();
                // Autofit covers every used column, the title included. The sheet is then
                // activated so the user sees it.
                worksheet.Activate();
            }
            finally
            {
                // Both settings are set to true, not restored to the values they had before this
                // method ran.
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }
    }
}
