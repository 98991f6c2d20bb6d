/*
 * Builds server-side deletions for the items an ItemLinkInspector reports and shows them in a
 * summary worksheet. Go walks each source item, first queuing the items it links to and then the
 * source item itself, through createProjectDiffToDelete. That method adds one row per record to a
 * DELETE record-table builder shared per record metadata id, and also queues the item link record
 * that connected the item, if there is one. Both dictionaries fill up across all those calls, and
 * only afterwards does Go turn each builder into a ProjectDiff for the ProjectDiffManager. Every
 * queued row also adds a tab-separated changelog line, which the summary sheet prints.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using log4net;
using M6Geometry.ObjectProperties;
using m6pb_cs;
using DateTime = System.DateTime;
using Microsoft.Office.Interop.Excel;
using Scaffold_CSharp;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;

namespace ExcelVEOAddIn.Cx
{
    /// <summary>
    /// Go never clears deletionDiffMap or tableNameMap, so their contents persist across calls on
    /// the same instance.
    /// </summary>
    class ItemDeleter
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private CxManager cxManager;

        /// <summary>
        /// Keyed by record metadata (table) id, so all rows for one table share one builder and
        /// become one ProjectDiff; for example, three comments queued here give one builder whose
        /// RowCount is 3.
        /// </summary>
        private Dictionary<Guid, ProjectDiff_RecordTable.Builder> deletionDiffMap = new Dictionary<Guid, ProjectDiff_RecordTable.Builder>();

        /// <summary>
        /// Filled in the same step as deletionDiffMap with the table's RecordTypeName, so any key
        /// found in one map can be looked up in the other.
        /// </summary>
        private Dictionary<Guid, String> tableNameMap = new Dictionary<Guid, String>();

        public ItemDeleter(CxManager cxManager)
        {
            this.cxManager = cxManager;
        }

        public void Go()
        {
            ItemLinkInspector inspector = new ItemLinkInspector(cxManager);
            ItemLinkInspector.ItemLinkInspectorResult result = inspector.Go();

            // Stops an item reachable from several source items, or from itself as a source, from
            // being queued twice. An id is added only after a successful queue, so an item that
            // failed can be tried again later.
            HashSet<Guid> processedIds = new HashSet<Guid>();

            // One entry per queued row, holding five tab-separated values each followed by a tab;
            // createItemDeletionSummarySheet splits them into columns.
            List<StringBuilder> changelog = new List<StringBuilder>();

            foreach (ItemLinkInspector.ItemLinkInfo sourceItem in result.SourceItems)
            {
                logger.InfoFormat("Examining items for deletion.  sourceItem: {0}", sourceItem);

                foreach (String linkDirection in result.GetLinkDirections(sourceItem))
                {
                    // Only the LINKS_TO direction is acted on; any other direction is logged and
                    // its items are skipped.
                    if (ItemLinkInspector.LINKS_TO.Equals(linkDirection))
                    {
                        foreach (String itemType in result.GetItemTypes(sourceItem, linkDirection))
                        {
                            foreach (ItemLinkInspector.ItemLinkInfo linkedItem in result.GetLinkedItems(sourceItem, linkDirection, itemType))
                            {

                                if (!processedIds.Contains(linkedItem.ItemId))
                                {
                                    bool createDiffSucceeded = createProjectDiffToDelete(linkedItem, changelog, sourceItem);

                                    if (createDiffSucceeded)
                                    {
                                        processedIds.Add(linkedItem.ItemId);
                                    }
                                    else
                                    {
                                        logger.ErrorFormat("Unknown error creating ProjectDiff_RecordTable for {0}", linkedItem);
                                    }
                                }
                                else
                                {
                                    logger.InfoFormat("Link already in list of items to delete: {0}", linkedItem);
                                }
                            }
                        }
                    }
                    else
                    {
                        logger.ErrorFormat("Unexpected Link Direction: {0}", linkDirection);
                    }

                }

                // The source item is queued after its linked items and passes itself as
                // sourceItem, so its changelog row repeats its own type and id in the source
                // columns. A failure here is logged only inside createProjectDiffToDelete.
                if (!processedIds.Contains(sourceItem.ItemId))
                {
                    bool createDiffSucceeded = createProjectDiffToDelete(sourceItem, changelog, sourceItem);

                    if (createDiffSucceeded)
                    {
                        processedIds.Add(sourceItem.ItemId);
                    }

                }
                else
                {
                    logger.InfoFormat("Source item link already in list of items to delete: {0}", sourceItem);
                }
            }

            // One ProjectDiff per table. For example, a table holding 3 rows gets the summary
            // "ItemDeleter Deleted 3 rows from " followed by that table's RecordTypeName.
            foreach(Guid key in deletionDiffMap.Keys)
            {
                ProjectDiff_RecordTable.Builder rtBuilder = deletionDiffMap[key];

                ProjectDiff.Builder diffBuilder = ProjectDiff.CreateBuilder();
                diffBuilder.ProjectDiffId = Guid.NewGuid().Convert();
                diffBuilder.ProjectDiffRecordTable = rtBuilder.Build();
                diffBuilder.SummaryText = String.Format("ItemDeleter Deleted {0} rows from {1}", rtBuilder.RowCount, tableNameMap[key]);
                diffBuilder.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.CX_DELETE_ITEM;

                // Go only adds the diffs to the manager; nothing in this class sends them.
                Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(diffBuilder.Build());
            }

            // Runs even when nothing was queued, in which case the sheet holds only the timestamp
            // row.
            createItemDeletionSummarySheet(changelog);

        }

        /// <summary>
        /// Chooses the table metadata and looks up the record by link.ItemType, then adds a row to
        /// that table's DELETE builder. Returns false at once for an unknown type, because
        /// recordMetadataId stays Empty. Returns true only when the item's own record was found and
        /// queued. Queuing the item link record happens whatever happens to the item and does not
        /// change the result.
        /// </summary>
        private bool createProjectDiffToDelete(ItemLinkInspector.ItemLinkInfo link, List<StringBuilder> changelog, ItemLinkInspector.ItemLinkInfo sourceItem)
        {
            bool created = false;

            RecordMetadata recordMetdata = null;
            Guid recordMetadataId = Guid.Empty;
            Record recordToDelete = null;

            // ItemType is compared by value with the ItemLinkManager constants. Each branch sets
            // all three locals; the last two branches read from cxManager maps and leave
            // recordToDelete null when the id is absent.
            if (link.ItemType.Equals(ItemLinkManager.ITEM_LINK_TYPE_CxItem))
            {
                recordMetadataId =  IntelCxItemRecord.RecordMetadataId;
                recordMetdata = IntelCxItemRecord.RecordMetadata;
                recordToDelete = cxManager.getCxItemWithCxItemGuid(link.ItemId);

            }else if (link.ItemType.Equals(ItemLinkManager.ITEM_LINK_TYPE_CxItemPhase))
            {
                recordMetadataId = IntelCxItemPhaseRecord.RecordMetadataId;
                recordMetdata = IntelCxItemPhaseRecord.RecordMetadata;
                recordToDelete = cxManager.getCxItemPhaseWithId(link.ItemId);

            }else if (link.ItemType.Equals(ItemLinkManager.ITEM_LINK_TYPE_Issue) )
            {
                recordMetadataId = TrackedIssueRecord.RecordMetadataId;
                recordMetdata = TrackedIssueRecord.RecordMetadata;
                recordToDelete = cxManager.getTrackedIssueRecord(link.ItemId);
            }
            else if (link.ItemType.Equals(ItemLinkManager.ITEM_LINK_TYPE_IssueHistory))
            {
                recordMetadataId = TrackedIssueHistoryRecord.RecordMetadataId;
                recordMetdata = TrackedIssueHistoryRecord.RecordMetadata;
                recordToDelete = cxManager.GetTrackedIssueHistoryRecord(link.ItemId);
            }
            else if (link.ItemType.Equals(ItemLinkManager.ITEM_LINK_TYPE_Checklist))
            {
                recordMetadataId = IntelChecklistRecord.RecordMetadataId;
                recordMetdata = IntelChecklistRecord.RecordMetadata;
                recordToDelete = cxManager.getChecklist(link.ItemId);
            }
            else if (link.ItemType.Equals(ItemLinkManager.ITEM_LINK_TYPE_ChecklistQuestionResponse))
            {
                recordMetadataId = ChecklistQuestionResponseRecord.RecordMetadataId;
                recordMetdata = ChecklistQuestionResponseRecord.RecordMetadata;
                if (cxManager.ChecklistQuestionResponseMap.ContainsKey(link.ItemId))
                {
                    recordToDelete = cxManager.ChecklistQuestionResponseMap[link.ItemId];
                }
            }
            else if (link.ItemType.Equals(ItemLinkManager.ITEM_LINK_TYPE_Comment))
            {
                recordMetadataId = CommentRecord.RecordMetadataId;
                recordMetdata = CommentRecord.RecordMetadata;
                if (cxManager.CommentMap.ContainsKey(link.ItemId))
                {
                    recordToDelete = cxManager.CommentMap[link.ItemId];
                }
            }
            else
            {
                logger.ErrorFormat("Unexpected link item type: {0}", link);
            }


            if (Guid.Empty.Equals(recordMetadataId))
            {
                logger.ErrorFormat("Error determining RMD Id for {0}", link);
                return false;
            }

            if (recordMetdata == null)
            {
                logger.ErrorFormat("Error determining RMD for {0}", link);
                return false;
            }

            // A missing record is only logged, so execution continues and the item link record can
            // still be queued while the method returns false.
            if (recordToDelete == null)
            {
                logger.ErrorFormat("Error locating record for {0}", link);
            }

            if (recordToDelete != null)
            {
                // The first row for a table creates its builder, marked DELETE and carrying the
                // table id and definition, and records the table name for later lookups.
                if (!deletionDiffMap.ContainsKey(recordMetadataId))
                {
                    ProjectDiff_RecordTable.Builder rtBuilder = ProjectDiff_RecordTable.CreateBuilder();
                    rtBuilder.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.DELETE;
                    rtBuilder.TableId = recordMetadataId.Convert();
                    rtBuilder.TableDefinition = recordMetdata;

                    deletionDiffMap[recordMetadataId] = rtBuilder;
                    tableNameMap[recordMetadataId] = recordMetdata.RecordTypeName;
                }

                ProjectDiff_RecordTable.Builder builder = deletionDiffMap[recordMetadataId];

                // The record is written into a fresh protobuf Record builder, which becomes the
                // row.
                m6pb_cs.Record.Builder rBuilder = m6pb_cs.Record.CreateBuilder();
                recordToDelete.ToRecord(rBuilder);

                builder.AddRow(rBuilder);

                logger.InfoFormat("    created diff for item: {0}", link);

                // The column order matches the summary header: table name, item GUID, link path,
                // source item type, source item GUID.
                StringBuilder sb = new StringBuilder();
                sb.Append(tableNameMap[recordMetadataId]).Append("\t");
                sb.Append(link.ItemIdString).Append("\t");
                sb.Append(link.LinkRelationshipPath).Append("\t");
                sb.Append(sourceItem.ItemType).Append("\t");
                sb.Append(sourceItem.ItemIdString).Append("\t");
                changelog.Add(sb);

                created = true;
            }

            // The link record is handled only when the link carries a non-empty
            // ItemLinkRecordInstanceId; a null wrapper from cxManager is skipped without logging.
            Guid ilrId = Guid.Empty;
            if (!ilrId.Equals(link.ItemLinkRecordInstanceId))
            {
                ItemLinkRecordWrapper linkWrapper = cxManager.GetItemLinkRecordWrapper(link.ItemType, link.ItemId, link.ItemLinkRecordInstanceId);
                if (linkWrapper != null)
                {
                    // The record is rebuilt from the wrapper rather than fetched, and it carries
                    // only the instance id and the four type and key fields.
                    ItemLinkRecord iLink = getItemLinkRecord(linkWrapper);
                    if (!deletionDiffMap.ContainsKey(ItemLinkRecord.RecordMetadataId))
                    {
                        ProjectDiff_RecordTable.Builder rtBuilder = ProjectDiff_RecordTable.CreateBuilder();
                        rtBuilder.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.DELETE;
                        rtBuilder.TableId = ItemLinkRecord.RecordMetadataId.Convert();
                        rtBuilder.TableDefinition = ItemLinkRecord.RecordMetadata;

                        deletionDiffMap[ItemLinkRecord.RecordMetadataId] = rtBuilder;
                        tableNameMap[ItemLinkRecord.RecordMetadataId] = ItemLinkRecord.RecordMetadata.RecordTypeName;
                    }

                    ProjectDiff_RecordTable.Builder builder = deletionDiffMap[ItemLinkRecord.RecordMetadataId];

                    m6pb_cs.Record.Builder rBuilder = m6pb_cs.Record.CreateBuilder();
                    iLink.ToRecord(rBuilder);

                    builder.AddRow(rBuilder);

                    logger.InfoFormat("    created diff to remove ItemLinkRecord for item: {0}", link);

                    // In this row the "Source Item" columns hold the linked item's type and id,
                    // and the link path column is left empty.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(tableNameMap[ItemLinkRecord.RecordMetadataId]).Append("\t");
                    sb.Append(linkWrapper.InstanceId).Append("\t");
                    sb.Append("").Append("\t");
                    sb.Append(link.ItemType).Append("\t");
                    sb.Append(link.ItemIdString).Append("\t");
                    changelog.Add(sb);

                }
            }

            return created;
        }

        //create an ItemLinkRecord from a wrapper
        private ItemLinkRecord getItemLinkRecord(ItemLinkRecordWrapper linkWrapper)
        {
            ItemLinkRecord rec = new ItemLinkRecord();

            rec.InstanceId = linkWrapper.InstanceId;

            Field.Builder builderA = Field.CreateBuilder();
            builderA.ValueString = linkWrapper.LinkTypeA;
            rec.SetField(ItemLinkRecord.FMD_ITEM_TYPE_A, builderA);

            Field.Builder builderB = Field.CreateBuilder();
            builderB.ValueString = linkWrapper.LinkTypeB;
            rec.SetField(ItemLinkRecord.FMD_ITEM_TYPE_B, builderB);

            Field.Builder builderKeyA = Field.CreateBuilder();
            builderKeyA.ValueGuid = linkWrapper.KeyA.Convert();
            rec.SetField(ItemLinkRecord.FMD_KEY_A, builderKeyA);


            Field.Builder builderKeyB = Field.CreateBuilder();
            builderKeyB.ValueGuid = linkWrapper.KeyB.Convert();
            rec.SetField(ItemLinkRecord.FMD_KEY_B, builderKeyB);

            return rec;
        }


        /// <summary>
        /// Adds a new sheet to the active workbook with a timestamp row, a blank row, a
        /// "Deletions:" label, a header row, and then all changelog rows written in one Value2
        /// assignment. Screen updating and events stay off while it writes, and the finally block
        /// turns them back on even if an Excel call throws.
        /// </summary>
        private void createItemDeletionSummarySheet(List<StringBuilder> changelog)
        {
            try
            {
                logger.Info(MethodInfo.GetCurrentMethod().Name);
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;

                Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                Worksheet visSheet = workbook.Worksheets.Add() as Worksheet;

                DateTime now = DateTime.Now;

                ExcelUtil.ApplyNameToWorksheet("Deletion Summary", visSheet);

                int nextRowIndex = 1;


                Range aRange;
                aRange = visSheet.Range[visSheet.Cells[nextRowIndex, 1], visSheet.Cells[nextRowIndex, 2]];
                aRange.Value2 = new string[] { "Deletion Summary processed at ", now.ToString() };
                aRange.Font.Bold = true;
                // The layout is: row 1 is the timestamp, row 2 is blank, row 3 is the label, row 4
                // is the header, and the data starts at row 5.
                nextRowIndex = nextRowIndex + 2;

                //Print Changelog
                if (changelog.Count > 0)
                {
                    aRange = visSheet.Range[visSheet.Cells[nextRowIndex, 1], visSheet.Cells[nextRowIndex, 1]];
                    aRange.Value2 = "Deletions:";
                    aRange.Font.Bold = true;
                    nextRowIndex++;

                    String[] headerRow = new String[]{"Table Name", "Item GUID", "Link Path", "Source Item Type", "Source Item GUID"};

                    // 1 + 5 - 1 gives column 5, so the header fills columns A to E.
                    aRange = visSheet.Range[visSheet.Cells[nextRowIndex, 1], visSheet.Cells[nextRowIndex, 1 + headerRow.Length-1]];
                    aRange.Value2 = headerRow;
                    aRange.Font.Bold = true;

                    nextRowIndex++;

                    List<List<object>> valsList = new List<List<object>>();
                    foreach( StringBuilder sb in changelog)
                    {
                        // Any CRLF inside a value becomes another column separator. The trailing
                        // tab on each line makes Split return an extra, empty last element.
                        string csvline = sb.ToString().Replace("\r\n", "\t");
                        String[] splitString = csvline.Split('\t');

                        List<object> rowValsList = new List<object>(splitString);
                        valsList.Add(rowValsList);
                    }

                    object[,] valsArray = ExcelUtil.To2dArray(valsList);
                    int startRow = nextRowIndex;
                    int numRows = valsArray.GetLength(0);
                    int endCol = valsArray.GetLength(1);
                    // The block size comes from valsArray itself. For example, 3 changelog rows
                    // starting at row 5 fill rows 5 to 7, across as many columns as To2dArray
                    // produced.
                    Range tempRange = visSheet.Range[visSheet.Cells[startRow, 1], visSheet.Cells[startRow + numRows - 1, endCol]];
                    tempRange.Value2 = valsArray;
                    nextRowIndex = nextRowIndex + valsList.Count;
                }

               
                //Adjust column widths
                visSheet.UsedRange.Columns.AutoFit();

                // Leaves the new summary sheet as the active sheet.
                visSheet.Activate();

            }
            finally
            {
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }

    }
}
