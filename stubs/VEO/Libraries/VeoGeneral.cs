// Stand-in for the maker's VeoGeneral library (VeoUtil helpers) and m6debug_cs (Pair):
// the helpers the add-in calls, written from their callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace VeoGeneral
{
    public static class VeoUtil
    {
        /// <summary>Excel's colour number: red + green*256 + blue*65536.</summary>
        public static int GetExcelColor(int r, int g, int b) { return r | (g << 8) | (b << 16); }
        public static int GetExcelColor(Color c) { return GetExcelColor(c.R, c.G, c.B); }
        public static string ToHexColor(Color c) { return "#" + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2"); }

        public static string BoolToYN(bool b) { return b ? "Y" : "N"; }
        /// <summary>Reads Y/YES/TRUE or N/NO/FALSE (any case); false when the text is neither.</summary>
        public static bool YNToBool(string s, out bool value)
        {
            string t = (s ?? "").Trim().ToUpperInvariant();
            value = t == "Y" || t == "YES" || t == "TRUE";
            return value || t == "N" || t == "NO" || t == "FALSE";
        }

        public static bool IsAllNumbers(string s) { return !string.IsNullOrEmpty(s) && s.All(char.IsDigit); }
        public static string RemoveSpecialCharacters(string s) { return Regex.Replace(s ?? "", "[^A-Za-z0-9_]", ""); }
        public static string ReplaceSpaceWithUnderscore(string s) { return (s ?? "").Replace(' ', '_'); }
        public static int[] ParseStringArrayToIntArray(string[] parts) { return parts.Select(int.Parse).ToArray(); }

        static readonly HashSet<string> mySqlReservedWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
            "ADD", "ALL", "ALTER", "AND", "AS", "ASC", "BETWEEN", "BIGINT", "BLOB", "BOTH", "BY", "CASCADE", "CASE", "CHANGE",
            "CHAR", "CHECK", "COLUMN", "CONSTRAINT", "CREATE", "CROSS", "DATABASE", "DEFAULT", "DELETE", "DESC", "DISTINCT",
            "DOUBLE", "DROP", "ELSE", "EXISTS", "FALSE", "FLOAT", "FOR", "FOREIGN", "FROM", "GRANT", "GROUP", "HAVING", "IN",
            "INDEX", "INNER", "INSERT", "INT", "INTEGER", "INTO", "IS", "JOIN", "KEY", "KEYS", "LEFT", "LIKE", "LIMIT", "LOCK",
            "NOT", "NULL", "ON", "OR", "ORDER", "OUTER", "PRIMARY", "REFERENCES", "RENAME", "REPLACE", "RIGHT", "SELECT", "SET",
            "SHOW", "TABLE", "THEN", "TO", "TRUE", "UNION", "UNIQUE", "UPDATE", "USE", "USING", "VALUES", "VARCHAR", "WHEN",
            "WHERE", "WITH" };
        public static bool IsMySqlReservedWords(string s) { return mySqlReservedWords.Contains((s ?? "").Trim()); }

        /// <summary>A host name with an optional :port, e.g. "server.example:8440".</summary>
        public static bool IsUrlValid(string url, ref string error)
        {
            string[] parts = (url ?? "").Trim().Split(':');
            if (parts.Length > 2 || Uri.CheckHostName(parts[0]) == UriHostNameType.Unknown) { error = "Expected a host name with an optional port."; return false; }
            return parts.Length == 1 || IsPortValid(parts[1], ref error);
        }
        public static bool IsPortValid(string port, ref string error)
        {
            int p;
            if (int.TryParse(port, out p) && p > 0 && p < 65536) return true;
            error = "A port is a number from 1 to 65535.";
            return false;
        }

        public static string ReadRegistryKeyHKCU(string key, string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key))
                return k == null ? null : k.GetValue(name) as string;
        }

        public static m6pb_cs.ProjectInfo createEmptyProjectInfo()
        {
            return m6pb_cs.ProjectInfo.CreateBuilder().SetProjectId(m6pb_cs.Guid.Convert(Guid.Empty)).SetProjectName("").Build();
        }
    }
}

namespace m6debug_cs
{
    public class Pair<T1, T2>
    {
        public T1 First;
        public T2 Second;
        public Pair(T1 first, T2 second) { First = first; Second = second; }
    }
}
