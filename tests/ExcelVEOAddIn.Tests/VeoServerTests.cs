/*
 * Tests the Scaffold managers against a server process each test starts itself: publishing a table
 * and rows, querying with field comparisons and AND/OR particles, updating and deleting rows,
 * server-assigned issue SPIIDs, a read-only user's refused publish, reading users and teams, and a
 * failed login tried again. TestClient plays the add-in's part: it owns a NetworkManager, a
 * ProjectDiffManager and a RecordTableManager, receives the server's callbacks, stores publish and
 * table-list messages in public lists, and lets a test run its dispatcher until one arrives. A
 * test logs in, queues diffs, publishes, waits for the replies, then queries to check what the
 * server holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using ExcelVEOAddIn;
using M6Geometry.Persistence;
using Messenger_CSharp;
using m6pb_cs;
using Scaffold_CSharp;
using Xunit;
using DateTime = System.DateTime;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;
using Team = Scaffold_CSharp.Team;
using User = M6Geometry.Persistence.User;

namespace ExcelVEOAddIn.Tests
{
    /// <summary>
    /// The add-in's side of the server link as the Scaffold managers use it: a NetworkManager logged in to
    /// the server stand-in, the managers on top of it, and a callback that hands the server's messages on
    /// to them on this thread's dispatcher and keeps what else arrives.
    /// </summary>
    sealed class TestClient : Managers, NetworkManagerCallback, IDisposable
    {
        /// <summary>
        /// Captured from the constructing thread; GetDispatcher returns it and WaitFor runs it, so
        /// a TestClient is built and waited on from the same thread.
        /// </summary>
        readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Filled by the callbacks below and read by WaitFor conditions; nothing clears them, so
        /// counts grow over a test.
        /// </summary>
        public readonly List<Msg_PublishResponse> PublishResponses = new List<Msg_PublishResponse>();
        public readonly List<Msg_PublishProcessed> PublishesProcessed = new List<Msg_PublishProcessed>();
        public readonly List<Msg_PublishNotify> PublishNotices = new List<Msg_PublishNotify>();
        public readonly List<Msg_RecordTableListResponse> TableLists = new List<Msg_RecordTableListResponse>();
        /// <summary>
        /// Set by LogIn; reported as the active project and used by the SendQuery overload that
        /// takes no project.
        /// </summary>
        public Guid ProjectId;
        /// <summary>
        /// Null until a test assigns it; access messages that arrive before then are dropped.
        /// </summary>
        public TeamManager TeamManager;

        public TestClient(VeoServerProcess server)
        {
            // The managers below get this client as their Managers.
            NetworkManager = new NetworkManager(server.HostAndPort, this);
            ProjectDiffManager = new ProjectDiffManager(this);
            RecordTableManager = new RecordTableManager(this);
        }

        public NetworkManager NetworkManager { get; }
        public NetworkManagerCallback NetworkManagerCallback => this;
        public ProjectDiffManager ProjectDiffManager { get; }
        public RecordTableManager RecordTableManager { get; }
        public PersistenceManagerInterop PersistenceManagerInterop => null;

        /// <summary>Logs in through the login dialog and opens the project with this name.</summary>
        public void LogIn(string user, string password, string project)
        {
            // The login dialog that AuthenticateUser opens is filled with the user, the seeded
            // account and the password; authentication must succeed.
            using (var dialogs = new DialogAnswers(DialogAnswers.LogIn(user, VeoServerProcess.Account, password)))
                Assert.True(NetworkManager.AuthenticateUser(new NetworkManager.ClientInfo { ClientType = ClientType.Types.ClientTypeEnum.EXCEL, VersionMajor = 2 }));
            // Exactly one project must have that name, or Single throws.
            ProjectId = NetworkManager.ProjectList.Single(p => p.ProjectName == project).ProjectId.Convert();
            NetworkManager.requestSubscribe(ProjectId);
        }

        /// <summary>Runs what arrives on this thread's dispatcher until the condition holds.</summary>
        public void WaitFor(Func<bool> condition, string what)
        {
            // Thirty seconds from the start; the condition is checked before any waiting, so one
            // that already holds returns at once.
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                if (DateTime.Now > deadline) throw new TimeoutException("waited in vain for " + what);
                // Each pass lets the dispatcher process queued work, such as the server's
                // messages, before the next check.
                dispatcher.DoEvents(50);
            }
        }

        /// <summary>Publishes the pending diffs and waits for the server's answer to this publish.</summary>
        public Msg_PublishResponse Publish()
        {
            // A fresh id ties this call to its own response among all responses stored so far.
            Guid publishId = Guid.NewGuid();
            string failure = null;
            // The callback records an error only when the publish reports failure; the assert
            // after the wait turns that into a test failure.
            ProjectDiffManager.PublishPendingProjectDiffs((ok, error) => { if (!ok) failure = error; }, publishId);
            WaitFor(() => PublishResponses.Any(r => r.PublishId.Convert() == publishId), "the publish response");
            Assert.Null(failure);
            Msg_PublishResponse response = PublishResponses.Single(r => r.PublishId.Convert() == publishId);
            // Reset runs only for a successful publish.
            if (response.Success) ProjectDiffManager.Reset(false);
            return response;
        }

        /// <summary>Runs one query through a QueryTask of the RecordTableManager; the rows that came back.</summary>
        public List<Record> Query(Guid tableId, QueryParticle.Builder particle = null)
        {
            bool done = false;
            Msg_RecordQueryResponse response = null;
            var task = new QueryTask(this, new List<Guid> { tableId }, id => done = true);
            task.SetActionForTable(r => response = r, tableId);
            if (particle != null) task.SetQueryForTable(new RecordQuery.Builder { TableId = tableId.Convert(), Particle = particle.Build() }, tableId);
            RecordTableManager.ExecuteQueryTask(task);
            WaitFor(() => done, "the query response");
            // The response must carry the metadata of the table that was asked for.
            Assert.Equal(tableId, response.RecordMetadata.Id.Convert());
            // Each protocol record is turned back into a Record.
            return response.RecordList.Select(Record.FromRecord).ToList();
        }

        public void Dispose() => NetworkManager.Stop(false);

        #region NetworkManagerCallback
        public void handleRecordQueryResponse(Msg_RecordQueryResponse rqr) => RecordTableManager.HandleRecordQueryResponse(rqr);
        /// <summary>
        /// Each table list is kept for waits before the RecordTableManager handles it.
        /// </summary>
        public void handleRecordTableListResponse(Msg_RecordTableListResponse rtlr) { TableLists.Add(rtlr); RecordTableManager.handleRecordTableListResponse(rtlr); }
        public void HandleLibraryQueryResponse(LibraryQueryResponse lqr) { }
        public void handleAccessMessage(Msg_Access accessMessage) => TeamManager?.HandleAccessMessage(accessMessage);
        public void HandleGetRuidResponse(GetRuidResponse grr) { }
        public Guid ActiveVEOProjectIdOrGroupId() => ProjectId;
        public Guid ActiveVEOProjectRevision() => Guid.Empty;
        public void UserHasBeenLoggedOut(bool forcedByServer) { }
        public Dispatcher GetDispatcher() => dispatcher;
        /// <summary>
        /// A lost server surfaces as an exception carrying the server address and the cause.
        /// </summary>
        public void ResetOnException(Uri rmUri, Exception e) => throw new InvalidOperationException("lost the server at " + rmUri, e);
        public void handlePublishResponse(Msg_PublishResponse pr) => PublishResponses.Add(pr);
        public void HandlePublishProcessed(Msg_PublishProcessed pp) => PublishesProcessed.Add(pp);
        public void handlePublishNotify(Msg_PublishNotify pn) => PublishNotices.Add(pn);
        /// <summary>
        /// Queries the logged-in project under a new request id.
        /// </summary>
        public void SendQuery(RecordQuery rq) => SendQuery(ProjectId, rq, Guid.NewGuid());
        public void SendQuery(Guid projectId, RecordQuery rq, Guid requestId) => NetworkManager.SendQuery(projectId, rq, requestId);
        public bool CanUserWriteToProject() => true;   // the server decides
        #endregion
    }

    /// <summary>
    /// Tests in one xUnit collection do not run in parallel with each other; each test still starts
    /// its own server.
    /// </summary>
    [Collection("VeoServer")]
    public class VeoServerTests
    {
        /// <summary>
        /// A diff that adds the table's definition with no rows.
        /// </summary>
        static ProjectDiff TableDefinition(RecordMetadata rmd) => new ProjectDiff.Builder
        {
            ProjectDiffId = Guid.NewGuid().Convert(), SummaryText = "New table " + rmd.RecordTypeName,
            ProjectDiffRecordTable = new ProjectDiff_RecordTable.Builder
            {
                DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.ADD_TABLE_DEFINITION, TableId = rmd.Id, TableDefinition = rmd,
            }.Build(),
        }.Build();

        static GenericPickListRecord PickListItem(string list, string item, int ordinal)
        {
            var r = new GenericPickListRecord();
            r.SetField(GenericPickListRecord.FMD_CATEGORY, Field.CreateBuilder().SetValueString("IntelCx"));
            r.SetField(GenericPickListRecord.FMD_LIST_NAME, Field.CreateBuilder().SetValueString(list));
            r.SetField(GenericPickListRecord.FMD_ITEM_NAME, Field.CreateBuilder().SetValueString(item));
            r.SetField(GenericPickListRecord.FMD_ORDINAL, new Field.Builder { ValueInt = ordinal });
            return r;
        }

        /// <summary>
        /// A leaf particle: the field compared with the value by the given evaluation type.
        /// </summary>
        static QueryParticle.Builder Compare(FieldMetadata fmd, QueryParticle.Types.EvalType eval, Field.Builder value) =>
            new QueryParticle.Builder { FieldType = fmd, EvalType = eval, Field = value.Build() };

        /// <summary>
        /// Combines two built particles with AND or OR.
        /// </summary>
        static QueryParticle.Builder Join(QueryParticle.Types.BoolType op, QueryParticle.Builder left, QueryParticle.Builder right) =>
            new QueryParticle.Builder { ParticleType = QueryParticle.Types.ParticleType.BOOLEAN, BooleanOp = op, LeftParticle = left.Build(), RightParticle = right.Build() };

        static string ItemName(Record r) => r.GetField(GenericPickListRecord.FMD_ITEM_NAME).ValueString;

        [Fact]
        public void PublishedTableAndRowsComeBackFromQueriesAndTakeUpdatesAndDeletes()
        {
            using (var server = new VeoServerProcess())
            using (var client = new TestClient(server))
            {
                client.LogIn(VeoServerProcess.Admin, VeoServerProcess.AdminPassword, VeoServerProcess.TowerName);
                Assert.True(client.NetworkManager.User.IsAdmin);
                // The project list holds both seeded projects in the seed's order.
                Assert.Equal(new[] { VeoServerProcess.TowerName, VeoServerProcess.CampusName }, client.NetworkManager.ProjectList.Select(p => p.ProjectName));
                Guid table = GenericPickListRecord.RecordMetadataId;

                // The definition is queued first; the three rows follow as new-row diffs, each
                // with a null old record.
                client.ProjectDiffManager.AddProjectDiff(TableDefinition(GenericPickListRecord.RecordMetadata));
                var level1 = PickListItem("Workspace", "Level 1", 1);
                // Each call must report that a diff was made and queued.
                Assert.True(client.RecordTableManager.createProjectDiffIfChangedAndAddToProjectDiffManager(null, level1, false, null));
                Assert.True(client.RecordTableManager.createProjectDiffIfChangedAndAddToProjectDiffManager(null, PickListItem("Workspace", "Roof", 2), false, null));
                Assert.True(client.RecordTableManager.createProjectDiffIfChangedAndAddToProjectDiffManager(null, PickListItem("Phase", "Level 2", 3), false, null));
                // One publish sends all four diffs.
                Msg_PublishResponse published = client.Publish();
                Assert.True(published.Success, published.ErrorMessage);
                // The publisher gets both a processed message and a notice, once each, and the
                // notice names this publish.
                client.WaitFor(() => client.PublishesProcessed.Count == 1 && client.PublishNotices.Count == 1, "processed and notify");
                Assert.Equal(published.PublishId, client.PublishNotices[0].ProjectPublishId);

                client.NetworkManager.SendRecordTableListRequest(client.ProjectId);
                // This is the first table list the client stores, so a count of one means the
                // requested list arrived.
                client.WaitFor(() => client.TableLists.Count == 1, "the table list");
                Assert.True(client.RecordTableManager.ProjectHasRecordTableWithId(table));

                Assert.Equal(3, client.Query(table).Count);
                // Matches Workspace items whose name is like "level%": "Roof" fails the name test
                // and "Level 2" is in Phase, leaving "Level 1", so the match ignores the case of
                // "L".
                var workspaceLevels = Join(QueryParticle.Types.BoolType.AND,
                    Compare(GenericPickListRecord.FMD_LIST_NAME, QueryParticle.Types.EvalType.EQ, Field.CreateBuilder().SetValueString("Workspace")),
                    Compare(GenericPickListRecord.FMD_ITEM_NAME, QueryParticle.Types.EvalType.LIKE, Field.CreateBuilder().SetValueString("level%")));
                List<Record> found = client.Query(table, workspaceLevels);
                Assert.Equal(level1.InstanceId, Assert.Single(found).InstanceId);
                Assert.Equal("Level 1", ItemName(found[0]));

                // An edit of the row that came back publishes as a column update.
                Record edited = Record.FromRecord(found[0].ToRecord(new m6pb_cs.Record.Builder()).Build());
                // The copy changes only the ordinal, from 1 to 7.
                edited.SetField(GenericPickListRecord.FMD_ORDINAL, new Field.Builder { ValueInt = 7 });
                // The found row is passed as the old record the edited copy is compared against.
                Assert.True(client.RecordTableManager.createProjectDiffIfChangedAndAddToProjectDiffManager(found[0], edited, true, null));
                Assert.True(client.Publish().Success);
                var highOrRoof = Join(QueryParticle.Types.BoolType.OR,
                    Compare(GenericPickListRecord.FMD_ORDINAL, QueryParticle.Types.EvalType.GREATER_THAN, new Field.Builder { ValueInt = 3 }),
                    Compare(GenericPickListRecord.FMD_ITEM_NAME, QueryParticle.Types.EvalType.EQUALS, Field.CreateBuilder().SetValueString("Roof")));
                // Level 1 now has ordinal 7 > 3 and Roof matches by name; Level 2, at ordinal 3,
                // matches neither.
                Assert.Equal(new[] { "Level 1", "Roof" }, client.Query(table, highOrRoof).Select(ItemName).OrderBy(n => n));

                // A row delete carries the row; the instance id finds it.
                client.ProjectDiffManager.AddProjectDiff(new ProjectDiff.Builder
                {
                    ProjectDiffId = Guid.NewGuid().Convert(), SummaryText = "Deleted Roof",
                    ProjectDiffRecordTable = new ProjectDiff_RecordTable.Builder
                    {
                        DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.DeleteRows, TableId = table.Convert(), TableDefinition = GenericPickListRecord.RecordMetadata,
                    }.AddRow(client.Query(table, Compare(GenericPickListRecord.FMD_ITEM_NAME, QueryParticle.Types.EvalType.EQ, Field.CreateBuilder().SetValueString("Roof")))[0].ToRecord(new m6pb_cs.Record.Builder())).Build(),
                }.Build());
                Assert.True(client.Publish().Success);
                // Every remaining row has a non-zero ordinal, so this lists all rows, and Roof is
                // gone.
                Assert.Equal(new[] { "Level 1", "Level 2" }, client.Query(table, Compare(GenericPickListRecord.FMD_ORDINAL, QueryParticle.Types.EvalType.NOT_EQUALS, new Field.Builder { ValueInt = 0 })).Select(ItemName).OrderBy(n => n));
            }
        }

        [Fact]
        public void NewTrackedIssuesGetServerSpiidsWhilePublishing()
        {
            using (var server = new VeoServerProcess())
            using (var client = new TestClient(server))
            {
                // This test works in the campus project, apart from the tower project the other
                // tests use.
                client.LogIn(VeoServerProcess.Admin, VeoServerProcess.AdminPassword, VeoServerProcess.CampusName);
                var diff = new ProjectDiff_RecordTable.Builder
                {
                    DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.AddRecord,
                    TableId = TrackedIssueRecord.RecordMetadataId.Convert(), TableDefinition = TrackedIssueRecord.RecordMetadata,
                };
                // Both rows go into one diff with temporary SPIIDs.
                foreach (string temporary in new[] { "ISS-TBD1", "ISS-TBD2" })
                {
                    var issue = (TrackedIssueRecord)Activator.CreateInstance(typeof(TrackedIssueRecord), true);
                    issue.SetField(TrackedIssueRecord.FMD_SPIID, Field.CreateBuilder().SetValueString(temporary));
                    diff.AddRow(issue.ToRecord(new m6pb_cs.Record.Builder()));
                }
                client.ProjectDiffManager.AddProjectDiff(new ProjectDiff.Builder { ProjectDiffId = Guid.NewGuid().Convert(), ProjectDiffRecordTable = diff.Build() }.Build());

                Assert.True(client.Publish().Success);

                List<Record> issues = client.Query(TrackedIssueRecord.RecordMetadataId);
                // Both temporary ids were replaced by the server's numbered SPIIDs.
                Assert.Equal(new[] { "ISS-00001", "ISS-00002" }, issues.Select(r => r.GetField(TrackedIssueRecord.FMD_SPIID).ValueString).OrderBy(s => s));
            }
        }

        [Fact]
        public void AReadOnlyUserIsToldOfOthersPublishesButCannotPublish()
        {
            using (var server = new VeoServerProcess())
            using (var admin = new TestClient(server))
            using (var viewer = new TestClient(server))
            {
                admin.LogIn(VeoServerProcess.Admin, VeoServerProcess.AdminPassword, VeoServerProcess.TowerName);
                // Two clients on one server, logged in to the same project as different users.
                viewer.LogIn(VeoServerProcess.Viewer, VeoServerProcess.ViewerPassword, VeoServerProcess.TowerName);
                Assert.True(viewer.NetworkManager.User.IsReadOnly);

                admin.ProjectDiffManager.AddProjectDiff(TableDefinition(GenericPickListRecord.RecordMetadata));
                Msg_PublishResponse published = admin.Publish();
                Assert.True(published.Success);
                // The viewer is told of the admin's publish but gets no processed message.
                viewer.WaitFor(() => viewer.PublishNotices.Count == 1, "the publish notice");
                Assert.Equal(published.PublishId, viewer.PublishNotices[0].ProjectPublishId);
                Assert.Empty(viewer.PublishesProcessed);

                // The viewer queues a new pick-list row; the return value is not checked.
                viewer.RecordTableManager.createProjectDiffIfChangedAndAddToProjectDiffManager(null, PickListItem("Workspace", "Basement", 1), false, null);
                Msg_PublishResponse refused = viewer.Publish();
                Assert.False(refused.Success);
                Assert.Contains("read-only", refused.ErrorMessage);
                // The table the admin published is still empty, so the viewer's row never reached
                // it.
                Assert.Empty(admin.Query(GenericPickListRecord.RecordMetadataId));
            }
        }

        [Fact]
        public void TeamManagerReadsTheUsersAndTeamsOfTheProject()
        {
            using (var server = new VeoServerProcess())
            using (var client = new TestClient(server))
            {
                client.LogIn(VeoServerProcess.Admin, VeoServerProcess.AdminPassword, VeoServerProcess.TowerName);
                // Made after login and stored on the client, so that handleAccessMessage forwards
                // access messages to it.
                client.TeamManager = new TeamManager(client);
                bool answered = false;
                // Success ends the wait; a failure leaves the flag false until the wait times out.
                client.TeamManager.GetAccessGroupInfo((ok, error) => answered = ok);
                client.WaitFor(() => answered, "the access list");

                // The logged-in admin's own id must map to the admin's user name and seeded email.
                Guid aliceId = client.NetworkManager.User.UserId.Convert();
                User alice = client.TeamManager.GetUserForUserId(aliceId);
                Assert.Equal(VeoServerProcess.Admin, alice.UserName);
                Assert.Equal("superuser@testfirm.example", alice.UserEmail);
                // The viewer's id is found by user name and must not be the empty Guid.
                Guid bobId = client.TeamManager.GetUserIdForUserName(VeoServerProcess.Viewer);
                Assert.NotEqual(Guid.Empty, bobId);

                Team team = client.TeamManager.TeamList.Single(t => t.Name == VeoServerProcess.Team);
                // The seeded team holds both users, listed viewer first.
                Assert.Equal(new[] { VeoServerProcess.Viewer, VeoServerProcess.Admin }, team.TeamMembers.Select(u => u.UserName));
                // The tower's write group holds only the admin, not the read-only viewer.
                Guid writers = client.TeamManager.GetGroupIdForGroupName(VeoServerProcess.TowerName + " Write");
                Assert.Equal(new[] { VeoServerProcess.Admin }, client.TeamManager.GetUsersInGroup(writers).Select(u => u.UserName));
            }
        }

        [Fact]
        public void AWrongPasswordShowsTheServersMessageAndTheLoginMayBeTriedAgain()
        {
            using (var server = new VeoServerProcess())
            using (var client = new TestClient(server))
            {
                var shown = new List<string>();
                // Three answers in order: the login with a wrong password, the error message box,
                // then the login with the right password.
                using (var dialogs = new DialogAnswers(
                    DialogAnswers.LogIn(VeoServerProcess.Admin, VeoServerProcess.Account, "guess"), DialogAnswers.Close(shown),
                    DialogAnswers.LogIn(VeoServerProcess.Admin, VeoServerProcess.Account, VeoServerProcess.AdminPassword)))
                {
                    Assert.True(client.NetworkManager.AuthenticateUser(new NetworkManager.ClientInfo()));
                    // All three answers were used, so all three dialogs appeared.
                    Assert.Equal(0, dialogs.Unused);
                }
                // Exactly one message box was closed, and it carried the server's text.
                Assert.Contains("Wrong user name or password", Assert.Single(shown));
                Assert.True(client.NetworkManager.UserLoggedIn);
                // Stopping the network manager ends the login.
                client.NetworkManager.Stop(false);
                Assert.False(client.NetworkManager.UserLoggedIn);
            }
        }
    }
}
