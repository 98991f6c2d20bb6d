/*
 * Checks the IntelCx item adapter both ways between a record and a sheet row, inside a logged-in
 * add-in session. A record with a CX item id and an inactive flag of 0 is loaded into a one-row
 * array, written to sheet row 2 and read back equal, with its instance id in the adapter's
 * property-id column. Typing an id with a slash then brings up a message box, keeps the record's
 * old id and puts the old value back in the cell, while an id with a dash is taken.
 */
using System;
using System.Collections.Generic;
using ExcelVEOEngine;
using m6pb_cs;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;

namespace ExcelVEOAddIn.Tests
{
    public class RecordToRowAdapterTests
    {
        [Fact]
        public void RowsRoundTripThroughTheAdapterAndACxItemIdWithASlashIsRefused()
        {
            using (var session = new AddInSession())
            {
                session.LogIn();
                RecordToRowAdapter adapter = RecordToRowAdapterFactory.GetAdapter(IntelCxItemRecord.RecordMetadata);
                Record item = Record.FromRecord(new m6pb_cs.Record.Builder { TypeId = IntelCxItemRecord.RecordMetadata.Id }.Build());
                item.InstanceId = Guid.NewGuid();
                item.SetField(IntelCxItemRecord.FMD_CX_ITEM_ID, Field.CreateBuilder().SetValueString("AHU-1"));
                item.SetField(IntelCxItemRecord.FMD_INACTIVE, new Field.Builder { ValueInt = 0 });

                // One row of the adapter's width; LoadRecordIntoRow fills row index 0 of this
                // array.
                object[,] block = new object[1, adapter.ColumnCount];
                adapter.LoadRecordIntoRow(ref block, 0, item);
                Excel.Worksheet ws = session.ActiveSheet;
                Excel.Range row = ws.get_Range(ws.Cells[2, 1], ws.Cells[2, adapter.ColumnCount]);
                row.Value2 = block;
                Assert.Equal(item.InstanceId.ToString(), ((Excel.Range)ws.Cells[2, adapter.ColumnIndexUsedForPropertyId]).Value2);
                Assert.True(Record.RecordsAreEqual(item, adapter.GetUpdatedRecord(row, item)));

                var idCell = (Excel.Range)ws.Cells[2, VEOProtoHelper.GetColumnIndex(IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID)];
                idCell.Value2 = "AHU/2";
                var shown = new List<string>();
                Record refused;
                // The refusal opens a modal message box; this answer closes it and keeps its texts
                // for the check below.
                using (new DialogAnswers(DialogAnswers.Close(shown)))
                {
                    refused = adapter.GetUpdatedRecord(idCell, item);
                }
                Assert.Contains("may not contain", shown[0]);
                Assert.Equal("AHU-1", refused.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString);
                Assert.Equal("AHU-1", idCell.Value2);

                idCell.Value2 = "AHU-2";
                Assert.Equal("AHU-2", adapter.GetUpdatedRecord(idCell, item).GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString);
            }
        }
    }
}
