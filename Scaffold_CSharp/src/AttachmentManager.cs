/*
 * Reads records tied to a GUID key from the active project's record tables, and turns files into
 * attachment records that are submitted as project diffs. The four getters share one pattern:
 * build a GUID-match query on one field, run it against the active project or group, then convert
 * each returned record to the expected type. AddAttachment builds one diff on the calling thread
 * and hands it straight to the diff manager. AddAttachments builds one diff per file on
 * BackgroundWorkers and collects them, invoking the caller's callback once every worker of the
 * batch has finished. The batch counters, diff list and callback are instance state shared by all
 * workers of one batch.
 */
using ExcelVEOAddIn;
using log4net;
using M6Geometry;
using M6Geometry.ObjectProperties;
using M6Geometry.Persistence;
using m6pb_cs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Guid = System.Guid;
namespace Scaffold_CSharp
{
    public class AttachmentManager
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Attachment type names kept as plain strings; being static readonly rather than const,
        /// they are read at run time and not copied into other assemblies.
        /// </summary>
        public static readonly string ATTACHMENT_TYPE_CxItemAttachment = "CxItemAttachment";
        public static readonly string ATTACHMENT_TYPE_CxItemPhaseAttachment = "CxItemPhaseAttachment";
        public static readonly string ATTACHMENT_TYPE_IssueAttachment = "IssueAttachment";
        public static readonly string ATTACHMENT_TYPE_IssueHistoryAttachment = "IssueHistoryAttachment";
        public static readonly string ATTACHMENT_TYPE_ChecklistQuestionAttachment = "ChecklistQuestionAttachment";
        public static readonly string ATTACHMENT_TYPE_ChecklistAttachment = "ChecklistAttachment";
        public static readonly string ATTACHMENT_TYPE_ProjectReportLogoAttachment = "ProjectReportLogoAttachment";
        public static readonly string ATTACHMENT_TYPE_InspectionAttachment = "InspectionAttachment";
        public static readonly string ATTACHMENT_TYPE_DailyInspectionLogAttachment = "DailyInspectionLogAttachment";
        public static readonly string ATTACHMENT_TYPE_SignatureAttachment = "SignatureAttachment";

        /// <summary>
        /// Supplies the persistence, network, record table and project diff managers that every
        /// method goes through.
        /// </summary>
        private Managers managers;
        /// <summary>
        /// Number of workers in the current batch that have finished, successful or not; reset to 0
        /// when it reaches total.
        /// </summary>
        private int count;
        /// <summary>
        /// Number of files in the current batch, set by AddAttachments before any worker is
        /// started.
        /// </summary>
        private int total;
        /// <summary>
        /// Diffs gathered from finished workers; copied for the callback and then cleared when the
        /// batch completes.
        /// </summary>
        private List<ProjectDiff> diffList = new List<ProjectDiff>();
        /// <summary>
        /// Callback for the current batch; a later AddAttachments call replaces it, along with
        /// total.
        /// </summary>
        private Action<List<ProjectDiff>> completeCallback;
        /// <summary>
        /// Pairs a name with a list of attachment records.
        /// </summary>
        public struct AttachmentRecordSection
        {
            public string Name { get; set; }
            public List<AttachmentRecord> Records { get; set; }
        }

        public AttachmentManager(Managers managers)
        {
            this.managers = managers;
        }

        /// <summary>
        /// Returns the attachment records whose key field matches key, in query order; the list is
        /// empty when the query fails or has no response.
        /// </summary>
        public List<AttachmentRecord> GetDirectAttachments(Guid key)
        {
            // Matches on the attachment key field, the same field AddAttachment fills with the key
            // GUID.
            QueryParticle.Builder parent =  RecordQueryHelper.CreateGuidMatchParticle(key, AttachmentRecord.FMD_KEY);
            // Restricts the query to the attachment record table through its metadata id.
            RecordQuery.Builder query = RecordQueryHelper.CreateRecordQuery(parent, AttachmentRecord.RecordMetadataId);
            // Runs against whichever project or group the network callback reports as active, so
            // results follow the active project.
            PersistenceManagerResult qr = managers.PersistenceManagerInterop.QueryRecordTable(managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId(), query.Build());
            List<AttachmentRecord> records = new List<AttachmentRecord>();
            if (qr.Success && qr.QueryResponse !=  null)
            {
                foreach (m6pb_cs.Record record in qr.QueryResponse.RecordList)
                {
                    AttachmentRecord attachmentRecord = M6Geometry.ObjectProperties.Record.FromRecord(record) as AttachmentRecord;
                    // A record of another type is only logged; the null from the as cast is still
                    // added, so callers can receive null entries.
                    if (attachmentRecord == null)
                    {
                        logger.WarnFormat("Unable to create AttachmentRecord from {0}", M6Geometry.ObjectProperties.Record.FromRecord(record).DebugString());
                    }

                    records.Add(attachmentRecord);
                }
            }

            return records;
        }

        /// <summary>
        /// Same pattern as GetDirectAttachments but matches key against the response's checklist id
        /// field, and can likewise return null entries.
        /// </summary>
        public List<ChecklistQuestionResponseRecord> GetChecklistQuestionResponses(Guid key)
        {
            QueryParticle.Builder parent = RecordQueryHelper.CreateGuidMatchParticle(key, ChecklistQuestionResponseRecord.FMD_CHECKLIST_ID);
            RecordQuery.Builder query = RecordQueryHelper.CreateRecordQuery(parent, ChecklistQuestionResponseRecord.RecordMetadataId);
            PersistenceManagerResult qr = managers.PersistenceManagerInterop.QueryRecordTable(managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId(), query.Build());
            List<ChecklistQuestionResponseRecord> records = new List<ChecklistQuestionResponseRecord>();
            if (qr.Success && qr.QueryResponse != null)
            {
                foreach (m6pb_cs.Record record in qr.QueryResponse.RecordList)
                {
                    ChecklistQuestionResponseRecord questionResponseRecord = M6Geometry.ObjectProperties.Record.FromRecord(record) as ChecklistQuestionResponseRecord;
                    if (questionResponseRecord == null)
                    {
                        logger.WarnFormat("Unable to create ChecklistQuestionResponseRecord from {0}", M6Geometry.ObjectProperties.Record.FromRecord(record).DebugString());
                    }

                    records.Add(questionResponseRecord);
                }
            }

            return records;
        }

        /// <summary>
        /// Matches key against the phase record's parent instance id field.
        /// </summary>
        public List<IntelCxItemPhaseRecord> GetCxItemPhaseRecords(Guid key)
        {
            QueryParticle.Builder parent = RecordQueryHelper.CreateGuidMatchParticle(key, IntelCxItemPhaseRecord.FMD_PARENT_INSTANCE_ID);
            RecordQuery.Builder query = RecordQueryHelper.CreateRecordQuery(parent, IntelCxItemPhaseRecord.RecordMetadataId);
            PersistenceManagerResult qr = managers.PersistenceManagerInterop.QueryRecordTable(managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId(), query.Build());
            List<IntelCxItemPhaseRecord> records = new List<IntelCxItemPhaseRecord>();
            if (qr.Success && qr.QueryResponse != null)
            {
                foreach (m6pb_cs.Record record in qr.QueryResponse.RecordList)
                {
                    IntelCxItemPhaseRecord cxItemPhaseRecord = M6Geometry.ObjectProperties.Record.FromRecord(record) as IntelCxItemPhaseRecord;
                    if (cxItemPhaseRecord == null)
                    {
                        logger.WarnFormat("Unable to create IntelCxItemPhaseRecord from {0}", M6Geometry.ObjectProperties.Record.FromRecord(record).DebugString());
                    }

                    records.Add(cxItemPhaseRecord);
                }
            }

            return records;
        }

        /// <summary>
        /// Matches key against the history record's parent instance id field.
        /// </summary>
        public List<TrackedIssueHistoryRecord> GetTrackedIssueHistoryRecords(Guid key)
        {
            QueryParticle.Builder parent = RecordQueryHelper.CreateGuidMatchParticle(key, TrackedIssueHistoryRecord.FMD_PARENT_INSTANCE_ID);
            RecordQuery.Builder query = RecordQueryHelper.CreateRecordQuery(parent, TrackedIssueHistoryRecord.RecordMetadataId);
            PersistenceManagerResult qr = managers.PersistenceManagerInterop.QueryRecordTable(managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId(), query.Build());
            List<TrackedIssueHistoryRecord> records = new List<TrackedIssueHistoryRecord>();
            if (qr.Success && qr.QueryResponse != null)
            {
                foreach (m6pb_cs.Record record in qr.QueryResponse.RecordList)
                {
                    TrackedIssueHistoryRecord trackedIssueHistoryRecord = M6Geometry.ObjectProperties.Record.FromRecord(record) as TrackedIssueHistoryRecord;
                    if (trackedIssueHistoryRecord == null)
                    {
                        logger.WarnFormat("Unable to create TrackedIssueHistoryRecord from {0}", M6Geometry.ObjectProperties.Record.FromRecord(record).DebugString());
                    }

                    records.Add(trackedIssueHistoryRecord);
                }
            }

            return records;
        }

        /// <summary>
        /// Overload that passes replaceExisting as false.
        /// </summary>
        public void AddAttachment(FileInfo fileInfo, Guid key, string context)
        {
            AddAttachment(fileInfo, key, context, false);
        }

        /// <summary>
        /// Overload that passes replaceExisting as false.
        /// </summary>
        public void AddAttachments(List<FileInfo> fileInfoList, Guid key, string context, Action<List<ProjectDiff>> AddAttachmentsCompleteCallback)
        {
            AddAttachments(fileInfoList, key, context, false, AddAttachmentsCompleteCallback);
        }

        /// <summary>
        /// Builds and submits the diff on the calling thread; unlike AddAttachments nothing is
        /// collected and there is no callback.
        /// </summary>
        public void AddAttachment(FileInfo fileInfo, Guid key, string context, bool replaceExisting)
        {
            // These five fields (key, context, document id, revision, name) are the same ones
            // _diffWorker_DoWork sets, so both paths produce the same record.
            Field.Builder keyField = new Field.Builder();
            keyField.SetValueGuid(m6pb_cs.Guid.Convert(key));

            Field.Builder contextField = new Field.Builder();
            contextField.SetValueString(context);

            Field.Builder docIdField = new Field.Builder();
            docIdField.SetValueGuid(fileInfo.Id);

            Field.Builder docRevField = new Field.Builder();
            docRevField.SetValueGuid(fileInfo.Version);

            Field.Builder nameField = new Field.Builder();
            nameField.SetValueString(fileInfo.Name);

            AttachmentRecord attachmentRecord = new AttachmentRecord();
            attachmentRecord.SetField(AttachmentRecord.FMD_KEY, keyField);
            attachmentRecord.SetField(AttachmentRecord.FMD_CONTEXT, contextField);
            attachmentRecord.SetField(AttachmentRecord.FMD_DOC_ID, docIdField);
            attachmentRecord.SetField(AttachmentRecord.FMD_DOC_REV, docRevField);
            attachmentRecord.SetField(AttachmentRecord.FMD_NAME, nameField);

            // A blank record serves as the baseline the new attachment is compared against.
            AttachmentRecord originalAttachmentRecord = new AttachmentRecord();

            ProjectDiff.Builder projectDiffBuilder = managers.RecordTableManager.createProjectDiffIfChanged(originalAttachmentRecord, attachmentRecord, replaceExisting, "Added attachment");
            // A null builder means createProjectDiffIfChanged produced nothing to submit, so no
            // diff is added.
            if (projectDiffBuilder != null)
            {
                managers.ProjectDiffManager.AddProjectDiff(projectDiffBuilder.Build());
            }
        }

        /// <summary>
        /// Carries one file's inputs into a worker and the resulting diff builder back out through
        /// e.Result.
        /// </summary>
        private class DiffWorkerArgs
        {
            public FileInfo fileInfo;
            public Guid key;
            public string context;
            public bool replaceExisting;
            /// <summary>
            /// Set by _diffWorker_DoWork; stays null when fileInfo is null or no diff was produced.
            /// </summary>
            public ProjectDiff.Builder projectDiffBuilder;

            public DiffWorkerArgs(FileInfo fileInfo, Guid key, string context, bool replaceExisting)
            {
                this.fileInfo = fileInfo;
                this.key = key;
                this.context = context;
                this.replaceExisting = replaceExisting;
            }
        }

        /// <summary>
        /// Starts one background worker per file and returns at once; results arrive only through
        /// the callback. With an empty list total is 0, no worker runs and the callback is never
        /// invoked.
        /// </summary>
        public void AddAttachments(List<FileInfo> fileInfoList, Guid key, string context, bool replaceExisting, Action<List<ProjectDiff>> AddAttachmentsCompleteCallback)
        {
            // Set before workers start because _diffWorker_RunWorkerCompleted compares count
            // against it.
            total = fileInfoList.Count;
            completeCallback = AddAttachmentsCompleteCallback;
            foreach (FileInfo fileInfo in fileInfoList)
            {
                SetupDiffWorker(new DiffWorkerArgs(fileInfo, key, context, replaceExisting));
            }
        }

        private void SetupDiffWorker(DiffWorkerArgs args)
        {
            // Each file gets its own worker; the handlers are instance methods, so every worker
            // updates the same count, total and diffList.
            BackgroundWorker diffWorker = new BackgroundWorker();
            diffWorker.DoWork += new DoWorkEventHandler(_diffWorker_DoWork);
            diffWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_diffWorker_RunWorkerCompleted);
            diffWorker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Runs on a worker thread: it builds the attachment record and asks the record table
        /// manager for a diff, but only stores the builder; Build and collection happen in the
        /// completed handler.
        /// </summary>
        void _diffWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DiffWorkerArgs args = (DiffWorkerArgs)e.Argument;

            // A null file produces no diff, but args is still returned so the completed handler
            // counts it.
            if (args.fileInfo != null)
            {
                Field.Builder key = new Field.Builder();
                key.SetValueGuid(m6pb_cs.Guid.Convert(args.key));

                Field.Builder context = new Field.Builder();
                context.SetValueString(args.context);

                Field.Builder docId = new Field.Builder();
                docId.SetValueGuid(args.fileInfo.Id);

                Field.Builder docRev = new Field.Builder();
                docRev.SetValueGuid(args.fileInfo.Version);

                Field.Builder name = new Field.Builder();
                name.SetValueString(args.fileInfo.Name);

                AttachmentRecord attachmentRecord = new AttachmentRecord();
                attachmentRecord.SetField(AttachmentRecord.FMD_KEY, key);
                attachmentRecord.SetField(AttachmentRecord.FMD_CONTEXT, context);
                attachmentRecord.SetField(AttachmentRecord.FMD_DOC_ID, docId);
                attachmentRecord.SetField(AttachmentRecord.FMD_DOC_REV, docRev);
                attachmentRecord.SetField(AttachmentRecord.FMD_NAME, name);

                AttachmentRecord originalAttachmentRecord = new AttachmentRecord();

                ProjectDiff.Builder projectDiffBuilder = managers.RecordTableManager.createProjectDiffIfChanged(originalAttachmentRecord, attachmentRecord, args.replaceExisting, "Added attachment");
                args.projectDiffBuilder = projectDiffBuilder;
            }

            // Always returned, diff or not; the completed handler reads it back from e.Result.
            e.Result = args;
        }

        void _diffWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A failed or cancelled worker adds no diff but still counts toward the total, so
            // the callback for that batch is still invoked.
            if (e.Error != null)
            {
                logger.ErrorFormat("_diffWorker_RunWorkerCompleted: {0}", e.Error.Message);
            }
            else if (!e.Cancelled)
            {
                // Read only on success, because RunWorkerCompletedEventArgs.Result throws when
                // Error is set or the work was cancelled.
                DiffWorkerArgs args = (DiffWorkerArgs)e.Result;

                if (args.fileInfo != null)
                {
                    ProjectDiff.Builder projectDiffBuilder = args.projectDiffBuilder;
                    if (projectDiffBuilder != null)
                    {
                        diffList.Add(projectDiffBuilder.Build());
                    }
                }
            }

            // Counts every finished worker, including failed ones and those with no diff.
            count++;

            // For three files, whichever worker finishes third brings count to 3 and triggers the
            // callback with up to three diffs.
            if (count == total)
            {
                // A copy is passed, so the Clear below does not empty the caller's list.
                completeCallback(new List<ProjectDiff>(diffList));

                diffList.Clear();
                // Resetting count and total prepares the manager for the next batch.
                count = 0;
                total = 0;
            }
        }
    }
}
