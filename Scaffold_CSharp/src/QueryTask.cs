using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;

using log4net;

using M6Geometry.Persistence;

using m6pb_cs;
using Guid = System.Guid;

namespace Scaffold_CSharp
{

    /// <summary>
    /// Sends one record query per table and calls the completion action once every table in
    /// tablesToQuery has answered. Queries go to the server or, when UseLocalPersistenceManager is
    /// set, run on background workers against local storage.
    /// </summary>
    public class QueryTask
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so switching it changes the query path for every task created afterwards. Most
        /// info logging is also suppressed while it is true.
        /// </summary>
        private static bool useLocalPersistenceManager = false;
        public static bool UseLocalPersistenceManager
        {
            get { return QueryTask.useLocalPersistenceManager; }
            set { QueryTask.useLocalPersistenceManager = value; }
        }

        private Guid projectId;
        private Guid queryTaskId;
        private bool taskIsComplete;
        private bool taskFailed;
        private string errorMsg;

        private Action<Guid> allQueriesCompleteAction;
        Dictionary<Guid, Action<m6pb_cs.Msg_RecordQueryResponse>> postQueryActionMap = new Dictionary<Guid, Action<m6pb_cs.Msg_RecordQueryResponse>>();
        Dictionary<Guid, m6pb_cs.RecordQuery.Builder> queryMap = new Dictionary<Guid, m6pb_cs.RecordQuery.Builder>();
        private List<Guid> tablesToQuery = new List<Guid>();
        private List<Guid> tablesThatHaveResponded = new List<Guid>();

        private Managers managers;

        public QueryTask(Managers managers, List<Guid> tablesToQuery, Action<Guid> allQueriesCompleteAction)
        {
            this.managers = managers;

            projectId = managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId();
            queryTaskId = Guid.NewGuid();
            // The table list is copied, so later changes to the caller's list do not affect the
            // completion count.
            this.tablesToQuery.AddRange(tablesToQuery);

            this.allQueriesCompleteAction = allQueriesCompleteAction;
            if (!useLocalPersistenceManager)
                logger.InfoFormat("QueryTask {0} created with {1} tables to query", queryTaskId, tablesToQuery.Count);
        }

        /// <summary>
        /// Execute the task by sending all queries.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Go()
        {
            sendAllQueries();
        }

        /// <summary>
        /// Set the action to take on the query finishing for table tableId.
        /// </summary>
        public void SetActionForTable(Action<m6pb_cs.Msg_RecordQueryResponse> action, Guid tableId)
        {
            postQueryActionMap[tableId] = action;
        }

        /// <summary>
        /// Add the given query to the task for tableId.
        /// </summary>
        public void SetQueryForTable(m6pb_cs.RecordQuery.Builder query, Guid tableId)
        {
            queryMap[tableId] = query;
        }

        /// <summary>
        /// Iterates the tablesToQuery and sets up the query for each one of them.
        /// </summary>
        void sendAllQueries()
        {
            if (!useLocalPersistenceManager)
                logger.InfoFormat("QueryTask {0} sending all queries", queryTaskId);

            foreach (Guid tableId in tablesToQuery)
            {
                // create query
                m6pb_cs.RecordQuery.Builder rqb = null;
                // A table with no query set through SetQueryForTable gets a default query that
                // holds only its table id.
                if (queryMap.ContainsKey(tableId))
                    rqb = queryMap[tableId];
                else
                {
                    rqb = m6pb_cs.RecordQuery.CreateBuilder();
                    rqb.TableId = m6pb_cs.Guid.Convert(tableId);
                }
                m6pb_cs.RecordQuery rq = rqb.Build();

                // send query
                if (useLocalPersistenceManager)
                {
                    // One worker per table. Completions can arrive in any order and are serialized
                    // by the synchronized QueryResponseReceived.
                    BackgroundWorker bw = new BackgroundWorker();
                    bw.DoWork += new DoWorkEventHandler(_backgroundWorker_QueryLocalPersistenceManager);
                    bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_backgroundWorker_QueryLocalPersistenceManagerCompleted);

                    bw.RunWorkerAsync(new BWArgs(tableId, rq));
                }
                else
                {
                    managers.NetworkManagerCallback.SendQuery(this.projectId, rq, this.queryTaskId);
                }
            }
        }

        /// <summary>
        /// Thread-safe function to accept a query response once it is received. Keep track of which tables have been
        /// responded to. When all the tables have been responded to, call the allQueryCompleteAction.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public bool QueryResponseReceived(Guid tableId, m6pb_cs.Msg_RecordQueryResponse rqr, bool success, string errorMsg)
        {
            if (!useLocalPersistenceManager)
                logger.InfoFormat("QueryTask {0} recieved response for table {1}", queryTaskId, tableId);

            // A failure is recorded but does not stop processing: the table still counts as
            // responded, so completion can still fire.
            if (!success)
            {
                taskFailed = true;
                this.errorMsg = errorMsg;
                logger.Error(errorMsg);
            }

            if (postQueryActionMap.ContainsKey(tableId))
            {
                if (!useLocalPersistenceManager)
                    logger.InfoFormat("postQueryActionMap contains action for table {0}", tableId);
                Action<m6pb_cs.Msg_RecordQueryResponse> action = postQueryActionMap[tableId];
                // Removed before running, so a repeated response for the same table never runs its
                // action twice. The action is skipped when no response came back.
                postQueryActionMap.Remove(tableId);
                if (rqr != null)
                    action(rqr);
            }

            // Duplicate responses for a table are counted only once.
            if (!tablesThatHaveResponded.Contains(tableId))
            {
                if (!useLocalPersistenceManager)
                    logger.InfoFormat("QueryTask {0} adding table {1} to tables that have responded.", queryTaskId, tableId);
                tablesThatHaveResponded.Add(tableId);
            }

            // Completion compares counts only. A response for a table not in the list, such as
            // the fresh id from a cancelled or faulted worker, adds to the count too. With an empty
            // table list, completion happens only when some response arrives.
            if (tablesThatHaveResponded.Count == tablesToQuery.Count && !taskIsComplete)
            {
                if (!useLocalPersistenceManager)
                    logger.InfoFormat("QueryTask {0} has responses for all tables.", queryTaskId);
                if (allQueriesCompleteAction != null)
                {
                    logger.InfoFormat("QueryTask {0} has completion action. Calling completion action", queryTaskId);
                    // Responses that arrive after completion do not run the completion action again.
                    this.allQueriesCompleteAction(queryTaskId);
                }

                taskIsComplete = true;
            }

            return true;
        }

        public Guid TaskId { get { return queryTaskId; } }

        public bool IsComplete { get { return taskIsComplete; } }

        public bool TaskFailed { get { return taskFailed; } }

        public string ErrorMsg { get { return this.errorMsg; } }

        protected class BWArgs
        {
            private Guid tableId;
            private m6pb_cs.RecordQuery recordQuery;

            internal BWArgs(Guid tableId, m6pb_cs.RecordQuery recordQuery)
            {
                this.tableId = tableId;
                this.recordQuery = recordQuery;
            }

            internal Guid TableId { get { return this.tableId; } }
            internal m6pb_cs.RecordQuery RecordQuery { get { return this.recordQuery; } }
        }

        protected class BWResult
        {
            private Guid tableId;
            private PersistenceManagerResult result;

            internal BWResult(Guid tableId, PersistenceManagerResult result)
            {
                this.tableId = tableId;
                this.result = result;
            }

            internal Guid TableId { get { return this.tableId; } }
            internal PersistenceManagerResult Result { get { return this.result; } }
        }

        private void _backgroundWorker_QueryLocalPersistenceManager(object sender, DoWorkEventArgs e)
        {
            BWArgs args = e.Argument as BWArgs;

            PersistenceManagerResult result = managers.PersistenceManagerInterop.QueryRecordTable(projectId, args.RecordQuery);

            e.Result = new BWResult(args.TableId, result);
        }

        private void _backgroundWorker_QueryLocalPersistenceManagerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The table id is not known here, so each failure is reported under a new id of its own.
            if (e.Cancelled)
            {
                this.QueryResponseReceived(Guid.NewGuid(), null, false, "cancelled");
                return;
            }

            if (e.Error != null)
            {
                this.QueryResponseReceived(Guid.NewGuid(), null, false, e.Error.Message);
                return;
            }

            BWResult result = e.Result as BWResult;
            PersistenceManagerResult pmr = result.Result;

            // QueryResponseReceived records a failure, and a later success never clears it.
            QueryResponseReceived(result.TableId, pmr.QueryResponse, pmr.Success, pmr.Message);
        }
    }
}
