/*
 * Declares what the engine needs from the spreadsheet side of the add-in. It covers logging,
 * identifying the active table, and writing record tables or raw cell arrays into sheets. It also
 * covers listing tables and schemas, tracking saved queries and pending project diffs, and
 * toggling user options. The interface only fixes the call shapes; the behaviour belongs to
 * whichever class implements it.
 */
using System;
using System.Collections.Generic;
using M6Geometry.ObjectProperties;

namespace ExcelVEOEngine {
    public interface IVEOExcelUI {

        void ResetUI();

        void Log(string log);

        System.Guid GetActiveTableGuid();

        m6pb_cs.RecordMetadata GetActiveTableRmd();

        /// <summary>
        /// Takes the table's metadata and already converted records, unlike the overload below,
        /// which takes a table name and a plain two-dimensional cell array.
        /// </summary>
        void CreateOrUpdateVeoTableOptimized(m6pb_cs.RecordMetadata rmd,
            List<M6Geometry.ObjectProperties.Record> recordList,
            bool replaceTable);

        /// <summary>
        /// The firstRowIsHeader and autoFitColumn flags only exist on this array-based variant.
        /// </summary>
        void CreateOrUpdateVeoTable(System.Guid guid,
            string tableName,
            object[,] objectArray,
            bool replaceTable,
            bool firstRowIsHeader,
            bool autoFitColumn);

        void ActivateSheet(string tableName);

        void RemoveTable(string tableName);

        void ClearTables();

        /// <summary>
        /// Tables and schemas are passed as separate metadata lists, with table-backed entries
        /// going to PopulateTables and entries without a table going to PopulateSchemas.
        /// </summary>
        void PopulateTables(List<m6pb_cs.RecordMetadata> rmdWithTable);

        void PopulateSchemas(List<m6pb_cs.RecordMetadata> rmdWithNoTable);

        void RemoveSchemas(List<m6pb_cs.RecordMetadata> rmds);

        /// <summary>
        /// Each IntPair in the mapping pairs a sheet column index with a field index of the record
        /// type described by rmd.
        /// </summary>
        List<M6Geometry.ObjectProperties.Record> ConvertWorksheetRowsToRecords(m6pb_cs.RecordMetadata rmd, List<IntPair> columnToFieldMappingList, int p);

        void AddSavedQuery(string tableName, string queryName);

        void AddProjectDiff(m6pb_cs.ProjectDiff projectDiff);
        void ResetDiff();

        void DiscardDiff();

        void SetUpdatePending(bool value);

        void SetAutoSelect(bool _autoSelect);

        void SetAutoFrame(bool _autoFrame);

        void SetWarnOnAutoTag(bool _warnOnAutoTag);

        void ResetUrl(string url);

        void ResetPort(string port);

        /// <summary>
        /// The key is a pair of strings and the value pairs a query's Guid with its RecordQuery;
        /// EditQueries takes the same shape.
        /// </summary>
        void RemoveQueries(Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, m6pb_cs.RecordQuery>> queriesToBeDeleted);

        void EditQueries(Dictionary<KeyValuePair<string, string>, KeyValuePair<m6pb_cs.Guid, m6pb_cs.RecordQuery>> queriesToBeEdited);

        void SetAdminPreserveOnImport(bool p);

        void SetAdminCanModifyReadOnly(bool p);

        void SetShowLocationFields(bool p);

        void BacNetTableSetup(System.Guid guid, ExcelVEOAddIn.BACnetAdmin bacNetAdmin);
    }
}
