/*
 * Runs each command on the Cx ribbon tab against a live add-in session, one session per test. A
 * test logs in, seeds records by queuing them as table-definition diffs and pressing Save
 * (Publish), then queries sheets, selects cells or writes input sheets and clicks a ribbon button.
 * Dialogs the command opens are answered in order by a DialogAnswers scope wrapped around the
 * click. Results are read back from the add-in's queued project diffs through Pending, or from the
 * sheets and task panes the command shows. New, CxItem and Phase build records in memory with
 * fresh instance ids, so tests can cross-link records before publishing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CxLibrary;
using ExcelVEOEngine;
using m6pb_cs;
using Microsoft.Office.Tools.Ribbon;
using Scaffold_CSharp;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using DateTime = System.DateTime;
using DirNode = Scaffold_CSharp.DirNode;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;
using Util = m6pb_cs.Guid;

namespace ExcelVEOAddIn.Tests
{
    /// <summary>The Intel Cx tab's commands, each on Cx records published through the add-in first.</summary>
    public class CxTests
    {
        /// <summary>
        /// The phase name every Phase record, vPlanner row and upload-file header below uses, so
        /// the commands find a matching phase in the configured list.
        /// </summary>
        static readonly string FirstPhase = IntelCxConfig.PhaseNameList[0];

        /// <summary>A new record of the type, with a new id and the fields given as cell values (field, value, field, value ...).</summary>
        static Record New(RecordMetadata rmd, params object[] fieldValues)
        {
            // Starts from an empty protobuf record that carries only the type id, so every field
            // not named in fieldValues stays unset.
            Record r = Record.FromRecord(new m6pb_cs.Record.Builder { TypeId = rmd.Id }.Build());
            // A fresh id per record lets tests link records by InstanceId (a phase's parent, a
            // question's template) before publishing them.
            r.InstanceId = Guid.NewGuid();
            // Arguments come in (field, value) pairs, so the loop steps by two; an odd count makes
            // fieldValues[i + 1] read past the end and throw.
            for (int i = 0; i < fieldValues.Length; i += 2)
            {
                var fmd = (FieldMetadata)fieldValues[i];
                // A Guid is passed as its string form, as a cell would hold it, so it goes through
                // the same Excel-value conversion as typed text.
                r.SetField(fmd, Record.CreateFieldFromExcelValue(fieldValues[i + 1] is Guid ? fieldValues[i + 1].ToString() : fieldValues[i + 1], fmd, null));
            }
            return r;
        }

        /// <summary>
        /// Every Cx item gets the given id and the workspace "MEP"; more pairs are appended, so
        /// CxItem("CX-1", FMD_STATUS, "Not Started") adds a status field.
        /// </summary>
        static Record CxItem(string id, params object[] more) =>
            New(IntelCxItemRecord.RecordMetadata, new object[] { IntelCxItemRecord.FMD_CX_ITEM_ID, id, IntelCxItemRecord.FMD_WORKSPACE, "MEP" }.Concat(more).ToArray());

        /// <summary>
        /// Links the phase to its item through the item's InstanceId; the status defaults to "Not
        /// Started" unless the test needs another.
        /// </summary>
        static Record Phase(Record item, string status = "Not Started") => New(IntelCxItemPhaseRecord.RecordMetadata,
            IntelCxItemPhaseRecord.FMD_PARENT_INSTANCE_ID, item.InstanceId, IntelCxItemPhaseRecord.FMD_PHASE_NAME, FirstPhase, IntelCxItemPhaseRecord.FMD_STATUS, status);

        /// <summary>
        /// The records' tables with their rows, and the empty tables, published as pending changes
        /// and Save; returns once the add-in has the new table list.
        /// </summary>
        static void Publish(AddInSession s, IEnumerable<Record> records, params RecordMetadata[] emptyTables)
        {
            // Records are grouped by type id, so each table's rows share one metadata taken from
            // the first record; empty tables are appended with no rows, e.g. two items and one
            // phase plus one empty table give three tuples.
            var tables = records.GroupBy(r => r.GetRecordMetadataId()).Select(g => Tuple.Create(g.First().GetRecordMetadata(), g.ToList()))
                .Concat(emptyTables.Select(t => Tuple.Create(t, new List<Record>()))).ToList();
            // Each table becomes its own queued diff, so Save has one table definition per type to
            // send.
            foreach (var table in tables)
            {
                // ADD_TABLE_DEFINITION carries both the table's metadata and its rows in one diff.
                var rows = new ProjectDiff_RecordTable.Builder { DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.ADD_TABLE_DEFINITION, TableId = table.Item1.Id, TableDefinition = table.Item1 };
                foreach (Record r in table.Item2)
                {
                    var row = m6pb_cs.Record.CreateBuilder();
                    // Copies the in-memory record into the protobuf row builder that the diff
                    // stores.
                    r.ToRecord(row);
                    rows.AddRow(row);
                }
                s.AddIn.ProjectDiffManager.AddProjectDiff(new ProjectDiff.Builder { ProjectDiffId = Util.Convert(Guid.NewGuid()), ProjectDiffRecordTable = rows.Build(), SummaryText = "test data" }.Build());
            }
            // Save sends the queued diffs; the wait then needs both an empty queue and every
            // table's name in the Query menu, the point at which the add-in knows the new tables.
            s.Ribbon.buttonSave.PerformClick();
            s.WaitFor(() => !s.AddIn.ProjectDiffManager.HasPendingProjectDiffs
                && tables.All(t => s.Ribbon.menuQueryTable.Items.Any(i => i.Label == t.Item1.RecordTypeName)), "the published tables");
        }

        /// <summary>The table's sheet, queried from the ribbon.</summary>
        static Excel.Worksheet Query(AddInSession s, RecordMetadata rmd)
        {
            // First throws if no Query menu item carries the table's record type name, which is
            // why Publish waits for the menu first.
            s.Ribbon.menuQueryTable.Items.OfType<RibbonButton>().First(i => i.Label == rmd.RecordTypeName).PerformClick();
            // Both conditions are needed: the add-in has registered the table and Excel has made
            // its sheet, named after the record type, the active one.
            s.WaitFor(() => s.AddIn.getVeoTable(Util.Convert(rmd.Id)) != null && s.ActiveSheet.Name == rmd.RecordTypeName, rmd.RecordTypeName + "'s sheet");
            return s.ActiveSheet;
        }

        /// <summary>
        /// Columns come from the table metadata, so tests never hard-code positions; row 1 is the
        /// header, so the first record is in row 2.
        /// </summary>
        static Excel.Range Cell(Excel.Worksheet ws, int row, RecordMetadata rmd, FieldMetadata fmd) => (Excel.Range)ws.Cells[row, VEOProtoHelper.GetColumnIndex(rmd, fmd)];

        /// <summary>
        /// Writes rows from A1 on a newly added worksheet, which Excel makes the active sheet; each
        /// inner array is one row, each element one cell.
        /// </summary>
        static Excel.Worksheet NewSheet(AddInSession s, params object[][] rows)
        {
            var ws = (Excel.Worksheet)s.App.ActiveWorkbook.Worksheets.Add();
            for (int r = 0; r < rows.Length; r++)
                for (int c = 0; c < rows[r].Length; c++) ((Excel.Range)ws.Cells[r + 1, c + 1]).Value2 = rows[r][c];
            return ws;
        }

        /// <summary>
        /// Collects the record-table part of every queued diff for this table id; tests use Single
        /// on it to check that exactly one diff was queued.
        /// </summary>
        static List<ProjectDiff_RecordTable> Pending(AddInSession s, RecordMetadata rmd) =>
            s.AddIn.ProjectDiffManager.DiffList.Select(d => d.ProjectDiffRecordTable).Where(t => t.TableId.Equals(rmd.Id)).ToList();

        /// <summary>
        /// Sets the result before closing, so the code that showed the form sees OK, Yes or
        /// whatever the test chose.
        /// </summary>
        static Action<Form> Answer(DialogResult result) => form => { form.DialogResult = result; form.Close(); };

        /// <summary>
        /// Finds the button by caption anywhere in the form's control tree; First throws when no
        /// such caption exists.
        /// </summary>
        static Action<Form> Press(string button) => form => All(form).OfType<Button>().First(b => b.Text == button).PerformClick();

        /// <summary>
        /// Yields the control itself followed by all its descendants, depth first.
        /// </summary>
        static IEnumerable<Control> All(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(All));

        [Fact]
        public void TheIntelCxTabShowsOnceTheProjectSettingTurnsCxOn()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // The tab stays hidden after login while no project setting turns it on.
                Assert.False(s.Ribbon.tabIntelCx.Visible);
                // A setting record with category, name and value; once Save stores it, the tab
                // must appear without a new login.
                Publish(s, new[] { New(ProjectSettingRecord.RecordMetadata, ProjectSettingRecord.FMD_SETTING_CATEGORY, "MobileServices",
                    ProjectSettingRecord.FMD_SETTING_NAME, "IntelCxEnabled", ProjectSettingRecord.FMD_SETTING_VALUE, "yes") });
                s.WaitFor(() => s.Ribbon.tabIntelCx.Visible, "the Intel Cx tab");
            }
        }

        [Fact]
        public void StandardQueriesLoadTheCxItemPhaseDependencyAndIssueSheets()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                Record item = CxItem("CX-1");
                // The dependency and issue tables are published empty so all four tables the
                // standard queries load exist on the server.
                Publish(s, new[] { item, Phase(item) }, TaskDependencyRecord.RecordMetadata, TrackedIssueRecord.RecordMetadata);

                s.Ribbon.buttonCxStandardQueries.PerformClick();
                var tables = new[] { IntelCxItemRecord.RecordMetadataId, IntelCxItemPhaseRecord.RecordMetadataId, TaskDependencyRecord.RecordMetadataId, TrackedIssueRecord.RecordMetadataId };
                s.WaitFor(() => tables.All(t => s.AddIn.getVeoTable(t) != null), "the four Cx sheets");
                // Row 2 holds the only item and the only phase, so their first data rows carry the
                // published values.
                Assert.Equal("CX-1", Cell(s.AddIn.getVeoTable(IntelCxItemRecord.RecordMetadataId).Worksheet, 2, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID).Value2);
                Assert.Equal(FirstPhase, Cell(s.AddIn.getVeoTable(IntelCxItemPhaseRecord.RecordMetadataId).Worksheet, 2, IntelCxItemPhaseRecord.RecordMetadata, IntelCxItemPhaseRecord.FMD_PHASE_NAME).Value2);
            }
        }

        [Fact]
        public void CreatePhaseSetsQueuesEveryWorkspacesPhasesAndShowsThem()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // Nothing is published first: the command queues its rows itself and finishes
                // within the click.
                s.Ribbon.buttonCreatePhaseSets.PerformClick();

                ProjectDiff_RecordTable diff = Pending(s, IntelCxItemPhaseSetRecord.RecordMetadata).Single();
                // Distinct keeps each workspace once while preserving order, so the rows must
                // cover the configured workspaces in their configured order.
                Assert.Equal(IntelCxConfig.WorkspaceNameList, diff.RowList.Select(r => r.GetField(IntelCxItemPhaseSetRecord.FMD_WORKSPACE_NAME.Index).ValueString).Distinct());
                Assert.Equal(IntelCxItemPhaseSetRecord.RecordMetadata.RecordTypeName, s.ActiveSheet.Name);
                // One sheet row per queued row plus the header row.
                Assert.Equal(diff.RowCount + 1, s.ActiveSheet.UsedRange.Rows.Count);
            }
        }

        static Record PickListEntry(string category, string list, string item) => New(GenericPickListRecord.RecordMetadata,
            GenericPickListRecord.FMD_CATEGORY, category, GenericPickListRecord.FMD_LIST_NAME, list, GenericPickListRecord.FMD_ITEM_NAME, item);

        [Fact]
        public void WorkspacePickListQueuesOneEntryPerWorkspace()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // An unrelated entry creates the pick list table on the server without any entry
                // for the workspace list.
                Publish(s, new[] { PickListEntry("Issues", "Priority", "High") });

                s.Ribbon.buttonCreateWorkspacePickList.PerformClick();
                // The command queues its diff after the click returns, hence the wait for exactly
                // one pending pick list diff.
                s.WaitFor(() => Pending(s, GenericPickListRecord.RecordMetadata).Count == 1, "the pick list rows");
                // One row per workspace, each carrying the workspace name as its item, in
                // configured order.
                Assert.Equal(IntelCxConfig.WorkspaceNameList, Pending(s, GenericPickListRecord.RecordMetadata)[0].RowList.Select(r => r.GetField(GenericPickListRecord.FMD_ITEM_NAME.Index).ValueString));
            }
        }

        [Fact]
        public void WorkspacePickListIsRefusedWhenTheListHasEntries()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // An entry already under IntelCx / Workspace makes the command refuse, as the next
                // steps check.
                Publish(s, new[] { PickListEntry("IntelCx", "Workspace", "MEP") });

                var shown = new List<string>();
                // Each dialog the command shows has its text added to shown and is closed.
                using (new DialogAnswers(DialogAnswers.Close(shown)))
                {
                    s.Ribbon.buttonCreateWorkspacePickList.PerformClick();
                    s.WaitFor(() => shown.Count == 1, "the warning");
                }
                Assert.Contains("already has entries for IntelCx / Workspace", shown[0]);
                // The refusal queues nothing.
                Assert.False(s.AddIn.ProjectDiffManager.HasPendingProjectDiffs);
            }
        }

        [Fact]
        public void WorkflowRulesQueueAndShowTheStatesStepsAndValidators()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // Workflow rules need no published data; one click queues all three tables and
                // opens their sheets.
                s.Ribbon.buttonCreateWorkflowRules.PerformClick();

                foreach (RecordMetadata rmd in new[] { WorkflowStateRecord.RecordMetadata, WorkflowStepRecord.RecordMetadata, WorkflowStateValidatorRecord.RecordMetadata })
                {
                    Assert.True(Pending(s, rmd).Single().RowCount > 0);
                    Assert.NotNull(s.AddIn.getVeoTable(Util.Convert(rmd.Id)));
                }
            }
        }

        [Fact]
        public void ItemDependenciesMakeTheFirstSelectedItemDependOnTheOthers()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // The test reads the ids back from rows 2 and 3 rather than assuming the order the
                // sheet lists the two items in.
                Publish(s, new[] { CxItem("CX-1"), CxItem("CX-2") });
                Excel.Worksheet ws = Query(s, IntelCxItemRecord.RecordMetadata);
                string first = (string)Cell(ws, 2, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID).Value2;
                string second = (string)Cell(ws, 3, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID).Value2;
                // Selects both id cells; the top one is the target, the one below it what the
                // target depends on.
                ws.Range[Cell(ws, 2, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID), Cell(ws, 3, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID)].Select();

                var shown = new List<string>();
                using (new DialogAnswers(DialogAnswers.Close(shown)))
                {
                    s.Ribbon.buttonSetCxItemDependencies.PerformClick();
                }
                // The message names the first selected item as the dependent one.
                Assert.Contains("target: " + first + " is dependent upon:", shown.Single());
                m6pb_cs.Record row = Pending(s, TaskDependencyRecord.RecordMetadata).Single().RowList.Single();
                // ID_A holds the dependent item, ID_B the one it depends on.
                Assert.Equal(first, row.GetField(TaskDependencyRecord.FMD_ID_A.Index).ValueString);
                Assert.Equal(second, row.GetField(TaskDependencyRecord.FMD_ID_B.Index).ValueString);
                Assert.Equal(TaskDependencyRecord.RecordMetadata.RecordTypeName, s.ActiveSheet.Name);
            }
        }

        [Fact]
        public void VPlannerImportTakesTheForecastDateOfTheItemsPhase()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // The item and its phase are published together so the import can find the phase
                // by item id and phase name.
                Record item = CxItem("CX-1"), phase = Phase(item);
                Publish(s, new[] { item, phase });
                DateTime finish = new DateTime(2025, 3, 14);
                // The vPlanner row puts the phase name in Text1 and the item's instance id in
                // Text2; the finish date is stored as an OLE Automation serial, the number Excel
                // keeps for a date cell.
                NewSheet(s, new object[] { "GUID", "ID", "Name", "Text1", "Text2", "Text20", "Finish_Date" },
                    new object[] { Guid.NewGuid().ToString(), "T-7", "Commission AHU", FirstPhase, item.InstanceId.ToString(), "Commissioning", finish.ToOADate() });

                var shown = new List<string>();
                using (new DialogAnswers(DialogAnswers.Close(shown)))
                {
                    s.Ribbon.buttonImportVPlanner.PerformClick();
                    s.WaitFor(() => shown.Count == 1, "the import's report");
                }
                Assert.Contains("Updated 1 forecast dates.", shown[0]);
                // One column update, keyed by the phase's instance id rather than the item's.
                ColumnUpdate update = Pending(s, IntelCxItemPhaseRecord.RecordMetadata).Single().ColumnUpdateList.Single();
                Assert.Equal(phase.InstanceId, Util.Convert(update.PrimaryKeyList.Single().Field.ValueGuid));
                Field forecast = update.UpdateList.Single(c => c.Index == IntelCxItemPhaseRecord.FMD_SCHEDULED_DATE_FORECAST.Index).Field;
                // Only the date part is compared, so a time of day added on the way through does
                // not matter.
                Assert.Equal(finish, m6pb_cs.DateTime.Convert(forecast.ValueTimestamp).Date);
            }
        }

        /// <summary>
        /// The header text the upload file uses for an item field, from the record type's default
        /// display names.
        /// </summary>
        static string DisplayName(FieldMetadata fmd) => Record.GetDefaultFieldDisplayName(IntelCxItemRecord.RecordMetadataId, fmd);

        [Fact]
        public void UploadFileImportUpdatesTheItemsItNamesAndSummarisesTheChanges()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // The description starts as "Old pump" so the import has a change to make.
                Record item = CxItem("CX-1", IntelCxItemRecord.FMD_CX_ITEM_DESCRIPTION, "Old pump"), phase = Phase(item);
                // A phase set for the item's workspace and the first phase is published with the
                // item.
                Record phaseSet = New(IntelCxItemPhaseSetRecord.RecordMetadata, IntelCxItemPhaseSetRecord.FMD_WORKSPACE_NAME, "MEP", IntelCxItemPhaseSetRecord.FMD_PHASE_NAME, FirstPhase);
                Publish(s, new[] { item, phase, phaseSet });
                DateTime done = new DateTime(2025, 5, 2);
                // Columns: item id, description and "<phase> Actual Date"; the id column picks the
                // item to update.
                NewSheet(s, new object[] { DisplayName(IntelCxItemRecord.FMD_CX_ITEM_ID), DisplayName(IntelCxItemRecord.FMD_CX_ITEM_DESCRIPTION), FirstPhase + " Actual Date" },
                    new object[] { "CX-1", "New pump", done.ToOADate() });

                s.Ribbon.buttonImportUploadFile.PerformClick();
                s.WaitFor(() => s.ActiveSheet.Name == "UF Summary", "the import summary");
                // Only the description differs from the stored item, so its update holds a single
                // field.
                ColumnUpdate update = Pending(s, IntelCxItemRecord.RecordMetadata).Single().ColumnUpdateList.Single();
                Assert.Equal(item.InstanceId, Util.Convert(update.PrimaryKeyList.Single().Field.ValueGuid));
                Assert.Equal("New pump", update.UpdateList.Single().Field.ValueString);
                // The phase column on the same sheet row updates the item's phase, not the item.
                Field completed = Pending(s, IntelCxItemPhaseRecord.RecordMetadata).Single().ColumnUpdateList.Single()
                    .UpdateList.Single(c => c.Index == IntelCxItemPhaseRecord.FMD_DATE_COMPLETED.Index).Field;
                Assert.Equal(done, m6pb_cs.DateTime.Convert(completed.ValueTimestamp).Date);
                // The summary sheet lists the changed item's id in row 5, column 2.
                Assert.Equal("CX-1", ((Excel.Range)s.ActiveSheet.Cells[5, 2]).Value2);
            }
        }

        [Fact]
        public void UploadFileImportIsRefusedWhileChangesArePending()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // Creating a table from the ribbon queues one diff, which leaves the add-in with
                // pending changes.
                s.Ribbon.menuCreateTable.Items.OfType<RibbonButton>().First(i => i.Label == "GenericPickListRecord").PerformClick();

                var shown = new List<string>();
                using (new DialogAnswers(DialogAnswers.Close(shown)))
                {
                    // No wait is needed: the refusal is shown during the click.
                    s.Ribbon.buttonImportUploadFile.PerformClick();
                }
                Assert.Contains("Please publish pending updates before importing from the upload file.", shown.Single());
                // The one diff from the created table is still the only queued diff.
                Assert.Single(s.AddIn.ProjectDiffManager.DiffList);
            }
        }

        [Fact]
        public void AutomapChecklistsGivesTheSelectedItemsPhasesTheirChecklists()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                Record item = CxItem("CX-1"), phase = Phase(item);
                // The question refers to the template by its fresh instance id, which is why both
                // are built before publishing.
                Record template = New(ChecklistTemplateRecord.RecordMetadata, ChecklistTemplateRecord.FMD_TEMPLATE_NAME, "AHU start-up");
                Record question = New(ChecklistQuestionRecord.RecordMetadata, ChecklistQuestionRecord.FMD_TEMPLATE_ID, template.InstanceId, ChecklistQuestionRecord.FMD_QUESTION_TEXT, "Fans turn?");
                Publish(s, new[] { item, phase, template, question });
                // The mapping row has "*" in its first three columns and the template name in the
                // fourth; the sheet is renamed after NewSheet returns.
                NewSheet(s, new object[] { "Phase", "Sub UPN", "Cx Item Equipment Type", "Checklist Template Name" }, new object[] { "*", "*", "*", "AHU start-up" })
                    .Name = "Checklist Automapping";
                Excel.Worksheet ws = Query(s, IntelCxItemRecord.RecordMetadata);
                // One selected item row, hence "1 selected Cx item(s)" in the confirmation.
                Cell(ws, 2, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID).Select();

                var shown = new List<string>();
                // Two answers, used in order: the confirmation and then the completion message.
                using (new DialogAnswers(DialogAnswers.Close(shown), DialogAnswers.Close(shown)))
                {
                    s.Ribbon.buttonAutomapChecklists.PerformClick();
                    s.WaitFor(() => shown.Count == 2, "the confirmation and the completion");
                }
                Assert.Contains("Proceed linking 1 checklist(s) to the 1 selected Cx item(s)?", shown[0]);
                // The command queues a checklist, a response per template question and an item
                // link whose key A is the item's phase.
                m6pb_cs.Record checklist = Pending(s, IntelChecklistRecord.RecordMetadata).Single().RowList.Single();
                Assert.Equal(template.InstanceId, Util.Convert(checklist.GetField(IntelChecklistRecord.FMD_TEMPLATE_ID.Index).ValueGuid));
                Assert.Equal("CX-1", checklist.GetField(IntelChecklistRecord.FMD_CX_ITEM_NUMBER.Index).ValueString);
                Assert.Equal(question.InstanceId, Util.Convert(Pending(s, ChecklistQuestionResponseRecord.RecordMetadata).Single().RowList.Single().GetField(ChecklistQuestionResponseRecord.FMD_QUESTION_ID.Index).ValueGuid));
                Assert.Equal(phase.InstanceId, Util.Convert(Pending(s, ItemLinkRecord.RecordMetadata).Single().RowList.Single().GetField(ItemLinkRecord.FMD_KEY_A.Index).ValueGuid));
                Assert.Equal("Automap Summary", s.ActiveSheet.Name);
            }
        }

        [Fact]
        public void FixMetadataDriftSetsTheItemStatusItsPhasesImply()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // The item is "Not Started" while its only phase is "Complete", a mismatch the
                // drift fix must resolve.
                Record item = CxItem("CX-1", IntelCxItemRecord.FMD_STATUS, "Not Started");
                // The empty tables are published so every table the command reads exists on the
                // server.
                Publish(s, new[] { item, Phase(item, "Complete") }, IntelCxItemPhaseSetRecord.RecordMetadata, ItemLinkRecord.RecordMetadata, TrackedIssueRecord.RecordMetadata,
                    TrackedIssueHistoryRecord.RecordMetadata, IssueOpenStatusConfigurationRecord.RecordMetadata, IntelChecklistRecord.RecordMetadata);

                // The first dialog is answered OK and the second Yes.
                using (new DialogAnswers(Answer(DialogResult.OK), Answer(DialogResult.Yes)))
                {
                    s.Ribbon.btnFixCxItemPhaseDrift.PerformClick();
                    s.WaitFor(() => s.ActiveSheet.Name == "Drift Fix Summary", "the drift summary");
                }
                // One update for the item, keyed by its instance id, setting the status to
                // "Complete".
                ColumnUpdate update = Pending(s, IntelCxItemRecord.RecordMetadata).Single().ColumnUpdateList.Single();
                Assert.Equal(item.InstanceId, Util.Convert(update.PrimaryKeyList.Single().Field.ValueGuid));
                Assert.Equal("Complete", update.UpdateList.Single(c => c.Index == IntelCxItemRecord.FMD_STATUS.Index).Field.ValueString);
            }
        }

        [Fact]
        public void ItemDeleterReportsAndRemovesTheSelectedItemWithItsPhases()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                Record item = CxItem("CX-1"), phase = Phase(item);
                Publish(s, new[] { item, phase });
                // The phase sheet is queried first so the item's phases are loaded when the
                // deleter runs.
                Query(s, IntelCxItemPhaseRecord.RecordMetadata);
                Excel.Worksheet ws = Query(s, IntelCxItemRecord.RecordMetadata);
                ((Excel.Range)ws.Cells[2, s.AddIn.getVeoTable(IntelCxItemRecord.RecordMetadataId).ColumnIndexUsedForInstanceId]).Select();

                // OK answers the deleter's dialog.
                using (new DialogAnswers(Answer(DialogResult.OK)))
                {
                    s.Ribbon.btnItemDeleter.PerformClick();
                }
                Assert.Equal("Deletion Summary", s.ActiveSheet.Name);
                // Both the selected item and its phase are queued for deletion, each by instance
                // id.
                Assert.Equal(item.InstanceId, Util.Convert(Pending(s, IntelCxItemRecord.RecordMetadata).Single().RowList.Single().GetField(IntelCxItemRecord.FMD_INSTANCE_ID.Index).ValueGuid));
                Assert.Equal(phase.InstanceId, Util.Convert(Pending(s, IntelCxItemPhaseRecord.RecordMetadata).Single().RowList.Single().GetField(IntelCxItemPhaseRecord.FMD_INSTANCE_ID.Index).ValueGuid));
                Assert.Equal(ProjectDiff_RecordTable.Types.RecordTableDiffType.DELETE_ROW, Pending(s, IntelCxItemRecord.RecordMetadata)[0].DiffType);
            }
        }

        [Fact]
        public void ChecklistTemplateToolBuildsTheDataSheetsAndImportChecklistsQueuesThem()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // The template table exists on the server but has no rows.
                Publish(s, new Record[0], ChecklistTemplateRecord.RecordMetadata);
                // The first data row's response type "bogus" makes the tool report an error; the
                // third row names a category the same as its parent.
                Excel.Worksheet source = NewSheet(s, new object[] { "Name of the checklist", "Parent category", "Name of the category", "Question text", "Question response type", "Options", "Acceptable to pass" },
                    new object[] { "AHU start-up", "Mechanical", "Fans", "Do the fans turn?", "bogus", "", "" },
                    new object[] { "AHU start-up", "Mechanical", "Fans", "Are the belts tight?", "text", "", "" },
                    new object[] { "AHU start-up", "Mechanical", "Mechanical", "Is the unit level?", "text", "", "" });
                // Re-read on each call, so it reflects sheets added or removed since.
                Func<IEnumerable<string>> names = () => s.App.ActiveWorkbook.Worksheets.Cast<Excel.Worksheet>().Select(w => w.Name);

                // A run with an error shows it on the ERROR sheet; a second one replaces that sheet.
                for (int run = 0; run < 3; run++)
                {
                    // The previous run leaves ERROR as the active sheet, so the source sheet is
                    // made active again before each click.
                    source.Activate();
                    // Only the last run corrects the bad response type, in row 2, column 5 (the
                    // question response type column).
                    if (run == 2) ((Excel.Range)source.Cells[2, 5]).Value2 = "text";
                    // Run 0 gets OK then OK for the error; run 1 gets OK, Yes, OK; run 2 gets OK
                    // and Yes, with no error to close.
                    var answers = new List<Action<Form>> { Press("OK") };
                    if (run > 0) answers.Add(Press("Yes"));
                    if (run < 2) answers.Add(Press("OK"));
                    using (new DialogAnswers(answers.ToArray()))
                    {
                        s.Ribbon.buttonChecklistTemplateTool.PerformClick();
                        // Exactly one ERROR sheet after runs 0 and 1 shows that run 1 replaced run
                        // 0's sheet rather than adding another.
                        if (run < 2) s.WaitFor(() => s.ActiveSheet.Name == "ERROR" && names().Count(n => n == "ERROR") == 1, "the ERROR sheet");
                    }
                }
                // Import Checklists stays disabled until the tool has generated its three data
                // sheets.
                s.WaitFor(() => s.Ribbon.buttonImportChecklists.Enabled, "the generated data");
                var sheets = names().ToList();
                Assert.DoesNotContain("ERROR", sheets);
                Assert.Contains("Checklist Template Data", sheets);
                Assert.Contains("Question Category Data", sheets);
                Assert.Contains("Checklist Question Data", sheets);
                // A header row left blank: the rows below it are read all the same.
                ((Excel.Worksheet)s.App.ActiveWorkbook.Worksheets["Checklist Template Data"]).get_Range("A1:D1").Clear();

                var shown = new List<string>();
                using (new DialogAnswers(DialogAnswers.Close(shown)))
                {
                    // The import shows one message during the click.
                    s.Ribbon.buttonImportChecklists.PerformClick();
                }
                Assert.Contains("Import is successful.", shown.Single());
                Assert.Equal("AHU start-up", Pending(s, ChecklistTemplateRecord.RecordMetadata).Single().RowList.Single().GetField(ChecklistTemplateRecord.FMD_TEMPLATE_NAME.Index).ValueString);
                Assert.Equal(3, Pending(s, ChecklistQuestionRecord.RecordMetadata).Single().RowCount);
                // "Mechanical" once, as its own level 1 row and as the parent of "Fans".
                Assert.Equal(2, Pending(s, ChecklistQuestionCategoryRecord.RecordMetadata).Single().RowCount);
                // A completed import disables the button again.
                Assert.False(s.Ribbon.buttonImportChecklists.Enabled);
            }
        }

        [Fact]
        public void SpatialHierarchyEditorEditsTheProjectsTreeAndQueuesIt()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                var tree = new Directory();
                // The root gets an empty name and Campus hangs under it with an empty parent id.
                tree.RootNode.Name = "";
                tree.AddNode(new DirNode { Id = Guid.NewGuid(), Name = "Campus", ParentId = Guid.Empty }, false);
                Record saved = New(SpatialHierarchyRecord.RecordMetadata, SpatialHierarchyRecord.FMD_NAME, "Default");
                // The saved hierarchy uses the empty Guid as its instance id, the key the manager
                // is asked for below.
                saved.InstanceId = Guid.Empty;
                // The tree travels as protobuf bytes in the record's bytes field.
                saved.SetField(SpatialHierarchyRecord.FMD_PROTOBUF_BYTES, new Field.Builder { ValueBytes = tree.ToProtobuf().ToByteString() });
                Publish(s, new[] { saved });
                // TryGetSpatialHierarchy refills tree with the copy the add-in loaded from the
                // server.
                s.WaitFor(() => s.AddIn.SpatialHierarchyManager.TryGetSpatialHierarchy(Guid.Empty, out tree), "the saved hierarchy");

                // The editor is modal, so the whole edit runs inside this one answer before Save
                // closes it.
                using (new DialogAnswers(form =>
                {
                    var treeView = All(form).OfType<TreeView>().Single();
                    var name = All(form).OfType<TextBox>().Single();
                    // Campus is a top-level node of the editor's tree view.
                    treeView.SelectedNode = treeView.Nodes.Cast<TreeNode>().Single(n => n.Text == "Campus");
                    name.Text = "Bldg";
                    Press("Add")(form);
                    name.Text = "Building 1";
                    Press("Rename")(form);
                    name.Text = "Annex";
                    Press("Add")(form);
                    Press("Remove")(form);
                    Press("Save")(form);
                }))
                {
                    // The edit is finished once the click returns, as the editor is shown modally.
                    s.Ribbon.buttonShowSpatialHierarchyEditor.PerformClick();
                }
                ProjectDiff_RecordTable diff = Pending(s, SpatialHierarchyRecord.RecordMetadata).Single();
                // The hierarchy already exists, so the edited one is queued as an update of its
                // row.
                Assert.Equal(ProjectDiff_RecordTable.Types.RecordTableDiffType.UPDATE_ROW, diff.DiffType);
                var edited = new Directory();
                // The saved tree is rebuilt from the queued row's bytes to check its nodes by
                // path.
                edited.FromProtobuf(DirectoryTable.ParseFrom(diff.RowList.Single().GetField(SpatialHierarchyRecord.FMD_PROTOBUF_BYTES.Index).ValueBytes));
                Assert.NotNull(edited.GetNodeByPath(new List<string> { "Campus", "Building 1" }, false, false));
                Assert.Equal(3, edited.NodeMap.Count);
            }
        }

        /// <summary>The task pane's control of that name.</summary>
        static T PaneControl<T>(Microsoft.Office.Tools.CustomTaskPane pane, string name) where T : Control => (T)pane.Control.Controls.Find(name, true).Single();

        [Fact]
        public void PhaseSummaryPaneShowsThePhasesOfTheSelectedItemRow()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                Record item = CxItem("CX-1");
                Publish(s, new[] { item, Phase(item, "In Progress") });
                // The phase sheet is queried first so the pane has the item's phases to show.
                Query(s, IntelCxItemPhaseRecord.RecordMetadata);
                Excel.Worksheet ws = Query(s, IntelCxItemRecord.RecordMetadata);

                // The toggle shows the pane; a second click below hides it.
                s.Ribbon.toggleButtonCxPhaseSummary.PerformClick();
                Assert.True(s.AddIn.TaskPane_CxPhaseSummary.Visible);
                // Selecting one item row fills the pane with that item's phases.
                Cell(ws, 2, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID).Select();
                var phases = PaneControl<ListView>(s.AddIn.TaskPane_CxPhaseSummary, "listView_Phases");
                Assert.Equal(FirstPhase, phases.Items.Cast<ListViewItem>().Single().Text);
                Assert.Equal("In Progress", phases.Items[0].SubItems[1].Text);
                // A two-row selection clears the pane to its prompt text.
                ws.get_Range(Cell(ws, 2, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID), Cell(ws, 3, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID)).Select();
                Assert.Equal("<select a single Cx item row>", PaneControl<Control>(s.AddIn.TaskPane_CxPhaseSummary, "labelSelectedCxItem").Text);
                s.Ribbon.toggleButtonCxPhaseSummary.PerformClick();
                Assert.False(s.AddIn.TaskPane_CxPhaseSummary.Visible);
            }
        }

        [Fact]
        public void DependenciesPaneShowsTheSelectedItemsDependenciesAndJumpsToOne()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                // Records with ID_A depending on ID_B: CX-2 depends on CX-1, and CX-9 (an id with
                // no item) also depends on CX-1.
                Record dependency = New(TaskDependencyRecord.RecordMetadata, TaskDependencyRecord.FMD_TASK_TYPE, "CxItem", TaskDependencyRecord.FMD_ID_A, "CX-2", TaskDependencyRecord.FMD_ID_B, "CX-1");
                Record toMissing = New(TaskDependencyRecord.RecordMetadata, TaskDependencyRecord.FMD_TASK_TYPE, "CxItem", TaskDependencyRecord.FMD_ID_A, "CX-9", TaskDependencyRecord.FMD_ID_B, "CX-1");
                Publish(s, new[] { CxItem("CX-1"), CxItem("CX-2"), dependency, toMissing });
                // The dependency sheet is queried first so the pane has dependencies to read.
                Query(s, TaskDependencyRecord.RecordMetadata);
                Excel.Worksheet ws = Query(s, IntelCxItemRecord.RecordMetadata);
                // Finds the row holding CX-2 without assuming the sheet's row order; CX-1 is in
                // the other row.
                int row = Cell(ws, 2, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID).Value2 == "CX-2" ? 2 : 3;

                s.Ribbon.toggleButtonCxDependencies.PerformClick();
                // With CX-2's row selected, the pane lists CX-1 as its only predecessor.
                Cell(ws, row, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID).Select();
                var predecessors = PaneControl<ListView>(s.AddIn.TaskPane_CxDependencies, "listView_Predecessors");
                Assert.Equal("CX-1", predecessors.Items.Cast<ListViewItem>().Single().Text);

                Assert.NotEqual(IntPtr.Zero, predecessors.Handle);   // a list view keeps its selection once it has a window
                predecessors.Items[0].Selected = true;
                // OnClick is protected, so reflection raises Click as a user's click would.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(predecessors, new object[] { EventArgs.Empty });
                // The rows are 2 and 3, so 5 - row gives CX-1's row: with CX-2 in row 2, the
                // selection moves to row 3.
                Assert.Equal(5 - row, ((Excel.Range)s.App.Selection).Row);
                var successors = PaneControl<ListView>(s.AddIn.TaskPane_CxDependencies, "listView_Successors");
                // After the jump the pane shows CX-1, whose successors are CX-2 and CX-9.
                Assert.Equal(new[] { "CX-2", "CX-9" }, successors.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t));

                // An item with no row in the sheet leaves the selection and the pane as they are.
                string selected = PaneControl<Control>(s.AddIn.TaskPane_CxDependencies, "labelSelectedCxItem").Text;
                Assert.NotEqual(IntPtr.Zero, successors.Handle);
                successors.Items.Cast<ListViewItem>().Single(i => i.Text == "CX-9").Selected = true;
                // CX-9 has no item row to jump to.
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(successors, new object[] { EventArgs.Empty });
                Assert.Equal(5 - row, ((Excel.Range)s.App.Selection).Row);
                Assert.Equal(selected, PaneControl<Control>(s.AddIn.TaskPane_CxDependencies, "labelSelectedCxItem").Text);
            }
        }

        [Fact]
        public void ACxItemIdWithASlashIsRefusedInTheItemSheet()
        {
            using (var s = new AddInSession())
            {
                s.LogIn();
                Publish(s, new[] { CxItem("CX-1") });
                Excel.Worksheet ws = Query(s, IntelCxItemRecord.RecordMetadata);

                var shown = new List<string>();
                using (new DialogAnswers(DialogAnswers.Close(shown)))
                {
                    // Writing the cell directly raises the add-in's change handling, which shows
                    // the refusal during the assignment.
                    Cell(ws, 2, IntelCxItemRecord.RecordMetadata, IntelCxItemRecord.FMD_CX_ITEM_ID).Value2 = "CX/1";
                }
                Assert.Contains("Cx Item IDs may not contain the character \"/\"", shown.Single());
                // The refused id queues no change.
                Assert.False(s.AddIn.ProjectDiffManager.HasPendingProjectDiffs);
            }
        }
    }
}
