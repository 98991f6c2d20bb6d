using log4net;
using System.Windows.Forms;
using M6Geometry.ObjectProperties;

namespace ExcelVEOEngine {
    /// <summary>
    /// Field mapping names used to find spatial hierarchy fields on records; the first two already
    /// carry their own meaning in the trailing comments.
    /// </summary>
    public class SpatialHierarchyHelper {
        public const string Field_Hierarchy = "FMD_SPATIAL_HIERARCHY"; // the field mapping name for spatial hierarchy
        public const string Field_NodeId = "FMD_SPATIAL_NODE_LOCATION"; // the field mapping name for what node the query should be based on
        public const string Field_Building = "FMD_BUILDING";
        public const string Field_Level = "FMD_LEVEL";
        public const string Field_Room = "FMD_ROOM";
        public const string Field_Campus = "FMD_CAMPUS";
    }
}
