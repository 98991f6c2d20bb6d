/*
 * Finds records added offline whose spiids need server-assigned values and registers them with a
 * ProjectDiffManager. ProcessProjectDiff passes on only the record-table part of a diff, and
 * add-record diffs are then routed by table id to one of three handlers. Tracked issues are
 * grouped by the prefix taken from their temporary spiid, with one batch per prefix. Tracked issue
 * history records get one batch each, tied to their parent instance. Intel checklist records share
 * a single batch under the automap checklist prefix.
 */
using System;
using System.Collections.Generic;

using M6Geometry.ObjectProperties;

using m6pb_cs;
using Record = M6Geometry.ObjectProperties.Record;
using Guid = System.Guid;

namespace Scaffold_CSharp
{
    /// <summary>
    /// When the Excel VEO client has queued up offline modifications and they become transmitted, they may need their
    /// spiids fixed. Negative spiids must become server-assigned spiids. This class offers methods to fix those spiids.
    /// </summary>
    public class SpiidFixer
    {
        public static readonly string CHECKLIST_SPIID_PREFIX = "Chk-";
        /// <summary>
        /// This prefix is given to the single batch built for new intel checklist records.
        /// </summary>
        public static readonly string AUTOMAP_CHECKLIST_SPIID_PREFIX = "Chk-A-";

        public static void ProcessProjectDiff(m6pb_cs.ProjectDiff projectDiff, ProjectDiffManager pdManager)
        {
            if (!projectDiff.HasProjectDiffRecordTable)
                return;

            processRecordTableDiff(projectDiff.ProjectDiffRecordTable, pdManager);
        }

        private static void processRecordTableDiff(m6pb_cs.ProjectDiff_RecordTable rtDiff, ProjectDiffManager pdManager)
        {
            // Only added rows are considered; any other diff type returns without registering
            // anything.
            if (rtDiff.DiffType != m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType.AddRecord)
                return;

            Guid tableId = m6pb_cs.Guid.Convert(rtDiff.TableId);

            Guid ti_table = ExcelVEOAddIn.TrackedIssueRecord.RecordMetadataId;
            // The table ids are checked in turn and the first match handles the diff; a table
            // matching none of the three is ignored.
            if (ti_table.Equals(tableId))
            {
                processNewTrackedIssueRecord(rtDiff, pdManager);
                return;
            }

            Guid tih_table = ExcelVEOAddIn.TrackedIssueHistoryRecord.RecordMetadataId;
            if (tih_table.Equals(tableId))
            {
                processNewTrackedIssueHistoryRecord(rtDiff, pdManager);
                return;
            }

            Guid rt_intelChecklist = ExcelVEOAddIn.IntelChecklistRecord.RecordMetadataId;
            if (rt_intelChecklist.Equals(tableId))
            {
                processNewIntelChecklistRecord(rtDiff, pdManager);
                return;
            }
        }

        private static void processNewTrackedIssueRecord(m6pb_cs.ProjectDiff_RecordTable rtDiff, ProjectDiffManager pdManager)
        {
            Guid tableId = m6pb_cs.Guid.Convert(rtDiff.TableId);
            Guid ti_table = ExcelVEOAddIn.TrackedIssueRecord.RecordMetadataId;
            // Re-checks the table id and throws ArgumentOutOfRangeException for any other table,
            // even though processRecordTableDiff routes only matching diffs here.
            if (!ti_table.Equals(tableId))
                throw new ArgumentOutOfRangeException();

            // Sort the records by spiid prefix
            Dictionary<string, List<Record>> spiidPrefix_to_records = new Dictionary<string, List<Record>>();
            foreach (m6pb_cs.Record pb_rec in rtDiff.RowList)
            {
                // find new records
                ExcelVEOAddIn.TrackedIssueRecord newRec = Record.FromRecord(pb_rec) as ExcelVEOAddIn.TrackedIssueRecord;
                // Rows that do not convert to a TrackedIssueRecord are skipped rather than treated
                // as errors.
                if (newRec == null)
                    continue;

                // find new negative spiids
                String tempSpiid = newRec.GetField(ExcelVEOAddIn.TrackedIssueRecord.FMD_SPIID).ValueString;
                // Grouping example: if records r1, r2 and r3 yield prefixes P, P and Q, the map
                // ends with two lists, {r1, r2} under P and {r3} under Q.
                string spiidPrefix = SpiidRequestBatch.GetSpiidPrefixFromTempSpiid(newRec, tempSpiid);
                if (!spiidPrefix_to_records.ContainsKey(spiidPrefix))
                    spiidPrefix_to_records[spiidPrefix] = new List<Record>();

                // build a list of records
                List<Record> recs = spiidPrefix_to_records[spiidPrefix];
                recs.Add(newRec);
            }

            // Create a spiid request batch for each spiid prefix
            foreach (string spiidPrefix in spiidPrefix_to_records.Keys)
            {
                List<Record> spiidRecs = spiidPrefix_to_records[spiidPrefix];
                // There is one registration per distinct prefix, each with a fresh batch built
                // from the prefix alone; an empty row list registers nothing.
                pdManager.RegisterRecordsThatNeedSpiids(spiidRecs, ExcelVEOAddIn.TrackedIssueRecord.FMD_SPIID, new SpiidRequestBatch(spiidPrefix));
            }
        }

        private static void processNewTrackedIssueHistoryRecord(m6pb_cs.ProjectDiff_RecordTable rtDiff, ProjectDiffManager pdManager)
        {
            Guid tableId = m6pb_cs.Guid.Convert(rtDiff.TableId);
            Guid tih_table = ExcelVEOAddIn.TrackedIssueHistoryRecord.RecordMetadataId;
            if (!tih_table.Equals(tableId))
                throw new ArgumentOutOfRangeException();

            foreach (m6pb_cs.Record pb_rec in rtDiff.RowList)
            {
                // find new records
                ExcelVEOAddIn.TrackedIssueHistoryRecord newRec = Record.FromRecord(pb_rec) as ExcelVEOAddIn.TrackedIssueHistoryRecord;
                if (newRec == null)
                    continue;

                // find new negative spiids
                String tempSpiid = newRec.GetField(ExcelVEOAddIn.TrackedIssueHistoryRecord.FMD_SPIID).ValueString;
                m6pb_cs.Field.Builder parentInstanceIdField = newRec.GetField(ExcelVEOAddIn.TrackedIssueHistoryRecord.FMD_PARENT_INSTANCE_ID);
                Guid parentInstanceIdGuid = m6pb_cs.Guid.Convert(parentInstanceIdField.ValueGuid);

                // Each history row is registered on its own, with a batch carrying its prefix, the
                // literals 1 and 2 as given, and the parent instance id read above.
                pdManager.RegisterRecordsThatNeedSpiids(new List<Record>{ newRec }, ExcelVEOAddIn.TrackedIssueHistoryRecord.FMD_SPIID, new SpiidRequestBatch(
                    SpiidRequestBatch.GetSpiidPrefixFromTempSpiid(newRec, tempSpiid),
                    1,
                    2,
                    parentInstanceIdGuid));
            }
        }

        private static void processNewIntelChecklistRecord(m6pb_cs.ProjectDiff_RecordTable rtDiff, ProjectDiffManager pdManager)
        {
            Guid tableId = m6pb_cs.Guid.Convert(rtDiff.TableId);
            Guid rt_intelChecklist = ExcelVEOAddIn.IntelChecklistRecord.RecordMetadataId;
            if (!rt_intelChecklist.Equals(tableId))
                throw new ArgumentOutOfRangeException();

            // Find all new records
            List<Record> allVisibilityRecords = new List<Record>();
            foreach (m6pb_cs.Record pb_rec in rtDiff.RowList)
            {
                // find new records
                ExcelVEOAddIn.IntelChecklistRecord newRec = Record.FromRecord(pb_rec) as ExcelVEOAddIn.IntelChecklistRecord;
                if (newRec == null)
                    continue;
                    
                // Unlike tracked issues, checklist rows are not grouped by their temporary spiid;
                // they all go into one list.
                allVisibilityRecords.Add(newRec);
            }

            // This call runs even when no row converted, so an empty list can be passed to the
            // manager.
            pdManager.RegisterRecordsThatNeedSpiids(allVisibilityRecords, ExcelVEOAddIn.IntelChecklistRecord.FMD_SPIID, new SpiidRequestBatch(
                AUTOMAP_CHECKLIST_SPIID_PREFIX));
        }
    }
}
