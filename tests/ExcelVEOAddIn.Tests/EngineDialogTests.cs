/*
 * Drives the engine's Advanced, query and schema dialogs from the ribbon of a freshly started
 * add-in session. Each test wraps one ribbon click in DialogAnswers, passing one callback per form
 * the click should open, listed in the order the forms appear; each callback fills in controls and
 * presses buttons as a user would. Afterwards the test checks what reached the add-in, its saved
 * settings, the pending diff list or, after Save, what the server sends back on a later login.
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

namespace ExcelVEOAddIn.Tests
{
    /// <summary>The engine's dialogs opened from the admin menu: Advanced (with the query dialog) and the schema dialog.</summary>
    public class EngineDialogTests
    {
        /// <summary>
        /// Keys are (table name, query name) pairs, the same shape SavedQueryMap uses as keys and
        /// the saved-queries menu items carry as their Tag.
        /// </summary>
        static readonly KeyValuePair<string, string> Pumps = new KeyValuePair<string, string>("GenericPickListRecord", "Pumps");
        static readonly KeyValuePair<string, string> Fans = new KeyValuePair<string, string>("GenericPickListRecord", "Fans");

        /// <summary>
        /// Searches every nested control, not just the form's direct children, and takes the first
        /// match; a renamed control makes the indexer throw here, so the test fails at the lookup
        /// instead of silently doing nothing.
        /// </summary>
        static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        /// <summary>A query the add-in saved itself has no id until the server's saved query rows replace it.</summary>
        static bool SavedOnServer(AddInSession session, KeyValuePair<string, string> key) =>
            session.AddIn.SavedQueryMap.ContainsKey(key) && !m6pb_cs.Guid.Convert(session.AddIn.SavedQueryMap[key].Key).Equals(System.Guid.Empty);

        [Fact]
        public void TheAdvancedDialogsServerUrlReachesTheAddInAndItsSetting()
        {
            using (var session = new AddInSession())
            {
                // The single callback answers the Advanced dialog: it types the new URL and
                // presses Apply, which both closes the dialog and hands the URL on.
                using (new DialogAnswers(form => { Find<TextBox>(form, "textBoxUrl").Text = "veo.example:8441"; Find<Button>(form, "buttonApply").PerformClick(); }))
                    session.Ribbon.buttonAdvanced.PerformClick();
                Assert.Equal("veo.example:8441", session.AddIn.ServerUrl);
                // Checks the persisted setting as well as the live property, so a URL that reached
                // only one of them fails the test.
                Assert.Equal("veo.example:8441", Properties.Settings.Default.M6_LAST_SELECTED_SERVER_URL);
            }
        }

        [Fact]
        public void TheAdvancedDialogRefusesAnInvalidUrlAndPort()
        {
            using (var session = new AddInSession())
            {
                // Remembered so the final assertion can show that neither refused value replaced
                // the working URL.
                string url = session.AddIn.ServerUrl;
                var texts = new List<string>();
                Action<Form> advanced = form =>
                {
                    // A space in the host and two port separators make this URL invalid, so Apply
                    // shows the first message box instead of closing the dialog.
                    Find<TextBox>(form, "textBoxUrl").Text = "no host:1:2";
                    Find<Button>(form, "buttonApply").PerformClick();
                    // 70000 is above the largest TCP port, 65535; ValidateChildren runs the form's
                    // validation, which shows the second message box.
                    Find<TextBox>(form, "textBoxPort").Text = "70000";
                    form.ValidateChildren();
                    // Reset puts a valid port back before Cancel, so the dialog can close without
                    // anything being applied.
                    Find<Button>(form, "buttonResetPort").PerformClick();
                    Find<Button>(form, "buttonCancel").PerformClick();
                };
                // After the Advanced callback come two Close answers, one for each message box;
                // both push their text into the same list in the order they were shown.
                using (new DialogAnswers(advanced, DialogAnswers.Close(texts), DialogAnswers.Close(texts)))
                    session.Ribbon.buttonAdvanced.PerformClick();
                Assert.Contains("valid Server URL", texts[0]);
                Assert.Contains("Viewer port is not valid", texts[1]);
                Assert.Equal(url, session.AddIn.ServerUrl);
            }
        }

        /// <summary>
        /// A pick list with the items Pump and Fan and two saved queries of all its rows is saved; in the Advanced
        /// dialog one query is deleted and the other edited in the query dialog to "item name = Pump", then saved.
        /// </summary>
        [Fact]
        public void SavedQueriesEditedInTheQueryDialogAndDeletedReachTheServerOnSave()
        {
            using (var session = new AddInSession())
            {
                session.LogIn();
                // The create-table menu item labelled with the table name opens a new, empty table
                // sheet for that record type.
                session.Ribbon.menuCreateTable.Items.OfType<RibbonButton>().First(i => i.Label == Pumps.Key).PerformClick();
                // The item-name column is looked up from the record metadata, so the test does not
                // depend on where that field sits.
                int column = VEOProtoHelper.GetColumnIndex(GenericPickListRecord.RecordMetadata, GenericPickListRecord.FMD_ITEM_NAME);
                ((Excel.Range)session.ActiveSheet.Cells[2, column]).Value2 = "Pump";
                ((Excel.Range)session.ActiveSheet.Cells[3, column]).Value2 = "Fan";
                // Neither saved query has a filter, so both cover every row; the first text box on
                // the prompt takes the query name.
                foreach (string name in new[] { Pumps.Value, Fans.Value })
                {
                    using (new DialogAnswers(form => { form.Controls.OfType<TextBox>().First().Text = name; form.DialogResult = DialogResult.OK; }))
                        session.Ribbon.buttonSaveQuery.PerformClick();
                }
                session.Ribbon.buttonSave.PerformClick();
                // Save is asynchronous; the wait ends when the project diff manager has no
                // publishes left in flight.
                session.WaitFor(() => !session.AddIn.ProjectDiffManager.HasPendingProjectDiffs, "the publish");

                // The stored bytes of the unfiltered query, used later to prove the edit changed
                // it.
                byte[] unfiltered = session.AddIn.SavedQueryMap[Pumps].Value.ToByteArray();
                Action<Form> advanced = form =>
                {
                    Find<ComboBox>(form, "comboBoxTable").SelectedItem = Pumps.Key;
                    Find<ComboBox>(form, "comboBoxQuery").SelectedItem = Fans.Value;
                    // Fans is deleted first; the query combo is then set to Pumps, and Edit opens
                    // the query dialog, which the second callback answers before Apply runs.
                    Find<Button>(form, "buttonDeleteQuery").PerformClick();
                    Find<ComboBox>(form, "comboBoxQuery").SelectedItem = Pumps.Value;
                    Find<Button>(form, "buttonEditQuery").PerformClick();
                    Find<Button>(form, "buttonApply").PerformClick();
                };
                Action<Form> queryDialog = form =>
                {
                    // The column combo is assumed to list fields in the order of the default UI
                    // descriptor list, so the item-name field's index in that list selects it.
                    Find<ComboBox>(form, "comboBoxColumn").SelectedIndex = GenericPickListRecord.RecordMetadata.DefaultRuid.FieldUiDescriptorList
                        .ToList().FindIndex(f => f.Fmd.FieldName == GenericPickListRecord.FMD_ITEM_NAME.FieldName);
                    Find<TextBox>(form, "textBoxValue").Text = "Pump";
                    Find<Button>(form, "buttonOK").PerformClick();
                };
                using (new DialogAnswers(advanced, queryDialog))
                    session.Ribbon.buttonAdvanced.PerformClick();
                session.Ribbon.buttonSave.PerformClick();
                session.WaitFor(() => !session.AddIn.ProjectDiffManager.HasPendingProjectDiffs, "the publish");

                // A Discard after the Save keeps the saved queries as saved.
                ((Excel.Range)session.ActiveSheet.Cells[2, column]).Value2 = "Valve";
                // A changed cell makes Discard ask for confirmation; closing that prompt lets the
                // discard go ahead, and its text is not checked.
                using (new DialogAnswers(DialogAnswers.Close(new List<string>())))
                    session.Ribbon.buttonDiscard.PerformClick();
                Assert.DoesNotContain(session.Ribbon.menuSavedQueries.Items, i => Fans.Equals(i.Tag));
                // The Pumps query kept after Discard is the filtered one, so its bytes no longer
                // match the unfiltered copy.
                Assert.NotEqual(unfiltered, session.AddIn.SavedQueryMap[Pumps].Value.ToByteArray());

                // Logged in again (the table sheets closed), the saved queries are what the server holds.
                using (new DialogAnswers(form => form.Controls.OfType<Button>().First(b => b.Text.Contains("Yes")).PerformClick()))
                    session.Ribbon.buttonDisconnect.PerformClick();
                // The second login reloads saved queries from the server rather than from what the
                // add-in held in memory.
                session.LogIn();
                // A query the add-in saved locally has an empty id, so waiting for a non-empty one
                // ensures the map now holds the server's rows.
                session.WaitFor(() => SavedOnServer(session, Pumps), "the saved queries");
                Assert.False(session.AddIn.SavedQueryMap.ContainsKey(Fans));
                session.Ribbon.menuSavedQueries.Items.OfType<RibbonButton>().Single(i => Pumps.Equals(i.Tag)).PerformClick();
                session.WaitFor(() => "Pump".Equals(((Excel.Range)session.ActiveSheet.Cells[2, column]).Value2), "the query's rows");
                // Row 3 stays empty because the filter "item name = Pump" leaves out the Fan row.
                Assert.Null(((Excel.Range)session.ActiveSheet.Cells[3, column]).Value2);
            }
        }

        [Fact]
        public void ATableDesignedInTheSchemaDialogBecomesATableOnSave()
        {
            using (var session = new AddInSession())
            {
                session.LogIn();
                // A plain worksheet whose first row holds the column headers the schema dialog is
                // asked to use.
                var sheet = (Excel.Worksheet)session.App.ActiveWorkbook.Worksheets.Add();
                sheet.Name = "Pumps";
                ((Excel.Range)sheet.Cells[1, 1]).Value2 = "Tag";
                ((Excel.Range)sheet.Cells[1, 2]).Value2 = "Flow Rate";
                using (new DialogAnswers(form => { Find<CheckBox>(form, "checkBoxExcelHeader").Checked = true; Find<Button>(form, "buttonOk").PerformClick(); }))
                    session.Ribbon.buttonDesignTable.PerformClick();
                // Designing a table only queues one diff; its table definition already holds the
                // header names as field display names.
                RecordMetadata rmd = session.AddIn.ProjectDiffManager.DiffList.Single().ProjectDiffRecordTable.TableDefinition;
                Assert.Equal(new[] { "Tag", "Flow Rate" }, rmd.DefaultRuid.FieldUiDescriptorList.Take(2).Select(f => f.FieldDisplayName));

                session.Ribbon.buttonSave.PerformClick();
                // The table exists on the server only once the publish completes, which shows as
                // the new entry in the query-table menu.
                session.WaitFor(() => session.Ribbon.menuQueryTable.Items.Any(i => i.Label == "Pumps"), "the new table in the table list");
            }
        }

        [Fact]
        public void TheSchemaDialogRefusesAReservedWordAsTableName()
        {
            using (var session = new AddInSession())
            {
                session.LogIn();
                var texts = new List<string>();
                Action<Form> schema = form =>
                {
                    // "Select" is an SQL keyword, so OK is refused with a message box, and Cancel
                    // then closes the schema dialog.
                    Find<ComboBox>(form, "comboBoxSchemaName").Text = "Select";
                    Find<Button>(form, "buttonOk").PerformClick();
                    Find<Button>(form, "buttonCancel").PerformClick();
                };
                using (new DialogAnswers(schema, DialogAnswers.Close(texts)))
                    session.Ribbon.buttonDesignTable.PerformClick();
                Assert.Contains("reserved by the database", texts.Single());
                // The refused name must leave no pending diff behind.
                Assert.Empty(session.AddIn.ProjectDiffManager.DiffList);
            }
        }
    }
}
