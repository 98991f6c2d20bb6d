using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using CxLibrary;
using M6Geometry.ObjectProperties;
using m6pb_cs;
using Scaffold_CSharp;
using Record = M6Geometry.ObjectProperties.Record;
using DateTime = System.DateTime;

namespace ExcelVEOAddIn.Cx
{
    /// <summary>
    /// Reads an Intel upload file on the active sheet: one row per Cx item, with a header row of Cx
    /// item field display names (as in the Cx item table; "Cx Item Id" is required) and phase date
    /// columns named "&lt;phase&gt; Baseline Date", "&lt;phase&gt; Forecast Date" and "&lt;phase&gt;
    /// Actual Date". A row is matched to a loaded Cx item by its vPlanner id (the first external id)
    /// or else by its Cx item id; an unmatched row becomes a new Cx item with phases from its
    /// workspace's phase set. It only fills the lists; the caller turns them into diffs. Empty
    /// cells never clear an item field.
    /// </summary>
    class IntelUploadFileImporter
    {
        private static readonly string[] phaseDateSuffixes = { " Baseline Date", " Forecast Date", " Actual Date" };

        private CxManager cxManager;

        private List<IntelCxItemRecord> newCxItemList = new List<IntelCxItemRecord>();
        internal List<IntelCxItemRecord> NewCxItemList { get { return newCxItemList; } }

        private List<IntelCxItemPhaseRecord> newCxItemPhaseList = new List<IntelCxItemPhaseRecord>();
        internal List<IntelCxItemPhaseRecord> NewCxItemPhaseList { get { return newCxItemPhaseList; } }

        private List<RecordPair> updatedCxItemList = new List<RecordPair>();
        internal List<RecordPair> UpdatedCxItemList { get { return updatedCxItemList; } }

        private List<RecordPair> updatedCxItemPhaseList = new List<RecordPair>();
        internal List<RecordPair> UpdatedCxItemPhaseList { get { return updatedCxItemPhaseList; } }

        private List<RecordPair> updatedIssueList = new List<RecordPair>();
        internal List<RecordPair> UpdatedIssueList { get { return updatedIssueList; } }

        private List<RecordPair> updatedChecklistList = new List<RecordPair>();
        internal List<RecordPair> UpdatedChecklistList { get { return updatedChecklistList; } }

        private List<string> warningStringList = new List<string>();
        internal List<string> WarningStringList { get { return warningStringList; } }

        // 1-based column numbers of the upload file, found from the header row.
        private Dictionary<int, FieldMetadata> cxItemFieldColumns = new Dictionary<int, FieldMetadata>();
        private Dictionary<int, string> phaseDateColumns = new Dictionary<int, string>();
        private int colNumForCxItemId = -1;
        private int colNumForVPlannerId = -1;

        internal IntelUploadFileImporter(CxManager cxManager)
        {
            this.cxManager = cxManager;
        }


        /// <summary>
        /// Returns false, with a message, when the active sheet is not an upload file; otherwise
        /// true, with any problems in single rows listed in WarningStringList.
        /// </summary>
        internal bool Go()
        {
            Worksheet activeSheet = (Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
            if (activeSheet.UsedRange.Rows.Count < 2)
            {
                MessageBox.Show("The active worksheet does not appear to be an Intel upload file", "Error");
                return false;
            }
            object[,] data = (object[,])activeSheet.UsedRange.Value2;
            int rowCount = data.GetLength(0);
            int colCount = data.GetLength(1);

            string[] columnHeaders = new string[colCount];
            for (int i = 1; i <= colCount; i++)
            {
                columnHeaders[i - 1] = data[1, i] == null ? "" : data[1, i].ToString().Trim();
                mapColumn(i, columnHeaders[i - 1]);
            }
            if (colNumForCxItemId == -1)
            {
                MessageBox.Show("The active worksheet does not appear to be an Intel upload file: it has no \"" +
                    Record.GetDefaultFieldDisplayName(IntelCxItemRecord.RecordMetadataId, IntelCxItemRecord.FMD_CX_ITEM_ID) + "\" column", "Error");
                return false;
            }

            // The phases the file has dates for; items whose phase set has none of them are left alone.
            List<string> phasesWithDates = IntelCxConfig.PhaseNameList.Where(phase => phaseDateSuffixes.Any(suffix => columnHeaders.Contains(phase + suffix))).ToList();
            List<CxManager.FmdPair> issueFmdPairs = CxManager.getIssueFmdPairs();
            List<CxManager.FmdPair> checklistFmdPairs = CxManager.getChecklistFmdPairs();
            List<Dictionary<string, DateTime>> newCxItemPhaseDateMapList = new List<Dictionary<string, DateTime>>();
            HashSet<string> cxItemIdsInFile = new HashSet<string>();

            for (int row = 2; row <= rowCount; row++)
            {
                string cxItemId = cellText(data[row, colNumForCxItemId]);
                if (cxItemId.Length == 0)
                {
                    warningStringList.Add(string.Format("Row {0}\tNo Cx Item ID; row skipped", row));
                    continue;
                }
                if (!cxItemIdsInFile.Add(cxItemId))
                {
                    warningStringList.Add(string.Format("Row {0}\t{1}\tCx Item ID appears more than once in the file; row skipped", row, cxItemId));
                    continue;
                }

                IntelCxItemRecord cxItem = colNumForVPlannerId == -1 ? null : cxManager.getCxItemWithVPlannerId(cellText(data[row, colNumForVPlannerId]));
                if (cxItem == null)
                {
                    List<IntelCxItemRecord> cxItems = cxManager.getCxItemsWithCxItemId(cxItemId);
                    if (cxItems.Count > 1)
                    {
                        warningStringList.Add(string.Format("Row {0}\t{1}\t{2} Cx Items have this Cx Item ID; row skipped", row, cxItemId, cxItems.Count));
                        continue;
                    }
                    cxItem = cxItems.Count == 1 ? cxItems[0] : null;
                }

                Dictionary<string, DateTime> phaseDateMap = readPhaseDates(data, row, cxItemId);

                if (cxItem == null)
                {
                    IntelCxItemRecord newCxItem = new IntelCxItemRecord();
                    Field.Builder statusField = Field.CreateBuilder();
                    statusField.ValueString = IntelCxItemStatusHelper.STATUS_NotStarted;
                    newCxItem.SetField(IntelCxItemRecord.FMD_STATUS, statusField);
                    applyCxItemFields(newCxItem, data, row, cxItemId);
                    newCxItemList.Add(newCxItem);
                    newCxItemPhaseDateMapList.Add(phaseDateMap);
                    continue;
                }

                // The loaded record stays as the "before" half of the pairs; the changes go to a copy.
                m6pb_cs.Record.Builder builder = m6pb_cs.Record.CreateBuilder();
                cxItem.ToRecord(builder);
                IntelCxItemRecord updatedCxItem = Record.FromRecord(builder.Build()) as IntelCxItemRecord;
                bool cxItemUpdated = applyCxItemFields(updatedCxItem, data, row, cxItemId);

                string workspace = cxItem.GetField(IntelCxItemRecord.FMD_WORKSPACE).ValueString;
                if (phasesWithDates.Any(phase => cxManager.getPhaseOrdinal(workspace, phase) >= 0))
                {
                    bool lastPhaseForecastDateChanged;
                    List<RecordPair> phasePairList = cxManager.updatePhaseRecordsForCxItemIfNeeded(cxItem, phaseDateMap, columnHeaders, out lastPhaseForecastDateChanged);
                    updatedCxItemPhaseList.AddRange(phasePairList);
                    // The item's forecast date follows its last phase, whose pair comes last.
                    if (lastPhaseForecastDateChanged)
                    {
                        updatedCxItem.SetField(IntelCxItemRecord.FMD_SCHEDULED_DATE_FORECAST, phasePairList.Last().B.GetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST));
                        cxItemUpdated = true;
                    }
                }

                if (!cxItemUpdated)
                {
                    continue;
                }
                updatedCxItemList.Add(new RecordPair(cxItem, updatedCxItem));

                // Issues and checklists name their Cx item by its id before this import.
                string oldCxItemId = CxManager.getCxItemId(cxItem);
                foreach (TrackedIssueRecord issue in cxManager.GetIssuesForCxItemId(oldCxItemId))
                {
                    TrackedIssueRecord updatedIssue;
                    if (CxManager.compareCxItemMetadataVsIssueMetadata(updatedCxItem, issue, issueFmdPairs, out updatedIssue))
                    {
                        updatedIssueList.Add(new RecordPair(issue, updatedIssue));
                    }
                }
                foreach (IntelChecklistRecord checklist in cxManager.GetChecklistsForCxItemId(oldCxItemId))
                {
                    IntelChecklistRecord updatedChecklist;
                    if (CxManager.compareCxItemMetadataVsChecklistMetadata(updatedCxItem, checklist, checklistFmdPairs, out updatedChecklist))
                    {
                        updatedChecklistList.Add(new RecordPair(checklist, updatedChecklist));
                    }
                }
            }

            if (newCxItemList.Count > 0)
            {
                newCxItemPhaseList.AddRange(cxManager.createPhaseRecordsForCxItems(newCxItemList, null, null, newCxItemPhaseDateMapList));
            }
            return true;
        }


        /// <summary>
        /// A header naming a Cx item field (other than the instance id) maps its column to that
        /// field; a phase date header maps it as a phase date column. Others are ignored.
        /// </summary>
        private void mapColumn(int col, string header)
        {
            foreach (string suffix in phaseDateSuffixes)
            {
                if (header.EndsWith(suffix) && IntelCxConfig.PhaseNameList.Contains(header.Substring(0, header.Length - suffix.Length)))
                {
                    phaseDateColumns[col] = header;
                    return;
                }
            }
            foreach (FieldMetadata fmd in IntelCxItemRecord.RecordMetadata.FieldMetadataList)
            {
                if (Record.FieldMetadatasEqual(IntelCxItemRecord.FMD_INSTANCE_ID, fmd) ||
                    !header.Equals(Record.GetDefaultFieldDisplayName(IntelCxItemRecord.RecordMetadataId, fmd)))
                {
                    continue;
                }
                cxItemFieldColumns[col] = fmd;
                if (Record.FieldMetadatasEqual(IntelCxItemRecord.FMD_CX_ITEM_ID, fmd))
                {
                    colNumForCxItemId = col;
                }
                else if (Record.FieldMetadatasEqual(IntelCxItemRecord.FMD_EXT_ID_1, fmd))
                {
                    colNumForVPlannerId = col;
                }
                return;
            }
        }


        /// <summary>
        /// Sets every non-empty Cx item field cell of the row on the record and returns whether a
        /// value changed. A cell that does not fit its field is skipped with a warning.
        /// </summary>
        private bool applyCxItemFields(IntelCxItemRecord cxItem, object[,] data, int row, string cxItemId)
        {
            bool changed = false;
            foreach (KeyValuePair<int, FieldMetadata> column in cxItemFieldColumns)
            {
                object cellData = data[row, column.Key];
                if (cellText(cellData).Length == 0)
                {
                    continue;
                }
                try
                {
                    Field.Builder newField = Record.CreateFieldFromExcelValue(cellData, column.Value, null);
                    if (!Record.FieldValuesEqual(column.Value, cxItem.GetField(column.Value), newField))
                    {
                        cxItem.SetField(column.Value, newField);
                        changed = true;
                    }
                }
                catch (FormatException)
                {
                    warningStringList.Add(string.Format("Row {0}\t{1}\tCould not read {2}\t{3}", row, cxItemId, Record.GetDefaultFieldDisplayName(IntelCxItemRecord.RecordMetadataId, column.Value), cellData));
                }
            }
            return changed;
        }


        /// <summary>
        /// The row's phase dates keyed by column header. Empty cells are left out, which the phase
        /// updates take as a date to clear; a cell that is not a date is skipped with a warning.
        /// </summary>
        private Dictionary<string, DateTime> readPhaseDates(object[,] data, int row, string cxItemId)
        {
            Dictionary<string, DateTime> phaseDateMap = new Dictionary<string, DateTime>();
            foreach (KeyValuePair<int, string> column in phaseDateColumns)
            {
                object cellData = data[row, column.Key];
                if (cellText(cellData).Length == 0)
                {
                    continue;
                }
                try
                {
                    Field.Builder dateField = Record.CreateFieldFromExcelValue(cellData, IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE, null);
                    phaseDateMap[column.Value] = m6pb_cs.DateTime.Convert(dateField.ValueTimestamp);
                }
                catch (FormatException)
                {
                    warningStringList.Add(string.Format("Row {0}\t{1}\tCould not read {2}\t{3}", row, cxItemId, column.Value, cellData));
                }
            }
            return phaseDateMap;
        }


        private static string cellText(object cellData)
        {
            return cellData == null ? "" : cellData.ToString().Trim();
        }
    }
}
