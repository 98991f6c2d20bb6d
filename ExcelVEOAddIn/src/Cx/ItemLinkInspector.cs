/*
 * Reads GUIDs from the cells the user has selected in the active Excel worksheet. It walks the
 * item links held by a CxManager outward from each GUID and writes what it finds to a new "Item
 * Link Summary" worksheet. Go drives the run: getSelectedGuids parses the selection, findLinks
 * starts one walk per GUID, and createItemLinkSummarySheet flattens the result into rows. The walk
 * alternates between two methods. findLinksToAndFromSourceItem matches link records on either key.
 * followParentChildRelationships expands Cx Items into phases, Issues into history records and
 * Checklists into question responses, and hands each child back to the link search. Everything
 * found collects in one ItemLinkInspectorResult, and each ItemLinkInfo parent chain records how
 * its item was reached.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Scaffold_CSharp;
using M6Geometry.ObjectProperties;
using log4net;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelVEOAddIn.Cx
{
    /// <summary>
    /// Keeps no state of its own besides the CxManager, and findLinks builds a fresh result on
    /// every Go.
    /// </summary>
    class ItemLinkInspector
    {
        /// <summary>
        /// We use the log4net library as a wrapper around a more traditional tracing utility.
        /// You can change log4net.config in bin/debug or bin/release to control which messages
        /// are displayed to the console via trace or to file via trace file.  To use, add a
        /// reference to log4net to your visual studio class (Project, Add Reference, Browse,
        /// bin/debug (or release) directory.
        /// 
        /// This technique permits us to display nested messages.  Each time we enter a method
        /// we insert a log message to identify debug path.  These messages are generally at
        /// level "DEBUG", and will be filtered out of a production application.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Source of the item link list, the Cx Items, the tracked issues and the
        /// checklist-to-response map. The code here only reads from it.
        /// </summary>
        private CxManager cxManager;

        /// <summary>
        /// Second-level keys of the result, also written verbatim into the summary's Link Direction
        /// column. LINKS_TO marks records where the source is KeyA, and also parent-to-child
        /// expansions. LINKS_FROM marks records where the source is KeyB.
        /// </summary>
        internal static readonly String LINKS_FROM = "Links From";
        internal static readonly String LINKS_TO = "Links To";


        public ItemLinkInspector(CxManager cxManager)
        {
            this.cxManager = cxManager;
        }


        /// <summary>
        /// Returns null when the selection gives no usable GUIDs, after an error has been logged or
        /// shown. Otherwise it returns the result, even one with no links, after the summary sheet
        /// is written.
        /// </summary>
        public ItemLinkInspectorResult Go()
        {
            logger.Info(MethodBase.GetCurrentMethod().Name);

            HashSet<Guid> selectedGuids = getSelectedGuids();
            if (selectedGuids == null)
            {
                return null;
            }

            ItemLinkInspectorResult r = findLinks(selectedGuids);
            if (r != null)
            {
                createItemLinkSummarySheet(r);
            }

            return r;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <returns>A list of Guids from the selected cells, or null if something prevents valid guids from being extracted from the selected cells</returns>
        private HashSet<Guid> getSelectedGuids()
        {
            // Every failure path returns null rather than a partial set. One bad cell therefore
            // cancels the whole run.
            Excel.Workbook _workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
            if (_workbook == null)
            {
                logger.Error("no active workbook");
                return null;
            }

            Excel.Worksheet _log = _workbook.ActiveSheet as Excel.Worksheet;
            if (_log == null)
            {
                logger.Error("no active worksheet");
                return null;
            }

            Excel.Range selectedRange = (Excel.Range)Globals.ThisAddIn.Application.Selection;


            // A set, so a GUID that appears in several selected cells is walked only once.
            HashSet<Guid> guidList = new HashSet<Guid>();

            Excel.Range actionRange = selectedRange;

            // With several areas or several rows, only visible cells are kept, so rows hidden by a
            // filter are skipped. Keeping only visible cells may split one area into several. A
            // single-row, single-area selection is used as is.
            if (actionRange.Areas.Count > 1 || actionRange.Rows.Count > 1)
            {
                actionRange = actionRange.Cells.SpecialCells(Excel.XlCellType.xlCellTypeVisible, System.Reflection.Missing.Value);
            }

            // Each area must be exactly one column wide, and one wider area rejects the whole
            // selection. Different areas may still lie in different columns.
            foreach (Excel.Range subrange in actionRange.Areas)
            {
                int columnNumber = subrange.Column;
                int numberOfColumns = subrange.Columns.Count;
                if (numberOfColumns != 1)
                {
                    System.Windows.Forms.MessageBox.Show("Please select cells in a single column.");
                    return null;
                }

                int rowCount = subrange.Rows.Count;
                // Value2 is null for one empty cell, an object[,] for a multi-cell area and a
                // scalar for a single cell. An area of several blank cells therefore gives an
                // array of nulls and passes without a message.
                object subvalue = subrange.Value2;
                if (subvalue == null)
                {
                    MessageBox.Show("Please select at least one cell containing a GUID");
                    return null;
                }
                else if (subvalue is Object[,])
                {
                    Object[,] valueArray = subvalue as Object[,];
                    if (valueArray != null)
                    {
                        if (valueArray.GetLength(0) > 0)
                        {
                            // The array Excel returns is 1-based, so rows run from 1 to rowCount.
                            // Blank cells are skipped, but any non-blank cell that fails to parse
                            // aborts the selection.
                            for (int index_row = 1; index_row <= rowCount; ++index_row)
                            {
                                Object materialNameObject = valueArray[index_row, 1];
                                if (materialNameObject != null)
                                {
                                    String materialName = materialNameObject.ToString();
                                    Guid guid = Guid.Empty;
                                    try
                                    {
                                        guid = new Guid(materialName);
                                    }
                                    catch (FormatException)
                                    {
                                        // The reported row is the position inside the area, not
                                        // the worksheet row. In area A5:A9, a bad value in A7 is
                                        // reported as row 3.
                                        MessageBox.Show(String.Format("Error converting cell from range {0} row {1} to Guid",
                                            subrange.get_Address().ToString(),
                                            index_row));
                                        return null;
                                    }

                                    guidList.Add(guid);
                                }
                            }
                        }
                    }
                }
                else
                {
                    Guid guid = Guid.Empty;
                    try
                    {
                        // Single-cell area. Guid(string) accepts formats such as 32 hex digits
                        // with or without hyphens or braces, and anything else raises
                        // FormatException.
                        guid = new Guid(subvalue.ToString());
                    }
                    catch (FormatException)
                    {
                        MessageBox.Show(String.Format("Error converting cell {0} to Guid",
                            subrange.get_Address().ToString()));
                        return null;
                    }

                    guidList.Add(guid);
                }
            }

            return guidList;
        }


        /// <summary>
        /// All roots share one result. Because ItemLinkInfo equality uses only ItemId, an item
        /// reached from two roots collects its links under a single key.
        /// </summary>
        private ItemLinkInspectorResult findLinks(HashSet<Guid> guidList)
        {
            ItemLinkInspectorResult result = new ItemLinkInspectorResult();

            foreach (Guid itemId in guidList)
            {
                // A root has an empty type and no link record id. Its type is filled in later by
                // the first link record or child lookup that recognizes it.
                ItemLinkInfo currentItemInfo = new ItemLinkInfo(Guid.Empty, itemId, String.Empty);

                String linkRelationship = "Direct";
                // Labels first-hop links "Direct" with no parent, so the items they reach start
                // their own relationship paths.
                findLinksToAndFromSourceItem(result, currentItemInfo, linkRelationship, null);

                // Runs after the link search, so a type set by a link record already limits which
                // kind of child lookup applies.
                followParentChildRelationships(result, currentItemInfo);
            }

            return result;
        }


        /// <summary>
        /// Scans the link list twice. Records with the source as KeyA become LINKS_TO entries
        /// pointing at KeyB, and records with it as KeyB become LINKS_FROM entries pointing at
        /// KeyA. Each linked item is then passed to followParentChildRelationships. The walk
        /// therefore continues into a linked item's children and their links, but not into the
        /// linked item's own direct links.
        /// </summary>
        private void findLinksToAndFromSourceItem(ItemLinkInspectorResult result, ItemLinkInfo sourceItem, String linkRelationship, ItemLinkInfo parentItem)
        {
            List<ItemLinkRecordWrapper> itemLinkList = getLinksMatchingKeyA(sourceItem.ItemId);
            foreach (ItemLinkRecordWrapper itemLink in itemLinkList)
            {
                // An untyped source takes its type from its own side of the first matching record,
                // and later records leave it unchanged.
                if (sourceItem.ItemType.Length == 0)
                {
                    sourceItem.ItemType = itemLink.LinkTypeA;
                }

                // The linked item keeps the record's instance id and the caller's label and
                // parent, so its path reads like the source's path.
                ItemLinkInfo item = new ItemLinkInfo(itemLink.InstanceId, itemLink.KeyB, itemLink.LinkTypeB, linkRelationship, parentItem);

                result.AddLink(sourceItem, LINKS_TO, item);

                followParentChildRelationships(result, item);
            }


            List<ItemLinkRecordWrapper> itemLinkInverseList = getLinksMatchingKeyB(sourceItem.ItemId);
            // For reverse matches the source is on side B, so its type comes from LinkTypeB and
            // the linked item from KeyA and LinkTypeA.
            foreach (ItemLinkRecordWrapper itemLink in itemLinkInverseList)
            {
                if (sourceItem.ItemType.Length == 0)
                {
                    sourceItem.ItemType = itemLink.LinkTypeB;
                }

                ItemLinkInfo item = new ItemLinkInfo(itemLink.InstanceId, itemLink.KeyA, itemLink.LinkTypeA, linkRelationship, parentItem);

                result.AddLink(sourceItem, LINKS_FROM, item);

                followParentChildRelationships(result, item);
            }
        }


        /// <summary>
        /// Three checks run in turn: Cx Item, then Issue, then Checklist. A typed item is looked up
        /// only as its own kind. An untyped item is tried against each kind, and the first match
        /// fixes its type, so the later checks no longer apply to it. A typed Cx Item or Issue that
        /// can't be found is logged, while an untyped miss is silent.
        /// </summary>
        private void followParentChildRelationships(ItemLinkInspectorResult result, ItemLinkInfo sourceItem)
        {
            // Look for Cx Item with matching instance id.
            // If found, add child links
            IntelCxItemRecord cxItem = null;
            if (sourceItem.ItemType.Equals(ItemLinkManager.ITEM_LINK_TYPE_CxItem))
            {
                cxItem = cxManager.getCxItemWithCxItemGuid(sourceItem.ItemId);
                if (cxItem == null)
                {
                    logger.ErrorFormat("Unable to find Cx Item with Id: {0}", sourceItem.ItemId);
                }
            }
            else if (sourceItem.ItemType.Length == 0)
            {
                cxItem = cxManager.getCxItemWithCxItemGuid(sourceItem.ItemId);
            }

            if (cxItem != null)     // Cx Item
            {
                if (sourceItem.ItemType.Length == 0)
                {
                    sourceItem.ItemType = ItemLinkManager.ITEM_LINK_TYPE_CxItem;
                }

                // Each phase becomes a LINKS_TO child of the Cx Item, and then the phase's own
                // links are searched. Those linked items get the Cx Item, not the phase, as their
                // parent. A phase named X yields the label 'from Cx Item via child phase "X"'.
                List<IntelCxItemPhaseRecord> cxPhaseRecords = cxManager.GetPhaseRecordsForCxItemWithoutQuery(cxItem);
                foreach (IntelCxItemPhaseRecord phaseRecord in cxPhaseRecords)
                {
                    String phaseName = phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME).ValueString;
                    // Guid.Empty as link record id, because the phase was reached through the
                    // parent record rather than through a link record.
                    ItemLinkInfo childPhase = new ItemLinkInfo(Guid.Empty, phaseRecord.InstanceId, ItemLinkManager.ITEM_LINK_TYPE_CxItemPhase,
                        String.Format("Cx Item -> Phase \"{0}\"", phaseName), sourceItem);

                    result.AddLink(sourceItem, LINKS_TO, childPhase);

                    String linkRelationship = String.Format("from Cx Item via child phase \"{0}\"", phaseName);
                    findLinksToAndFromSourceItem(result, childPhase, linkRelationship, sourceItem);
                }
            }

            // Look for Tracked Issue with matching instance id.
            // If found, add child links
            TrackedIssueRecord trackedIssue = null;
            if (sourceItem.ItemType.Equals(ItemLinkManager.ITEM_LINK_TYPE_Issue))
            {
                trackedIssue = cxManager.getTrackedIssueRecord(sourceItem.ItemId);
                if (trackedIssue == null)
                {
                    logger.ErrorFormat("Unable to find Issue with Id: {0}", sourceItem.ItemId);
                }
            }
            else if (sourceItem.ItemType.Length == 0)
            {
                trackedIssue = cxManager.getTrackedIssueRecord(sourceItem.ItemId);
            }

            if (trackedIssue != null)         // Tracked Issue
            {
                if (sourceItem.ItemType.Length == 0)
                {
                    sourceItem.ItemType = ItemLinkManager.ITEM_LINK_TYPE_Issue;
                }

                // Same pattern as phases: each history record is a child of the Issue, and the
                // history record's SPIID field text goes into the label of the links found from
                // it.
                List<TrackedIssueHistoryRecord> trackedIssueHistoryRecords = cxManager.GetIssueHistoryRecordsForIssueWithoutQuery(trackedIssue);
                foreach (TrackedIssueHistoryRecord historyRecord in trackedIssueHistoryRecords)
                {
                    ItemLinkInfo childHistory = new ItemLinkInfo(Guid.Empty, historyRecord.InstanceId, ItemLinkManager.ITEM_LINK_TYPE_IssueHistory,
                        "Issue -> Issue History", sourceItem);

                    result.AddLink(sourceItem, LINKS_TO, childHistory);

                    String spiid = historyRecord.GetField(TrackedIssueHistoryRecord.FMD_SPIID).ValueString;
                    String linkRelationship = String.Format("from Issue via child history \"{0}\"", spiid);
                    findLinksToAndFromSourceItem(result, childHistory, linkRelationship, sourceItem);
                }
            }

            // Look for Checklist
            if (sourceItem.ItemType.Equals(ItemLinkManager.ITEM_LINK_TYPE_Checklist) ||
                            sourceItem.ItemType.Length == 0)
            {
                Guid checklistId = sourceItem.ItemId;
                // A checklist is recognized only by its presence as a key in this map. No record
                // lookup happens, and an absent checklist is not logged.
                if (cxManager.ChecklistIdToChecklistQuestionResponseIdMap.ContainsKey(checklistId))
                {
                    if (sourceItem.ItemType.Length == 0)
                    {
                        sourceItem.ItemType = ItemLinkManager.ITEM_LINK_TYPE_Checklist;
                    }

                    // Process child question response records
                    List<Guid> questionResponseIds = cxManager.ChecklistIdToChecklistQuestionResponseIdMap[checklistId];
                    foreach (Guid questionResponseId in questionResponseIds)
                    {
                        ItemLinkInfo questionResponse = new ItemLinkInfo(Guid.Empty, questionResponseId, ItemLinkManager.ITEM_LINK_TYPE_ChecklistQuestionResponse,
                            "Checklist -> Question Response", sourceItem);

                        result.AddLink(sourceItem, LINKS_TO, questionResponse);

                        String linkRelationship = "from Checklist via question response";
                        findLinksToAndFromSourceItem(result, questionResponse, linkRelationship, sourceItem);
                    }
                }
            }
        }


        /// <summary>
        /// Perform a search and return all instances of ItemLinkRecord that have the specified instance id in the ItemKeyA field.
        /// </summary>
        /// <returns></returns>
        private List<ItemLinkRecordWrapper> getLinksMatchingKeyA(Guid key)
        {
            // Linear scan of the whole link list on every call, so each step of the walk costs one
            // pass over all link records per direction.
            List<ItemLinkRecordWrapper> matchingItemLinks = new List<ItemLinkRecordWrapper>();

            foreach (ItemLinkRecordWrapper itemLink in cxManager.ItemLinkWrapperList)
            {
                if (key.Equals(itemLink.KeyA))
                {
                    matchingItemLinks.Add(itemLink);
                }
            }

            return matchingItemLinks;
        }


        /// <summary>
        /// Perform a search and return all instances of ItemLinkRecord that have the specified instance id in the ItemKeyB field.
        /// </summary>
        /// <returns></returns>
        private List<ItemLinkRecordWrapper> getLinksMatchingKeyB(Guid key)
        {
            List<ItemLinkRecordWrapper> matchingItemLinks = new List<ItemLinkRecordWrapper>();

            foreach (ItemLinkRecordWrapper itemLink in cxManager.ItemLinkWrapperList)
            {
                if (key.Equals(itemLink.KeyB))
                {
                    matchingItemLinks.Add(itemLink);
                }
            }

            return matchingItemLinks;
        }


        /// <summary>
        /// Builds the sheet with a timestamp in row 1, labels in row 3 and one row per linked item
        /// from row 4. The data rows go in with a single Value2 assignment of a 2D array. Rows are
        /// grouped by source item, then direction, then linked item type. Exceptions are logged and
        /// not rethrown.
        /// </summary>
        private void createItemLinkSummarySheet(ItemLinkInspectorResult result)
        {
            try
            {
                logger.Info(MethodBase.GetCurrentMethod().Name);
                // Stops repaints and sheet event handlers while cells are written. The finally
                // block restores both even after an exception.
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;

                Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                Excel.Worksheet worksheet = workbook.Worksheets.Add() as Excel.Worksheet;

                // Add datetime
                DateTime started = DateTime.Now;
                ExcelUtil.ApplyNameToWorksheet("Item Link Summary", worksheet);

                int rowIndex = 1;
                Excel.Range range = worksheet.Range[worksheet.Cells[rowIndex, 1], worksheet.Cells[rowIndex, 2]];
                range.Value2 = new String[] { "Item Link Summary processed at ", started.ToString() };
                range.Font.Bold = true;

                // Leaves row 2 blank between the timestamp and the header.
                rowIndex += 2;
                String[] columnLabels = new String[] { "Item Type", "Item GUID", "Link Direction", "Item Type", "Linked Item Id", "Link Type", "Parent Item Type", "Parent Item GUID" };

                // Eight labels fill columns 1 to 8, A3:H3. "Item Type" appears twice: once for the
                // source item and once for the linked item.
                range = worksheet.Range[worksheet.Cells[rowIndex, 1], worksheet.Cells[rowIndex, 1 + columnLabels.Length - 1]];
                range.Value2 = columnLabels;
                range.Font.Bold = true;

                rowIndex++;

                List<ItemLinkInfo> sourceItemsList = result.SourceItems;

                List<List<Object>> excelValues = new List<List<Object>>();

                foreach (ItemLinkInfo item in sourceItemsList)
                {
                    foreach (String linkDirection in result.GetLinkDirections(item))
                    {
                        foreach (String linkedItemType in result.GetItemTypes(item, linkDirection))
                        {
                            foreach (ItemLinkInfo linkedItem in result.GetLinkedItems(item, linkDirection, linkedItemType))
                            {
                                List<Object> lineValues = new List<object>();

                                // Values must be added in the same order as columnLabels for each
                                // cell to land under its header.
                                lineValues.Add(item.ItemType);
                                lineValues.Add(item.ItemIdString);
                                lineValues.Add(linkDirection);
                                lineValues.Add(linkedItemType);
                                lineValues.Add(linkedItem.ItemIdString);
                                lineValues.Add(linkedItem.LinkRelationshipPath);
                                lineValues.Add(linkedItem.ParentItemType);
                                lineValues.Add(linkedItem.ParentItemIdString);

                                excelValues.Add(lineValues);
                            }
                        }
                    }
                }

                if (excelValues.Count > 0)
                {
                    Object[,] excelValues2d = ExcelUtil.To2dArray(excelValues);

                    int bottomRowIndex = rowIndex;

                    int numRows = excelValues2d.GetLength(0);
                    int numCols = excelValues2d.GetLength(1);
                    // With 5 linked items and rowIndex 4, the target is A4:H8: rows 4 to 4+5-1,
                    // and columns 1 to the array's 8 columns.
                    range = worksheet.Range[worksheet.Cells[bottomRowIndex, 1], worksheet.Cells[bottomRowIndex + numRows - 1, numCols]];
                    range.Value2 = excelValues2d;

                    rowIndex += excelValues.Count;
                }
                else
                {
                    // With no links, one message cell replaces the data block.
                    range = worksheet.Range[worksheet.Cells[rowIndex, 1], worksheet.Cells[rowIndex, 1]];
                    range.Value2 = "no links found";
                    rowIndex++;
                }

                rowIndex += 2;

                // Fits column widths to the written content and then shows the new sheet.
                worksheet.UsedRange.Columns.AutoFit();
                worksheet.Activate();
            }
            catch (Exception ex)
            {
                logger.Error("createItemLinkSummarySheet()", ex);
            }
            finally
            {
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }


        /// <summary>
        /// One node of the walk: the item's id and type, the link record it was reached through, a
        /// label for that hop and a parent pointer back toward a root. Equality and hash use only
        /// ItemId. When a node is used as a dictionary key, the first node added for an item stays
        /// as the key, along with its type and parent.
        /// </summary>
        public class ItemLinkInfo
        {
            public Guid ItemLinkRecordInstanceId { get; set; }
            public Guid ItemId { get; set; }
            /// <summary>
            /// An empty string means the type is still unknown. The walk fills it in and branches
            /// on it.
            /// </summary>
            public String ItemType { get; set; }
            public String LinkRelationship { get; set; }
            public ItemLinkInfo Parent { get; set; }

            public Guid ParentItemId
            {
                get
                {
                    if (Parent == null)
                        return Guid.Empty;
                    else
                        return Parent.ItemId;
                }
            }

            public String ParentItemType
            {
                get
                {
                    if (Parent == null)
                        return String.Empty;
                    else
                        return Parent.ItemType;
                }
            }

            /// <summary>
            /// Gathers the non-empty labels from this node up through each parent, reverses them to
            /// root-first order and joins them with " | ". Example: a Direct link item L is a Cx
            /// Item with phase X, and an item is linked from that phase with L as parent. Its path
            /// is "Direct | from Cx Item via child phase "X"".
            /// </summary>
            public String LinkRelationshipPath
            {
                get
                {
                    List<String> path = new List<String>();
                    for (ItemLinkInfo pi = this; pi != null; pi = pi.Parent)
                    {
                        if (pi.LinkRelationship != null && pi.LinkRelationship.Length > 0)
                        {
                            path.Add(pi.LinkRelationship);
                        }
                    }

                    path.Reverse();
                    return String.Join(" | ", path.ToArray());
                }
            }

            /// <summary>
            /// Gives an empty string for Guid.Empty, so rows for items without a real id show a
            /// blank cell. Other ids use the default hyphenated form.
            /// </summary>
            public String ItemIdString
            {
                get
                {
                    if (ItemId == null)
                        return "";

                    Guid id = Guid.Empty;
                    if (id.Equals(ItemId))
                    {
                        return "";
                    }

                    return ItemId.ToString();
                }
            }

            /// <summary>
            /// Empty when there is no parent, because ParentItemId then returns Guid.Empty.
            /// </summary>
            public String ParentItemIdString
            {
                get
                {
                    if (ParentItemId == null)
                        return "";

                    Guid id = Guid.Empty;
                    if (id.Equals(ParentItemId))
                    {
                        return "";
                    }

                    return ParentItemId.ToString();
                }
            }

            /// <summary>
            /// Root form: no relationship label and no parent.
            /// </summary>
            public ItemLinkInfo(Guid itemLinkRecordInstanceId, Guid itemId, String itemType)
                : this(itemLinkRecordInstanceId, itemId, itemType, "")
            {
            }


            public ItemLinkInfo(Guid itemLinkRecordInstanceId, Guid itemId, String itemType, String linkType) 
                : this(itemLinkRecordInstanceId, itemId, itemType, linkType, null)
            {
            }


            public ItemLinkInfo(Guid itemLinkRecordInstanceId, Guid id, String type, 
                String linkRelationship, ItemLinkInfo parentLinkInfo)
            {
                this.ItemLinkRecordInstanceId = itemLinkRecordInstanceId;
                this.ItemId = id;
                this.ItemType = type;
                this.LinkRelationship = linkRelationship;
                this.Parent = parentLinkInfo;
            }


            private ItemLinkInfo()
            {
            }


            /// <summary>
            /// Hashes on ItemId alone, to match Equals, so dictionary lookups find a node by item
            /// id whatever its type, label or parent.
            /// </summary>
            public override int GetHashCode()
            {
                return ItemId.GetHashCode();
            }


            public override bool Equals(object obj)
            {
                return Equals(obj as ItemLinkInfo);
            }


            public bool Equals(ItemLinkInfo obj)
            {
                if (obj == null)
                {
                    return false;
                }
                return (obj.ItemId == ItemId);
            }


            public override String ToString()
            {
                return String.Format("Item Link {0} {1} {2}", ItemType, ItemIdString, LinkRelationshipPath);
            }
        }


        /// <summary>
        /// Three-level map from source item to direction label to linked item type to a list of
        /// linked items. AddLink creates each level on first use. The lists keep every add, so one
        /// linked item reached twice appears twice under the same key.
        /// </summary>
        public class ItemLinkInspectorResult
        {
            public void AddLink(ItemLinkInfo sourceItem, String linkDirection, ItemLinkInfo linkedItem)
            {
                if (!map.ContainsKey(sourceItem))
                {
                    map[sourceItem] = new Dictionary<String, Dictionary<String, List<ItemLinkInfo>>>();
                }

                if (!map[sourceItem].ContainsKey(linkDirection))
                {
                    map[sourceItem][linkDirection] = new Dictionary<String, List<ItemLinkInfo>>();
                }

                // The linked item's type is read when it is added, so it picks the bucket at that
                // moment.
                if (!map[sourceItem][linkDirection].ContainsKey(linkedItem.ItemType))
                {
                    map[sourceItem][linkDirection][linkedItem.ItemType] = new List<ItemLinkInfo>();
                }

                map[sourceItem][linkDirection][linkedItem.ItemType].Add(linkedItem);
            }

            public List<ItemLinkInfo> SourceItems
            {
                get { return map.Keys.ToList(); }
            }

            /// <summary>
            /// These getters index without checks and throw KeyNotFoundException for keys never
            /// added. The summary asks only for keys taken from the map itself.
            /// </summary>
            public List<String> GetLinkDirections(ItemLinkInfo sourceItem)
            {
                return map[sourceItem].Keys.ToList();
            }

            public List<String> GetItemTypes(ItemLinkInfo sourceItem, String linkDirection)
            {
                return map[sourceItem][linkDirection].Keys.ToList();
            }

            /// <summary>
            /// Returns the list held inside the map, so changes to it also change the result.
            /// </summary>
            public List<ItemLinkInfo> GetLinkedItems(ItemLinkInfo sourceItem, String linkDirection, String itemType)
            {
                return map[sourceItem][linkDirection][itemType];
            }


            Dictionary<ItemLinkInfo, Dictionary<String, Dictionary<String, List<ItemLinkInfo>>>> map = 
                new Dictionary<ItemLinkInfo, Dictionary<String, Dictionary<String, List<ItemLinkInfo>>>>();

        }
    }
}
