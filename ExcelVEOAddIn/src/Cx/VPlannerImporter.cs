/*
 * Reads a vPlanner export open as the active Excel sheet and turns its Commissioning rows into
 * project diffs that update Cx item phase records. Go checks the header row and finds the Text20,
 * Text2 and Text1 columns, then calls createOrUpdateForecastDates. That method walks each data
 * row, resolves the Cx item by GUID and its phase record by name, compares the mapped columns with
 * the record, and queues one diff per changed record with the ProjectDiffManager. Row problems are
 * collected as warnings and shown once at the end, followed by the count of changed forecast
 * dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using CxLibrary;
using M6Geometry.ObjectProperties;
using m6pb_cs;
using Record = M6Geometry.ObjectProperties.Record;
using Google.ProtocolBuffers;

namespace ExcelVEOAddIn.Cx
{
    class VPlannerImporter
    {
        private CxManager cxManager;

        /// <summary>
        /// Holds row problems found during the import (unparseable GUID, unknown Cx item,
        /// unexpected phase); Go shows them after all rows are processed.
        /// </summary>
        internal List<string> WarningStringList
        {
            get { return warningStringList; }
        }

        /// <summary>
        /// These are 1-based sheet column numbers for the vPlanner columns Text20 (category), Text2
        /// (Cx item GUID) and Text1 (phase name); -1 means the header was not found, and Go stops
        /// before importing in that case.
        /// </summary>
        private int colNumForVPlannerCxCategory = -1;
        private int colNumForCxItemGuid = -1;
        private int colNumForCxItemPhase = -1;

        private List<string> warningStringList = new List<string>();


        internal VPlannerImporter(CxManager cxManager)
        {
            this.cxManager = cxManager;
        }


        internal void Go()
        {
            Worksheet activeSheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            // Fewer than two used rows means there is no data below a header, so the sheet is
            // rejected.
            if (activeSheet.UsedRange.Rows.Count < 2)
            {
                MessageBox.Show("The active worksheet does not appear to be a vPlanner .csv export", "Error");
                return;
            }

            // Value2 of a multi-cell range is a 1-based [row, column] array of raw values, so
            // data[1, c] is the header row.
            object[,] data = (object[,])activeSheet.UsedRange.Value2;

            // The first three headers must read exactly GUID, ID and Name; comparing a string with
            // the cell object also fails for empty or non-text cells.
            if ((!"GUID".Equals(data[1, 1])) || (!"ID".Equals(data[1, 2])) || (!"Name".Equals(data[1, 3])))
            {
                MessageBox.Show("The active worksheet does not appear to be a vPlanner .csv export", "Error");
                return;
            }

            // The array is one slot larger so columnHeaders[i] lines up with the 1-based column
            // number; slot 0 stays null and is never read.
            string[] columnHeaders = new string[activeSheet.UsedRange.Columns.Count + 1];
            for (int i = 1; i <= activeSheet.UsedRange.Columns.Count; i++)
            {
                // An empty header cell gives an empty string.
                string columnHeader = Convert.ToString(data[1, i]);
                columnHeaders[i] = columnHeader;
                if ("Text2".Equals(columnHeader))
                {
                    colNumForCxItemGuid = i;
                }
                else if ("Text1".Equals(columnHeader))
                { 
                    colNumForCxItemPhase = i; 
                }
                else if ("Text20".Equals(columnHeader))
                {
                    colNumForVPlannerCxCategory = i;
                }
            }

            if (colNumForVPlannerCxCategory == -1)
            {
                MessageBox.Show("Failed to identify the column used by vPlanner to distinguis Cx tasks (Text20)", "Error");
                return;
            }

            if (colNumForCxItemGuid == -1)
            {
                MessageBox.Show("Failed to identify the column used by vPlanner to specify Cx Item GUID (Text2)", "Error");
                return;
            }

            if (colNumForCxItemPhase == -1)
            {
                MessageBox.Show("Failed to identify the column used by vPlanner to specify Cx phase (Text1)", "Error");
                return;
            }

            int updateCount = createOrUpdateForecastDates(data, columnHeaders, activeSheet);

            if (warningStringList.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                // At most twelve warnings are listed: once i passes 10 with more left, the rest
                // are summarised. With 20 warnings, indices 0 to 11 are printed and then "and 8
                // others" (20 - 11 - 1).
                for (int i = 0; i < warningStringList.Count; i++)
                {
                    sb.AppendLine(warningStringList[i]);
                    if (i > 10 && i < warningStringList.Count - 1)
                    {
                        sb.AppendLine("    and " + (warningStringList.Count - i - 1) + " others");
                        break;
                    }
                }
                MessageBox.Show(sb.ToString(), "Warning");
            }

            // The count covers only changed Finish_Date values, not ID changes.
            MessageBox.Show("Updated " + updateCount + " forecast dates.", "Info");
        }


        /// <summary>
        /// Returns how many phase records had their forecast date changed. Each Commissioning row
        /// is matched to a Cx item by GUID and to the first of that item's phase records whose name
        /// equals the Text1 cell. Mapped columns that differ are written into the record and into
        /// one ColumnUpdate, which is wrapped in a ProjectDiff and handed to the
        /// ProjectDiffManager.
        /// </summary>
        private int createOrUpdateForecastDates(object[,] data, string[] columnHeaders, Worksheet activeSheet)
        {
            int updateCount = 0;

            Dictionary<string, FieldMetadata> vPlannerColumnNameToCxItemPhase = createVPlannerColumnNameToCxItemPhaseMap();

            int startRowIndex = 2; // skip the header row
            // The loop visits every used row after the header; row numbers are 1-based to match
            // data.
            for (int rowIndex = startRowIndex; rowIndex <= activeSheet.UsedRange.Rows.Count; rowIndex++)
            {

                object categoryCellData = data[rowIndex, colNumForVPlannerCxCategory];
                // Only rows whose Text20 cell reads exactly Commissioning are imported; other rows
                // are skipped without a warning.
                if (categoryCellData == null || !"Commissioning".Equals(categoryCellData.ToString()))
                {
                    continue;
                }


                object taskId = data[rowIndex, colNumForCxItemGuid];
                // A null or unparseable cell leaves Guid.Empty, which the check below turns into a
                // warning.
                System.Guid cxItemGuid = System.Guid.Empty;
                try
                {
                    if (taskId != null)
                    {
                        cxItemGuid = new System.Guid(taskId.ToString());
                    }
                }
                catch (FormatException)
                {
                }

                if (System.Guid.Empty.Equals(cxItemGuid))
                {
                    WarningStringList.Add(string.Format("Could not parse Cx Item GUID: {0} at row {1}", taskId, rowIndex));
                    continue;
                }

                IntelCxItemRecord cxItem = cxManager.getCxItemWithCxItemGuid(cxItemGuid);
                if (cxItem == null)
                {
                    WarningStringList.Add(string.Format("Could not find Cx Item with GUID: {0} at row {1}", cxItemGuid, rowIndex));
                    continue;
                }

                object phaseCellData = data[rowIndex, colNumForCxItemPhase];
                // A row with no phase is skipped silently, while an unknown phase name is
                // reported.
                if (phaseCellData == null)
                {
                    continue;
                }

                string cxItemPhaseName = phaseCellData.ToString();
                if (!IntelCxConfig.PhaseNameList.Contains(cxItemPhaseName))
                {
                    WarningStringList.Add(string.Format("Unexpected phase: {0} at row {1}", cxItemPhaseName, rowIndex));
                    continue;
                }

                List<IntelCxItemPhaseRecord> cxItemPhaseRecordList = cxManager.GetPhaseRecordsForCxItem(cxItem);
                // Only the first phase record whose name matches is used: the loop breaks after it
                // whether or not anything changed.
                foreach (IntelCxItemPhaseRecord cxItemPhaseRecord in cxItemPhaseRecordList)
                {
                    Field.Builder nameField = cxItemPhaseRecord.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME);
                    if (!nameField.ValueString.Equals(cxItemPhaseName))
                    {
                        continue;
                    }

                    StringBuilder sb = new StringBuilder();
                    bool valueHasChanged = false;

                    // The update is keyed by the record's instance id, so the diff targets this
                    // single phase record.
                    ColumnUpdate.Builder update = ColumnUpdate.CreateBuilder();
                    Column.Builder pk = Column.CreateBuilder();
                    pk.Index = IntelCxItemPhaseRecord.FMD_INSTANCE_ID.Index;
                    pk.Field = cxItemPhaseRecord.GetField(IntelCxItemPhaseRecord.FMD_INSTANCE_ID).Build();
                    update.AddPrimaryKey(pk);


                    // The loop walks every sheet column but acts only on headers present in the
                    // map (ID and Finish_Date); an empty cell leaves the field as it is rather
                    // than clearing it.
                    for (int columnIndex = 1; columnIndex < columnHeaders.Length; columnIndex++)
                    {
                        string columnHeader = columnHeaders[columnIndex];

                        if (!vPlannerColumnNameToCxItemPhase.ContainsKey(columnHeader))
                        {
                            continue;
                        }


                        try
                        {
                            object cellData = data[rowIndex, columnIndex];
                            if (cellData != null)
                            {
                                FieldMetadata fieldMetadata = vPlannerColumnNameToCxItemPhase[columnHeader];
                                Field.Builder oldField = cxItemPhaseRecord.GetField(fieldMetadata);
                                // The raw cell value is converted into a field of the target
                                // metadata's type and compared with the current field, so an
                                // unchanged value produces no update.
                                Field.Builder newField = Record.CreateFieldFromExcelValue(cellData, fieldMetadata, null);

                                if (!Record.FieldValuesEqual(fieldMetadata, oldField, newField))
                                {
                                    valueHasChanged = true;
                                    // The in-memory record takes the new value at once, while the
                                    // update carries the new value and the undo carries the old
                                    // one under the same column index.
                                    cxItemPhaseRecord.SetField(fieldMetadata, newField);

                                    Column.Builder col = Column.CreateBuilder();
                                    col.Index = fieldMetadata.Index;
                                    col.Field = newField.Build();
                                    update.AddUpdate(col);

                                    Column.Builder col2 = Column.CreateBuilder();
                                    col2.Index = fieldMetadata.Index;
                                    col2.Field = oldField.Build();
                                    update.AddUndo(col2);

                                    Object oldValue = Record.GetFieldValueObject(oldField);
                                    string oldString = (oldValue != null ? oldValue.ToString() : "null");

                                    Object newValue = Record.GetFieldValueObject(newField);
                                    string newString = (newValue != null ? newValue.ToString().Trim() : "null");

                                    // Only forecast date changes count toward the returned total.
                                    if (Record.FieldMetadatasEqual(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST, fieldMetadata))
                                    {
                                        updateCount++;
                                    }
                                    // Each change adds one line to the diff's summary text.
                                    sb.AppendLine("Updated field '" + fieldMetadata.FieldName + "' from '" + oldString + "' to '" + newString + "'.");

                                }
                            }
                        }
                        catch (FormatException)
                        {
                            // If the cell cannot be converted, a field holding the text ???? is
                            // set on the Cx item under this column's metadata, and no update is
                            // added for the column.
                            Field.Builder errorField = Field.CreateBuilder();
                            errorField.SetValueString("????");
                            cxItem.SetField(vPlannerColumnNameToCxItemPhase[columnHeader], errorField);
                        }


                    }

                    // With no changed column there is nothing to send, so this record gets no
                    // diff.
                    if (!valueHasChanged)
                    {
                        break;
                    }
                    // At this point we have created an update for this record. Time to 
                    // create and actually invoke a project difference and write the data.

                    ProjectDiff_RecordTable.Builder changeTable = ProjectDiff_RecordTable.CreateBuilder();
                    // This is a TABLE_UPDATE diff against the phase record table, carrying the
                    // single ColumnUpdate built above.
                    changeTable.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.TABLE_UPDATE;

                    changeTable.TableId = m6pb_cs.Guid.Convert(IntelCxItemPhaseRecord.RecordMetadataId);
                    changeTable.TableDefinition = IntelCxItemPhaseRecord.RecordMetadata;

                    changeTable.AddColumnUpdate(update);


                    // Each diff gets a freshly generated GUID as its id, and the collected change
                    // lines become its summary text.
                    ProjectDiff.Builder changeBuilder = ProjectDiff.CreateBuilder()
                        .SetProjectDiffId(m6pb_cs.Guid.Convert(System.Guid.NewGuid()))
                        .SetProjectDiffRecordTable(changeTable.Build())
                        .SetSummaryText(sb.ToString())
                        .SetVeoCommandCallback(ProjectDiff.Types.VeoCommandCallback.CREATE_RECORD);

                    Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(changeBuilder.Build());
                    break;

                }


            }

            return updateCount;

        }


        /// <summary>
        /// Maps vPlanner header names to the phase record fields they feed; the row loop looks
        /// headers up in this map, so a new entry here makes another column importable.
        /// </summary>
        private static Dictionary<string, m6pb_cs.FieldMetadata> createVPlannerColumnNameToCxItemPhaseMap()
        {
            return new Dictionary<string, m6pb_cs.FieldMetadata>
            {
                { "ID", IntelCxItemPhaseRecord.FMD_EXT_ID_2 },
                { "Finish_Date", IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST },
    
            };
        }




    }
}
