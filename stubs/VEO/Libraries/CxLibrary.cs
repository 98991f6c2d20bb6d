// Stand-in for the maker's CxLibrary: the commissioning configuration (phase and workspace names,
// checkpoint phases), the item status names and colours, and the pivot helper's data-source
// interface that CxManager implements. Names are this stand-in's own.
using System.Collections.Generic;
using System.Drawing;
using ExcelVEOAddIn;

namespace CxLibrary
{
    public static class IntelCxConfig
    {
        /// <summary>The Cx phases in their order; callers index it by position.</summary>
        public static readonly List<string> PhaseNameList = new List<string> {
            "Admin", "RFI", "Mock-up", "Ready to Ship", "Shipped", "Arrived", "Installed", "Acceptance",
            "Start-up", "Functional Test", "Received", "Set in Place", "Furniture", "CA 2", "Liquidation" };
        public static readonly List<string> WorkspaceNameList = new List<string> { "MEP", "Laterals", "Clean Arch", "Non Clean Arch", "PSSS" };
        public static readonly List<string> MajorCheckpointPhases = new List<string> { "Installed", "Acceptance", "Liquidation" };
        public static readonly List<string> MinorCheckpointPhases = new List<string> { "Shipped", "Arrived", "Functional Test" };
    }

    public static class IntelCxItemStatusHelper
    {
        public static readonly string STATUS_NotStarted = "Not Started";
        public static readonly string STATUS_InProgress = "In Progress";
        public static readonly string STATUS_Complete = "Complete";

        public static Color GetColorForStatus(string status)
        {
            if (STATUS_Complete.Equals(status)) return Color.Green;
            if (STATUS_InProgress.Equals(status)) return Color.DarkOrange;
            return Color.Black;
        }
    }
}

namespace CxLibrary.Reports
{
    public class IntelPivotTableHelper
    {
        /// <summary>What the pivot helper reads about Cx items.</summary>
        public interface DataSource
        {
            string[] GetPredecessorsForCxItem(string cxItemId);
            string[] GetSuccessorsForCxItem(string cxItemId);
            List<TrackedIssueRecord> GetIssuesForCxItemId(string cxItemId);
            List<IntelChecklistRecord> GetChecklistsForCxItemId(string cxItemId);
        }
    }
}

// Namespaces the add-in only imports.
namespace CxLibrary.Pivot.Intel { public static class ImportedNamespace { } }
namespace CxLibrary.Comparison { public static class ImportedNamespace { } }
namespace SharedLib_CS { public static class ImportedNamespace { } }
namespace messenger_cs { public static class ImportedNamespace { } }
namespace Shared.UI { public static class ImportedNamespace { } }
namespace SharedUI { public static class ImportedNamespace { } }
