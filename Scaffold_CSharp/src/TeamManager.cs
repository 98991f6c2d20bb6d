/*
 * Keeps an in-memory directory of users, access groups and teams for the active project and
 * answers name, id and membership lookups from it. GetAccessGroupInfo sends a project access-list
 * query, and the reply reaches HandleAccessMessage, which clears every collection and rebuilds
 * them. Lookups made before a reply arrives, or after Reset, find nothing. Users are stored by id,
 * user-type access groups are kept in response order, and each such group also becomes a Team
 * whose members are the group's known users. The role lookups do not use these collections; they
 * scan the ProjectRoleRecords the caller passes in.
 */
using ExcelVEOAddIn;
using Google.ProtocolBuffers;
using log4net;
using M6Geometry;
using M6Geometry.ObjectProperties;
using M6Geometry.Persistence;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using m6pb_cs;
using Record = M6Geometry.ObjectProperties.Record;
using Guid = System.Guid;
using User = M6Geometry.Persistence.User;

namespace Scaffold_CSharp
{
    public class TeamManager : NameServiceProvider
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private Managers managers;

        /// <summary>
        /// Keyed by user id and filled by addUser; a later user with the same id replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<Guid, User> userMap = new Dictionary<Guid, User>();
        /// <summary>
        /// Only access groups of type ACCESS_GROUP_USER, in the order the response listed them; the
        /// group name and membership lookups scan this list.
        /// </summary>
        private List<AccessGroup> userGroupList = new List<AccessGroup>();
        /// <summary>
        /// The same Teams as _teamMap, sorted by name through Team.CompareTo; TeamList wraps this
        /// very list, and the team lookups scan it in name order.
        /// </summary>
        private List<Team> _inMemorySortedTeamList = new List<Team>();
        private Dictionary <Guid, Team> _teamMap = new Dictionary<Guid, Team>();  // GroupId to Team

        public TeamManager(Managers managers)
        {
            this.managers = managers;
            Record.SetNameServiceProvider(this);
        }

        /// <summary>
        /// Empties all four collections under the instance lock; HandleAccessMessage calls it while
        /// already holding that lock, and because the lock is reentrant the nested call does not
        /// block.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void Reset()
        {
            userMap.Clear();
            userGroupList.Clear();
            _inMemorySortedTeamList.Clear();
            _teamMap.Clear();
        }

        /// <summary>
        /// Sends the access-list request with no reply callback; when the active project or group
        /// id is empty it returns without sending anything.
        /// </summary>
        public void GetAccessGroupInfo()
        {
            Guid projectId = managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId();

            if (Guid.Empty.Equals(projectId))
            {
                return;
            }

            Message.Builder message = createAccessListMessage(projectId);
            managers.NetworkManager.SendMessage(message);
        }

        /// <summary>
        /// Sends the same request but handles the reply in the callback: a reply of any other
        /// message type throws, otherwise the collections are rebuilt and completionHandler
        /// receives (true, ""). With no active project it returns at once and completionHandler is
        /// not called.
        /// </summary>
        public void GetAccessGroupInfo(Action<bool, string> completionHandler)
        {
            Guid projectId = managers.NetworkManagerCallback.ActiveVEOProjectIdOrGroupId();

            if (Guid.Empty.Equals(projectId))
            {
                return;
            }

            Message.Builder message = createAccessListMessage(projectId);

            managers.NetworkManager.SendMessage(message, m =>
            {
                if (Message.Types.MessageType.MessageType_MSG_ACCESS != m.Type)
                {
                    throw new ArgumentOutOfRangeException("received unexpected message type: " + m.Type);
                }
                HandleAccessMessage(m.MsgAccess);
                if (completionHandler != null)
                {
                    completionHandler(true, "");
                }
            });
        }

        /// <summary>
        /// Builds a project-scoped list query; the request id and the outer message id are both new
        /// random Guids on each call.
        /// </summary>
        private static Message.Builder createAccessListMessage(Guid projectId)
        {
            AccessListRequest.Builder builder = AccessListRequest.CreateBuilder();
            builder.ListType = AccessListRequest.Types.ListType.LIST_TYPE_PROJECT;
            builder.RequestId = m6pb_cs.Guid.Convert(Guid.NewGuid());
            builder.ReferentId = m6pb_cs.Guid.Convert(projectId);

            Msg_Access.Builder accessBuilder = Msg_Access.CreateBuilder();
            accessBuilder.AccessType = Msg_Access.Types.AccessType.ACCESS_TYPE_LIST_QUERY;
            accessBuilder.AccessListRequest = builder.Build();

            Message.Builder message = m6pb_cs.Message.CreateBuilder();
            message.MessageId = m6pb_cs.Guid.Convert(Guid.NewGuid());
            message.Type = Message.Types.MessageType.MessageType_MSG_ACCESS;
            message.MsgAccess = accessBuilder.Build();
            return message;
        }

        /// <summary>
        /// Rebuilds all state from one AccessListResponse under the instance lock. Users are loaded
        /// first so that group membership can be resolved against userMap. A member id with no
        /// matching user is logged and left out of the Team, but it stays in the stored
        /// AccessGroup, so the group-based lookups still see it. Groups of any type other than
        /// ACCESS_GROUP_USER are ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void HandleAccessMessage(Msg_Access accessMessage)
        {
            Reset();

            AccessListResponse alr = accessMessage.AccessListResponse;
            foreach (m6pb_cs.User user_pb in alr.UserList)
            {
                addUser(user_pb);
            }
            foreach (AccessGroup ag in alr.AccessGroupList)
            {
                EditAccessGroup.Types.AccessGroupType type = ag.AccessGroupType;
                if (EditAccessGroup.Types.AccessGroupType.ACCESS_GROUP_USER == type)
                {
                    userGroupList.Add(ag);

                    String name = ag.Name;
                    Guid groupId = m6pb_cs.Guid.Convert(ag.Id);
                    Team team = new Team(name, groupId, null);

                    for (int i = 0; i < ag.UserIdCount; i++)
                    {
                        Guid userId = m6pb_cs.Guid.Convert(ag.UserIdList[i]);
                        if (userMap.ContainsKey(userId))
                        {
                            team.addTeamMember(userMap[userId]);
                        }
                        else
                        {
                            logger.WarnFormat("user {0} not found", userId);
                        }
                    }
                    // Orders members by UserName with the default culture-sensitive comparison.
                    team.TeamMembers.Sort((u1, u2) => u1.UserName.CompareTo(u2.UserName));
                    // A repeated group id replaces the earlier Team here, while userGroupList
                    // keeps both AccessGroup entries.
                    _teamMap[groupId] = team;
                }
            }

            // Copies the teams out of the dictionary, whose order is not defined, and then sorts
            // them by Name; for example, teams named Survey and Design end up as Design, Survey.
            _inMemorySortedTeamList.AddRange(_teamMap.Values);
            _inMemorySortedTeamList.Sort();
        }

        /// <summary>
        /// Converts the protobuf user into a User and files it under its UserId; it also takes the
        /// instance lock when called on its own, outside a full rebuild.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void addUser(m6pb_cs.User user_pb)
        {
            User user = new User();
            user.FromProtoBuf(user_pb);
            userMap[user.UserId] = user;
        }

        public User GetUserForUserId(Guid userId)
        {
            if (userMap.ContainsKey(userId))
            {
                User user = userMap[userId];
                return user;
            }
            return null;
        }

        /// <summary>
        /// An empty id gives "[unspecified]" and an unknown id gives "[not found]", so callers get
        /// a display string rather than null in both cases.
        /// </summary>
        public String GetUserNameForUserId(Guid userId)
        {
            if (Guid.Empty.Equals(userId))
            {
                return "[unspecified]";
            }
            if (userMap.ContainsKey(userId))
            {
                User user = userMap[userId];
                return user.UserName;
            }
            return "[not found]";
        }

        /// <summary>
        /// Returns the name of the first user-type group, in response order, whose member id list
        /// holds the id, even when that id has no matching user; a user in several groups gets only
        /// the first group's name.
        /// </summary>
        public String GetGroupNameForUserId(Guid userId)
        {
            foreach (AccessGroup ag in userGroupList)
            {
                foreach (m6pb_cs.Guid ugUserId in ag.UserIdList)
                {
                    Guid id = m6pb_cs.Guid.Convert(ugUserId);
                    if (userId.Equals(id))
                    {
                        return ag.Name;
                    }
                }
            }
            return "[not found]";
        }

        /// <summary>
        /// An empty id gives "[unspecified]"; otherwise the first group with that id supplies the
        /// name, and "[not found]" is returned when none matches.
        /// </summary>
        public String GetGroupNameForGroupId(Guid groupId)
        {
            if (Guid.Empty.Equals(groupId))
            {
                return "[unspecified]";
            }
            foreach (AccessGroup ag in userGroupList)
            {
                Guid id = m6pb_cs.Guid.Convert(ag.Id);
                if (id.Equals(groupId))
                {
                    return ag.Name;
                }
            }
            return "[not found]";
        }

        /// <summary>
        /// Compares names ignoring case under the current culture. If several users share a name
        /// under that rule, the one returned depends on the dictionary's enumeration order. A null
        /// or unmatched name gives Guid.Empty.
        /// </summary>
        public Guid GetUserIdForUserName(String userName)
        {
            if (userName != null)
            {
                foreach (Guid userId in userMap.Keys)
                {
                    User user = userMap[userId];
                    if (userName.Equals(user.UserName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        return userId;
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// The name test sits inside the loop over member ids, so a group with no member ids never
        /// matches. Otherwise the first group whose name matches, ignoring case, supplies the id;
        /// Guid.Empty is returned when nothing matches.
        /// </summary>
        public Guid GetGroupIdForGroupName(String groupName)
        {
            if (groupName != null)
            {
                foreach (AccessGroup ag in userGroupList)
                {
                    foreach (m6pb_cs.Guid ugUserId in ag.UserIdList)
                    {
                        if (groupName.Equals(ag.Name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            Guid id = m6pb_cs.Guid.Convert(ag.Id);
                            return id;
                        }
                    }
                }
            }
            return Guid.Empty;
        }

        public List<Guid> GetGroupIdList()
        {
            List<Guid> ret = new List<Guid>();
            foreach (AccessGroup ag in userGroupList)
            {
                Guid id = m6pb_cs.Guid.Convert(ag.Id);
                ret.Add(id);
            }
            return ret;
        }

        /// <summary>
        /// Returns a new list so callers cannot change the manager's list, though the AccessGroup
        /// objects in it are the same references.
        /// </summary>
        public List<AccessGroup> GetGroupList()
        {
            return new List<AccessGroup>(userGroupList);
        }

        public AccessGroup GetGroup(Guid groupId)
        {
            foreach (AccessGroup ag in userGroupList)
            {
                Guid id = m6pb_cs.Guid.Convert(ag.Id);
                if (groupId.Equals(id))
                {
                    return ag;
                }
            }
            return null;
        }

        // don't synchronize, I don't like returning map members
        public ReadOnlyCollection<Team> TeamList
        {
            get
            {
                return new ReadOnlyCollection<Team>(_inMemorySortedTeamList);
            }
        }

        /// <summary>
        /// Only the first group with the id is used, and member ids missing from userMap are
        /// skipped. The result can therefore be shorter than the group's id list, and it is empty
        /// for an unknown group.
        /// </summary>
        public List<User> GetUsersInGroup(Guid groupId)
        {
            List<User> usersInGroup = new List<User>();
            foreach (AccessGroup ag in userGroupList)
            {
                Guid id = m6pb_cs.Guid.Convert(ag.Id);
                if (groupId.Equals(id))
                {
                    foreach (m6pb_cs.Guid ugUserId in ag.UserIdList)
                    {
                        Guid userId = m6pb_cs.Guid.Convert(ugUserId);
                        if (userMap.ContainsKey(userId))
                        {
                            User user = userMap[userId];
                            usersInGroup.Add(user);
                        }
                    }
                    break;
                }
            }
            return usersInGroup;
        }
        /// <summary>
        /// Keeps the role records whose assignment type is "Person", whose category equals the
        /// given one and whose assigned person is userId, and collects their role names. Duplicates
        /// are kept, and the order follows projectRoles.
        /// </summary>
        public List<String> getRolesForUser(Guid userId, String category, IEnumerable<ProjectRoleRecord> projectRoles)
        {
            List<String> types = new List<String>();

            foreach (ProjectRoleRecord prr in projectRoles)
            {
                Field.Builder assignmentType = prr.GetField(ProjectRoleRecord.FMD_ASSIGNMENT_TYPE);
                if ("Person".Equals(assignmentType.ValueString))
                {
                    Field.Builder c = prr.GetField(ProjectRoleRecord.FMD_ROLE_CATEGORY);
                    if (category.Equals(c.ValueString))
                    {
                        Field.Builder person = prr.GetField(ProjectRoleRecord.FMD_ASSIGNED_PERSON);
                        Guid userId0 = m6pb_cs.Guid.Convert(person.ValueGuid);
                        if (userId.Equals(userId0))
                        {
                            Field.Builder type = prr.GetField(ProjectRoleRecord.FMD_ROLE_NAME);
                            types.Add(type.ValueString);
                        }
                    }
                }
            }
            return types;
        }

        // can't have overloaded method with same sig, so change the name.
        public List<String> getRolesForTeam(Guid teamId, String category, IEnumerable<ProjectRoleRecord> projectRoles)
        {
            // Team counterpart of getRolesForUser: it matches records with assignment type "Team"
            // and compares FMD_ASSIGNED_TEAM against teamId.
            List<String> types = new List<String>();

            foreach (ProjectRoleRecord prr in projectRoles)
            {
                Field.Builder assignmentType = prr.GetField(ProjectRoleRecord.FMD_ASSIGNMENT_TYPE);
                if ("Team".Equals(assignmentType.ValueString))
                {
                    Field.Builder c = prr.GetField(ProjectRoleRecord.FMD_ROLE_CATEGORY);
                    if (category.Equals(c.ValueString))
                    {
                        Field.Builder person = prr.GetField(ProjectRoleRecord.FMD_ASSIGNED_TEAM);
                        Guid groupId0 = m6pb_cs.Guid.Convert(person.ValueGuid);
                        if (teamId.Equals(groupId0))
                        {
                            Field.Builder type = prr.GetField(ProjectRoleRecord.FMD_ROLE_NAME);
                            types.Add(type.ValueString);
                        }
                    }
                }
            }
            return types;
        }

        /// <summary>
        /// Searches teams in name order, so a user in several teams gets the alphabetically first
        /// one; returns null when no team contains the user.
        /// </summary>
        public Team getTeamForUser(Guid userId)
        {
            foreach (Team t in _inMemorySortedTeamList)
            {
                foreach (User u in t.TeamMembers)
                {
                    if (u.UserId.Equals(userId))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null for an unknown id, and for every id until an access reply has filled the
        /// team list.
        /// </summary>
        public Team getTeam(Guid teamId)
        {
            foreach (Team t in _inMemorySortedTeamList)
            {
                if (teamId.Equals(t.GroupId))
                {
                    return t;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the FMD_ASSIGNED_TEAM id of the first Team-assigned record whose category and
        /// role name both match exactly and case-sensitively, or Guid.Empty if none does. The id
        /// comes from the record, so it need not be a Team this manager holds.
        /// </summary>
        public Guid getTeamForRole(String rolename, String category, IEnumerable<ProjectRoleRecord> projectRoles)
        {
            foreach (ProjectRoleRecord prr in projectRoles)
            {
                Field.Builder assignmentType = prr.GetField(ProjectRoleRecord.FMD_ASSIGNMENT_TYPE);
                if ("Team".Equals(assignmentType.ValueString))
                {
                    Field.Builder c = prr.GetField(ProjectRoleRecord.FMD_ROLE_CATEGORY);
                    if (category.Equals(c.ValueString))
                    {
                        Field.Builder type = prr.GetField(ProjectRoleRecord.FMD_ROLE_NAME);
                        if (rolename.Equals(type.ValueString))
                        {
                            Field.Builder team = prr.GetField(ProjectRoleRecord.FMD_ASSIGNED_TEAM);
                            Guid g = m6pb_cs.Guid.Convert(team.ValueGuid);
                            return g;
                        }
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Person counterpart of getTeamForRole: it returns the FMD_ASSIGNED_PERSON id of the first
        /// matching record, or Guid.Empty.
        /// </summary>
        public Guid getUserForRole(String rolename, String category, IEnumerable<ProjectRoleRecord> projectRoles)
        {
            foreach (ProjectRoleRecord prr in projectRoles)
            {
                Field.Builder assignmentType = prr.GetField(ProjectRoleRecord.FMD_ASSIGNMENT_TYPE);
                if ("Person".Equals(assignmentType.ValueString))
                {
                    Field.Builder c = prr.GetField(ProjectRoleRecord.FMD_ROLE_CATEGORY);
                    if (category.Equals(c.ValueString))
                    {
                        Field.Builder type = prr.GetField(ProjectRoleRecord.FMD_ROLE_NAME);
                        if (rolename.Equals(type.ValueString))
                        {
                            Field.Builder user = prr.GetField(ProjectRoleRecord.FMD_ASSIGNED_PERSON);
                            Guid g = m6pb_cs.Guid.Convert(user.ValueGuid);
                            return g;
                        }
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Writes a new worksheet named "Team Info" listing every user-type group with each member
        /// that resolves to a known user; members missing from userMap are logged and skipped. It
        /// uses the active workbook, or creates and activates one when none is open.
        /// </summary>
        public void DumpTeamInfo(Microsoft.Office.Interop.Excel.Application excelApp)
        {
            Workbook workbook = excelApp.ActiveWorkbook;
            if (workbook == null)
            {
                workbook = excelApp.Workbooks.Add();
                workbook.Activate();
            }
            Worksheet newWorksheet = workbook.Worksheets.Add() as Worksheet;
            ExcelUtil.ApplyNameToWorksheet("Team Info", newWorksheet);

            object[] headerLine = { "Group Name", "Group Id", "User Name", "User Id", "User Email" };
            // Excel cell indexes start at 1, so the header fills row 1, columns 1 through 5.
            Range firstRowRange = newWorksheet.get_Range(newWorksheet.Cells[1,1], newWorksheet.Cells[1,headerLine.Length]);
            firstRowRange.Value2 = headerLine;
            firstRowRange.Font.Bold = true;
            List<List<Object>> table = new List<List<Object>>();
            foreach (AccessGroup ag in userGroupList)
            {
                foreach (m6pb_cs.Guid ugUserId in ag.UserIdList)
                {
                    List<Object> rowList = new List<Object>();
                    rowList.Add(ag.Name);
                    Guid id = m6pb_cs.Guid.Convert(ag.Id);
                    rowList.Add(id.ToString());

                    Guid userId = m6pb_cs.Guid.Convert(ugUserId);
                    User user = null;
                    if (userMap.ContainsKey(userId))
                    {
                        user = userMap[userId];
                        rowList.Add(user.UserName);
                    }
                    else
                    {
                        logger.Debug("user not found for id: " + userId);
                        continue;
                    }
                    rowList.Add(userId.ToString());
                    if (user == null)
                    {
                        rowList.Add("");
                    }
                    else
                    {
                        rowList.Add(user.UserEmail);
                    }

                    table.Add(rowList);
                }
            }
            object[,] rows = ExcelUtil.To2dArray(table);
            // The body starts under the header. For example, 2 groups with 3 and 2 known members
            // give 5 rows of 5 values, which fill rows 2 through 6 (2+5-1) in columns 1 through 5.
            int firstRow = 2;
            int rowLen = rows.GetLength(0), colLen = rows.GetLength(1);
            Range bodyRange = newWorksheet.get_Range(newWorksheet.Cells[firstRow,1], newWorksheet.Cells[firstRow+rowLen-1,colLen]);
            bodyRange.Value2 = rows;

            // adjust column width
            for (int i = 1; i <= colLen; ++i)
            {
                Range columnRange = newWorksheet.Cells[Missing.Value, i] as Range;
                columnRange.EntireColumn.AutoFit();
            }
            // Leaves the new sheet as the one shown to the user.
            newWorksheet.Activate();
        }
    }
}
