/*
 * Compares the cx item, issue and checklist records held by a CxManager with the records they
 * derive from or link to, and collects tab-separated warning lines and pairs of original and
 * corrected records. Go runs the cx item phase check first, then the issue check, then the
 * checklist check, each reading the manager's record lists and appending to this object's lists.
 * It then asks the user whether the collected corrections should be applied or only reported, and
 * returns that choice. This class only gathers corrections, as RecordPair entries in public lists,
 * for the caller to act on according to the result. A separate method, called on its own, sorts
 * checklists into lists of instance ids by the active flag and completion date of their single
 * linked cx item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using M6Geometry.ObjectProperties;
using Scaffold_CSharp;
using m6pb_cs;
using Guid = System.Guid;
using CxLibrary;
using Field = m6pb_cs.Field;
using DateTime = System.DateTime;

namespace ExcelVEOAddIn.Cx {
    /// <summary>
    /// Holds no state beyond the manager and the result lists, so one instance corresponds to one
    /// pass of checks. Go does not clear the lists, so a second call on the same instance appends a
    /// second set of entries.
    /// </summary>
    class CxItemMetadataDriftFixer {

        /// <summary>
        /// Go returns REPORT_AND_FIX for Yes, REPORT_ONLY for No and CANCEL for any other dialog
        /// result. In every case the warning and pair lists are already filled when it returns.
        /// </summary>
        internal enum CxItemMetadataDriftFixerResult { REPORT_ONLY, REPORT_AND_FIX, ERROR, CANCEL };

        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Source of every record list, phase list, history list and link lookup used by the
        /// checks; set once by the constructor.
        /// </summary>
        private CxManager cxManager;

        /// <summary>
        /// Each RecordPair holds a cx item as read and a rebuilt record carrying the corrected
        /// status and date fields. A pair is added only for a cx item that needed at least one
        /// change.
        /// </summary>
        private List<RecordPair> updatedCxItemList = new List<RecordPair>();
        internal List<RecordPair> UpdatedCxItemList { get { return updatedCxItemList; } }

        /// <summary>
        /// Filled by the linked-cx-item comparison and, when the history check runs, by that check
        /// too, so the same issue can then appear in two pairs.
        /// </summary>
        private List<RecordPair> updatedIssueList = new List<RecordPair>();
        internal List<RecordPair> UpdatedIssueList { get { return updatedIssueList; } }

        /// <summary>
        /// One pair per checklist whose metadata the manager's comparison reported as differing
        /// from its single linked cx item.
        /// </summary>
        private List<RecordPair> updatedChecklistList = new List<RecordPair>();
        internal List<RecordPair> UpdatedChecklistList { get { return updatedChecklistList; } }

        /// <summary>
        /// Warning entries in these lists are tab-separated lines that begin with the record's
        /// InstanceId and its id field. Multiple-link lines then add each linked cx item's
        /// InstanceId and id, each followed by a tab.
        /// </summary>
        private List<String> multipleCxItemsToIssueWarnings = new List<String>();
        internal List<String> MultipleCxItemsToIssueWarnings { get { return multipleCxItemsToIssueWarnings; } }

        private List<String> multipleCxItemsToChecklistWarnings = new List<String>();
        internal List<String> MultipleCxItemsToChecklistWarnings { get { return multipleCxItemsToChecklistWarnings; } }

        /// <summary>
        /// Orphan lines hold only the InstanceId and id of a record that has no linked cx item.
        /// </summary>
        private List<String> orphanedIssuesWarnings = new List<String>();
        internal List<String> OrphanedIssuesWarnings { get { return orphanedIssuesWarnings; } }

        private List<String> orphanedChecklistsWarnings = new List<String>();
        internal List<String> OrphanedChecklistsWarnings { get { return orphanedChecklistsWarnings; } }

        /// <summary>
        /// Receives the cx item date mismatches, and also the issue due-date mismatches from the
        /// history check, so this list can mix both kinds of records.
        /// </summary>
        private List<String> cxItemDateMismatchWarnings = new List<String>();
        internal List<String> CxItemDateMismatchWarnings { get { return cxItemDateMismatchWarnings; } }

        private List<String> cxItemStatusMismatchWarnings = new List<String>();
        internal List<String> CxItemStatusMismatchWarnings { get { return cxItemStatusMismatchWarnings; } }

        /// <summary>
        /// Cx items with an empty phase list get only this warning; their status and dates are left
        /// unchecked.
        /// </summary>
        private List<String> cxItemWithNoPhasesWarnings = new List<String>();
        internal List<String> CxItemWithNoPhasesWarnings { get { return cxItemWithNoPhasesWarnings; } }

        private List<String> issueWithNoHistoryWarnings = new List<String>();
        internal List<String> IssueWithNoHistoryWarnings { get { return issueWithNoHistoryWarnings; } }

        private List<String> issueStatusMismatchWarnings = new List<String>();
        internal List<String> IssueStatusMismatchWarnings { get { return issueStatusMismatchWarnings; } }

        /// <summary>
        /// These lists are filled by the pruning examination, and only from checklists that have
        /// exactly one linked cx item. They hold checklist InstanceIds, except the last list.
        /// </summary>
        public List<Guid> activeChecklistsLinkedToInactiveCxItems = new List<Guid>();
        public List<Guid> activeChecklistsLinkedToActiveCxItemsCompletedBeforeCutoffDate = new List<Guid>();
        public List<Guid> activeChecklistsLinkedToInactiveCxItemsCompletedBeforeCutoffDate = new List<Guid>();
        public List<Guid> inactiveChecklistsLinkedToInactiveCxItemsCompletedBeforeCutoffDate = new List<Guid>();
        /// <summary>
        /// Holds cx item InstanceIds, not checklist ids. A cx item that is the sole link of several
        /// checklists is added once per checklist.
        /// </summary>
        public List<Guid> activeCxItemsLinkedToInactiveChecklists = new List<Guid>();

        /// <summary>
        /// Only stores the manager; no check runs until Go is called.
        /// </summary>
        internal CxItemMetadataDriftFixer(CxManager cxManager) {
            this.cxManager = cxManager;
        }

        /// <summary>
        /// Runs the checks before showing the dialog, so the report lists are complete whatever the
        /// user picks. The choice only tells the caller whether to turn the collected pairs into
        /// pending changes.
        /// </summary>
        internal CxItemMetadataDriftFixerResult Go() {
            // Cx items are checked against their phases first. Nothing from updatedCxItemList is
            // passed to the later comparisons, so they compare issues and checklists against the
            // cx items as currently held by the manager.
            checkCxItemsForDateAndStatusDisagreementWithFinalPhase();

            checkIssuesForDisagreementWithLinkedCxItem();

            bool fixIssuesHold = false;
            if (fixIssuesHold) {
                checkIssuesForDisagreementWithLatestHistoryEvent();
            }

            // Checklists are compared with their linked cx item the same way issues are, using the
            // checklist field pairs.
            checkChecklistsForDisagreementWithLinkedCxItem();

            System.Windows.Forms.DialogResult dr = System.Windows.Forms.MessageBox.Show(
                "Click \"Yes\" to create pending changes that fix problems with metadata drift.\r\n" +
                "Click \"No\" to create a report only, without fixing problems with metadata drift.\r\n",
                "Fix Cx Item Metadata Drift?", System.Windows.Forms.MessageBoxButtons.YesNoCancel);

            if (System.Windows.Forms.DialogResult.Yes == dr) {
                return CxItemMetadataDriftFixerResult.REPORT_AND_FIX;
            } else if (System.Windows.Forms.DialogResult.No == dr) {
                return CxItemMetadataDriftFixerResult.REPORT_ONLY;
            } else {
                // Reached for Cancel and also for closing the dialog box, which reports Cancel for
                // a YesNoCancel box.
                return CxItemMetadataDriftFixerResult.CANCEL;
            }
        }

        /// <summary>
        /// For each cx item, derives the status its phases imply and compares it with the item's
        /// status. It also compares the baseline, forecast and completed dates with those of the
        /// last phase in the manager's phase list. Every difference adds a warning and sets the
        /// phase-derived value on a rebuilt record, and the pair is kept if anything changed.
        /// </summary>
        private void checkCxItemsForDateAndStatusDisagreementWithFinalPhase() {
            foreach (IntelCxItemRecord cxItemRecord in cxManager.CxItemRecordList) {
                // Writes the record into an m6pb_cs record builder and builds a second record
                // object from it. Corrections are set on that second object, while every
                // comparison below reads the original cxItemRecord.
                m6pb_cs.Record.Builder builder = m6pb_cs.Record.CreateBuilder();
                cxItemRecord.ToRecord(builder);
                IntelCxItemRecord updatedCxItemRecord = M6Geometry.ObjectProperties.Record.FromRecord(builder.Build()) as IntelCxItemRecord;

                Boolean updateNeeded = false;

                // check status (all statuses handled as strings in all cases, no support for numeric statuses)

                String cxItemId = cxItemRecord.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString;
                // The id is normalized only for warning text: null becomes <null> and an empty
                // string becomes <empty>.
                if (cxItemId == null) {
                    cxItemId = "<null>";
                } else if (cxItemId != null && cxItemId.Length == 0) {
                    cxItemId = "<empty>";
                }
                List<IntelCxItemPhaseRecord> phaseRecords = cxManager.GetPhaseRecordsForCxItemWithoutQuery(cxItemRecord);
                // An empty phase list is reported and skipped. Without this branch, Last() would
                // throw, and the all-complete loop below would find no phases and imply Complete.
                if (0 == phaseRecords.Count) {
                        cxItemWithNoPhasesWarnings.Add(String.Format(
                            "{0}\t{1}\tCx Item has empty phase list",
                            cxItemRecord.InstanceId, cxItemId));
                } else {
                    // The order of the phase list decides which phase counts as final; its last
                    // element supplies the status context and all three dates.
                    IntelCxItemPhaseRecord finalPhase = phaseRecords.Last();
                    String finalPhaseName = finalPhase.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME).ValueString;

                    // Status derivation: it starts at NotStarted, any phase that is InProgress or
                    // Complete raises it to InProgress, and all phases Complete makes it Complete.
                    // Example: phases Complete and NotStarted give InProgress; Complete and
                    // Complete give Complete; NotStarted and NotStarted stay NotStarted.
                    String impliedCxItemStatus = IntelCxItemStatusHelper.STATUS_NotStarted;
                    Boolean statusMismatch = false;

                    Boolean allPhasesAreComplete = true;
                    // A phase status other than the two recognized strings neither raises the
                    // result to InProgress nor counts as complete, so it keeps the result below
                    // Complete.
                    foreach (IntelCxItemPhaseRecord phase in phaseRecords) {
                        if (phase.GetField(IntelCxItemPhaseRecord.FMD_STATUS).ValueString.Equals(IntelCxItemStatusHelper.STATUS_InProgress) ||
                            phase.GetField(IntelCxItemPhaseRecord.FMD_STATUS).ValueString.Equals(IntelCxItemStatusHelper.STATUS_Complete)) {
                            impliedCxItemStatus = IntelCxItemStatusHelper.STATUS_InProgress;
                        }
                        if (!phase.GetField(IntelCxItemPhaseRecord.FMD_STATUS).ValueString.Equals(IntelCxItemStatusHelper.STATUS_Complete)) {
                            allPhasesAreComplete = false;
                        }
                    }

                    if (allPhasesAreComplete) {
                        impliedCxItemStatus = IntelCxItemStatusHelper.STATUS_Complete;
                    }

                    Field.Builder statusField = cxItemRecord.GetField(IntelCxItemRecord.FMD_STATUS);
                    // currentStatusName is used only in the warning text; the mismatch test below
                    // reads the field itself.
                    String currentStatusName = "<null>";
                    if (statusField.HasValueString) {
                        currentStatusName = statusField.ValueString;
                    }
                    if (currentStatusName.Length == 0) {
                        currentStatusName = "<empty>";
                    }

                    // The field mismatches when it has no string value or a value different from
                    // the implied one. Example: a stored empty string against implied NotStarted
                    // is reported as <empty> and NotStarted, and then replaced.
                    if (!statusField.HasValueString || !statusField.ValueString.Equals(impliedCxItemStatus)) {
                        statusMismatch = true;
                        cxItemStatusMismatchWarnings.Add(String.Format(
                            "{0}\t{1}\tCx Item status does not have expected value\t{2}\t{3}",
                            cxItemRecord.InstanceId, cxItemId, currentStatusName, impliedCxItemStatus));

                        // A new field builder carries only the implied status string and replaces
                        // the whole field on the rebuilt record.
                        Field.Builder statusFieldBuilder = Field.CreateBuilder();
                        statusFieldBuilder.ValueString = impliedCxItemStatus;
                        updatedCxItemRecord.SetField(IntelCxItemRecord.FMD_STATUS, statusFieldBuilder);
                        updateNeeded = true;
                    }

                    // end check status (all statuses handled as strings in all cases, no support for numeric statuses)

                    // check dates:

                    Field.Builder cxItemBaselineDateField = cxItemRecord.GetField(IntelCxItemRecord.FMD_SCHEDULED_DATE_BASELINE);
                    Field.Builder cxItemForecastDateField = cxItemRecord.GetField(IntelCxItemRecord.FMD_SCHEDULED_DATE_FORECAST);
                    Field.Builder cxItemCompletedDateField = cxItemRecord.GetField(IntelCxItemRecord.FMD_DATE_COMPLETED);

                    // Dates come from the final phase only, so dates on earlier phases never
                    // affect the cx item.
                    Field.Builder phaseBaselineDateField = finalPhase.GetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_BASELINE);
                    Field.Builder phaseForecastDateField = finalPhase.GetField(IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST);
                    Field.Builder phaseCompletedDateField = finalPhase.GetField(IntelCxItemPhaseRecord.FMD_DATE_COMPLETED);

                    // Each date kind follows the same cases, and nothing happens when neither side
                    // has a timestamp. If only the cx item has one, an empty field is set so the
                    // cx item matches the phase's lack of a date. If only the phase has one, its
                    // timestamp is copied. If both have one and the converted DateTime values
                    // differ, the phase's timestamp is copied.
                    if (phaseBaselineDateField.HasValueTimestamp || cxItemBaselineDateField.HasValueTimestamp) {
                        if (!phaseBaselineDateField.HasValueTimestamp && cxItemBaselineDateField.HasValueTimestamp) {
                            DateTime cxItemBaselineDate = m6pb_cs.DateTime.Convert(cxItemBaselineDateField.ValueTimestamp);
                            cxItemDateMismatchWarnings.Add(String.Format(
                                "{0}\t{1}\tCx Item has baseline date {2}, but final phase ({3}) does not",
                                cxItemRecord.InstanceId, cxItemId, cxItemBaselineDate.ToShortDateString(), finalPhaseName));
                            // No value is assigned, so the field set on the rebuilt record carries
                            // no timestamp.
                            Field.Builder fieldBuilder = Field.CreateBuilder();
                            updatedCxItemRecord.SetField(IntelCxItemRecord.FMD_SCHEDULED_DATE_BASELINE, fieldBuilder);
                            updateNeeded = true;
                        } else if (phaseBaselineDateField.HasValueTimestamp && !cxItemBaselineDateField.HasValueTimestamp) {
                            DateTime phaseBaselineDate = m6pb_cs.DateTime.Convert(phaseBaselineDateField.ValueTimestamp);
                            cxItemDateMismatchWarnings.Add(String.Format(
                                "{0}\t{1}\tCx Item has no baseline date, but final phase ({2}) has {3}",
                                cxItemRecord.InstanceId, cxItemId, finalPhaseName, phaseBaselineDate.ToShortDateString()));
                            Field.Builder fieldBuilder = Field.CreateBuilder();
                            fieldBuilder.ValueTimestamp = phaseBaselineDateField.ValueTimestamp;
                            updatedCxItemRecord.SetField(IntelCxItemRecord.FMD_SCHEDULED_DATE_BASELINE, fieldBuilder);
                            updateNeeded = true;
                        } else if (phaseBaselineDateField.HasValueTimestamp && cxItemBaselineDateField.HasValueTimestamp) {
                            DateTime cxItemBaselineDate = m6pb_cs.DateTime.Convert(cxItemBaselineDateField.ValueTimestamp);
                            DateTime phaseBaselineDate = m6pb_cs.DateTime.Convert(phaseBaselineDateField.ValueTimestamp);
                            // DateTime.Equals compares ticks, so two times on the same day at
                            // different hours mismatch, even though ToShortDateString prints the
                            // same date twice in the warning.
                            if (!cxItemBaselineDate.Equals(phaseBaselineDate)) {
                                cxItemDateMismatchWarnings.Add(String.Format(
                                    "{0}\t{1}\tCx Item baseline date does not match final phase ({2})\t{3}\t{4}",
                                    cxItemRecord.InstanceId, cxItemId, finalPhaseName, cxItemBaselineDate.ToShortDateString(), phaseBaselineDate.ToShortDateString()));
                                Field.Builder fieldBuilder = Field.CreateBuilder();
                                fieldBuilder.ValueTimestamp = phaseBaselineDateField.ValueTimestamp;
                                updatedCxItemRecord.SetField(IntelCxItemRecord.FMD_SCHEDULED_DATE_BASELINE, fieldBuilder);
                                updateNeeded = true;
                            }
                        }
                    }

                    // Same three cases as the baseline date, applied to the forecast date fields.
                    if (phaseForecastDateField.HasValueTimestamp || cxItemForecastDateField.HasValueTimestamp) {
                        if (!phaseForecastDateField.HasValueTimestamp && cxItemForecastDateField.HasValueTimestamp) {
                            DateTime cxItemForecastDate = m6pb_cs.DateTime.Convert(cxItemForecastDateField.ValueTimestamp);
                            cxItemDateMismatchWarnings.Add(String.Format(
                                "{0}\t{1}\tCx Item has forecast date {2}, but final phase ({3}) does not",
                                cxItemRecord.InstanceId, cxItemId, cxItemForecastDate.ToShortDateString(), finalPhaseName));
                            Field.Builder fieldBuilder = Field.CreateBuilder();
                            updatedCxItemRecord.SetField(IntelCxItemRecord.FMD_SCHEDULED_DATE_FORECAST, fieldBuilder);
                            updateNeeded = true;
                        } else if (phaseForecastDateField.HasValueTimestamp && !cxItemForecastDateField.HasValueTimestamp) {
                            DateTime phaseForecastDate = m6pb_cs.DateTime.Convert(phaseForecastDateField.ValueTimestamp);
                            cxItemDateMismatchWarnings.Add(String.Format(
                                "{0}\t{1}\tCx Item has no forecast date, but final phase ({2}) has {3}",
                                cxItemRecord.InstanceId, cxItemId, finalPhaseName, phaseForecastDate.ToShortDateString()));
                            Field.Builder fieldBuilder = Field.CreateBuilder();
                            fieldBuilder.ValueTimestamp = phaseForecastDateField.ValueTimestamp;
                            updatedCxItemRecord.SetField(IntelCxItemRecord.FMD_SCHEDULED_DATE_FORECAST, fieldBuilder);
                            updateNeeded = true;
                        } else if (phaseForecastDateField.HasValueTimestamp && cxItemForecastDateField.HasValueTimestamp) {
                            DateTime cxItemForecastDate = m6pb_cs.DateTime.Convert(cxItemForecastDateField.ValueTimestamp);
                            DateTime phaseForecastDate = m6pb_cs.DateTime.Convert(phaseForecastDateField.ValueTimestamp);
                            if (!cxItemForecastDate.Equals(phaseForecastDate)) {
                                cxItemDateMismatchWarnings.Add(String.Format(
                                    "{0}\t{1}\tCx Item forecast date does not match final phase ({2})\t{3}\t{4}",
                                    cxItemRecord.InstanceId, cxItemId, finalPhaseName, cxItemForecastDate.ToShortDateString(), phaseForecastDate.ToShortDateString()));
                                Field.Builder fieldBuilder = Field.CreateBuilder();
                                fieldBuilder.ValueTimestamp = phaseForecastDateField.ValueTimestamp;
                                updatedCxItemRecord.SetField(IntelCxItemRecord.FMD_SCHEDULED_DATE_FORECAST, fieldBuilder);
                                updateNeeded = true;
                            }
                        }
                    }

                    // Same three cases for the completed date. The final phase alone decides it,
                    // independent of the implied status computed above.
                    if (phaseCompletedDateField.HasValueTimestamp || cxItemCompletedDateField.HasValueTimestamp) {
                        if (!phaseCompletedDateField.HasValueTimestamp && cxItemCompletedDateField.HasValueTimestamp) {
                            DateTime cxItemCompletedDate = m6pb_cs.DateTime.Convert(cxItemCompletedDateField.ValueTimestamp);
                            cxItemDateMismatchWarnings.Add(String.Format(
                                "{0}\t{1}\tCx Item has completed date {2}, but final phase ({3}) does not",
                                cxItemRecord.InstanceId, cxItemId, cxItemCompletedDate.ToShortDateString(), finalPhaseName));
                            Field.Builder fieldBuilder = Field.CreateBuilder();
                            updatedCxItemRecord.SetField(IntelCxItemRecord.FMD_DATE_COMPLETED, fieldBuilder);
                            updateNeeded = true;
                        } else if (phaseCompletedDateField.HasValueTimestamp && !cxItemCompletedDateField.HasValueTimestamp) {
                            DateTime phaseCompletedDate = m6pb_cs.DateTime.Convert(phaseCompletedDateField.ValueTimestamp);
                            cxItemDateMismatchWarnings.Add(String.Format(
                                "{0}\t{1}\tCx Item has no completed date, but final phase ({2}) has {3}",
                                cxItemRecord.InstanceId, cxItemId, finalPhaseName, phaseCompletedDate.ToShortDateString()));
                            Field.Builder fieldBuilder = Field.CreateBuilder();
                            fieldBuilder.ValueTimestamp = phaseCompletedDateField.ValueTimestamp;
                            updatedCxItemRecord.SetField(IntelCxItemRecord.FMD_DATE_COMPLETED, fieldBuilder);
                            updateNeeded = true;
                        } else if (phaseCompletedDateField.HasValueTimestamp && cxItemCompletedDateField.HasValueTimestamp) {
                            DateTime cxItemCompletedDate = m6pb_cs.DateTime.Convert(cxItemCompletedDateField.ValueTimestamp);
                            DateTime phaseCompletedDate = m6pb_cs.DateTime.Convert(phaseCompletedDateField.ValueTimestamp);
                            if (!cxItemCompletedDate.Equals(phaseCompletedDate)) {
                                cxItemDateMismatchWarnings.Add(String.Format(
                                    "{0}\t{1}\tCx Item completed date does not match final phase ({2})\t{3}\t{4}",
                                    cxItemRecord.InstanceId, cxItemId, finalPhaseName, cxItemCompletedDate.ToShortDateString(), phaseCompletedDate.ToShortDateString()));
                                Field.Builder fieldBuilder = Field.CreateBuilder();
                                fieldBuilder.ValueTimestamp = phaseCompletedDateField.ValueTimestamp;
                                updatedCxItemRecord.SetField(IntelCxItemRecord.FMD_DATE_COMPLETED, fieldBuilder);
                                updateNeeded = true;
                            }
                        }
                    }
                    // One pair per cx item, holding every status and date correction collected
                    // above.
                    if (updateNeeded) {
                        updatedCxItemList.Add(new RecordPair(cxItemRecord, updatedCxItemRecord));
                    }

                }
            } // end foreach CxItem
        }

        /// <summary>
        /// For each issue, looks up the cx items linked to it. No link gives an orphan warning.
        /// Exactly one link lets the manager compare the configured field pairs and possibly return
        /// a corrected issue. More than one gives a warning listing all linked items, and no
        /// correction is attempted.
        /// </summary>
        private void checkIssuesForDisagreementWithLinkedCxItem() {

            // The field pairs are fetched once and reused for every issue.
            List<CxManager.FmdPair> issueFmdPairs = CxManager.getIssueFmdPairs();

            foreach (TrackedIssueRecord issueRecord in cxManager.TrackedIssueRecordList) {
                // Unlike the cx item id, this id is not normalized; String.Format writes a null
                // argument as an empty string, so a missing id appears as an empty column.
                string issueId = issueRecord.GetField(TrackedIssueRecord.FMD_SPIID).ValueString;

                List<IntelCxItemRecord> cxItems = cxManager.GetCxItemsLinkedToIssue(issueRecord);

                if (0 == cxItems.Count) {
                    orphanedIssuesWarnings.Add(String.Format("{0}\t{1}", issueRecord.InstanceId, issueId));
                }

                if (1 == cxItems.Count) {
                    IntelCxItemRecord cxItem = cxItems[0];
                    String cxItemId = cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString;

                    TrackedIssueRecord updatedIssueRecord;
                    // The out record is used only when the comparison returns true.
                    Boolean updateNeeded = CxManager.compareCxItemMetadataVsIssueMetadata(cxItem, issueRecord, issueFmdPairs, out updatedIssueRecord);
                    if (updateNeeded) {
                        updatedIssueList.Add(new RecordPair(issueRecord, updatedIssueRecord));
                    }

                }
                if (1 < cxItems.Count) {
                    // Appends InstanceId, a tab, the id and a tab for each linked cx item, so the
                    // line ends with a tab. Example: two linked items add four columns after the
                    // issue's InstanceId and id.
                    StringBuilder sb = new StringBuilder();
                    foreach (IntelCxItemRecord cxItem in cxItems) {
                        sb.Append(cxItem.InstanceId);
                        sb.Append("\t");
                        String cxItemId = cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString;
                        sb.Append(cxItemId);
                        sb.Append("\t");
                    }
                    multipleCxItemsToIssueWarnings.Add(String.Format("{0}\t{1}\t{2}", issueRecord.InstanceId, issueId, sb));
                }
            } // end foreach Issue
        }

        /// <summary>
        /// Compares each issue's status, open status and due date with the first record in its
        /// history list, which the code treats as the latest. Corrections go to a rebuilt issue
        /// record, and the pair lands in updatedIssueList alongside any pairs from the
        /// linked-cx-item check.
        /// </summary>
        private void checkIssuesForDisagreementWithLatestHistoryEvent() {
            foreach (TrackedIssueRecord issueRecord in cxManager.TrackedIssueRecordList) {

                // Same builder round trip as for cx items: the checks read issueRecord, and the
                // corrections go to updatedIssueRecord.
                m6pb_cs.Record.Builder builder = m6pb_cs.Record.CreateBuilder();
                issueRecord.ToRecord(builder);
                TrackedIssueRecord updatedIssueRecord = M6Geometry.ObjectProperties.Record.FromRecord(builder.Build()) as TrackedIssueRecord;

                Boolean updateNeeded = false;

                String issueId = issueRecord.GetField(TrackedIssueRecord.FMD_SPIID).ValueString;
                // The id is normalized only for warning text: null becomes <null> and an empty
                // string becomes <empty>.
                if (issueId == null) {
                    issueId = "<null>";
                } else if (issueId.Length == 0) {
                    issueId = "<empty>";
                }

                List<TrackedIssueHistoryRecord> historyRecords = cxManager.GetIssueHistoryRecordsForIssueWithoutQuery(issueRecord);
                // Issues without history are reported and skipped, because First() on an empty
                // list would throw.
                if (0 == historyRecords.Count) {
                    issueWithNoHistoryWarnings.Add(String.Format(
                        "{0}\t{1}\tIssue has empty history list",
                        issueRecord.InstanceId, issueId));
                } else {

                    // latest record comes first due to descending sort order
                    TrackedIssueHistoryRecord latestHistoryRecord = historyRecords.First(); 

                    // check status (all statuses handled as strings in all cases, no support for numeric statuses)

                    String latestHistoryRecordGeneralStatusName = latestHistoryRecord.GetField(TrackedIssueHistoryRecord.FMD_STATUS).ValueString;

                    Boolean generalStatusMismatch = false;
                    Field.Builder issueGeneralStatusField = issueRecord.GetField(TrackedIssueRecord.FMD_STATUS);
                    String currentGeneralStatusName = "<null>";
                    if (issueGeneralStatusField.HasValueString) {
                        currentGeneralStatusName = issueGeneralStatusField.ValueString;
                    }
                    if (currentGeneralStatusName.Length == 0) {
                        currentGeneralStatusName = "<empty>";
                    }
                    // The issue mismatches when it has no status string or a different one; the
                    // history's status then becomes the issue's status on the rebuilt record.
                    if (!issueGeneralStatusField.HasValueString || !issueGeneralStatusField.ValueString.Equals(latestHistoryRecordGeneralStatusName)) {
                        generalStatusMismatch = true;
                        issueStatusMismatchWarnings.Add(String.Format(
                            "{0}\t{1}\tIssue status does not have expected value\t{2}\t{3}",
                            issueRecord.InstanceId, issueId, currentGeneralStatusName, latestHistoryRecordGeneralStatusName));

                        Field.Builder fieldBuilder = Field.CreateBuilder();
                        fieldBuilder.ValueString = latestHistoryRecordGeneralStatusName;
                        updatedIssueRecord.SetField(TrackedIssueRecord.FMD_STATUS, fieldBuilder);
                        updateNeeded = true;
                    }

                    // The expected open status is derived by the manager from the history's
                    // general status, not from the issue's own status, so both fields are brought
                    // in line with the history.
                    String impliedOpenStatusName = cxManager.GetOpenStatusFromGeneralStatus(latestHistoryRecordGeneralStatusName);

                    Boolean openStatusMismatch = false;
                    Field.Builder issueOpenStatusField = issueRecord.GetField(TrackedIssueRecord.FMD_OPEN_STATUS);
                    String currentOpenStatusName = "<null>";
                    if (issueOpenStatusField.HasValueString) {
                        currentOpenStatusName = issueOpenStatusField.ValueString;
                    }
                    if (currentOpenStatusName.Length == 0) {
                        currentOpenStatusName = "<empty>";
                    }
                    // Same test for the open status. A general-status mismatch and an open-status
                    // mismatch each add their own warning line for the same issue.
                    if (!issueOpenStatusField.HasValueString || !issueOpenStatusField.ValueString.Equals(impliedOpenStatusName)) {
                        openStatusMismatch = true;
                        issueStatusMismatchWarnings.Add(String.Format(
                            "{0}\t{1}\tIssue Open Status does not have expected value\t{2}\t{3}",
                            issueRecord.InstanceId, issueId, currentOpenStatusName, impliedOpenStatusName));

                        Field.Builder fieldBuilder = Field.CreateBuilder();
                        fieldBuilder.ValueString = impliedOpenStatusName;
                        updatedIssueRecord.SetField(TrackedIssueRecord.FMD_OPEN_STATUS, fieldBuilder);
                        updateNeeded = true;
                    }

                    // end check status (all statuses handled as strings in all cases, no support for numeric statuses)

                    // check dates:

                    Field.Builder issueDueDateField = issueRecord.GetField(TrackedIssueRecord.FMD_DUE_DATE);
                    Field.Builder latestHistoryDueDateField = latestHistoryRecord.GetField(TrackedIssueHistoryRecord.FMD_DUE_DATE);

                    // Only two cases are handled: the history has a due date and the issue has
                    // none, or the issue has a different one. An issue with a due date whose
                    // latest history has none is left as is and not reported.
                    if (latestHistoryDueDateField.HasValueTimestamp || issueDueDateField.HasValueTimestamp) {
                        if (latestHistoryDueDateField.HasValueTimestamp && !issueDueDateField.HasValueTimestamp) {
                            DateTime latestHistoryDueDate = m6pb_cs.DateTime.Convert(latestHistoryDueDateField.ValueTimestamp);
                            // This issue warning goes into the cx item date list, next to the cx
                            // item date mismatches.
                            cxItemDateMismatchWarnings.Add(String.Format(
                                "{0}\t{1}\tIssue has no due date, but latest history has {2}",
                                issueRecord.InstanceId, issueId, latestHistoryDueDate.ToShortDateString()));
                            Field.Builder fieldBuilder = Field.CreateBuilder();
                            fieldBuilder.ValueTimestamp = latestHistoryDueDateField.ValueTimestamp;
                            updatedIssueRecord.SetField(TrackedIssueRecord.FMD_DUE_DATE, fieldBuilder);
                            updateNeeded = true;
                        } else if (latestHistoryDueDateField.HasValueTimestamp && issueDueDateField.HasValueTimestamp) {
                            DateTime issueDueDate = m6pb_cs.DateTime.Convert(issueDueDateField.ValueTimestamp);
                            DateTime latestHistoryDueDate = m6pb_cs.DateTime.Convert(latestHistoryDueDateField.ValueTimestamp);
                            // Tick-level comparison, as for cx item dates; a time-of-day
                            // difference alone triggers a correction.
                            if (!issueDueDate.Equals(latestHistoryDueDate)) {
                                cxItemDateMismatchWarnings.Add(String.Format(
                                    "{0}\t{1}\tIssue due date does not match latest history\t{2}\t{3}",
                                    issueRecord.InstanceId, issueId, issueDueDate.ToShortDateString(), latestHistoryDueDate.ToShortDateString()));
                                Field.Builder fieldBuilder = Field.CreateBuilder();
                                fieldBuilder.ValueTimestamp = latestHistoryDueDateField.ValueTimestamp;
                                updatedIssueRecord.SetField(TrackedIssueRecord.FMD_DUE_DATE, fieldBuilder);
                                updateNeeded = true;
                            }
                        }
                    }

                    
                    // One pair per issue from this check, holding the status, open status and due
                    // date corrections together.
                    if (updateNeeded) {
                        updatedIssueList.Add(new RecordPair(issueRecord, updatedIssueRecord));
                    }

                }
            } // end foreach Issue
        }

        /// <summary>
        /// For each checklist, looks up its linked cx items. No link gives an orphan warning,
        /// exactly one lets the manager compare the checklist field pairs and possibly return a
        /// corrected checklist, and more than one gives a warning listing all linked items without
        /// any correction.
        /// </summary>
        private void checkChecklistsForDisagreementWithLinkedCxItem() {

            // Field pairs are fetched once and reused for every checklist.
            List<CxManager.FmdPair> checklistFmdPairs = CxManager.getChecklistFmdPairs();

            foreach (IntelChecklistRecord checklistRecord in cxManager.ChecklistMap.Values) {
                // Not normalized; String.Format writes a null id as an empty column.
                string checklistId = checklistRecord.GetField(IntelChecklistRecord.FMD_SPIID).ValueString;

                List<IntelCxItemRecord> cxItems = cxManager.GetCxItemsLinkedToChecklist(checklistRecord);

                if (0 == cxItems.Count) {
                    orphanedChecklistsWarnings.Add(String.Format("{0}\t{1}", checklistRecord.InstanceId, checklistId));
                }

                if (1 == cxItems.Count) {
                    IntelCxItemRecord cxItem = cxItems[0];
                    String cxItemId = cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString;

                    IntelChecklistRecord updatedChecklistRecord;
                    // The out record is used only when the comparison returns true.
                    Boolean updateNeeded = CxManager.compareCxItemMetadataVsChecklistMetadata(cxItem, checklistRecord, checklistFmdPairs, out updatedChecklistRecord);
                    if (updateNeeded) {
                        updatedChecklistList.Add(new RecordPair(checklistRecord, updatedChecklistRecord));
                    }

                }
                if (1 < cxItems.Count) {
                    // Same layout as the issue warning: an InstanceId, a tab, the id and a tab per
                    // linked cx item, so the line ends with a tab.
                    StringBuilder sb = new StringBuilder();
                    foreach (IntelCxItemRecord cxItem in cxItems) {
                        sb.Append(cxItem.InstanceId);
                        sb.Append("\t");
                        String cxItemId = cxItem.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString;
                        sb.Append(cxItemId);
                        sb.Append("\t");
                    }
                    multipleCxItemsToChecklistWarnings.Add(String.Format("{0}\t{1}\t{2}", checklistRecord.InstanceId, checklistId, sb));
                }
            } // end foreach Checklist
        }

        /// <summary>
        /// Sorts checklists that have exactly one linked cx item into instance-id lists. The sort
        /// uses that cx item's inactive flag and whether it is Complete with a completed date
        /// before a fixed cutoff. Checklists with zero or several links are skipped.
        /// </summary>
        internal void ExamineChecklistsForIntelBasebuildPruningPurposes() {
            // The cutoff is midnight of a fixed day. A completion at or after that moment is not
            // before it, because CompareTo must return less than zero.
            DateTime cutoffDate = new DateTime(2015, 10, 1);

            activeChecklistsLinkedToInactiveCxItems.Clear();
            activeChecklistsLinkedToActiveCxItemsCompletedBeforeCutoffDate.Clear();
            activeCxItemsLinkedToInactiveChecklists.Clear();
            foreach (IntelChecklistRecord checklistRecord in cxManager.ChecklistMap.Values) {
                List<IntelCxItemRecord> cxItems = cxManager.GetCxItemsLinkedToChecklist(checklistRecord);
                if (1 == cxItems.Count) {
                    IntelCxItemRecord cxItem = cxItems[0];
                    // Any nonzero value counts as inactive, and zero counts as active.
                    int inactiveFlag = cxItem.GetField(IntelCxItemRecord.FMD_INACTIVE).ValueInt;

                    if (inactiveFlag != 0) { // inactive cxItem
                        activeChecklistsLinkedToInactiveCxItems.Add(checklistRecord.InstanceId);
                    }

                    // completed before cutoffDate applies to all Cx Items, inactive and active:
                    String cxItemStatus = cxItem.GetField(IntelCxItemRecord.FMD_STATUS).ValueString;
                    // The status must equal the Complete string exactly. A null status gives false
                    // rather than throwing, because Equals is called on the constant.
                    if (IntelCxItemStatusHelper.STATUS_Complete.Equals(cxItemStatus)) {
                        Field.Builder dateCompletedField = cxItem.GetField(IntelCxItemRecord.FMD_DATE_COMPLETED);
                        // Without a completed timestamp, the checklist is left out of the cutoff
                        // lists even when the status is Complete.
                        if (dateCompletedField.HasValueTimestamp) {
                            DateTime dateCompleted = m6pb_cs.DateTime.Convert(dateCompletedField.ValueTimestamp);
                            if (dateCompleted.CompareTo(cutoffDate) < 0) {
                                // Example: an active cx item completed the day before the cutoff
                                // sends the checklist to the active-item list; the same item with
                                // its flag set to 1 sends it to the inactive-item list.
                                if (inactiveFlag == 0) { // active cxItem
                                    activeChecklistsLinkedToActiveCxItemsCompletedBeforeCutoffDate.Add(checklistRecord.InstanceId);
                                } else if (inactiveFlag != 0) { // inactive cxItem
                                    activeChecklistsLinkedToInactiveCxItemsCompletedBeforeCutoffDate.Add(checklistRecord.InstanceId);
                                } else if (inactiveFlag != 0) { // inactive cxItem
                                    inactiveChecklistsLinkedToInactiveCxItemsCompletedBeforeCutoffDate.Add(checklistRecord.InstanceId);
                                }
                            }
                        }
                    }

                    // The checklist's own state is not read here; the entry depends only on the
                    // single linked cx item's flag being zero.
                    if (inactiveFlag == 0) { // active cxItem
                        activeCxItemsLinkedToInactiveChecklists.Add(cxItem.InstanceId);
                    }
                }
            }
        }

    }
}
