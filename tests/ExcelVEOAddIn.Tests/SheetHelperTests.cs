/*
 * Exercises sheet helpers directly on a workbook in a new Excel instance, without an add-in
 * session: writing records under headers, naming sheets, and mapping fields to column numbers
 * through a record UI descriptor.
 */
using System.Collections.Generic;
using ExcelVEOAddIn;
using ExcelVEOEngine;
using m6pb_cs;
using Scaffold_CSharp;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Record = M6Geometry.ObjectProperties.Record;

namespace ExcelVEOAddIn.Tests
{
    public class SheetHelperTests
    {
        static Excel.Worksheet NewSheet(out Excel.Workbook wb)
        {
            // Each call starts its own Excel application and a new workbook, and returns its first
            // sheet.
            wb = new Excel.Application().Workbooks.Add();
            return (Excel.Worksheet)wb.Worksheets[1];
        }

        [Fact]
        public void PopulateWorksheetWritesBoldHeadersAndOneRowPerRecord()
        {
            Excel.Workbook wb;
            Excel.Worksheet ws = NewSheet(out wb);
            var records = new List<Record>();
            foreach (string item in new[] { "Pump", "Fan" })
            {
                var r = new GenericPickListRecord();
                r.SetField(GenericPickListRecord.FMD_ITEM_NAME, Field.CreateBuilder().SetValueString(item));
                records.Add(r);
            }
            RecordMetadata rmd = GenericPickListRecord.RecordMetadata;
            int col = VEOProtoHelper.GetColumnIndex(rmd, GenericPickListRecord.FMD_ITEM_NAME);

            // Headers go in row 1 and records from row 2, one row each; the last argument is the
            // date format.
            ExcelUtil.populateWorksheet(ws, rmd, records, 1, 2, "yyyy-mm-dd");

            var header = (Excel.Range)ws.Cells[1, col];
            Assert.Equal(true, header.Font.Bold);
            Assert.False(string.IsNullOrEmpty(header.Value2 as string));
            Assert.Equal("Pump", ((Excel.Range)ws.Cells[2, col]).Value2);
            Assert.Equal("Fan", ((Excel.Range)ws.Cells[3, col]).Value2);
            // One header row plus two records give a used range of three rows.
            Assert.Equal(3, ExcelUtil.GetActualUsedRange(ws).Rows.Count);
        }

        [Fact]
        public void ApplyNameToWorksheetReplacesForbiddenCharactersAndMakesTakenNamesUnique()
        {
            Excel.Workbook wb;
            Excel.Worksheet first = NewSheet(out wb);
            Excel.Worksheet second = (Excel.Worksheet)wb.Worksheets.Add();

            // The slash becomes "-" and the colon ".", giving "Pumps-Fans.A".
            Assert.Equal("Pumps-Fans.A", ExcelUtil.ApplyNameToWorksheet("Pumps/Fans:A", first));
            // The first sheet already has that name, so the second gets "-1" appended.
            Assert.Equal("Pumps-Fans.A-1", ExcelUtil.ApplyNameToWorksheet("Pumps/Fans:A", second));
        }

        [Fact]
        public void ColumnMappingFollowsTheUiDescriptorsColumnIndexNotTheFieldOrder()
        {
            FieldMetadata a = new FieldMetadata.Builder { FieldName = "A", Index = 0 }.Build();
            FieldMetadata b = new FieldMetadata.Builder { FieldName = "B", Index = 1 }.Build();
            FieldMetadata c = new FieldMetadata.Builder { FieldName = "C", Index = 2 }.Build();
            var ruid = RecordUIDescriptor.CreateBuilder()
                .AddFieldUiDescriptor(new FieldUIDescriptor.Builder { Fmd = b, ColumnIndex = 0 }.Build())
                .AddFieldUiDescriptor(new FieldUIDescriptor.Builder { Fmd = a, ColumnIndex = 1 }.Build()).Build();
            // c is in the metadata but has no UI descriptor, and the descriptors list b before a.
            RecordMetadata rmd = new RecordMetadata.Builder { DefaultRuid = ruid }.AddFieldMetadata(a).AddFieldMetadata(b).AddFieldMetadata(c).Build();

            // Column numbers are 1-based: a's ColumnIndex 1 gives column 2, b's 0 gives column 1,
            // and c without a descriptor gives -1.
            Assert.Equal(2, VEOProtoHelper.GetColumnIndex(rmd, a));
            Assert.Equal(1, VEOProtoHelper.GetColumnIndex(rmd, b));
            Assert.Equal(-1, VEOProtoHelper.GetColumnIndex(rmd, c));
            Assert.Equal("B", VEOProtoHelper.GetFuidFromColumnNumber(ruid, 1).Fmd.FieldName);
            // Only two descriptors exist, so column 3 finds none and gives null.
            Assert.Null(VEOProtoHelper.GetFuidFromColumnNumber(ruid, 3));
        }
    }
}
