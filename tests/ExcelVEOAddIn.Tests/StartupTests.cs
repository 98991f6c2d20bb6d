/*
 * Creates a pick-list table from the ribbon in a logged-in session and types one item name into
 * it, checking that the edit arrives as a pending diff and enables Save.
 */
using System.Linq;
using ExcelVEOEngine;
using m6pb_cs;
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelVEOAddIn.Tests
{
    public class StartupTests
    {
        [Fact]
        public void ACellEditInATableSheetReachesTheProjectDiffManagerAsAPendingChange()
        {
            using (var session = new AddInSession())
            {
                session.LogIn();
                // Creating the table queues exactly one diff.
                session.Ribbon.menuCreateTable.Items.OfType<RibbonButton>().First(i => i.Label == "GenericPickListRecord").PerformClick();
                Assert.Single(session.AddIn.ProjectDiffManager.DiffList);

                Excel.Worksheet ws = session.ActiveSheet;
                int column = VEOProtoHelper.GetColumnIndex(GenericPickListRecord.RecordMetadata, GenericPickListRecord.FMD_ITEM_NAME);
                ((Excel.Range)ws.Cells[2, column]).Value2 = "Pump";

                // The cell edit adds a second diff; its first row holds the typed name.
                Assert.Equal(2, session.AddIn.ProjectDiffManager.DiffList.Count);
                ProjectDiff_RecordTable rowDiff = session.AddIn.ProjectDiffManager.DiffList[1].ProjectDiffRecordTable;
                Assert.Equal("Pump", rowDiff.RowList[0].GetField(GenericPickListRecord.FMD_ITEM_NAME.Index).ValueString);
                Assert.True(session.Ribbon.buttonSave.Enabled);
            }
        }
    }
}
