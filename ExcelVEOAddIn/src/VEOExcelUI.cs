/*
 * Implements the IVEOExcelUI callbacks for the add-in: logging, project diffs, query edits and
 * admin flags are forwarded to Globals.ThisAddIn, and the server URL and viewer port are saved to
 * settings. The table, sheet, schema and diff members do nothing or return empty values here.
 */
using ExcelVEOEngine;
using M6Geometry.ObjectProperties;
using m6pb_cs;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;

namespace ExcelVEOAddIn
{
    class VEOExcelUI : IVEOExcelUI
    {
        public void Log(string log)
        {
            Globals.ThisAddIn.Log(log);
        }

        public void AddProjectDiff(ProjectDiff projectDiff)
        {
            Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(projectDiff);
        }

        /// <summary>
        /// Updates both the live server URL and the saved last-selected URL, then saves the
        /// settings so the choice persists across sessions.
        /// </summary>
        public void ResetUrl(string url)
        {
            Globals.ThisAddIn.ServerUrl = url;
            Properties.Settings.Default.M6_LAST_SELECTED_SERVER_URL = url;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Only the saved setting changes; no live value is updated here.
        /// </summary>
        public void ResetPort(string port)
        {
            Properties.Settings.Default.VIEWER_PORT = port;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Each entry maps a pair of strings to a (Guid, RecordQuery) pair and is passed on
        /// unchanged to the add-in.
        /// </summary>
        public void RemoveQueries(Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>> queriesToBeDeleted)
        {
            Globals.ThisAddIn.RemoveQueries(queriesToBeDeleted);
        }

        public void EditQueries(Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, RecordQuery>> queriesToBeEdited)
        {
            Globals.ThisAddIn.EditQueries(queriesToBeEdited);
        }

        public void SetAdminPreserveOnImport(bool p)
        {
            Globals.ThisAddIn.SetAdminPreserveOnImport(p);
        }

        public void SetAdminCanModifyReadOnly(bool p)
        {
            Globals.ThisAddIn.SetAdminCanModifyReadOnly(p);
        }

        public void SetShowLocationFields(bool p)
        {
            Globals.ThisAddIn.SetShowLocationFields(p);
        }

        public void ResetUI()
        {
        }

        /// <summary>
        /// Returns Guid.Empty, so callers never get an active table from this implementation.
        /// </summary>
        public System.Guid GetActiveTableGuid()
        {
            return System.Guid.Empty;
        }

        /// <summary>
        /// Always returns null, so callers must handle a missing metadata object.
        /// </summary>
        public RecordMetadata GetActiveTableRmd()
        {
            return null;
        }

        /// <summary>
        /// This member and the other empty members below return at once without touching the
        /// workbook.
        /// </summary>
        public void CreateOrUpdateVeoTableOptimized(RecordMetadata rmd, List<M6Geometry.ObjectProperties.Record> recordList, bool replaceTable)
        {
        }

        public void CreateOrUpdateVeoTable(System.Guid guid, string tableName, object[,] objectArray, bool replaceTable, bool firstRowIsHeader, bool autoFitColumn)
        {
        }

        public void ActivateSheet(string tableName)
        {
        }

        public void RemoveTable(string tableName)
        {
        }

        public void ClearTables()
        {
        }

        public void PopulateTables(List<RecordMetadata> rmds)
        {
        }

        public void PopulateSchemas(List<RecordMetadata> rmds)
        {
        }

        public void RemoveSchemas(List<RecordMetadata> rmds)
        {
        }

        /// <summary>
        /// Returns a new empty list rather than null, so callers can iterate the result without a
        /// null check.
        /// </summary>
        public List<M6Geometry.ObjectProperties.Record> ConvertWorksheetRowsToRecords(RecordMetadata rmd, List<IntPair> columnToFieldMappingList, int p)
        {
            return new List<M6Geometry.ObjectProperties.Record>();
        }

        public void AddSavedQuery(string tableName, string queryName)
        {
        }

        public void ResetDiff()
        {
        }

        public void DiscardDiff()
        {
        }

        public void SetAutoSelect(bool value)
        {
        }

        public void SetAutoFrame(bool value)
        {
        }

        public void SetWarnOnAutoTag(bool value)
        {
        }

        public void SetUpdatePending(bool value)
        {
        }

        public void BacNetTableSetup(System.Guid guid, BACnetAdmin bacNetAdmin)
        {
        }
    }
}
