/*
 * Creates a RecordToRowAdapter for a record's metadata, then customises it for the record types it
 * recognises. Each branch compares the metadata with a known record type; only the first match
 * applies. A match either adds field validators, which show a message box and return false to
 * reject a value, or sets which fields the adapter is told hold the modified-by and modified-date
 * values. Metadata that matches none of the listed types gets the adapter exactly as constructed.
 */
using System;
using m6pb_cs;
using Excel = Microsoft.Office.Interop.Excel;
using Cx = CxLibrary;
using M6Geometry.ObjectProperties;
using M6Geometry;
using System.Windows.Forms;


namespace ExcelVEOAddIn
{
    class RecordToRowAdapterFactory
    {
        /// <summary>
        /// Builds a new adapter on every call; nothing is cached or shared between calls.
        /// </summary>
        public static RecordToRowAdapter GetAdapter(m6pb_cs.RecordMetadata recordMetadata)
        {

            RecordToRowAdapter missAdapterForRecord = new RecordToRowAdapter(recordMetadata);

            // Comparison goes through RecordMetadatasEqual, not reference equality, so an equal
            // metadata object from elsewhere still matches.
            if (M6Geometry.ObjectProperties.Record.RecordMetadatasEqual(recordMetadata, IntelCxItemRecord.RecordMetadata))
            {
                missAdapterForRecord.SetValidatorForField(IntelCxItemRecord.FMD_CX_ITEM_ID, delegate(
                    m6pb_cs.FieldMetadata fmd, m6pb_cs.Field.Builder field, M6Geometry.ObjectProperties.Record record)
                {
                    // An ID such as "A/B" is rejected after the user sees the message, while "AB"
                    // passes.
                    if (field.ValueString.Contains("/"))
                    {
                        MessageBox.Show("Cx Item IDs may not contain the character \"/\"");
                        return false;
                    }
                    return true;
                });
                missAdapterForRecord.SetValidatorForField(IntelCxItemRecord.FMD_INACTIVE, delegate(
                    m6pb_cs.FieldMetadata fmd, m6pb_cs.Field.Builder field, M6Geometry.ObjectProperties.Record record)
                {
                    // Rejects an unset integer as well as any value outside 0 and 1. For example,
                    // 2 fails, while 0 or 1 passes.
                    if (!field.HasValueInt || (field.ValueInt != 0 && field.ValueInt != 1))
                    {
                        MessageBox.Show("Inactive must be set to 0 or 1");
                        return false;
                    }
                    return true;
                });
            }
            else if (M6Geometry.ObjectProperties.Record.RecordMetadatasEqual(recordMetadata, IntelChecklistRecord.RecordMetadata))
            {
                missAdapterForRecord.SetFieldModifiedBy(IntelChecklistRecord.FMD_MODIFIED_BY);
                missAdapterForRecord.SetFieldModifiedDate(IntelChecklistRecord.FMD_MODIFIED_DATE);
            }
            else if (M6Geometry.ObjectProperties.Record.RecordMetadatasEqual(recordMetadata, TrackedIssueRecord.RecordMetadata))
            {
                missAdapterForRecord.SetFieldModifiedBy(TrackedIssueRecord.FMD_LAST_MODIFIED_BY);
                missAdapterForRecord.SetFieldModifiedDate(TrackedIssueRecord.FMD_LAST_MODIFIED_DATE);
            }
            else if (M6Geometry.ObjectProperties.Record.RecordMetadatasEqual(recordMetadata, TrackedIssueHistoryRecord.RecordMetadata))
            {
                // Passes null for modified-by but still names a modified-date field. The
                // inspection and inspection-detail branches below follow the same pattern.
                missAdapterForRecord.SetFieldModifiedBy(null);
                missAdapterForRecord.SetFieldModifiedDate(TrackedIssueHistoryRecord.FMD_LAST_MODIFIED_DATE);
            }
            else if (M6Geometry.ObjectProperties.Record.RecordMetadatasEqual(recordMetadata, ConnectionRecord.RecordMetadata))
            {
                // Only modified-by is set here; the modified-date setting is left as the
                // constructor made it.
                missAdapterForRecord.SetFieldModifiedBy(null);
            }
            else if (M6Geometry.ObjectProperties.Record.RecordMetadatasEqual(recordMetadata, InspectionRecord.RecordMetadata))
            {
                missAdapterForRecord.SetFieldModifiedBy(null);
                missAdapterForRecord.SetFieldModifiedDate(InspectionRecord.FMD_LAST_MODIFIED_DATE);
            }
            else if (M6Geometry.ObjectProperties.Record.RecordMetadatasEqual(recordMetadata, InspectionDetailRecord.RecordMetadata))
            {
                missAdapterForRecord.SetFieldModifiedBy(null);
                missAdapterForRecord.SetFieldModifiedDate(InspectionDetailRecord.FMD_LAST_MODIFIED_DATE);
            }
            else if (M6Geometry.ObjectProperties.Record.RecordMetadatasEqual(recordMetadata, DailyInspectionReportRecord.RecordMetadata))
            {
                missAdapterForRecord.SetFieldModifiedBy(DailyInspectionReportRecord.FMD_LAST_MODIFIED_BY);
                missAdapterForRecord.SetFieldModifiedDate(DailyInspectionReportRecord.FMD_LAST_MODIFIED_DATE);
            }
            // Returned whether or not any branch matched.
            return missAdapterForRecord;
        }
    }
}
