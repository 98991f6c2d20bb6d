/*
 * Creates and updates the phase records of Cx items and records dependencies between Cx items.
 * Each batch of new records becomes one ADD record-table diff, which is handed to the add-in's
 * ProjectDiffManager, and the matching worksheet table can be created or refreshed as well. Phase
 * dates come either from a triple of milestone baseline dates plus offset rules, or from a map
 * keyed "<phase> Baseline Date", "<phase> Forecast Date" and "<phase> Actual Date". Dependencies
 * come from the user's Excel selection while bulkOperationMutex is held, and every return path
 * releases it and then runs the callback. The DataSource members answer predecessor, successor,
 * issue and checklist lookups from in-memory maps, and the dependency table query is started only
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Scaffold_CSharp;
using m6pb_cs;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using M6Geometry.ObjectProperties;
using M6Geometry.ObjectProperties.RecordDefinitions;
using CxLibrary;
using log4net;
using DateTime = System.DateTime;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;

namespace ExcelVEOAddIn.Cx
{
    partial class CxManager : CxLibrary.Reports.IntelPivotTableHelper.DataSource
    {
        /// <summary>
        /// Walks the phase names configured for the item's workspace, in their configured order.
        /// For each name it finds the item's first phase record with that name and applies the
        /// dates from phaseDateMap. It collects (existing, updated) pairs only for records whose
        /// dates actually changed. Phase names with no matching record, and workspaces missing from
        /// workspacePhaseMap, add nothing, so the result can be an empty list.
        /// </summary>
        internal List<RecordPair> updatePhaseRecordsForCxItemIfNeeded(IntelCxItemRecord cxItem, Dictionary<String, DateTime> phaseDateMap, String[] columnHeaders, out Boolean lastPhaseForecastDateChanged)
        {
            // The out flag is assigned before the early return, so callers always get a defined
            // value.
            lastPhaseForecastDateChanged = false;
            List<RecordPair> recordPairList = new List<RecordPair>();
            // With no workspace phase definitions at all, the user is prompted and an empty list
            // is returned at once.
            if (this.workspacePhaseMap.Count == 0)
            {
                MessageBox.Show("Please create the Cx Phase Set table first.");
                return recordPairList;
            }
            Field.Builder fb = cxItem.GetField(IntelCxItemRecord.FMD_WORKSPACE);

            String workspace = fb.ValueString;
            if (workspacePhaseMap.ContainsKey(workspace))
            {
                List<String> phaseNameList = workspacePhaseMap[workspace];
                // Phase names are matched against these records by exact, case-sensitive string
                // equality below.
                List<IntelCxItemPhaseRecord> phaseRecordList = this.GetPhaseRecordsForCxItemWithoutQuery(cxItem);

                for (int i = 0; i < phaseNameList.Count; i++)
                {
                    // The index i is kept so that the last configured phase can be recognised when
                    // forecast changes are checked.
                    String phaseName = phaseNameList.ElementAt(i);
                    foreach (IntelCxItemPhaseRecord r in phaseRecordList)
                    {
                        fb = r.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME);
                        if (phaseName.Equals(fb.ValueString))
                        {
                            // The dates are written to the record rebuilt from r's serialized
                            // form. The record r itself is then used as the "before" value in the
                            // comparison and in the pair.
                            m6pb_cs.Record.Builder rb = m6pb_cs.Record.CreateBuilder();
                            r.ToRecord(rb);
                            IntelCxItemPhaseRecord updatedRecord = Record.FromRecord(rb.Build()) as IntelCxItemPhaseRecord;
                            bool updated = updateDatesInPhaseRecordForCxItem(cxItem, updatedRecord, phaseDateMap, columnHeaders);
                            if (!updated)
                            {
                                // If no date changed, the search for this phase name stops and no
                                // pair is added, so an unchanged phase never reaches the diff.
                                break;
                            }
                            // The flag is only raised for the final entry of the phase list. For
                            // example, with phases [A, B, C], a forecast change on C sets it,
                            // while a forecast change on A, or a baseline change on C, does not.
                            FieldMetadata fmd = IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST;
                            //determine if the last phase forecast date has changed
                            if (i + 1 == phaseNameList.Count && !Record.FieldValuesEqual(fmd, r.GetField(fmd), updatedRecord.GetField(fmd)))
                            {
                                lastPhaseForecastDateChanged = true;
                            }

                            // The pair order is (before, after). Callers depend on this to tell
                            // the old values from the new ones.
                            recordPairList.Add(new RecordPair(r, updatedRecord));

                            // Only the first record carrying a given phase name is considered.
                            // Later duplicates are ignored.
                            break;
                        }
                    }
                }
            }


            return recordPairList;
        }

        /// <summary>
        /// Packs every given phase record into one ADD diff carrying the phase table's id and
        /// definition. The diff is submitted with a fresh id and the UPDATE_RECORDS callback. When
        /// createVeoTable is set, the same records are also pushed to the worksheet table and its
        /// sheet is activated. An empty list still submits a diff with zero rows and the summary
        /// "Created 0 phase records".
        /// </summary>
        internal void createProjectDiffsForPhaseRecords(List<IntelCxItemPhaseRecord> phaseRecordList, bool createVeoTable)
        {
            ProjectDiff_RecordTable.Builder builder = ProjectDiff_RecordTable.CreateBuilder();
            builder.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.ADD;
            builder.TableId = m6pb_cs.Guid.Convert(IntelCxItemPhaseRecord.RecordMetadataId);
            builder.TableDefinition = IntelCxItemPhaseRecord.RecordMetadata;

            foreach (IntelCxItemPhaseRecord r in phaseRecordList)
            {
                m6pb_cs.Record.Builder recordBuilder = m6pb_cs.Record.CreateBuilder();

                // Each record is serialized into a fresh builder and added as its own row, so row
                // order follows the list order.
                r.ToRecord(recordBuilder);

                builder.AddRow(recordBuilder);
            }

            ProjectDiff.Builder pdb1 = ProjectDiff.CreateBuilder();
            pdb1.ProjectDiffId = m6pb_cs.Guid.Convert(global::System.Guid.NewGuid());
            pdb1.ProjectDiffRecordTable = builder.Build();
            pdb1.SummaryText = "Created " + phaseRecordList.Count + " phase records";
            pdb1.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.UPDATE_RECORDS;
            Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(pdb1.Build());

            if (createVeoTable)
            {
                // The table counts as newly created when no worksheet table exists yet for the
                // phase table id. That flag is passed on to CreateOrUpdateVEOTableOptimized.
                bool newlyCreatedVeoTable = Globals.ThisAddIn.getVeoTable(IntelCxItemPhaseRecord.RecordMetadataId) == null;
                // The records are cast to the base Record type because the table method takes a
                // List<Record>.
                VEOTable vt = Globals.ThisAddIn.CreateOrUpdateVEOTableOptimized(IntelCxItemPhaseRecord.RecordMetadata, new System.Collections.Generic.List<Record>(phaseRecordList.Cast<Record>()), newlyCreatedVeoTable);
                vt.Worksheet.Activate();
            }
        }

        /// <summary>
        /// Builds a new phase record with status NotStarted, the given ordinal, a link to the Cx
        /// item's InstanceId, and creation info for the current user. The dates come from the
        /// milestone triple and offset rules when both of those are supplied, and otherwise from
        /// phaseDateMap. In the triple path only the baseline date is ever set; forecast and actual
        /// dates stay empty.
        /// </summary>
        private static IntelCxItemPhaseRecord createPhaseRecordForCxItem(IntelCxItemRecord cxItem, String phaseName, Int32 ordinal, List<PhaseDateOffset> dateOffsetList, MilestoneBaselineDateTriple baselineDateTriple, Dictionary<String, DateTime> phaseDateMap)
        {
            IntelCxItemPhaseRecord r = new IntelCxItemPhaseRecord();

            Field.Builder fb = Field.CreateBuilder();
            fb.ValueString = phaseName;
            r.SetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME, fb);

            fb = Field.CreateBuilder();
            fb.ValueString = IntelCxItemStatusHelper.STATUS_NotStarted;
            r.SetField(IntelCxItemPhaseRecord.FMD_STATUS, fb);
            // Both the triple and the offset list must be non-null. If either is missing, the map
            // path is used instead.
            if (baselineDateTriple != null && dateOffsetList != null)
            {
                processPhaseDateOffsets(cxItem, phaseName, dateOffsetList, baselineDateTriple, r);
            }
            else
            {
                // Map keys are the phase name plus a fixed suffix, so a phase named "Design" is
                // looked up as "Design Baseline Date". A missing key leaves the field unset.
                if (phaseDateMap.ContainsKey(phaseName + " Baseline Date")) {
                    DateTime date = phaseDateMap[phaseName + " Baseline Date"];
                    // DateTime.MinValue is treated as "no date", so the field is left unset rather
                    // than stored as that value.
                    if (!DateTime.MinValue.Equals(date))
                    {
                        fb = Field.CreateBuilder();
                        fb.ValueTimestamp = m6pb_cs.DateTime.Convert(date);
                        r.SetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE, fb);
                    }
                }
                if (phaseDateMap.ContainsKey(phaseName + " Forecast Date"))
                {
                    DateTime date = phaseDateMap[phaseName + " Forecast Date"];
                    if (!DateTime.MinValue.Equals(date))
                    {
                        fb = Field.CreateBuilder();
                        fb.ValueTimestamp = m6pb_cs.DateTime.Convert(date);
                        r.SetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST, fb);
                    }
                }
                // The actual date is stored in the FMD_DATE_COMPLETED field.
                if (phaseDateMap.ContainsKey(phaseName + " Actual Date"))
                {
                    DateTime date = phaseDateMap[phaseName + " Actual Date"];
                    if (!DateTime.MinValue.Equals(date))
                    {
                        fb = Field.CreateBuilder();
                        fb.ValueTimestamp = m6pb_cs.DateTime.Convert(date);
                        r.SetField(IntelCxItemPhaseRecord.FMD_DATE_COMPLETED, fb);
                    }
                }
            }

            fb = Field.CreateBuilder();
            fb.ValueInt = ordinal;
            r.SetField(IntelCxItemPhaseRecord.FMD_ORDINAL, fb);

            fb = Field.CreateBuilder();
            // The parent link uses the Cx item's InstanceId, which ties this phase record to its
            // item.
            fb.ValueGuid = m6pb_cs.Guid.Convert(cxItem.InstanceId);
            r.SetField(IntelCxItemPhaseRecord.FMD_PARENT_INSTANCE_ID, fb);

            // Creation info is stamped for the user currently known to the NetworkManager.
            Globals.ThisAddIn.RecordTableManager.SetCreationInfoForCurrentUser(Globals.ThisAddIn.NetworkManager.User, r);

            return r;
        }

        /// <summary>
        /// Applies each of the baseline, forecast and actual dates in turn. If the map has the key
        /// with a real date, the field is overwritten and counted as changed only when the value
        /// differs. If the map lacks the key but columnHeaders contains that column name, an
        /// existing timestamp is cleared. If both are absent, the field is left untouched. A key
        /// present with DateTime.MinValue neither sets nor clears the field. The method returns
        /// whether anything changed.
        /// </summary>
        private static bool updateDatesInPhaseRecordForCxItem(IntelCxItemRecord cxItem, IntelCxItemPhaseRecord phaseRecord, Dictionary<String, DateTime> phaseDateMap, String[] columnHeaders)
        {
            Boolean updated = false;
            String phaseName = phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME).ValueString;
            if (phaseDateMap.ContainsKey(phaseName + " Baseline Date"))
            {
                DateTime date = phaseDateMap[phaseName + " Baseline Date"];
                if (!DateTime.MinValue.Equals(date))
                {
                    // The old field is read before SetField replaces it, so FieldValuesEqual
                    // compares the prior value with the new one. Writing the same date again
                    // leaves updated false.
                    Field.Builder fb_old = phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE);
                    Field.Builder fb = Field.CreateBuilder();
                    fb.ValueTimestamp = m6pb_cs.DateTime.Convert(date);
                    phaseRecord.SetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE, fb);
                    if (!Record.FieldValuesEqual(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE, fb_old, fb))
                    {
                        updated = true;
                    }
                }
            }
            else if (columnHeaders.Contains(phaseName + " Baseline Date"))
            {
                //clear out existing dates
                Field.Builder fb_old = phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE);
                // The column exists but the map has no entry for this phase. Only a field that
                // currently holds a timestamp is cleared, so an already-empty field does not count
                // as an update.
                if (fb_old.HasValueTimestamp)
                {
                    Field.Builder fb = Field.CreateBuilder();
                    // An empty field builder replaces the stored date, which leaves the field
                    // without a timestamp.
                    phaseRecord.SetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE, fb);
                    updated = true;
                }
            }
            // The forecast date follows the same set, compare and clear rules as the baseline date
            // above.
            if (phaseDateMap.ContainsKey(phaseName + " Forecast Date"))
            {
                DateTime date = phaseDateMap[phaseName + " Forecast Date"];
                if (!DateTime.MinValue.Equals(date))
                {
                    Field.Builder fb_old = phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST);
                    Field.Builder fb = Field.CreateBuilder();
                    fb.ValueTimestamp = m6pb_cs.DateTime.Convert(date);
                    phaseRecord.SetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST, fb);
                    if (!Record.FieldValuesEqual(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST, fb_old, fb))
                    {
                        updated = true;
                    }
                }
            }
            else if(columnHeaders.Contains(phaseName + " Forecast Date"))
            {
                //clear out existing dates
                Field.Builder fb_old = phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST);
                if (fb_old.HasValueTimestamp)
                {
                    Field.Builder fb = Field.CreateBuilder();
                    phaseRecord.SetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST, fb);
                    updated = true;
                }
            }

            // The actual date maps to FMD_DATE_COMPLETED and uses the same rules.
            if (phaseDateMap.ContainsKey(phaseName + " Actual Date"))
            {
                DateTime date = phaseDateMap[phaseName + " Actual Date"];
                if (!DateTime.MinValue.Equals(date))
                {
                    Field.Builder fb_old = phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_DATE_COMPLETED);
                    Field.Builder fb = Field.CreateBuilder();
                    fb.ValueTimestamp = m6pb_cs.DateTime.Convert(date);
                    phaseRecord.SetField(IntelCxItemPhaseRecord.FMD_DATE_COMPLETED, fb);
                    if (!Record.FieldValuesEqual(IntelCxItemPhaseRecord.FMD_DATE_COMPLETED, fb_old, fb))
                    {
                        updated = true;
                    }
                }
            }
            else if (columnHeaders.Contains(phaseName + " Actual Date"))
            {
                //clear out existing dates
                Field.Builder fb_old = phaseRecord.GetField(IntelCxItemPhaseRecord.FMD_DATE_COMPLETED);
                if (fb_old.HasValueTimestamp)
                {
                    Field.Builder fb = Field.CreateBuilder();
                    phaseRecord.SetField(IntelCxItemPhaseRecord.FMD_DATE_COMPLETED, fb);
                    updated = true;
                }
            }

            // Creation info is restamped only when at least one date really changed, so untouched
            // records keep their existing stamp.
            if (updated)
            {
                Globals.ThisAddIn.RecordTableManager.SetCreationInfoForCurrentUser(Globals.ThisAddIn.NetworkManager.User, phaseRecord);
            }
            return updated;
        }

        /// <summary>
        /// Sets only the baseline date. The three milestone phases, matched by exact name, take it
        /// directly from the triple. Any other phase uses the best offset rule from
        /// findPhaseDateOffset, applied to the milestone date that the rule names. If there is no
        /// rule, or the source date is DateTime.MinValue, the baseline is left unset.
        /// </summary>
        private static void processPhaseDateOffsets(IntelCxItemRecord cxItem, String phaseName, List<PhaseDateOffset> dateOffsetList, MilestoneBaselineDateTriple baselineDateTriple, IntelCxItemPhaseRecord r)
        {

            // One builder is shared by all branches, and at most one branch sets a field, so it is
            // never reused for two fields.
            Field.Builder fb = Field.CreateBuilder();
            if (MilestoneBaselineDateTriple.Phase1.Equals(phaseName))
            {
                if (!DateTime.MinValue.Equals(baselineDateTriple.BaselineDate1))
                {
                    fb.ValueTimestamp = m6pb_cs.DateTime.Convert(baselineDateTriple.BaselineDate1);
                    r.SetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE, fb);
                }
            }
            else if (MilestoneBaselineDateTriple.Phase2.Equals(phaseName))
            {
                if (!DateTime.MinValue.Equals(baselineDateTriple.BaselineDate2))
                {
                    fb.ValueTimestamp = m6pb_cs.DateTime.Convert(baselineDateTriple.BaselineDate2);
                    r.SetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE, fb);
                }
            }
            else if (MilestoneBaselineDateTriple.Phase3.Equals(phaseName))
            {
                if (!DateTime.MinValue.Equals(baselineDateTriple.BaselineDate3))
                {
                    fb.ValueTimestamp = m6pb_cs.DateTime.Convert(baselineDateTriple.BaselineDate3);
                    r.SetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE, fb);
                }
            }
            else
            {
                // A null result means no rule fits this workspace and phase, and the phase gets no
                // baseline.
                PhaseDateOffset offset = findPhaseDateOffset(cxItem, phaseName, dateOffsetList);
                if (offset != null)
                {
                    DateTime offsetDate = getOffsetDate(baselineDateTriple, offset);
                    if (!offsetDate.Equals(DateTime.MinValue))
                    {
                        fb.ValueTimestamp = m6pb_cs.DateTime.Convert(offsetDate);
                        r.SetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE, fb);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the milestone date named by offset.FromPhase, using case-sensitive equality, and
        /// shifts it by offset.Offset days. For example, FromPhase equal to Phase2 with Offset -14
        /// gives BaselineDate2 minus 14 days. An unknown FromPhase, or a milestone without a date,
        /// returns DateTime.MinValue, which callers read as "no date".
        /// </summary>
        private static DateTime getOffsetDate(MilestoneBaselineDateTriple baselineDateTriple, PhaseDateOffset offset)
        {
            DateTime fromPhaseDate = DateTime.MinValue;
            if (offset.FromPhase.Equals(MilestoneBaselineDateTriple.Phase1))
            {
                fromPhaseDate = baselineDateTriple.BaselineDate1;
            }
            else if (offset.FromPhase.Equals(MilestoneBaselineDateTriple.Phase2))
            {
                fromPhaseDate = baselineDateTriple.BaselineDate2;
            }
            else if (offset.FromPhase.Equals(MilestoneBaselineDateTriple.Phase3))
            {
                fromPhaseDate = baselineDateTriple.BaselineDate3;
            }

            // The shift is skipped when there is no source date, so MinValue is never shifted and
            // the "no date" marker survives.
            if (!DateTime.MinValue.Equals(fromPhaseDate))
            {
                DateTime result = fromPhaseDate.AddDays(offset.Offset);
                return result;
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Picks the most specific offset rule for this item and phase. Workspace and phase must
        /// match, ignoring case under the current culture. A rule with UPN 0 is the weakest match.
        /// A rule with a matching UPN and an empty NewReusedFuture is stronger. A rule with a
        /// matching UPN and a matching NewReusedFuture returns at once. This relies on MatchLevel
        /// ordering None below Phase below UPN. Returns null when nothing fits.
        /// </summary>
        private static PhaseDateOffset findPhaseDateOffset(IntelCxItemRecord cxItem, String phase, List<PhaseDateOffset> dateOffsetList)
        {
            Field.Builder fb = cxItem.GetField(IntelCxItemRecord.FMD_WORKSPACE);
            String workspace = fb.ValueString;
            fb = cxItem.GetField(IntelCxItemRecord.FMD_SUB_UPN);
            Int32 upn = fb.ValueInt;
            fb = cxItem.GetField(IntelCxItemRecord.FMD_NEW_REUSED_FUTURE);
            String newReusedFuture = fb.ValueString;
            PhaseDateOffset exactMatch = null;
            MatchLevel bestMatch = MatchLevel.None;
            foreach (PhaseDateOffset r in dateOffsetList)
            {
                // Rules for other workspaces or phases are skipped entirely.
                if (r.Workspace.Equals(workspace, StringComparison.CurrentCultureIgnoreCase) && r.Phase.Equals(phase, StringComparison.CurrentCultureIgnoreCase))
                {
                    // UPN 0 acts as a wildcard rule. The strict "less than" comparison keeps the
                    // first such rule in the list over later ones.
                    if (r.UPN == 0)
                    {
                        if (bestMatch < MatchLevel.Phase)
                        {
                            exactMatch = r;
                            bestMatch = MatchLevel.Phase;
                        }
                    }
                    else if (r.UPN == upn)
                    {
                        // A rule whose NewReusedFuture is empty applies to any value of that item
                        // field, as long as the UPN matches.
                        if (r.NewReusedFuture.Equals(""))
                        {
                            if (bestMatch < MatchLevel.UPN)
                            {
                                exactMatch = r;
                                bestMatch = MatchLevel.UPN;
                            }
                        }
                        else if(r.NewReusedFuture.Equals(newReusedFuture, StringComparison.CurrentCultureIgnoreCase))
                        {
                            // This is the most specific match possible, so the search stops here.
                            // For example, rules (UPN 0), (UPN 5, ""), (UPN 5, "New") with an item
                            // of UPN 5 and value "new" end at the third rule, ignoring case. A
                            // rule whose UPN matches but whose NewReusedFuture differs is ignored.
                            return r;
                        }
                    }
                }
            }

            return exactMatch;
        }

        /// <summary>
        /// Turns the selected cells of the Cx Item ID column into dependency records. The first
        /// resolved row is the target and every later row is one of its predecessors. The user
        /// confirms the list first. New pairs are added to taskDependencyMap, submitted as one ADD
        /// diff, and shown in the dependency worksheet table. Every return path calls lockRelease
        /// exactly once.
        /// </summary>
        internal void SetCxItemDependencies(Action callback)
        {
            // This blocks until the mutex is free. A Mutex must be released by the thread that
            // owns it, and every lockRelease call below runs synchronously on this thread.
            bulkOperationMutex.WaitOne();

            // The mutex is released before the callback runs, so the callback executes without
            // holding the lock.
            Action lockRelease = () =>
            {
                bulkOperationMutex.ReleaseMutex();
                callback();
            };

            VEOTable cxItemTable = Globals.ThisAddIn.getVeoTable(IntelCxItemRecord.RecordMetadataId);/*selected rows must be from actualcxitem table*/
            if (cxItemTable == null)
            {
                MessageBox.Show("Please query the Cx Item table first.");
                lockRelease();
                return;
            }

            // The active sheet is compared with the Cx item table's sheet, so that the selection
            // really belongs to that table.
            Excel.Worksheet excelWs = (Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;

            //need to confirm that the user has made a selection in the cxItemTable
            if (!cxItemTable.Worksheet.Equals(excelWs))
            {
                MessageBox.Show("Please select rows from the Cx Item table.");
                lockRelease();
                return;
            }



            // Selection is cast to a Range. Each of its Areas is one contiguous block, such as the
            // separate blocks of a Ctrl-click multi-selection.
            Excel.Range selection = (Excel.Range)Globals.ThisAddIn.Application.Selection;
            IntelCxItemRecord target = null;
            List<IntelCxItemRecord> pred = new List<IntelCxItemRecord>();
            foreach (Excel.Range range in selection.Areas)
            {
                int row = range.Row;
                int column = range.Column;
                int columns = range.Columns.Count;
                if (columns != 1)
                {
                    MessageBox.Show("Please select cells in a single column.");
                    lockRelease();
                    return;
                }
                int rows = range.Rows.Count;
                //need to confirm that user has selected from CxItemIdColumnIndex
                Excel.Range headerCell = (Excel.Range)excelWs.Cells[1, column];
                String excelStr = headerCell.Value2 == null ? "" : headerCell.Value2.ToString();
                String fmdStr = Record.GetDefaultFieldDisplayName(IntelCxItemRecord.RecordMetadataId, IntelCxItemRecord.FMD_CX_ITEM_ID);
                if (!excelStr.Equals(fmdStr))
                {
                    MessageBox.Show("Please select cells from the " + fmdStr + " column.");
                    lockRelease();
                    return;
                }

                // Each selected row is resolved through the column holding the instance id, not
                // through the clicked cell's own value.
                for (int r = row; r < row + rows; r++)
                {
                    Excel.Range excelRange = (Excel.Range)excelWs.Cells[r, cxItemTable.ColumnIndexUsedForInstanceId];

                    Guid instanceId = Guid.Empty;
                    // A missing or unparsable instance id aborts the whole operation, so no
                    // partial set of dependencies is created.
                    if (excelRange == null || excelRange.Value2 == null || !Guid.TryParse(excelRange.Value2.ToString(), out instanceId))
                    {
                        MessageBox.Show("Error determining instance id of selected cell.");
                        lockRelease();
                        return;
                    }

                    IntelCxItemRecord r2 = cxItemTable.getRecordWithInstanceId(instanceId) as IntelCxItemRecord;

                    if (r2 == null)
                    {
                        MessageBox.Show("Error locating selected record.");
                        lockRelease();
                        return;
                    }

                    // The target is the first row resolved. For example, selecting rows 5 to 7
                    // gives row 5 as the target and rows 6 and 7 as predecessors.
                    if (target == null)
                    {
                        target = r2;
                    }
                    else
                    {
                        pred.Add(r2);
                    }
                }
            }

            // A single selected cell yields no predecessors and ends with the "Unable to determine
            // dependencies" message.
            if (pred.Count > 0)
            {

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("target: " + getCxItemId(target) + " is dependent upon:");
                foreach (IntelCxItemRecord r in pred)
                {
                    sb.AppendLine("\t" + getCxItemId(r));
                }

                DialogResult dlgResult = MessageBox.Show(sb.ToString(), "Confirm Dependencies", MessageBoxButtons.OKCancel);
                if (DialogResult.Cancel == dlgResult)
                {
                    lockRelease();
                    return;
                }

                logger.Info(String.Format("{0}\r\n{1}", System.Reflection.MethodInfo.GetCurrentMethod().Name, sb.ToString()));

                ProjectDiff_RecordTable.Builder builder = ProjectDiff_RecordTable.CreateBuilder();

                builder.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.ADD;
                builder.TableId = m6pb_cs.Guid.Convert(TaskDependencyRecord.RecordMetadataId);
                builder.TableDefinition = TaskDependencyRecord.RecordMetadata;
                List<Record> recordList = new List<Record>();
                String targetCxItemId = getCxItemId(target);
                // taskDependencyMap maps a target Cx item id to the ids of its predecessors. It is
                // updated here together with record creation, so GetPredecessorsForCxItem and
                // GetSuccessorsForCxItem see the new links without a new query.
                if (!taskDependencyMap.ContainsKey(targetCxItemId))
                {
                    taskDependencyMap[targetCxItemId] = new List<string>();
                }
                List<string> dependencyList = taskDependencyMap[targetCxItemId];
                foreach (IntelCxItemRecord r in pred)
                {
                    String cxItemId = getCxItemId(r);
                    // A predecessor already listed for the target gets no second record. This also
                    // merges a row that was selected twice.
                    if (!dependencyList.Contains(cxItemId))
                    {
                        // createTaskDependencyRecord also appends the row to the diff builder,
                        // which is why the builder is passed in.
                        recordList.Add(createTaskDependencyRecord(target, r, builder));
                        dependencyList.Add(cxItemId);
                    }
                }

                ProjectDiff.Builder pdb1 = ProjectDiff.CreateBuilder();
                pdb1.ProjectDiffId = m6pb_cs.Guid.Convert(global::System.Guid.NewGuid());
                pdb1.ProjectDiffRecordTable = builder.Build();
                pdb1.SummaryText = "Created " + pred.Count + " dependency records.";
                pdb1.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.UPDATE_RECORDS;
                Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(pdb1.Build());
                // The AutoProcessRecordsFromServer setting is saved, forced on while the
                // dependency table is created or updated, and restored afterwards.
                bool save_AutoProcessRecordsFromServer = Globals.ThisAddIn.AutoProcessRecordsFromServer;
                Globals.ThisAddIn.AutoProcessRecordsFromServer = true;
                bool newlyCreatedVeoTable = Globals.ThisAddIn.getVeoTable(TaskDependencyRecord.RecordMetadataId) == null;
                VEOTable vt = Globals.ThisAddIn.CreateOrUpdateVEOTableOptimized(TaskDependencyRecord.RecordMetadata, recordList, newlyCreatedVeoTable);
                vt.Worksheet.Activate();
                Globals.ThisAddIn.AutoProcessRecordsFromServer = save_AutoProcessRecordsFromServer;

                lockRelease();

                return;
            }
            MessageBox.Show("Unable to determine dependencies");
            lockRelease();
        }

        /// <summary>
        /// Returns the Cx item id string. It is used as the key of taskDependencyMap and in user
        /// messages.
        /// </summary>
        internal static String getCxItemId(IntelCxItemRecord r)
        {
            Field.Builder fb = r.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID);
            return fb.ValueString;
        }

        /// <summary>
        /// Builds one dependency record of task type "CxItem". Side A holds the id and instance
        /// guid of record_A, and side B those of record_B. In SetCxItemDependencies, A is the
        /// target and B is the predecessor it depends on. The record also gets creation info and is
        /// appended as a row to diff builder b, so one call yields both the worksheet record and
        /// the diff row.
        /// </summary>
        internal static TaskDependencyRecord createTaskDependencyRecord(IntelCxItemRecord record_A, IntelCxItemRecord record_B, ProjectDiff_RecordTable.Builder b)
        {
            TaskDependencyRecord r = new TaskDependencyRecord();
            Field.Builder fb = Field.CreateBuilder();
            fb.ValueString = "CxItem";
            r.SetField(TaskDependencyRecord.FMD_TASK_TYPE, fb);

            fb = Field.CreateBuilder();
            fb.ValueString = getCxItemId(record_A);
            r.SetField(TaskDependencyRecord.FMD_ID_A, fb);

            fb = Field.CreateBuilder();
            fb.ValueGuid = record_A.GetField(IntelCxItemRecord.FMD_INSTANCE_ID).ValueGuid;
            r.SetField(TaskDependencyRecord.FMD_GUID_A, fb);

            fb = Field.CreateBuilder();
            fb.ValueString = getCxItemId(record_B);
            r.SetField(TaskDependencyRecord.FMD_ID_B, fb);

            fb = Field.CreateBuilder();
            fb.ValueGuid = record_B.GetField(IntelCxItemRecord.FMD_INSTANCE_ID).ValueGuid;
            r.SetField(TaskDependencyRecord.FMD_GUID_B, fb);

            Globals.ThisAddIn.RecordTableManager.SetCreationInfoForCurrentUser(Globals.ThisAddIn.NetworkManager.User, r);

            m6pb_cs.Record.Builder rb = m6pb_cs.Record.CreateBuilder();
            r.ToRecord(rb);
            b.AddRow(rb);

            return r;
        }

        #region implemented abstract members of DataSource

        /// <summary>
        /// The first call, made while the dependency table exists and has not been queried yet,
        /// marks it as queried, starts a QueryTask whose table action is
        /// actionHandleTaskDependencies, and returns an empty array for that call. Every later call
        /// answers from taskDependencyMap. An unknown id gives an empty array.
        /// </summary>
        public string[] GetPredecessorsForCxItem(string cxItemId)
        {
            if (!this.tablesWeHaveAlreadyQueried.Contains(TaskDependencyRecord.RecordMetadataId) && this.existingTableIdList.Contains(TaskDependencyRecord.RecordMetadataId))
            {
                List<Guid> tableIdList = new List<Guid>();
                tableIdList.Add(TaskDependencyRecord.RecordMetadataId);
                // The table is marked as queried before Go is called, so a re-entrant or repeated
                // call does not start a second query.
                foreach (Guid id in tableIdList)
                {
                    this.tablesWeHaveAlreadyQueried.Add(id);
                }

                // The completion action does nothing. The results are handled only through the
                // per-table action set on the next line.
                QueryTask qt = new QueryTask(Globals.ThisAddIn, tableIdList, taskId => { });

                qt.SetActionForTable(this.actionHandleTaskDependencies, TaskDependencyRecord.RecordMetadataId);
                // The task is registered under its TaskId, so that responses can be routed back to
                // it.
                queryRequestIdToQueryTaskMap[qt.TaskId] = qt;
                qt.Go();

                return new string[0];
            }

            if (!taskDependencyMap.ContainsKey(cxItemId))
            {
                return new string[0];
            }
            else
            {
                List<String> predecessors = taskDependencyMap[cxItemId];
                return predecessors.ToArray();
            }
        }

        /// <summary>
        /// Builds the reverse direction: every key whose predecessor list contains cxItemId,
        /// compared by ordinal equality, is a successor. Each list is scanned on every call. No
        /// query is started here, so the result reflects only what taskDependencyMap holds at the
        /// time.
        /// </summary>
        public string[] GetSuccessorsForCxItem(string cxItemId) {
            List<String> successors = new List<string>();

            foreach (string key in taskDependencyMap.Keys)
            {
                List<String> preds = taskDependencyMap[key];
                if (preds != null) {
                    foreach (String pred in preds)
                    {
                        if(pred.Equals(cxItemId)) {
                            successors.Add(key);
                        }
                    }
                }
            }

            return successors.ToArray();
        }

        /// <summary>
        /// For an unknown id, an empty list is created and stored, so every call for the same id
        /// returns the same list instance. Changes a caller makes to that list are visible in the
        /// map.
        /// </summary>
        public List<TrackedIssueRecord> GetIssuesForCxItemId(string cxItemId)
        {
            if(!cxItemIdToTrackedIssueListMap.ContainsKey(cxItemId)) {
                cxItemIdToTrackedIssueListMap[cxItemId] = new List<TrackedIssueRecord>();
            }
            return cxItemIdToTrackedIssueListMap[cxItemId];
        }

        /// <summary>
        /// Checklists use the same lazily created, shared per-id list as issues.
        /// </summary>
        public List<IntelChecklistRecord> GetChecklistsForCxItemId(string cxItemId)
        {
            if (!cxItemIdToChecklistListMap.ContainsKey(cxItemId))
            {
                cxItemIdToChecklistListMap[cxItemId] = new List<IntelChecklistRecord>();
            }
            return cxItemIdToChecklistListMap[cxItemId];
        }

        #endregion
    }
}
