/*
 * Holds a named team, identified by its access-group id, with a list of User members that can grow
 * after construction; teams sort by Name.
 */
using System;
using System.Collections.Generic;
using M6Geometry.Persistence;
using log4net;

namespace Scaffold_CSharp
{
    public class Team : IComparable
    {
        private List<User> teamMembers = new List<User>();

        public Team(String name, Guid groupId, List<User> members)
        {
            this.Name = name;
            this.GroupId = groupId;
            if (members != null)
            {
                this.teamMembers.AddRange(members);
            }
        }

        public Guid GroupId { get; set; }
        public String Name { get; set; }
        /// <summary>
        /// Returns the internal list itself rather than a copy, so changes made by callers, such as
        /// the sort TeamManager applies, alter the team.
        /// </summary>
        public List<User> TeamMembers
        {
            get
            {
                return this.teamMembers;
            }
        }
        public void addTeamMember(User user)
        {
            this.teamMembers.Add(user);
        }

        /// <summary>
        /// Compares by Name using the default culture-sensitive string comparison; any team sorts
        /// after null, and a non-Team argument throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null) return 1;

            Team t = obj as Team;
            if (t != null)
            {
                return Name.CompareTo(t.Name);
            }
            else
                throw new ArgumentException("Object is not a Team");
        }
    }
}
