/*
 * Serves as the ribbon's main handler set and also as the surface that ThisAddIn and the network
 * responses call to rebuild menus and enable buttons. The field rmdsWithTable is the shared state:
 * HandleRecordTableListResponse fills it, and EnableRMDs, PopulateSavedQuery, savedQueryItem_Click
 * and the Advanced dialog read it. That order matters, because saved queries whose table is not in
 * the list are dropped, so the table list must arrive first; HandleRecordTableListResponse sends
 * the SavedQuery request only after storing the list. Menu items carry their RecordMetadata or
 * (table, name) key in Tag for the shared click handlers. The add-in's SavedQueryMap is added to
 * and removed from together with menuSavedQueries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using m6pb_cs;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;
using Util = m6pb_cs.Guid;

namespace ExcelVEOAddIn
{
    /// <summary>
    /// The add-in's ribbon: log in and project choice, the project's tables and saved queries,
    /// saving and discarding the pending changes, and the viewer, report, Cx and Pulse tabs.
    /// </summary>
    partial class ManageTaskPaneRibbon
    {
        /// <summary>The tables the server has for the active project, from the last table list.</summary>
        private List<RecordMetadata> rmdsWithTable = new List<RecordMetadata>();

        #region Server and project
        private void buttonConnect_Click(object sender, RibbonControlEventArgs e)
        {
            // The check is called only for what it does itself; its result is not used here.
            Globals.ThisAddIn.preConnectionCheck();
        }

        private void dropDownProjects_SelectionChanged(object sender, RibbonControlEventArgs e)
        {
            // SelectedItem is null once ClearProjectList has emptied the list, and the "as" cast
            // turns a non-ProjectInfo tag into null, so both cases do nothing.
            ProjectInfo projectInfo = dropDownProjects.SelectedItem == null ? null : dropDownProjects.SelectedItem.Tag as ProjectInfo;
            // Ids are compared after conversion, so choosing the already active project again does
            // nothing; ActiveVEOProject must be non-null whenever a project item is chosen.
            if (projectInfo != null && !Util.Convert(projectInfo.ProjectId).Equals(Util.Convert(Globals.ThisAddIn.ActiveVEOProject.ProjectId)))
            {
                Globals.ThisAddIn.SetActiveProject(projectInfo);
            }
        }

        private void buttonDisconnect_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.Reset(false);
        }

        /// <summary>Lists the user's projects with the new active one selected, and forgets the old project's tables.</summary>
        internal void ResetControlsOnProjectChange(ProjectInfo projectInfo)
        {
            // ResetControls clears the project list first, so the list is rebuilt rather than
            // appended to.
            ResetControls();
            // When the user is not logged in the list stays empty, FindIndex returns -1 and
            // nothing is selected.
            if (Globals.ThisAddIn.NetworkManager.UserLoggedIn)
            {
                foreach (ProjectInfo p in Globals.ThisAddIn.NetworkManager.ProjectList)
                {
                    dropDownProjects.Items.Add(new RibbonDropDownItem { Label = p.ProjectName, Tag = p });
                }
            }
            // projectInfo must be non-null. Every Tag is a ProjectInfo because only the loop above
            // adds items; if the new project is the third one listed, the index is 2.
            dropDownProjects.SelectedItemIndex = dropDownProjects.Items.ToList().FindIndex(i => ((ProjectInfo)i.Tag).ProjectId.Equals(projectInfo.ProjectId));
        }

        internal void ResetControls()
        {
            ClearProjectList();
            rmdsWithTable.Clear();
            menuQueryTable.Items.Clear();
            menuCreateTable.Items.Clear();
            menuSavedQueries.Items.Clear();
            // The add-in's map is cleared together with the saved query menu, so the two never
            // disagree after a reset.
            Globals.ThisAddIn.SavedQueryMap.Clear();
            // No project means nothing to save or discard, so Save and Discard go disabled.
            SetDiffPending(false);
            SetUpdatePending(false);
        }

        internal void ClearProjectList()
        {
            dropDownProjects.Items.Clear();
            dropDownProjects.SelectedItemIndex = -1;
        }

        internal void SetAdminOptionsMenuVisible(bool visible)
        {
            menuAdminOptions.Visible = visible;
        }

        /// <summary>The vendor's users also get the Cx maintenance tools.</summary>
        internal void EnableMITARELMode()
        {
            btnItemDeleter.Visible = true;
            btnFixCxItemPhaseDrift.Visible = true;
            buttonShowSpatialHierarchyEditor.Visible = true;
        }
        #endregion

        #region Tables
        /// <summary>
        /// One query item per table of the project, create items for the known record types that
        /// have no table yet, and a query for the saved queries when that table exists.
        /// </summary>
        internal void HandleRecordTableListResponse(Msg_RecordTableListResponse rtlr)
        {
            // The stored list keeps the SavedQuery table; only the query menu leaves it out.
            rmdsWithTable = rtlr.RecordMetadataList.ToList();
            menuQueryTable.Items.Clear();
            // Sorting by name keeps the query menu alphabetical.
            foreach (RecordMetadata rmd in rmdsWithTable.OrderBy(r => r.RecordTypeName))
            {
                // The SavedQuery table gets no query item; its rows fill menuSavedQueries instead.
                if (rmd.RecordTypeName.Equals("SavedQuery"))
                {
                    continue;
                }
                RibbonButton item = new RibbonButton { Label = rmd.RecordTypeName, Tag = rmd };
                // The shared handler reads the table from the item's Tag.
                item.Click += tableQueryItem_Click;
                menuQueryTable.Items.Add(item);
            }
            // The create menu is rebuilt because EnableRMDs skips types that now have a table, so
            // a type whose table was just created drops out of it.
            menuCreateTable.Items.Clear();
            EnableRMDs(ExcelVEOEngine.VEOProtoHelper.DefaultRmds);

            if (rmdsWithTable.Any(r => Record.RecordMetadatasEqual(r, SavedQuery.RecordMetadata)))
            {
                // This goes straight to SendQuery rather than through sendUserQuery, so it is not
                // marked as user triggered.
                RecordQuery.Builder rq = RecordQuery.CreateBuilder();
                rq.TableId = Util.Convert(SavedQuery.RecordMetadataId);
                Globals.ThisAddIn.NetworkManagerCallback.SendQuery(rq.Build());
            }
        }

        private void tableQueryItem_Click(object sender, RibbonControlEventArgs e)
        {
            // sender is the menu item, whose Tag was set when the item was built.
            RecordMetadata rmd = (RecordMetadata)((RibbonControl)sender).Tag;
            RecordQuery.Builder rq = RecordQuery.CreateBuilder();
            // Only TableId is set, the same plain query that buttonSaveQuery falls back to.
            rq.TableId = rmd.Id;
            sendUserQuery(rmd, rq.Build());
        }

        /// <summary>A query the user asked for: its sheet comes to the front when the rows arrive.</summary>
        private void sendUserQuery(RecordMetadata rmd, RecordQuery rq)
        {
            // When the check fails the query is neither marked nor sent, so no user-triggered
            // entry is left waiting.
            if (!Globals.ThisAddIn.preConnectionCheck())
            {
                return;
            }
            // The mark is made before sending so it already exists when the reply arrives.
            Globals.ThisAddIn.ProjectDiffManager.AddUserTriggeredQuery(rmd);
            Globals.ThisAddIn.NetworkManagerCallback.SendQuery(rq);
        }

        internal void DisableTableQuery(List<RecordMetadata> rmds)
        {
            setTableQueryEnabled(rmds, false);
        }

        internal void EnableTableQuery(List<RecordMetadata> rmds)
        {
            setTableQueryEnabled(rmds, true);
        }

        private void setTableQueryEnabled(List<RecordMetadata> rmds, bool enabled)
        {
            // Items match by metadata equality, not by reference; items whose table is not in rmds
            // keep their state.
            foreach (RibbonControl item in menuQueryTable.Items)
            {
                if (rmds.Any(r => Record.RecordMetadatasEqual(r, (RecordMetadata)item.Tag)))
                {
                    item.Enabled = enabled;
                }
            }
        }

        /// <summary>Offers a create item for each of these record types that has no table and no item yet.</summary>
        internal void EnableRMDs(List<RecordMetadata> rmds)
        {
            foreach (RecordMetadata rmd in rmds)
            {
                // A type is skipped if the project already has its table or the menu already
                // offers it, so a second call with the same list adds nothing.
                if (rmdsWithTable.Any(r => Record.RecordMetadatasEqual(r, rmd))
                    || menuCreateTable.Items.Any(i => Record.RecordMetadatasEqual((RecordMetadata)i.Tag, rmd)))
                {
                    continue;
                }
                RibbonButton item = new RibbonButton { Label = rmd.RecordTypeName, Tag = rmd };
                item.Click += createTableItem_Click;
                menuCreateTable.Items.Add(item);
            }
        }

        private void createTableItem_Click(object sender, RibbonControlEventArgs e)
        {
            // && stops at a failed connection check, so write permission is asked only when
            // connected.
            if (Globals.ThisAddIn.preConnectionCheck() && Globals.ThisAddIn.CanUserWriteToProject())
            {
                Globals.ThisAddIn.CreateEmptyTable((RecordMetadata)((RibbonControl)sender).Tag);
            }
        }

        internal void EnableTableCreation()
        {
            menuCreateTable.Enabled = true;
        }

        internal void DisableTableCreation()
        {
            menuCreateTable.Enabled = false;
        }

        private void buttonDeleteTable_Click(object sender, RibbonControlEventArgs e)
        {
            // When there is no active table, the user is told which sheet to select and nothing
            // more happens.
            VEOTable table = Globals.ThisAddIn.GetActiveVeoTable();
            if (table == null)
            {
                MessageBox.Show("Select the sheet of the table to delete.", "VEO Excel Plugin");
                return;
            }
            if (Globals.ThisAddIn.CanUserWriteToProject())
            {
                Globals.ThisAddIn.DeleteTable(table.ActiveMetadata);
            }
        }

        private void buttonConfigureTable_Click(object sender, RibbonControlEventArgs e)
        {
            VEOTable table = Globals.ThisAddIn.GetActiveVeoTable();
            if (table == null)
            {
                MessageBox.Show("Select the sheet of the table to configure.", "VEO Excel Plugin");
                return;
            }
            // Configuring only reads the descriptor, so no write check is made here.
            SendConfigMessage(table.ActiveMetadata);
        }

        /// <summary>Asks the server for the table's current UI descriptor; the answer fills its config sheet.</summary>
        internal void SendConfigMessage(RecordMetadata rmd)
        {
            if (!Globals.ThisAddIn.preConnectionCheck())
            {
                return;
            }
            m6pb_cs.Message.Builder message = m6pb_cs.Message.CreateBuilder();
            message.Type = m6pb_cs.Message.Types.MessageType.MSG_GET_RUID_REQUEST;
            // Each request gets a fresh message id.
            message.MessageId = Util.Convert(Guid.NewGuid());
            message.MsgGetRuidRequest = new GetRuidRequest.Builder { ProjectId = Util.Convert(Globals.ThisAddIn.ActiveVEOProjectIdOrGroupId), TableId = rmd.Id }.Build();
            Globals.ThisAddIn.NetworkManager.SendMessage(message);
        }

        /// <summary>Shows the table's UI descriptor in its "-Config" sheet, made on first use.</summary>
        internal void HandleGetRuidResponse(GetRuidResponse grr)
        {
            RecordMetadata rmd = grr.RecordMetadata;
            VEOConfigTable configTable;
            // Config tables are keyed by record type name, so configuring the same table again
            // reuses its sheet.
            if (!Globals.ThisAddIn.VeoConfigTableMap.TryGetValue(rmd.RecordTypeName, out configTable))
            {
                Microsoft.Office.Interop.Excel.Workbook workbook = Globals.ThisAddIn.Application.ActiveWorkbook;
                Microsoft.Office.Interop.Excel.Worksheet worksheet = (Microsoft.Office.Interop.Excel.Worksheet)workbook.Worksheets.Add();
                // A table named "Equipment" gets the sheet "Equipment-Config".
                worksheet.Name = rmd.RecordTypeName + "-Config";
                configTable = new VEOConfigTable(rmd, worksheet);
                Globals.ThisAddIn.VeoConfigTableMap[rmd.RecordTypeName] = configTable;
            }
            configTable.ActiveMetadata = rmd;
            // The active and rollback descriptors both start as the server's copy, so the sheet
            // opens with no local change.
            configTable.ActiveRuid = grr.Ruid;
            configTable.RollbackRuid = grr.Ruid;
            configTable.UpdateOptimized();
            configTable.BringToFront();
        }
        #endregion

        #region Saved queries
        /// <summary>Replaces the saved queries with the rows of the SavedQuery table.</summary>
        internal void PopulateSavedQuery(List<Record> records)
        {
            // Clearing first makes queries that no longer come back from the server disappear from
            // both the map and the menu.
            Globals.ThisAddIn.SavedQueryMap.Clear();
            menuSavedQueries.Items.Clear();
            foreach (Record record in records)
            {
                // The query is kept as serialized protobuf bytes in the row and parsed back here.
                RecordQuery rq = RecordQuery.ParseFrom(record.GetField(SavedQuery.FMD_BYTES).ValueBytes);
                RecordMetadata table = rmdsWithTable.FirstOrDefault(r => r.Id.Equals(rq.TableId));
                // A query whose table is not in rmdsWithTable is left out of both the map and the
                // menu.
                if (table == null)
                {
                    continue;
                }
                AddSavedQueryToClient(table.RecordTypeName, record.GetField(SavedQuery.FMD_NAME).ValueString,
                    record.GetField(SavedQuery.FMD_QUERY_ID).ValueGuid, rq, true);
            }
        }

        /// <summary>
        /// Adds or replaces the (table, name) query in the saved query list and menu.
        /// </summary>
        internal void AddSavedQueryToClient(string tableName, string queryName, m6pb_cs.Guid queryId, RecordQuery rq, bool isAdd)
        {
            KeyValuePair<string, string> key = new KeyValuePair<string, string>(tableName, queryName);
            // The indexer overwrites an existing key, so saving the same table and name again
            // replaces its id and query.
            Globals.ThisAddIn.SavedQueryMap[key] = new KeyValuePair<m6pb_cs.Guid, RecordQuery>(queryId, rq);
            // KeyValuePair compares its two strings by value, so ("Issue", "Open") added twice
            // gives one menu item.
            if (!menuSavedQueries.Items.Any(i => key.Equals(i.Tag)))
            {
                RibbonButton item = new RibbonButton { Label = tableName + ": " + queryName, Tag = key };
                item.Click += savedQueryItem_Click;
                menuSavedQueries.Items.Add(item);
            }
        }

        private void savedQueryItem_Click(object sender, RibbonControlEventArgs e)
        {
            KeyValuePair<string, string> key = (KeyValuePair<string, string>)((RibbonControl)sender).Tag;
            // The key is present because the map entry and the menu item are added and removed
            // together.
            RecordQuery rq = Globals.ThisAddIn.SavedQueryMap[key].Value;
            // The table is found from the query's own TableId; if that table is no longer listed,
            // the click does nothing.
            RecordMetadata rmd = rmdsWithTable.FirstOrDefault(r => r.Id.Equals(rq.TableId));
            if (rmd != null)
            {
                sendUserQuery(rmd, rq);
            }
        }

        /// <summary>After a discard has put the queries marked for deletion back, they are no longer marked.</summary>
        internal void RemoveQueries(bool restored)
        {
            // With false the deletion list is left as it is.
            if (restored)
            {
                Globals.ThisAddIn.QueriesToBeDeleted.Clear();
            }
        }

        internal void RemoveQueries(Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>> queries)
        {
            // Only the keys are used; the ids and queries in the values are ignored.
            foreach (KeyValuePair<string, string> key in queries.Keys)
            {
                Globals.ThisAddIn.SavedQueryMap.Remove(key);
                // ToList takes a copy, so items can be removed without changing the collection
                // being enumerated.
                foreach (RibbonControl item in menuSavedQueries.Items.Where(i => key.Equals(i.Tag)).ToList())
                {
                    menuSavedQueries.Items.Remove(item);
                }
            }
        }

        /// <summary>Saves the active table's latest query (all rows when there is none) under a name the user gives.</summary>
        private void buttonSaveQuery_Click(object sender, RibbonControlEventArgs e)
        {
            VEOTable table = Globals.ThisAddIn.GetActiveVeoTable();
            if (table == null)
            {
                MessageBox.Show("Select the sheet of the table whose query to save.", "VEO Excel Plugin");
                return;
            }
            RecordQuery rq;
            // The table's latest query is looked up by its TableId in ProjectDiffManager's map.
            if (!Globals.ThisAddIn.ProjectDiffManager.GetQueryMap().TryGetValue(table.TableId, out rq))
            {
                // The fallback query carries only the TableId.
                rq = new RecordQuery.Builder { TableId = table.ActiveMetadata.Id }.Build();
            }
            // The name is asked for before write permission is checked; a cancelled or blank name
            // saves nothing.
            string name = AskForName("Save Query", "Name of the query:");
            if (!string.IsNullOrEmpty(name) && Globals.ThisAddIn.CanUserWriteToProject())
            {
                Globals.ThisAddIn.SaveQuery(table.ActiveMetadata, name, rq);
            }
        }

        /// <summary>Asks for a name in a small dialog; null when cancelled.</summary>
        internal static string AskForName(string title, string prompt)
        {
            // using disposes the form and its controls after the dialog closes; the text is read
            // inside the block, before disposal.
            using (Form form = new Form { Text = title, Width = 320, Height = 130, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                TextBox text = new TextBox { Left = 10, Top = 28, Width = 285 };
                Button ok = new Button { Text = "OK", Left = 220, Top = 58, DialogResult = DialogResult.OK };
                form.Controls.Add(new System.Windows.Forms.Label { Text = prompt, Left = 10, Top = 8, Width = 285 });
                form.Controls.Add(text);
                form.Controls.Add(ok);
                // Enter confirms through AcceptButton; closing the window gives Cancel, which
                // returns null.
                form.AcceptButton = ok;
                // The text is trimmed, so "  Open  " becomes "Open" and a blank entry returns "",
                // which callers treat as empty.
                return form.ShowDialog() == DialogResult.OK ? text.Text.Trim() : null;
            }
        }
        #endregion

        #region Changes
        private void buttonSave_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.SaveDiffToServer();
        }

        private void buttonDiscard_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.DiscardDiff();
        }

        private void buttonUpdate_Click(object sender, RibbonControlEventArgs e)
        {
            if (Globals.ThisAddIn.preConnectionCheck())
            {
                Globals.ThisAddIn.Update();
            }
        }

        internal void SetDiffPending(bool pending)
        {
            // Save and Discard are always enabled or disabled together.
            buttonSave.Enabled = pending;
            buttonDiscard.Enabled = pending;
        }

        internal void SetUpdatePending(bool pending)
        {
            // Only the label changes; the button stays usable either way.
            buttonUpdate.Label = pending ? "Update (available)" : "Update";
        }

        internal void DiscardDiff()
        {
            // Only the ribbon's buttons are reset here; the discard itself is the add-in's
            // DiscardDiff, which buttonDiscard calls.
            SetDiffPending(false);
        }
        #endregion

        #region Viewer
        private void checkBoxAutoSelect_Click(object sender, RibbonControlEventArgs e)
        {
            // Checked already holds the state after the click.
            Globals.ThisAddIn.AutoSelect = checkBoxAutoSelect.Checked;
        }

        private void checkBoxAutoFrame_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.AutoFrame = checkBoxAutoFrame.Checked;
        }

        private void checkBoxWarnOnAutoTag_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.WarnOnAutoTag = checkBoxWarnOnAutoTag.Checked;
        }

        internal void SetAutoSelect(bool value)
        {
            // The add-in pushes its settings in through these setters; the pane is updated too,
            // but only once it exists.
            checkBoxAutoSelect.Checked = value;
            if (viewerPaneControl != null) viewerPaneControl.SetAutoSelect(value);
        }

        internal void SetAutoFrame(bool value)
        {
            checkBoxAutoFrame.Checked = value;
            if (viewerPaneControl != null) viewerPaneControl.SetAutoFrame(value);
        }

        internal void SetWarnAutoTag(bool value)
        {
            // Warn-on-auto-tag has no counterpart in the viewer pane, so only the checkbox is set.
            checkBoxWarnOnAutoTag.Checked = value;
        }
        #endregion

        #region Tabs
        internal void SetReportsTabVisible(bool visible)
        {
            tabReports.Visible = visible;
        }

        internal void SetIntelCxTabVisible(bool visible)
        {
            tabIntelCx.Visible = visible;
        }

        internal void SetPulseTabVisible(bool visible)
        {
            tabPulse.Visible = visible;
        }

        internal void DisableChecklistTemplateTools()
        {
            // Both tools are disabled together, but EnableChecklistTemplateTools turns only the
            // template tool back on, so import stays disabled.
            buttonChecklistTemplateTool.Enabled = false;
            buttonImportChecklists.Enabled = false;
        }

        internal void EnableChecklistTemplateTools()
        {
            buttonChecklistTemplateTool.Enabled = true;
        }
        #endregion
    }
}
