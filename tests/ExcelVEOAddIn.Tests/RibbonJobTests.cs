/*
 * Drives the add-in's ribbon buttons end to end against a local server, with one AddInSession per
 * test in a using block. SavedTable creates a GenericPickListRecord table from the create menu,
 * types the given items into the item column from row 2 down and calls Save. Save clicks Save and
 * then polls until nothing is pending and the table's query menu entry is enabled again. Items
 * reads the item column back, and DialogAnswers hands each modal dialog a scripted answer such as
 * Press or Close, in the order the dialogs open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ExcelVEOEngine;
using m6pb_cs;
using Microsoft.Office.Tools.Ribbon;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Guid = System.Guid;

namespace ExcelVEOAddIn.Tests
{
    /// <summary>The main ribbon's jobs, on a GenericPickListRecord table the add-in creates and saves.</summary>
    public class RibbonJobTests
    {
        const string Table = "GenericPickListRecord";
        /// <summary>
        /// Index of the item-name field in the record metadata, used directly as the Excel column
        /// number in every Cell call below.
        /// </summary>
        static readonly int ItemColumn = VEOProtoHelper.GetColumnIndex(GenericPickListRecord.RecordMetadata, GenericPickListRecord.FMD_ITEM_NAME);

        static Excel.Range Cell(Excel.Worksheet ws, int row, int column) => (Excel.Range)ws.Cells[row, column];

        static List<string> Items(Excel.Worksheet ws)
        {
            var items = new List<string>();
            // Reads from row 2 down to the first empty cell, so a blank cell in the middle ends
            // the list; row 1 holds the header.
            for (int row = 2; Cell(ws, row, ItemColumn).Value2 != null; row++) items.Add((string)Cell(ws, row, ItemColumn).Value2);
            return items;
        }

        /// <summary>
        /// Null while the table is not in the query menu; SingleOrDefault throws if two entries
        /// share the label.
        /// </summary>
        static RibbonButton QueryItem(AddInSession s) => s.Ribbon.menuQueryTable.Items.OfType<RibbonButton>().SingleOrDefault(i => i.Label == Table);

        /// <summary>Save on the ribbon, then wait until the publish is complete and the table is queryable again.</summary>
        static void Save(AddInSession s)
        {
            s.Ribbon.buttonSave.PerformClick();
            // QueryItem is looked up on each poll because the menu can be rebuilt while the
            // publish runs.
            s.WaitFor(() => !s.AddIn.ProjectDiffManager.HasPendingProjectDiffs && QueryItem(s) != null && QueryItem(s).Enabled, "the publish");
        }

        /// <summary>A new table with one row per item, saved; its sheet shows the server's rows.</summary>
        static Excel.Worksheet SavedTable(AddInSession s, params string[] items)
        {
            // First throws if the create menu has no entry for the table; the new table's sheet
            // becomes the active sheet.
            s.Ribbon.menuCreateTable.Items.OfType<RibbonButton>().First(i => i.Label == Table).PerformClick();
            Excel.Worksheet ws = s.ActiveSheet;
            // Item i goes to row 2 + i, so "Pump", "Fan" fill rows 2 and 3.
            for (int i = 0; i < items.Length; i++) Cell(ws, 2 + i, ItemColumn).Value2 = items[i];
            Save(s);
            // Waits for column 1 of the first row and for the same number of items, so the sheet
            // holds the rows as the server sent them back.
            s.WaitFor(() => Cell(ws, 2, 1).Value2 != null && Items(ws).Count == items.Length, "the saved rows back from the server");
            return ws;
        }

        /// <summary>
        /// Returns a dialog answer that records the dialog's caption in shown, if given, then
        /// clicks the first button, at any depth, whose text matches; First throws if none does.
        /// </summary>
        static Action<Form> Press(string button, List<string> shown = null) => form =>
        {
            if (shown != null) shown.Add(form.Text);
            All(form).OfType<Button>().First(b => b.Text == button).PerformClick();
        };

        /// <summary>
        /// Depth-first: the control itself, then each child's subtree in order.
        /// </summary>
        static IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));

        [Fact]
        public void LogInAndChooseAProject()
        {
            using (var s = new AddInSession())
            {
                s.LogIn(VeoServerProcess.CampusName);
                Assert.Equal(VeoServerProcess.CampusName, s.AddIn.ActiveVEOProject.ProjectName);
                // The server's seed lists the Tower project before the Campus project, and the
                // dropdown must keep that order.
                Assert.Equal(new[] { VeoServerProcess.TowerName, VeoServerProcess.CampusName }, s.Ribbon.dropDownProjects.Items.Select(i => i.Label));
                Assert.Equal(VeoServerProcess.CampusName, s.Ribbon.dropDownProjects.SelectedItem.Label);
            }
        }

        [Fact]
        public void QueryATableIntoASheet()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                SavedTable(s, "Pump", "Fan");
                ((Excel.Worksheet)s.App.ActiveWorkbook.Worksheets["Sheet1"]).Activate();

                // Sheet1 was brought to the front first, so the query has to bring the table's
                // sheet forward itself.
                QueryItem(s).PerformClick();
                s.WaitFor(() => s.ActiveSheet.Name == Table, "the table's sheet in front");
                Assert.Equal(new[] { "Pump", "Fan" }, Items(s.ActiveSheet));
            }
        }

        [Fact]
        public void EditARowAndSave()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                Excel.Worksheet ws = SavedTable(s, "Pump", "Fan");
                // A data row is selected before the header, which is the order the header rule
                // needs.
                Cell(ws, 2, ItemColumn).Select();
                // Typing in the header row, selected after a row, puts the header back.
                object header = Cell(ws, 1, ItemColumn).Value2;
                Cell(ws, 1, ItemColumn).Select();
                Cell(ws, 1, ItemColumn).Value2 = "Typed";
                Assert.Equal(header, Cell(ws, 1, ItemColumn).Value2);
                Cell(ws, 2, ItemColumn).Value2 = "Pump 2";
                // The edit alone must enable Save.
                Assert.True(s.Ribbon.buttonSave.Enabled);
                Save(s);

                // Clearing the cell makes the wait below pass only once the query has rewritten
                // the row.
                Cell(ws, 2, ItemColumn).Value2 = null;
                QueryItem(s).PerformClick();
                s.WaitFor(() => Cell(ws, 2, ItemColumn).Value2 != null, "the second query");
                Assert.Equal(new[] { "Pump 2", "Fan" }, Items(ws));
            }
        }

        [Fact]
        public void AddARowAndDeleteARow()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                Excel.Worksheet ws = SavedTable(s, "Pump", "Fan");
                // Rows 2 and 3 hold Pump and Fan, so row 4 is the first empty row and typing there
                // adds a row; the add-in fills its column 1.
                Cell(ws, 4, ItemColumn).Value2 = "Valve";
                Assert.NotNull(Cell(ws, 4, 1).Value2);
                ((Excel.Range)ws.Rows[2]).EntireRow.Delete();
                // One diff for the added row and one for the deleted Pump row.
                Assert.Equal(2, s.AddIn.ProjectDiffManager.DiffList.Count);
                Save(s);

                // Cleared so the wait below sees only this query's status text.
                s.App.StatusBar = "";
                QueryItem(s).PerformClick();
                s.WaitFor(() => (s.App.StatusBar as string ?? "").Contains("Query response complete"), "the query's answer");
                Assert.Equal(new[] { "Fan", "Valve" }, Items(ws));

                // Deleting all rows and answering No to the warning puts them back, with nothing pending; the next edit is an edit.
                using (new DialogAnswers(Press("No")))
                    ws.get_Range("A2:A3").EntireRow.Delete();
                // Both rows are back in their original order after the No answer.
                Assert.Equal(new[] { "Fan", "Valve" }, Items(ws));
                Assert.False(s.AddIn.ProjectDiffManager.HasPendingProjectDiffs);
                using (new DialogAnswers(Press("OK")))
                    Cell(ws, 2, ItemColumn).Value2 = "Fan 2";
                // The OK answer closes the dialog this first edit shows, and the edit must count
                // as exactly one diff.
                Assert.Single(s.AddIn.ProjectDiffManager.DiffList);
            }
        }

        [Fact]
        public void RowsDeletedFromTwoBlocksAndAnsweredNoComeBackInPlace()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // Items A to G fill rows 2 to 8.
                Excel.Worksheet ws = SavedTable(s, "A", "B", "C", "D", "E", "F", "G");
                List<string> before = Items(ws);
                // The two blocks are rows 2 to 4 (A, B, C) and rows 6 to 8 (E, F, G), leaving D
                // between them in row 5.
                using (new DialogAnswers(Press("No")))
                    ws.get_Range("A2:A4,A6:A8").EntireRow.Delete();
                Assert.Equal(before, Items(ws));
                Assert.False(s.AddIn.ProjectDiffManager.HasPendingProjectDiffs);
                ((Excel.Range)ws.Rows[3]).EntireRow.Delete();
                // A plain single-row delete afterwards gives exactly one diff, so the refused
                // delete left nothing behind.
                Assert.Single(s.AddIn.ProjectDiffManager.DiffList);
            }
        }

        [Fact]
        public void DiscardPendingChanges()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                Excel.Worksheet ws = SavedTable(s, "Pump");
                Cell(ws, 2, ItemColumn).Value2 = "Pump 2";
                // Closes the confirmation Discard shows and keeps none of its texts.
                using (new DialogAnswers(DialogAnswers.Close(new List<string>())))
                    s.Ribbon.buttonDiscard.PerformClick();

                Assert.False(s.AddIn.ProjectDiffManager.HasPendingProjectDiffs);
                Assert.False(s.Ribbon.buttonSave.Enabled);
                // Equals is called on the string literal because Value2 is an object and may be
                // null.
                s.WaitFor(() => "Pump".Equals(Cell(ws, 2, ItemColumn).Value2), "the table as the server has it");
            }
        }

        [Fact]
        public void AnUpdateNoticeFromAnotherClientsPublishThenUpdate()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                Excel.Worksheet ws = SavedTable(s, "Pump");
                using (var other = new TestClient(s.Server))
                {
                    // A second client, logged in to the Tower project, publishes a change that the
                    // session did not make.
                    other.LogIn(VeoServerProcess.Admin, VeoServerProcess.AdminPassword, VeoServerProcess.TowerName);
                    var fan = new GenericPickListRecord();
                    fan.SetField(GenericPickListRecord.FMD_ITEM_NAME, Field.CreateBuilder().SetValueString("Fan"));
                    // Queues an added record with item "Fan" as a diff on the other client.
                    other.RecordTableManager.createProjectDiffIfChangedAndAddToProjectDiffManager(null, fan, false, "Fan");
                    var shown = new List<string>();
                    // The notice is answered with Update Later, and its caption is recorded.
                    using (new DialogAnswers(Press("Update Later", shown)))
                    {
                        Assert.True(other.Publish().Success);
                        // The wait stays inside the using block so that the answer handler is
                        // still attached when the notice opens.
                        s.WaitFor(() => shown.Count == 1, "the updates notice");
                    }
                    Assert.Equal("Updates Available", shown[0]);
                    // Until the update runs, the label shows that updates are waiting.
                    Assert.Equal("Update (available)", s.Ribbon.buttonUpdate.Label);
                }
                s.Ribbon.buttonUpdate.PerformClick();
                // Pump plus the other client's Fan.
                s.WaitFor(() => Items(ws).Count == 2, "the updated table");
                Assert.Equal("Update", s.Ribbon.buttonUpdate.Label);

                // With a pending edit, Discard and Update drops the edit and shows the server's rows.
                Cell(ws, 2, ItemColumn).Value2 = "Valve";
                using (new DialogAnswers(Press("Discard and Update")))
                    s.Ribbon.buttonUpdate.PerformClick();
                Assert.False(s.AddIn.ProjectDiffManager.HasPendingProjectDiffs);
                Assert.False(s.Ribbon.buttonSave.Enabled);
                s.WaitFor(() => "Pump".Equals(Cell(ws, 2, ItemColumn).Value2), "the table as the server has it");
            }
        }

        [Fact]
        public void SaveTheActiveTablesQueryUnderANameAndRunIt()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                Excel.Worksheet ws = SavedTable(s, "Pump", "Fan");
                // Types the name into the dialog's only text box and closes the dialog with OK;
                // Single throws if the dialog has no text box or more than one.
                using (new DialogAnswers(form => { All(form).OfType<TextBox>().Single().Text = "All items"; form.DialogResult = DialogResult.OK; }))
                    s.Ribbon.buttonSaveQuery.PerformClick();
                // The saved query reaches the server only with this publish.
                Save(s);
                s.WaitFor(() => s.Ribbon.menuSavedQueries.Items.Count == 1, "the saved query from the server");
                // Menu labels take the form "table: query name".
                Assert.Equal(Table + ": All items", s.Ribbon.menuSavedQueries.Items[0].Label);

                // With row 2 empty, Items counts 0, so the wait below passes only after the saved
                // query refills the sheet.
                Cell(ws, 2, ItemColumn).Value2 = null;
                ((RibbonButton)s.Ribbon.menuSavedQueries.Items[0]).PerformClick();
                s.WaitFor(() => Items(ws).Count == 2, "the saved query's rows");
            }
        }

        [Fact]
        public void DeleteTheActiveTable()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                SavedTable(s, "Pump");
                using (new DialogAnswers(Press("Yes")))
                    s.Ribbon.buttonDeleteTable.PerformClick();
                // The sheet goes at once, but the server still lists the table until the Save
                // below.
                Assert.DoesNotContain(s.App.ActiveWorkbook.Worksheets.Cast<Excel.Worksheet>(), w => w.Name == Table);
                s.Ribbon.buttonSave.PerformClick();
                s.WaitFor(() => !s.AddIn.ProjectDiffManager.HasPendingProjectDiffs && QueryItem(s) == null, "the table gone from the server's list");
            }
        }

        [Fact]
        public void AColumnRenamedInTheConfigSheetReachesTheServerOnSave()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // A second table type, created and saved so that its query menu entry exists
                // before it is configured.
                s.Ribbon.menuCreateTable.Items.OfType<RibbonButton>().First(i => i.Label == "TrackedIssueRecord").PerformClick();
                s.Ribbon.buttonSave.PerformClick();
                Func<RibbonButton> item = () => s.Ribbon.menuQueryTable.Items.OfType<RibbonButton>().SingleOrDefault(i => i.Label == "TrackedIssueRecord");
                s.WaitFor(() => item() != null && item().Enabled, "the new table");

                // The config sheet is named after the table plus "-Config", with field names in
                // column 1 and display names in column 2.
                s.Ribbon.buttonConfigureTable.PerformClick();
                s.WaitFor(() => s.ActiveSheet.Name == "TrackedIssueRecord-Config", "the config sheet");
                Excel.Worksheet config = s.ActiveSheet;
                Assert.Equal("FMD_SPATIAL_NODE_LOCATION", Cell(config, 2, 1).Value2);
                Cell(config, 2, 2).Value2 = "Location";
                // Renaming a display name is itself a pending change.
                Assert.True(s.AddIn.ProjectDiffManager.HasPendingProjectDiffs);
                // A cell just below the listed fields is no field's and is left alone.
                int below = 2;
                while (Cell(config, below, 1).Value2 != null) below++;
                // The status bar is cleared and any message box is collected, so the asserts below
                // can show that the stray cell raised no message and added no diff.
                s.App.StatusBar = "";
                var messages = new List<string>();
                using (new DialogAnswers(DialogAnswers.Close(messages)))
                    Cell(config, below, 2).Value2 = "Extra";
                Assert.Empty(messages);
                Assert.Equal("", s.App.StatusBar);
                Assert.Single(s.AddIn.ProjectDiffManager.DiffList);
                s.Ribbon.buttonSave.PerformClick();

                // Reads the display name from the metadata kept in the ribbon entry's Tag, which
                // is refreshed from the server.
                Func<string> shown = () => ((RecordMetadata)item().Tag).DefaultRuid.FieldUiDescriptorList
                    .Single(f => f.Fmd.FieldName == "FMD_SPATIAL_NODE_LOCATION").FieldDisplayName;
                s.WaitFor(() => !s.AddIn.ProjectDiffManager.HasPendingProjectDiffs && item() != null && shown() == "Location", "the renamed column in the table list");
            }
        }

        [Fact]
        public void AWrongPasswordThreeTimesLeavesTheUserLoggedOut()
        {
            using (var s = new AddInSession())
            {
                var shown = new List<string>();
                Action<Form> wrong = DialogAnswers.LogIn(VeoServerProcess.Admin, VeoServerProcess.Account, "wrong");
                // Six answers in turn: the login form with a wrong password, then the error box
                // closed, three times over.
                using (var answers = new DialogAnswers(wrong, DialogAnswers.Close(shown), wrong, DialogAnswers.Close(shown), wrong, DialogAnswers.Close(shown)))
                {
                    s.Ribbon.buttonConnect.PerformClick();
                    // All six were used, so exactly three login attempts were made.
                    Assert.Equal(0, answers.Unused);
                }
                Assert.Equal(3, shown.Count);
                Assert.False(s.AddIn.NetworkManager.UserLoggedIn);
                // With no login, no projects are listed.
                Assert.Empty(s.Ribbon.dropDownProjects.Items);
            }
        }
    }
}
