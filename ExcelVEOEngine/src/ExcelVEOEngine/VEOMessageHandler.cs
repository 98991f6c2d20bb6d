/*
 * Applies incoming server responses and notifications to the VEOEngine. A table-list response
 * rebuilds RmdWithTable and may trigger a saved-query request. A query response either refills
 * SavedQueryMap or writes the records into a table. Publish notifications prompt the user to
 * refresh, and publish responses clear queued diffs or report the error. All state lives on the
 * engine passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using M6Geometry.ObjectProperties;

namespace ExcelVEOEngine
{
    public class VEOMessageHandler
    {

        private static readonly ILog logger =
    LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private VEOEngine veoEngine;

        public VEOMessageHandler(VEOEngine veoEngine)
        {
            this.veoEngine = veoEngine;
        }

        /// <summary>
        /// Passes through the engine's WPF Dispatcher; none of the handlers here use it themselves.
        /// </summary>
        internal System.Windows.Threading.Dispatcher Dispatcher {
            get {
                return veoEngine.Dispatcher;
            }
        }


        /// <summary>
        /// The early return fires only when tables are already known and RmdsChanged reports no
        /// difference. A first response, where RmdWithTable is empty, is therefore always applied.
        /// </summary>
        internal void HandleRecordTableListResponse(m6pb_cs.Msg_RecordTableListResponse rtlr)
        {
            // first we have to check if RmdWithTable has values and then checks if the response we've got is actually 'new'
            if ((veoEngine.RmdWithTable.Count > 0) &&
                (!VEOProtoHelper.RmdsChanged(veoEngine.RmdWithTable, rtlr.RecordMetadataList.ToList(), VEOProtoHelper.DefaultRmdsAll)))
                return;

            veoEngine.ClearTables();
            bool containsSavedQuery = false;
            foreach (m6pb_cs.RecordMetadata rmd in rtlr.RecordMetadataList)
            {
                // The SavedQuery metadata is kept out of RmdWithTable, and its presence only
                // decides whether saved queries are requested afterwards.
                if (rmd.RecordTypeName.Equals("SavedQuery"))
                {
                    containsSavedQuery = true;
                    continue;
                }
                veoEngine.RmdWithTable.Add(rmd);
           
            }
 
            // populate tables
            veoEngine.ResetTables();

            if (containsSavedQuery)
            {
                // This runs after RmdWithTable is refilled and the tables are reset. The
                // saved-query response then resolves each query's table through RmdWithTable, so
                // requesting earlier could drop queries for tables not yet listed.
                veoEngine.SendSavedQueryRequest();
            }
        }

        /// <summary>
        /// A response without RecordMetadata changes nothing and only logs the elapsed time.
        /// </summary>
        internal void HandleRecordQueryResponse(m6pb_cs.Msg_RecordQueryResponse rqr)
        {
            DateTime start = DateTime.Now;

            if (rqr.HasRecordMetadata)
            {
                bool isSavedQuery = false;
                System.Collections.Generic.List<M6Geometry.ObjectProperties.Record> recordList = new System.Collections.Generic.List<M6Geometry.ObjectProperties.Record>();
                m6pb_cs.RecordMetadata rmd = rqr.RecordMetadata;
                if (rmd.RecordTypeName.Equals("SavedQuery"))
                {
                    isSavedQuery = true;
                }
                // The metadata is registered at most once and before any record in this response
                // is converted with FromRecord.
                if (!M6Geometry.ObjectProperties.Record.RecordMetadataIsRegistered(rmd))
                {
                    M6Geometry.ObjectProperties.Record.RegisterForeignRecordMetadata(rmd);
                }

                foreach (m6pb_cs.Record projectRecord in rqr.RecordList)
                {
                    M6Geometry.ObjectProperties.Record queryRecord = M6Geometry.ObjectProperties.Record.FromRecord(projectRecord);
                    // Records that FromRecord returns as null are dropped, so recordList can be
                    // shorter than rqr.RecordList.
                    if (queryRecord != null)
                        recordList.Add(queryRecord);
                }



                if (isSavedQuery)
                {
                    // The map is rebuilt from scratch, so a saved query absent from this response
                    // no longer appears afterwards.
                    veoEngine.SavedQueryMap.Clear();
                    for (int indexOfNamedQuery = 0; indexOfNamedQuery < recordList.Count; indexOfNamedQuery++)
                    {
                        m6pb_cs.Field.Builder nameField = recordList[indexOfNamedQuery].GetField(ExcelVEOAddIn.SavedQuery.FMD_NAME);
                        string queryName = nameField.ValueString;

                        m6pb_cs.Field.Builder queryField = recordList[indexOfNamedQuery].GetField(ExcelVEOAddIn.SavedQuery.FMD_BYTES);
                        Google.ProtocolBuffers.ByteString queryObjectAsBytes = queryField.ValueBytes;
                        // Each saved-query record stores its name, a serialized RecordQuery and a
                        // query id. The bytes are parsed back here to recover the target table.
                        m6pb_cs.RecordQuery recordQuery = m6pb_cs.RecordQuery.ParseFrom(queryObjectAsBytes);
                        
                        m6pb_cs.Guid tableId = recordQuery.TableId;
                        // A saved query that names a table not in the current table list is
                        // skipped.
                        m6pb_cs.RecordMetadata dataTable = veoEngine.RmdWithTable.FirstOrDefault(m => m.Id.Equals(tableId));
                        if (dataTable == null)
                            continue;
                        string tableName = dataTable.RecordTypeName;

                        m6pb_cs.Guid queryId = recordList[indexOfNamedQuery].GetField(ExcelVEOAddIn.SavedQuery.FMD_QUERY_ID).ValueGuid;

                        veoEngine.AddOrUpdateSavedQuery(tableName, queryName, queryId, recordQuery);

                    }
                }
                else
                {
                    // Ordinary query results replace the table's contents, because replaceTable is
                    // passed as true.
                    veoEngine.CreateOrUpdateVEOTable(rmd, recordList, true);
                }

            }            

            DateTime end = DateTime.Now;
            // The tick difference becomes milliseconds; for example, 12,500,000 ticks of 100 ns
            // each log as 1250 ms.
            logger.Info("Query response complete in " + new TimeSpan(end.Ticks - start.Ticks).TotalMilliseconds + " ms");
        }

        /// <summary>
        /// Notifications are ignored while local diffs are still queued, so neither a prompt nor
        /// the pending flag is raised then.
        /// </summary>
        internal void HandlePublishNotify(m6pb_cs.Msg_PublishNotify pn)
        {
            if (!veoEngine.HasPendingProjectDiffs)
            {
                if (!veoEngine.SuppressUpdateNotification)
                {
                    SharedUI_CSharp.MessageBoxWithCheckbox cb = new SharedUI_CSharp.MessageBoxWithCheckbox("Updates have arrived.\n\nWhat would you like to do?", "Updates Available", "Update Now", "Update Later");
                    // Suppression is switched on before the modal dialog opens. Any notification
                    // handled while it is showing then only sets UpdatePending instead of opening
                    // a second dialog.
                    veoEngine.SuppressUpdateNotification = true;
                    System.Windows.Forms.DialogResult dr = cb.ShowDialog();
                    // A Yes result refreshes the queries now and clears the pending flag; any
                    // other result leaves the update marked pending.
                    if (dr == System.Windows.Forms.DialogResult.Yes)
                    {
                        veoEngine.RefreshLatestQueries();
                        veoEngine.UpdatePending = false;
                    }
                    else
                    {
                        veoEngine.UpdatePending = true;
                    }

                    // The checkbox decides whether suppression outlives this dialog. When checked,
                    // later notifications just set UpdatePending; when unchecked, they prompt
                    // again.
                    if (cb.IsChecked)
                    {
                        veoEngine.SuppressUpdateNotification = true;
                    }
                    else
                    {
                        veoEngine.SuppressUpdateNotification = false;
                    }

                }
                else
                {
                    veoEngine.UpdatePending = true;
                }
              
            }
        }

        internal void HandlePublishResponse(m6pb_cs.Msg_PublishResponse pr)
        {
            System.Guid publishId = m6pb_cs.Guid.Convert(pr.PublishId);

            // On success the queued diffs are reset before the queries are refreshed. On failure
            // only the server's message is shown, and this method leaves the diffs queued.
            if (pr.Success)
            {
                veoEngine.Log("Database updated successfully");
                veoEngine.ResetDiffManager();
                veoEngine.RefreshLatestQueries();

            }
            else
            {
                System.Windows.Forms.MessageBox.Show(pr.ErrorMessage, "Error");
            }
        }

        /// <summary>
        /// Recovery is delegated wholly to the engine's ResetOnException.
        /// </summary>
        internal void HandleException() {
            veoEngine.ResetOnException();
        }
    }
}
