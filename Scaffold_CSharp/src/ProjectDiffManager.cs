/*
 * Queues pending project diffs and persistence-item payloads and sends them to the server as
 * publish request messages. Additions pass a write-permission check, and changes to the diff queue
 * are pushed to registered listeners. Before a publish, each queued diff is handed to SpiidFixer
 * along with this manager. Records registered through RegisterRecordsThatNeedSpiids are grouped by
 * generation and batch, and label requests go out one batch at a time, generations in ascending
 * order. Each reply carrying labels becomes an UpdateColumns diff appended to the queue.
 * PublishRevision splits both queues into size-limited segments and sends the next one each time
 * handlePublishResponse sees a successful reply, with _currentPublish carrying progress between
 * those calls.
 */
using log4net;
using m6pb_cs;
using M6Geometry.ObjectProperties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;

namespace Scaffold_CSharp
{
    public class ProjectDiffManager
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Per-segment byte budget for multipart publishing. createMultipartPublishRequestMessage
        /// starts each segment with this many bytes and subtracts the serialized size of every
        /// payload and diff it adds.
        /// </summary>
        private static int MAX_PUBLISH_SIZE = 8388608; // 8MB

        /// <summary>
        /// Non-null while a multipart publish is running. initializeNewPublish creates it, and
        /// handlePublishResponse clears it after a failed reply or after the reply to the last
        /// segment. PublishRevision refuses to start while it is set.
        /// </summary>
        private PublishInProgress _currentPublish;

        /// <summary>
        /// When false, PublishPendingProjectDiffs skips handing diffs to SpiidFixer;
        /// PublishRevision does not consult this flag.
        /// </summary>
        public bool RequestSPIIDsEnabled {
            get { return requestSPIIDsEnabled; }
            set { requestSPIIDsEnabled = value; }
        }
        /// <summary>
        /// Publish order is list order. The sequence numbers used by GetDiffAt, GetDiffsForPublish
        /// and the multipart counters are indices into this list.
        /// </summary>
        private List<ProjectDiff> diffList = new List<ProjectDiff>();
        private List<PersistenceManagerItemPayload> payloadList = new List<PersistenceManagerItemPayload>();
        /// <summary>
        /// Holds only the most recent query per table id: SetLatestQuery overwrites any earlier
        /// one, and Reset with clearQueryMap empties it.
        /// </summary>
        private Dictionary<Guid, RecordQuery> queryMap = new Dictionary<Guid, RecordQuery>();
        /// <summary>
        /// Table metadata captured per publish id by GenerateRmdsInPublish, and read back
        /// (optionally removed) by GetRmdsInPublish.
        /// </summary>
        private Dictionary<Guid, List<RecordMetadata>> rmdsInPublishMap = new Dictionary<Guid, List<RecordMetadata>>();

        // These are queries send by UI gestures and still awaiting a return message.
        // Used to show images of DS without redundant queries.
        private List<Guid> userTriggeredQueries = new List<Guid>();

        /// <summary>
        /// Callback contract for objects that follow the pending diff list. It fires after adds,
        /// replacements, previous-session restores and Reset, but not after RemoveDiff or any
        /// payload change.
        /// </summary>
        public interface ProjectDiffManagerListener
        {
            void ProjectDiffsUpdated(ProjectDiffManager projectDiffManager);
        }

        /// <summary>
        /// A set, so registering the same listener twice still yields one notification per change.
        /// </summary>
        private HashSet<ProjectDiffManagerListener> listenerList = new HashSet<ProjectDiffManagerListener>();

        /// <summary>
        /// Keyed first by batch generation, then by batch. Each batch maps to the records whose
        /// SPIID field is filled from one label request. Entries are added by
        /// RegisterRecordsThatNeedSpiids and removed as label responses match them. The outer map
        /// itself is emptied only by Reset.
        /// </summary>
        Dictionary<int, Dictionary<SpiidRequestBatch, List<SpiidEntry>>> recordsInNeedOfSpiids = new Dictionary<int, Dictionary<SpiidRequestBatch, List<SpiidEntry>>>();
        private bool requestSPIIDsEnabled = true;
        private Managers managers;

        public ProjectDiffManager(Managers managers)
        {
            this.managers = managers;
        }

        public List<ProjectDiff> DiffList { get { return this.diffList; } }
        public List<PersistenceManagerItemPayload> PayloadList { get { return this.payloadList; } }

        /// <summary>
        /// Counts every queued payload; projectId does not filter the result. PublishRevision and
        /// initializeNewPublish both rely on this count for the segment totals, and it is virtual
        /// so a subclass can supply its own.
        /// </summary>
        public virtual int GetPendingPayloadCount(Guid projectId)
        {
            return
                this.payloadList
                .Count()
                ;
        }
        /// <summary>
        /// Counts the whole diff queue, whatever projectId is passed, in the same way as
        /// GetPendingPayloadCount.
        /// </summary>
        public virtual int GetPendingDiffCount(Guid projectId)
        {
            return
                this.diffList
                .Count();
        }

        /// <summary>
        /// The three listener methods lock on this instance, so adding or removing a listener
        /// cannot overlap a broadcast running on another thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddProjectDiffManagerListener(ProjectDiffManagerListener listener)
        {
            this.listenerList.Add(listener);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveProjectDiffManagerListener(ProjectDiffManagerListener listener)
        {
            this.listenerList.Remove(listener);
        }

        /// <summary>
        /// Listeners run while the lock is held and while listenerList is being enumerated. A
        /// listener that adds or removes a listener from inside ProjectDiffsUpdated changes the
        /// HashSet mid-foreach, which throws InvalidOperationException.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void broadcastDiffsChanged()
        {
            foreach (ProjectDiffManagerListener listener in this.listenerList)
            {
                listener.ProjectDiffsUpdated(this);
            }
        }

        public virtual void AddProjectDiff(ProjectDiff projectDiff)
        {
            this.AddProjectDiff(new List<ProjectDiff>() { projectDiff }, false);
        }

        /// <summary>
        /// Without write permission the call returns silently: nothing is queued and no listener is
        /// told. Otherwise the diffs are appended in the given order, and one notification covers
        /// the whole list.
        /// </summary>
        public virtual void AddProjectDiff(List<ProjectDiff> projectDiffList, bool persistToPendingDiffsTable)
        {
            bool hasPermission = this.checkForPermission();
            if (!hasPermission)
            {
                return;
            }

            diffList.AddRange(projectDiffList);

            broadcastDiffsChanged();
        }

        public virtual void AddPersistenceManagerItemPayload(PersistenceManagerItemPayload payload)
        {
            this.AddPersistenceManagerItemPayload(new List<PersistenceManagerItemPayload>() { payload }, false);
        }

        /// <summary>
        /// Uses the same permission gate as AddProjectDiff. Payloads are appended in order, and no
        /// listener is notified for payload changes.
        /// </summary>
        public virtual void AddPersistenceManagerItemPayload(List<PersistenceManagerItemPayload> itemList, bool persistToPendingDiffsTable)
        {
            bool hasPermission = this.checkForPermission();
            if (!hasPermission)
            {
                return;
            }
            this.payloadList.AddRange(itemList);
        }

        private static void sanityCheckUndoability(ProjectDiff projectDiff)
        {
            if (projectDiff.HasProjectDiffRecordTable)
            {
                ProjectDiff_RecordTable recordTable = projectDiff.ProjectDiffRecordTable;
                if (recordTable.DiffType == ProjectDiff_RecordTable.Types.RecordTableDiffType.UpdateColumns)
                {
                    foreach (ColumnUpdate update in recordTable.ColumnUpdateList)
                    {
                        if (update.UpdateCount != update.UndoCount)
                        {
                            throw new ArgumentOutOfRangeException("UpdateColumns project diff missing undo information");
                        }
                    }
                }
                else if (recordTable.DiffType == ProjectDiff_RecordTable.Types.RecordTableDiffType.UpdateRows)
                {
                    if (recordTable.UndoRowCount != recordTable.RowCount)
                    {
                        throw new ArgumentOutOfRangeException("UpdateColumns project diff missing undo information");
                    }
                }
            }
        }

        /// <summary>
        /// Seeds the diff queue with diffs restored from an earlier session. It must be called
        /// while the queue is empty: any queued diff makes it throw ArgumentOutOfRangeException
        /// before anything is added. A missing permission returns first, so the emptiness check
        /// does not run in that case.
        /// </summary>
        public virtual void SetPendingProjectDiffsFromPreviousSession(List<ProjectDiff> previousDiffList)
        {
            bool hasPermission = this.checkForPermission();
            if (!hasPermission)
            {
                return;
            }

            if (diffList.Count > 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            diffList.AddRange(previousDiffList);

            broadcastDiffsChanged();
        }

        /// <summary>
        /// Payload counterpart of SetPendingProjectDiffsFromPreviousSession. It has the same
        /// empty-queue precondition but sends no listener notification.
        /// </summary>
        public virtual void SetPendingPersistenceManagerItemPayloadsFromPreviousSession(List<PersistenceManagerItemPayload> previousPayloadList)
        {
            bool hasPermission = this.checkForPermission();
            if (!hasPermission)
            {
                return;
            }

            if (payloadList.Count > 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            payloadList.AddRange(previousPayloadList);
        }

        /// <summary>
        /// Replaces the first pending ProjectDiff whose record table
        /// diff type matches the new diff, or adds the new diff if
        /// none matches.
        /// </summary>
        /// <remarks>
        /// We only replace a single ProjectDiff.
        /// </remarks>
        /// <param name="projectDiff">New diff to replace old diff.</param>
        public void AddOrReplaceProjectDiff(ProjectDiff projectDiff)
        {
            bool hasPermission = this.checkForPermission();
            if (!hasPermission)
            {
                return;
            }
            // Only the first diff with the same record table diff type is removed, and the new
            // diff goes to the end, so order shifts. Example: queue [A UpdateRows, B
            // UpdateColumns] plus new C UpdateRows becomes [B, C]. With no match, C is simply
            // appended.
            ProjectDiff found = null;
            foreach (ProjectDiff current in diffList)
            {
                if (current.ProjectDiffRecordTable.DiffType == projectDiff.ProjectDiffRecordTable.DiffType)
                {
                    found = current;
                    break;
                }
            }
            if (found != null)
            {
                diffList.Remove(found);
            }
            diffList.Add(projectDiff);

            broadcastDiffsChanged();
        }

        /// <summary>
        /// Returns the live list, not a copy. Callers that modify it change the queue without any
        /// listener notification.
        /// </summary>
        public List<ProjectDiff> GetPendingProjectDiffs()
        {
            return diffList;
        }

        /// <summary>
        /// Every public add and previous-session restore goes through this check. Its answer comes
        /// from the network callback's report of whether the current user may write to the project.
        /// </summary>
        protected bool checkForPermission()
        {
            return managers.NetworkManagerCallback.CanUserWriteToProject();
        }

        /// <summary>
        /// Builds a single-part request holding every queued diff and payload. The publish id is
        /// generated fresh here, so this request is not tied to any earlier publish id.
        /// </summary>
        public Msg_PublishRequest.Builder CreatePublishRequestMessage(Guid projectId)
        {
            Guid publishId = Guid.NewGuid();

            return createPublishRequestMessage(projectId, publishId);
        }

        /// <summary>
        /// Unlike createMultipartPublishRequestMessage, this has no size limit and no segment
        /// number. The whole queue is packed into one payload and marked as the last part. Each
        /// call gets its own request id, while the publish id comes from the caller.
        /// </summary>
        private Msg_PublishRequest.Builder createPublishRequestMessage(Guid projectId, Guid publishId)
        {
            Msg_PublishRequest.Builder builder = Msg_PublishRequest.CreateBuilder();
            builder.ProjectId = projectId.Convert();
            builder.RequestId = Guid.NewGuid().Convert();
            builder.PublishId = publishId.Convert();
            builder.IsLast = true;
            PublishPayload.Builder payloadBuilder = PublishPayload.CreateBuilder();
            foreach (ProjectDiff diff in diffList)
            {
                payloadBuilder.AddDiff(diff);
            }
            foreach (PersistenceManagerItemPayload payload in payloadList)
            {
                payloadBuilder.AddPayload(payload);
            }
            builder.SetPayload(payloadBuilder.Build());
            return builder;
        }

        /// <summary>
        /// The one-argument form also drops all pending SPIID requests.
        /// </summary>
        public void Reset(bool clearQueryMap)
        {
            this.Reset(clearQueryMap, true);
        }
        /// <summary>
        /// Clears the diff and payload queues and notifies listeners before optionally clearing the
        /// query map and SPIID requests, so listeners run while the old queries are still present.
        /// _currentPublish and rmdsInPublishMap are left as they are.
        /// </summary>
        public void Reset(bool clearQueryMap, bool clearSpiidRequests)
        {
            diffList.Clear();
            payloadList.Clear();
            broadcastDiffsChanged();

            if (clearQueryMap)
                this.queryMap.Clear();

            if (clearSpiidRequests)
                this.recordsInNeedOfSpiids.Clear();
        }

        // Query management
        public void SetLatestQuery(Guid tableId, RecordQuery query)
        {
            queryMap[tableId] = query;
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy.
        /// </summary>
        public Dictionary<Guid, RecordQuery> GetQueryMap()
        {
            return queryMap;
        }

        // Logic for publish.
        public bool HasPendingProjectDiffs
        {
            get
            {
                // True when at least one diff is queued, false for an empty queue.
                bool isEmpty = diffList.Count > 0;
                return isEmpty;
            }
        }
        public bool HasPendingPersistenceManagerItemPayloads
        {
            get
            {
                // True when at least one payload is queued, false for an empty queue.
                bool isEmpty = payloadList.Count > 0;
                return isEmpty;
            }
        }

        // This is used in Painting View
        public List<Guid> GetObjectPropertyIdListForPendingDeletes(Guid tableId)
        {
            // Gathers, in queue order, the instance ids of rows carried by DeleteRows diffs for
            // the given table. A row deleted by two diffs appears twice; other diff types and
            // other tables add nothing.
            List<Guid> idList = new List<Guid>();
            foreach (ProjectDiff diff in diffList)
            {
                if (diff.HasProjectDiffRecordTable)
                {
                    ProjectDiff_RecordTable tableDiff = diff.ProjectDiffRecordTable;
                    Guid testId = tableDiff.TableId.Convert();
                    if (tableId.Equals(testId))
                    {
                        if (tableDiff.DiffType == ProjectDiff_RecordTable.Types.RecordTableDiffType.DeleteRows)
                        {
                            foreach (m6pb_cs.Record record in tableDiff.RowList)
                            {
                                Record pRecord = Record.FromRecord(record);
                                idList.Add(pRecord.InstanceId);
                            }
                        }
                    }
                }
            }
            return idList;
        }

        /// <summary>
        /// Matching is by the record table diff's table id, so only diffs of this type's table are
        /// removed; listeners are not notified.
        /// </summary>
        public void RemoveDiff(RecordMetadata rmd)
        {
            // Build list first to avoid ModifyCollectionException
            List<ProjectDiff> diffsToRemove = new List<ProjectDiff>();

            foreach (ProjectDiff diff in diffList)
            {
                // Both ids are converted to Guid before comparing, so matching is by id value.
                if (diff.HasProjectDiffRecordTable && rmd.Id.Convert().Equals(diff.ProjectDiffRecordTable.TableId.Convert()))
                {
                    diffsToRemove.Add(diff);
                }
            }

            foreach (ProjectDiff diff in diffsToRemove)
            {
                diffList.Remove(diff);
            }
        }

        /// <summary>
        /// Appends one SpiidEntry per record to the entry list for this batch, creating the
        /// generation and batch slots on first use. Records are not de-duplicated, so registering a
        /// record twice queues it twice.
        /// </summary>
        public void RegisterRecordsThatNeedSpiids(List<Record> recordList, FieldMetadata fmdOfSpiidField, SpiidRequestBatch batch)
        {

            List<SpiidEntry> entryList = getSpiidEntryList(batch);
            foreach (Record record in recordList)
            {
                SpiidEntry entry = new SpiidEntry(record, fmdOfSpiidField);
                entryList.Add(entry);
            }
        }

        /// <summary>
        /// Find-or-create lookup shared by registration, request building and response handling.
        /// Because it creates missing slots, calling it for an unseen batch adds an empty entry
        /// list under that batch's generation.
        /// </summary>
        private List<SpiidEntry> getSpiidEntryList(SpiidRequestBatch batch)
        {
            if (!this.recordsInNeedOfSpiids.ContainsKey(batch.Generation))
            {
                recordsInNeedOfSpiids[batch.Generation] = new Dictionary<SpiidRequestBatch, List<SpiidEntry>>();
            }
            Dictionary<SpiidRequestBatch, List<SpiidEntry>> batchMap = recordsInNeedOfSpiids[batch.Generation];

            if (!batchMap.ContainsKey(batch))
            {
                batchMap[batch] = new List<SpiidEntry>();
            }
            List<SpiidEntry> entryList = batchMap[batch];
            return entryList;
        }

        /// <summary>
        /// Single-message publish. With an empty diff queue it reports failure at once, even when
        /// payloads are queued. Otherwise it waits for any SPIID label round trips, then sends
        /// everything in one MSG_REQUEST_PUBLISH_BUNDLE message. Success is reported once the
        /// message is handed to SendMessage, not when the server replies.
        /// </summary>
        public void PublishPendingProjectDiffs(Action<bool, string> action, Guid publishId, Action<string, string> HandleDirNodeRename = null)
        {

            if (this.diffList.Count == 0)
            {
                action.Invoke(false, "nothing to publish");
                return;
            }

            if (requestSPIIDsEnabled)
            {
                foreach (ProjectDiff diff in diffList)
                {
                    SpiidFixer.ProcessProjectDiff(diff, this);
                }
            }

            // Non-empty whenever any batch has been registered, whether during this call or
            // earlier, because only Reset empties the map.
            if (recordsInNeedOfSpiids.Count > 0)
            {
                Action<bool> actionSpiidsComplete = (bool success) =>
                {
                    if (!success)
                    {
                        action.Invoke(false, "Failed to get StringPrefixedIntegerIds from server.");
                    }
                    this._publishPendingProjectDiffs(publishId);

                    action.Invoke(true, "");
                    return;
                };
                this.requestSpiids(actionSpiidsComplete, HandleDirNodeRename);
            }
            else
            {
                this._publishPendingProjectDiffs(publishId);

                action.Invoke(true, "");
            }
        }

        /// <summary>
        /// Addresses the request to the active project or group reported by the network callback,
        /// not to an id passed in.
        /// </summary>
        private void _publishPendingProjectDiffs(Guid publishId)
        {
            Guid projectId = managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId();
            Msg_PublishRequest.Builder pubrequestbuilder = this.createPublishRequestMessage(projectId, publishId);

            Message.Builder builder = Message.CreateBuilder();
            builder.Type = Message.Types.MessageType.MSG_REQUEST_PUBLISH_BUNDLE;
            builder.MessageId = Guid.NewGuid().Convert();
            builder.MsgPublishRequest = pubrequestbuilder.Build();
            managers.NetworkManager.SendMessage(builder);
        }

        /// <summary>
        /// Snapshots the generation keys and sorts them ascending, so lower generations are
        /// labelled first. For example, keys {2, 0, 1} are processed as 0, 1, 2.
        /// </summary>
        private void requestSpiids(Action<bool> actionSpiidsComplete, Action<string, string> HandleDirNodeRename = null)
        {
            logger.Info("requesting SPIIDs");
            List<Int32> generationList = new List<int>();
            foreach (int gen in recordsInNeedOfSpiids.Keys)
                generationList.Add(gen);
            generationList.Sort();
            requestSpiidsForGeneration(generationList, actionSpiidsComplete, HandleDirNodeRename);
        }

        /// <summary>
        /// Handles the first remaining generation and removes it from the shared list only after
        /// all of its batches finish, then recurses for the next. A failed generation stops the
        /// chain and reports false. Each further step starts from inside the response callback of
        /// the batch before it.
        /// </summary>
        private void requestSpiidsForGeneration(List<Int32> generationList, Action<bool> actionAllSpiidsComplete, Action<string, string> HandleDirNodeRename = null)
        {
            int generation = generationList[0];

            logger.InfoFormat("requesting SPIIDs for generation: {0}", generation);

            List<SpiidRequestBatch> batchList = new List<SpiidRequestBatch>();
            // Batch order within a generation follows dictionary enumeration order, not any sort.
            foreach (SpiidRequestBatch batch in recordsInNeedOfSpiids[generation].Keys)
                batchList.Add(batch);

            Action<bool> actionGenerationComplete = (bool success) =>
            {
                if (success)
                {
                    // generationList is the same object across every step, so dropping index 0
                    // makes the next call pick up the following generation.
                    generationList.RemoveAt(0);
                    if (generationList.Count == 0)
                    {
                        logger.Info("SPIID processing complete");
                        actionAllSpiidsComplete.Invoke(true);
                    }
                    else
                    {
                        requestSpiidsForGeneration(generationList, actionAllSpiidsComplete, HandleDirNodeRename);
                    }
                }
                else
                {
                    logger.ErrorFormat("SPIID generation failed for generation: {0}", generation);
                    actionAllSpiidsComplete.Invoke(false);
                }
            };
            requestSpiidsForBatch(batchList, actionGenerationComplete, HandleDirNodeRename);
        }

        /// <summary>
        /// Sends a CreateLabelsRequest for the first batch in the list, carrying the batch's
        /// prefix, its padding and the instance ids of its pending records. The next batch is sent
        /// only after the server answers this one.
        /// </summary>
        private void requestSpiidsForBatch(List<SpiidRequestBatch> batchList, Action<bool> actionGenerationComplete, Action<string, string> HandleDirNodeRename = null)
        {
            SpiidRequestBatch batch = batchList[0];
            logger.InfoFormat("requesting SPIID batch: {0}", batch);
            List<SpiidEntry> spiidEntryList = getSpiidEntryList(batch);
            Guid projectId = managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId();

            CreateLabelsRequest.Builder request = CreateLabelsRequest.CreateBuilder();
            request.RequestId = Guid.NewGuid().Convert();
            request.ProjectId = projectId.Convert();
            request.Prefix = batch.Prefix;
            request.PadTo = batch.Padding;

            // Adds one Guid per pending entry, in entry order. Entries already matched by an
            // earlier response are gone from the list and are not requested again.
            foreach (SpiidEntry entry in spiidEntryList)
                request.GuidList.Add(entry.Record.InstanceId.Convert());

            Msg_Label.Builder msgLabel = Msg_Label.CreateBuilder();
            msgLabel.CreateLabelsRequest = request.Build();
            msgLabel.LabelMsgType = Msg_Label.Types.LabelMsgType.CreateLabelRequest;

            Message.Builder message = Message.CreateBuilder();
            message.Type = Message.Types.MessageType.MSG_LABEL;
            message.MessageId = Guid.NewGuid().Convert();
            message.MsgLabel = msgLabel.Build();

            ////////////////////////////////////////////////////////////////////////////////////////
            // This callback is executed if the Server responds to the CreateLabelsRequest message.
            ////////////////////////////////////////////////////////////////////////////////////////
            managers.NetworkManager.SendMessage(message, (Message m) =>
            {
                // error message
                if (m.Type != Message.Types.MessageType.MSG_LABEL)
                {
                    // A reply that is not a label message throws inside the callback. The batch
                    // chain then stops, and neither completion action runs.
                    throw new ArgumentOutOfRangeException("received unexpected message type: " + m.Type);
                }
                CreateLabelsResponse response = m.MsgLabel.CreateLabelsResponse;

                // The response is applied before the batch is dropped, so its label diff is
                // already queued when the generation is reported complete.
                this.HandleCreateLabelResponse(response, batch, HandleDirNodeRename);

                // batchList is shared across the chain; removing the finished batch is how the
                // next call reaches the following one.
                batchList.RemoveAt(0);
                if (batchList.Count == 0)
                {
                    actionGenerationComplete.Invoke(true);
                }
                else
                {
                    requestSpiidsForBatch(batchList, actionGenerationComplete, HandleDirNodeRename);
                }
            });
        }

        /// <summary>
        /// Handle a CreateLabelsResponse message.
        /// </summary>
        /// <param name="clr">The message.</param>
        /// <param name="batch">Additional context for the message.</param>
        /// <remarks>This is virtual to allow overriding on test double.</remarks>
        protected virtual List<SpiidMappingItem> HandleCreateLabelResponse(CreateLabelsResponse clr, SpiidRequestBatch batch, Action<string, string> HandleDirNodeRename = null)
        {
            logger.InfoFormat("handle SPIID response for batch: {0}", batch);
            List<SpiidEntry> spiidEntryList = getSpiidEntryList(batch);

            // Populate the Result
            List<SpiidMappingItem> results = new List<SpiidMappingItem>();

            // A reply with no labels produces no diff and leaves the batch's entries pending. The
            // caller still counts the batch as finished.
            if (clr.LabelCount == 0)
            {
                logger.WarnFormat("Received CreateLabelsResponse with no labels.  Batch: {0}", batch);
                return results;
            }

            // All labels in one reply are folded into a single UpdateColumns diff, with one
            // ColumnUpdate per record.
            ProjectDiff_RecordTable.Builder recordTableBuilder = ProjectDiff_RecordTable.CreateBuilder();
            recordTableBuilder.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.UpdateColumns;
            Dictionary<Guid, RecordMetadata> rmdMap = new Dictionary<Guid, RecordMetadata>();
            List<string> summaryList = new List<string>();
            foreach (Label label in clr.LabelList)
            {
                Guid instanceId = label.Guid.Convert();
                // Labels are matched to pending entries by instance id. A label for an id not in
                // this batch throws below, after earlier labels in the reply have already been
                // applied to their records.
                SpiidEntry entry = this.getSpiidEntry(instanceId, spiidEntryList);
                if (entry != null)
                {
                    // The old field is read before SetField replaces it, so its value can feed the
                    // undo column and the summary text.
                    Field.Builder oldSpiidField = entry.Record.GetField(entry.FmdOfSpiidField);
                    string oldSpiid = oldSpiidField.ValueString;
                    Field.Builder newSpiidFieldBuilder = Field.CreateBuilder();
                    newSpiidFieldBuilder.ValueString = label.Name;

                    entry.Record.SetField(entry.FmdOfSpiidField, newSpiidFieldBuilder);

                    RecordMetadata rmd = entry.Record.GetRecordMetadata();
                    if (!rmdMap.ContainsKey(entry.Record.GetRecordMetadataId()))
                    {
                        rmdMap[entry.Record.GetRecordMetadataId()] = rmd;
                    }
                    results.Add(new SpiidMappingItem(entry.Record.GetRecordMetadataId(), entry.FmdOfSpiidField, label));

                    // The primary key column identifies the row: it carries the record's instance
                    // id at the table's instance-id field index.
                    Column.Builder primaryKeyColumn = Column.CreateBuilder();
                    primaryKeyColumn.Index = rmd.FieldIndexInstanceId;
                    Field.Builder pkFieldBuilder = Field.CreateBuilder();
                    pkFieldBuilder.ValueGuid = entry.Record.InstanceId.Convert();
                    primaryKeyColumn.Field = pkFieldBuilder.Build();

                    ColumnUpdate.Builder columnUpdate = ColumnUpdate.CreateBuilder();
                    columnUpdate.AddPrimaryKey(primaryKeyColumn);

                    Column.Builder updateColumn = Column.CreateBuilder();
                    updateColumn.Index = entry.FmdOfSpiidField.Index;
                    updateColumn.Field = newSpiidFieldBuilder.Build();
                    columnUpdate.AddUpdate(updateColumn);

                    // Each ColumnUpdate gets exactly one update column and one undo column, which
                    // keeps UpdateCount equal to UndoCount in this diff.
                    Column.Builder undoColumn = Column.CreateBuilder();
                    undoColumn.Index = entry.FmdOfSpiidField.Index;
                    undoColumn.Field = oldSpiidField.Build();
                    columnUpdate.AddUndo(undoColumn);

                    recordTableBuilder.AddColumnUpdate(columnUpdate);

                    // Removing the matched entry means a second label for the same instance in
                    // this reply finds no entry and throws.
                    spiidEntryList.Remove(entry);

                    summaryList.Add(string.Format("Updated SPIID {0} to {1}", oldSpiid, label.Name));
                    logger.Info(summaryList[summaryList.Count - 1]);

                    if (HandleDirNodeRename != null)
                    {
                        // Lets the caller react to the rename from the old SPIID to the new label
                        // name.
                        HandleDirNodeRename(oldSpiid, label.Name);
                    }
                    // Later generations may hold prefixes built from this record's label, so they
                    // are rewritten before their requests are built.
                    this.updateSpiidRequestsForLaterGenerations(batch, label);
                }
                else
                {
                    throw new ArgumentOutOfRangeException("Unexpected SPIID response for instance id: " + instanceId);
                }
            }

            // Every label in one reply must belong to records of a single table, because the diff
            // carries one TableId and one TableDefinition. Labels spanning several tables throw.
            if (rmdMap.Count != 1)
            {
                throw new ArgumentOutOfRangeException("Unexpected number of tables referenced in a single SPIID response");
            }
            RecordMetadata singleRmd = rmdMap.Values.ElementAt(0);
            recordTableBuilder.TableId = singleRmd.Id;
            recordTableBuilder.TableDefinition = singleRmd;

            ProjectDiff.Builder projectDiffBuilder = ProjectDiff.CreateBuilder();
            projectDiffBuilder.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.PublishSpiids;
            projectDiffBuilder.ProjectDiffId = Guid.NewGuid().Convert();
            projectDiffBuilder.ProjectDiffRecordTable = recordTableBuilder.Build();
            // Up to three updates are listed individually, e.g. "Updated SPIID A-TBD1 to A-0001,
            // Updated SPIID A-TBD2 to A-0002". Four or more collapse to a count such as "Updated 4
            // SPIIDS for Widget records."
            if (summaryList.Count > 3)
            {
                projectDiffBuilder.SummaryText = "Updated " + recordTableBuilder.ColumnUpdateCount + " SPIIDS for " + singleRmd.RecordTypeName + " records.";
            }
            else
            {
                projectDiffBuilder.SummaryText = string.Join(", ", summaryList.ToArray());
            }
            // Goes through the public AddProjectDiff, so it is subject to the write-permission
            // check and notifies listeners. During PublishRevision this runs before
            // initializeNewPublish, so the new diff is counted in the publish totals.
            this.AddProjectDiff(projectDiffBuilder.Build());

            return results;
        }

        /// <summary>
        /// For each value i from 0 up to the number of registered generations that is above the
        /// completed batch's generation, this looks at the batches stored under key i. It rewrites
        /// the prefix of each batch whose parent record just received this label. Example:
        /// completed prefix "A-", label "A-0007", later prefix "A-TBD3-" becomes "A-0007-".
        /// </summary>
        private void updateSpiidRequestsForLaterGenerations(SpiidRequestBatch completedBatch, Label label)
        {
            List<Int32> generationList = new List<int>();
            foreach (int gen in recordsInNeedOfSpiids.Keys)
                generationList.Add(gen);
            generationList.Sort();
            for (int i = 0; i < generationList.Count; i++)
            {
                if (i > completedBatch.Generation)
                {
                    // Keys are copied with ToList because batches are removed and re-added inside
                    // this loop.
                    foreach (SpiidRequestBatch batch in recordsInNeedOfSpiids[i].Keys.ToList())
                    {
                        Guid labelInstanceId = label.Guid.Convert();
                        if (batch.ParentRecordInstanceId.Equals(labelInstanceId))
                        {
                            // The batch is taken out of the dictionary before its Prefix changes
                            // and put back afterwards with the same entry list, so the entry is
                            // stored under the batch as it stands after the rewrite.
                            List<SpiidEntry> entryList = recordsInNeedOfSpiids[i][batch];
                            recordsInNeedOfSpiids[i].Remove(batch);
                            Regex r = new Regex(completedBatch.Prefix + "TBD([0-9]+)");

                            // Replace the TBD String in the Prefix
                            batch.Prefix = r.Replace(batch.Prefix, label.Name);

                            recordsInNeedOfSpiids[i].Add(batch, entryList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by instance id. It returns null when no entry matches, which
        /// HandleCreateLabelResponse treats as an unexpected label.
        /// </summary>
        private SpiidEntry getSpiidEntry(Guid instanceId, List<SpiidEntry> spiidEntryList)
        {
            foreach (SpiidEntry entry in spiidEntryList)
            {
                if (instanceId.Equals(entry.Record.InstanceId))
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Records the table id once; repeated calls while the query is outstanding add no
        /// duplicates.
        /// </summary>
        public void AddUserTriggeredQuery(RecordMetadata rmd)
        {
            Guid rmdId = rmd.Id.Convert();
            if (!userTriggeredQueries.Contains(rmdId))
            {
                userTriggeredQueries.Add(rmdId);
            }
        }

        /// <summary>
        /// Consumes the mark: the first check after AddUserTriggeredQuery returns true and removes
        /// the id. A second check for the same table returns false until the id is added again.
        /// </summary>
        public bool CheckUserTriggeredQuery(RecordMetadata rmd)
        {
            Guid rmdId = rmd.Id.Convert();
            bool found = this.userTriggeredQueries.Contains(rmdId);
            if (found)
            {
                userTriggeredQueries.Remove(rmdId);
            }
            return found;
        }

        /// <summary>Collect mets for tables in pending diffs</summary>
        /// <returns>List of mets in pending diff list.</returns>
        public List<RecordMetadata> GenerateRmdsInPublish(Guid publishId)
        {
            // Produces one entry per record-table diff, in queue order, so a table touched by
            // several diffs appears several times. Diffs without a record table are skipped.
            List<RecordMetadata> mets = new List<RecordMetadata>();
            foreach (ProjectDiff pdiff in diffList)
            {
                if (pdiff.HasProjectDiffRecordTable)
                {
                    ProjectDiff_RecordTable table = pdiff.ProjectDiffRecordTable;
                    RecordMetadata met = table.TableDefinition;
                    mets.Add(met);
                }
            }
            // Dictionary.Add throws ArgumentException if this publish id is already stored and has
            // not yet been removed through GetRmdsInPublish.
            rmdsInPublishMap.Add(publishId, mets);
            return mets;
        }

        /// <summary>
        /// Returns a new list, so changing it leaves the stored one untouched, and an unknown
        /// publish id gives an empty list. With removeEntry the stored entry is dropped, so a later
        /// call for the same id returns empty.
        /// </summary>
        public List<RecordMetadata> GetRmdsInPublish(Guid publishId, bool removeEntry)
        {
            List<RecordMetadata> mets = new List<RecordMetadata>();
            if (rmdsInPublishMap.ContainsKey(publishId))
            {
                mets.AddRange(rmdsInPublishMap[publishId]);
                if (removeEntry)
                {
                    rmdsInPublishMap.Remove(publishId);
                }
            }
            return mets;
        }

        /// <summary>Publish current revision to project.</summary>
        public void PublishRevision(Action<bool, string> action, Guid publishId, Action<string, string> HandleDirNodeRename = null)
        {
            Action<bool> actionSpiidsComplete = null;

            // Don't interfere with another publish.
            bool publishInProgress = this._currentPublish != null;
            // Only one multipart publish may run at a time; a second call is rejected until the
            // first finishes or fails.
            if (publishInProgress)
            {
                action(false, "Publish in progress");
                return;
            }

            Guid projectId = managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId();
            int payloadCount = this.GetPendingPayloadCount(projectId);
            // Either queue being non-empty is enough to publish, unlike
            // PublishPendingProjectDiffs, which looks only at diffs.
            int diffCount = this.GetPendingDiffCount(projectId);

            // No changes to publish.
            bool hasPendingChanges = payloadCount != 0 || diffCount != 0;
            if (!hasPendingChanges)
            {
                action(false, "nothing to publish");
                return;
            }

            // Here SpiidFixer sees each diff regardless of RequestSPIIDsEnabled.
            foreach (ProjectDiff diff in diffList)
            {
                SpiidFixer.ProcessProjectDiff(diff, this);
            }

            // When SPIIDs are pending, the first segment goes out only after every generation's
            // label requests return. Success is reported once that first segment is handed to
            // SendMessage, not when the whole publish completes.
            if (recordsInNeedOfSpiids.Count > 0)
            {
                if (actionSpiidsComplete == null)
                {
                    actionSpiidsComplete = (bool success) =>
                    {
                        if (!success)
                        {
                            action(false, "Failed to get StringPrefixedIntegerIds from server.");
                        }
                        initializeNewPublish(publishId);

                        _publishMultipart(publishId);

                        action(true, "");
                        return;
                    };
                }
                this.requestSpiids(actionSpiidsComplete, HandleDirNodeRename);
            }
            else
            {
                // Totals are fixed here, after any SPIID diffs have been queued, so the segment
                // plan covers everything queued at this moment.
                initializeNewPublish(publishId);

                _publishMultipart(publishId);

                action(true, "");
            }
        }

        /// <summary>
        /// Sets the segment and sequence counters to zero and fixes the totals from the current
        /// queue sizes. Items queued after this point lie beyond the totals and are not sent in
        /// this publish.
        /// </summary>
        private void initializeNewPublish(Guid publishId)
        {
            this._currentPublish = new PublishInProgress();

            _currentPublish.publishId = publishId;
            _currentPublish.currentSegment = 0;
            _currentPublish.nextPayloadSeqNum = 0;
            _currentPublish.nextDiffSeqNum = 0;
            _currentPublish.isLast = false;
            _currentPublish.currentRequestId = Guid.Empty;

            Guid projectId = managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId();
            _currentPublish.projectId = projectId;
            _currentPublish.totalPayloadCount = this.GetPendingPayloadCount(_currentPublish.projectId);
            _currentPublish.totalDiffCount = this.GetPendingDiffCount(_currentPublish.projectId);
        }

        /// <summary>
        /// Builds the next segment from _currentPublish and sends it. Each call advances the
        /// sequence counters, so it runs once per segment and only after the previous segment's
        /// reply.
        /// </summary>
        private void _publishMultipart(Guid publishId)
        {
            Guid projectId = managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId();
            Msg_PublishRequest.Builder builder = this.createMultipartPublishRequestMessage();

            Message.Builder messageBuilder = Message.CreateBuilder();
            messageBuilder.Type = Message.Types.MessageType.MSG_REQUEST_PUBLISH_BUNDLE;
            messageBuilder.MessageId = Guid.NewGuid().Convert();
            messageBuilder.MsgPublishRequest = builder.Build();

            managers.NetworkManager.SendMessage(messageBuilder);
        }

        /// <summary>Handle publish response</summary>
        public void handlePublishResponse(Msg_PublishResponse response)
        {
            Guid requestId = response.RequestId.Convert();
            Guid publishId = response.PublishId.Convert();

            // currentSegment, returnedSegment and requestId are read but never decide anything; a
            // response reporting failure ends the publish and leaves the pending changes queued.
            int currentSegment = this._currentPublish.currentSegment;
            int returnedSegment = response.Segment;
            bool success = response.Success;
            if (!success)
            {
                _currentPublish = null;
                return;
            }
            // A successful reply advances the segment number and resets the request id until the
            // next segment is built.
            _currentPublish.currentSegment++;
            _currentPublish.currentRequestId = Guid.Empty;
            // isLast was set when the acknowledged segment was built, so the reply to the final
            // segment ends the publish here instead of sending an empty extra segment.
            if (_currentPublish.isLast)
            {
                _currentPublish = null;
                return;
            }

            // Otherwise the next segment goes out directly from this handler. This continues until
            // a reply fails or the last segment is acknowledged.
            this._publishMultipart(publishId);
        }


        /// <summary>
        /// Fills one segment, payloads first and then diffs, within MAX_PUBLISH_SIZE bytes. Each
        /// queue is read from its next sequence number, and the counters advance by the number of
        /// items taken, so successive calls walk both queues in order.
        /// </summary>
        private Msg_PublishRequest.Builder createMultipartPublishRequestMessage()
        {
            Msg_PublishRequest.Builder builder = Msg_PublishRequest.CreateBuilder();

            // The request will be sent in a callback on a different thread.
            // As a result if we used CurrentRequestId here we might
            // get the the new requestId.
            _currentPublish.currentRequestId = Guid.NewGuid();
            builder.ProjectId = _currentPublish.projectId.Convert();
            builder.RequestId = _currentPublish.currentRequestId.Convert();
            builder.PublishId = _currentPublish.publishId.Convert();
            builder.Segment = _currentPublish.currentSegment;

            // maxSize is the remaining budget. For example, payloads of 5 MiB and 4 MiB yield only
            // the first, because 5242880 + 4194304 exceeds 8388608. That leaves 3145728 bytes for
            // diffs, and the 4 MiB payload moves to the next segment.
            int maxSize = ProjectDiffManager.MAX_PUBLISH_SIZE;
            PublishPayload.Builder payloadBuilder = PublishPayload.CreateBuilder();
            if (_currentPublish.nextPayloadSeqNum < this._currentPublish.totalPayloadCount)
            {
                List<PersistenceManagerItemPayload> payloadsForSegment = this.GetPayloadsForPublish(_currentPublish.projectId, _currentPublish.nextPayloadSeqNum,  maxSize);
                // Trims the segment so it never reaches past the total fixed by
                // initializeNewPublish, even if more payloads have been queued since.
                payloadsForSegment = payloadsForSegment.Take(_currentPublish.totalPayloadCount - _currentPublish.nextPayloadSeqNum).ToList();
                // A single payload larger than the whole budget would never fit, so it is forced
                // in alone. maxSize then goes negative, and the diff section below is skipped for
                // this segment.
                if (payloadsForSegment.Count() == 0)
                {
                    payloadsForSegment.Add(GetPayloadAt(_currentPublish.projectId, _currentPublish.nextPayloadSeqNum));
                }

                foreach (PersistenceManagerItemPayload payload in payloadsForSegment)
                {
                    payloadBuilder.AddPayload(payload);
                    maxSize -= payload.SerializedSize;
                }
                logger.InfoFormat("Payload Count: {0}", payloadsForSegment.Count());

                _currentPublish.nextPayloadSeqNum += payloadsForSegment.Count();
            }

            // Diffs get only the budget the payloads left; a negative remainder defers all diffs
            // to a later segment.
            if (_currentPublish.nextDiffSeqNum < _currentPublish.totalDiffCount && maxSize >= 0)
            {
                List<ProjectDiff> diffsForSegment = this.GetDiffsForPublish(_currentPublish.projectId, _currentPublish.nextDiffSeqNum, maxSize);
                diffsForSegment = diffsForSegment.Take(_currentPublish.totalDiffCount - _currentPublish.nextDiffSeqNum).ToList();
                // An oversized diff is forced in only when maxSize still equals the full budget,
                // meaning no payload bytes were spent in this segment. Otherwise it waits for a
                // later segment.
                if (diffsForSegment.Count() == 0 && maxSize == ProjectDiffManager.MAX_PUBLISH_SIZE)
                {
                    diffsForSegment.Add(this.GetDiffAt(_currentPublish.projectId, _currentPublish.nextDiffSeqNum));
                }

                foreach (ProjectDiff diff in diffsForSegment)
                {
                    payloadBuilder.AddDiff(diff);
                    maxSize -= diff.SerializedSize;
                }
                logger.InfoFormat("Diff Count: {0}", diffsForSegment.Count());

                _currentPublish.nextDiffSeqNum += diffsForSegment.Count();
            }

            builder.SetPayload(payloadBuilder.Build());
            // The segment is last once both counters reach their totals, e.g. 3 of 3 payloads and
            // 10 of 10 diffs. An empty queue counts as finished from the start.
            this._currentPublish.isLast =
                _currentPublish.nextPayloadSeqNum == _currentPublish.totalPayloadCount
                && _currentPublish.nextDiffSeqNum == _currentPublish.totalDiffCount;
            logger.InfoFormat("IsLast: {0} nextPayload: {1} totalPayloads: {2} nextDiff: {3} totalDiffs: {4}", 
                _currentPublish.isLast,
                _currentPublish.nextPayloadSeqNum, 
                _currentPublish.totalPayloadCount,
                _currentPublish.nextDiffSeqNum,
                _currentPublish.totalDiffCount
            );
            builder.IsLast = _currentPublish.isLast;
            return builder;
        }


        /// <summary>Retrieve a single payload from the queue.</summary>
        /// <remarks>Called from the main thread.</remarks>
        /// <param name="projectId">ActiveVEO project id.</param>
        /// <param name="seqNum">Sequence number to retrieve.</param>
        /// <returns>Payload queued at the given sequence number.</returns>
        public virtual PersistenceManagerItemPayload GetPayloadAt(Guid projectId, int seqNum)
        {
            // seqNum is a direct index into the payload queue, so it must be below
            // PayloadList.Count or the list indexer throws.
            return this.payloadList[seqNum];
        }

        /// <summary>Return a list of payloads starting at firstSeqNum and containing no more than maxByteSize bytes.</summary>
        /// <param name="projectId">ActiveVEO project identifier.</param>
        /// <param name="firstSeqNum">Starting record for the query.</param>
        /// <param name="maxByteSize">Maximum size in bytes of the list.</param>
        /// <returns>PersistenceManagerItemPayload</returns>
        public virtual List<PersistenceManagerItemPayload> GetPayloadsForPublish(Guid projectId, int firstSeqNum, int maxByteSize)
        {
            // Takes payloads in order from firstSeqNum while the running total stays within
            // maxByteSize. It stops at the first payload that would overflow rather than skipping
            // it, so segment contents stay contiguous. A first payload larger than maxByteSize, or
            // a firstSeqNum at or past the end, gives an empty list.
            List<PersistenceManagerItemPayload> payloadsForSegment = new List<PersistenceManagerItemPayload>();
            int totalByteSize = 0;
            for (int i = firstSeqNum; i < this.payloadList.Count(); i++)
            {
                PersistenceManagerItemPayload iPayload = this.payloadList[i];
                int iSize = iPayload.SerializedSize;
                if (totalByteSize + iSize <= maxByteSize)
                {
                    payloadsForSegment.Add(iPayload);
                    totalByteSize += iPayload.SerializedSize;
                }
                else
                {
                    return payloadsForSegment;
                }
            }
            return payloadsForSegment;
        }

        /// <summary>Retrieve a single projectDiff from the queue.</summary>
        /// <remarks>Called from the main thread.</remarks>
        /// <param name="projectId">ActiveVEO project id.</param>
        /// <param name="seqNum">Sequence number to retrieve.</param>
        /// <returns>ProjectDiff queued at the given sequence number.</returns>
        public virtual ProjectDiff GetDiffAt(Guid projectId, int seqNum)
        {
            // Follows the same indexing rule as GetPayloadAt, applied to the diff queue.
            return this.diffList[seqNum];
        }

        /// <summary>Return a list of diffs starting at firstSeqNum and containing no more than maxByteSize bytes.</summary>
        /// <param name="projectId">ActiveVEO project identifier.</param>
        /// <param name="firstSeqNum">Starting record for the query.</param>
        /// <param name="maxByteSize">Maximum size in bytes of the list.</param>
        /// <returns>ProjectDiff</returns>
        public virtual List<ProjectDiff> GetDiffsForPublish(Guid projectId, int firstSeqNum, int maxByteSize)
        {
            // Uses the same contiguous, stop-at-first-overflow selection as GetPayloadsForPublish,
            // applied to diffs. With a negative maxByteSize nothing is taken, since 0 plus any
            // size exceeds it.
            List<ProjectDiff> diffsForSegment = new List<ProjectDiff>();
            int totalByteSize = 0;
            for (int i = firstSeqNum; i < this.diffList.Count(); i++)
            {
                ProjectDiff iDiff = this.diffList[i];
                int iSize = iDiff.SerializedSize;
                if (totalByteSize + iSize <= maxByteSize)
                {
                    diffsForSegment.Add(iDiff);
                    totalByteSize += iDiff.SerializedSize;
                }
                else
                {
                    return diffsForSegment;
                }
            }
            return diffsForSegment;
        }
    }
}
