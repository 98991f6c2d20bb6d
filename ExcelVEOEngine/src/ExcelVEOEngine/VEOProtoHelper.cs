/*
 * Static helpers over record metadata and project and query messages. DefaultRmds assembles the
 * default record types from shared static lists, swapping Cx-specific types for ChecklistRecord
 * according to the static IsCxTurnedOn flag, and DefaultRmdsAll adds types that are not shown.
 * RmdsFilter and RmdsChanged compare such lists while ignoring chosen types. The column helpers
 * convert between field descriptors and 1-based column numbers, and DecomposeQueryParticle
 * flattens a nested boolean query into parallel operand and operator lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using m6pb_cs;
using M6Geometry.ObjectProperties;
using ExcelVEOAddIn;
using System.Windows.Forms;
using Guid = m6pb_cs.Guid;

namespace ExcelVEOEngine
{
    public class VEOProtoHelper
    {
        /// <summary>
        /// Read on each DefaultRmds call; each call builds a new list, so a change affects only
        /// later calls.
        /// </summary>
        public static bool IsCxTurnedOn = false;

        /// <summary>
        /// The 26 types included whichever way IsCxTurnedOn is set.
        /// </summary>
        static List<RecordMetadata> _defaultRmds = new List<RecordMetadata>()
        {
            TrackedIssueRecord.RecordMetadata,
            TrackedIssueHistoryRecord.RecordMetadata,
            IssueDescriptionTemplateRecord.RecordMetadata,
            IssueOpenStatusConfigurationRecord.RecordMetadata,
            ChecklistTemplateRecord.RecordMetadata,
            ChecklistQuestionCategoryRecord.RecordMetadata,
            ChecklistQuestionRecord.RecordMetadata,
            ChecklistQuestionResponseRecord.RecordMetadata,
            InspectionRecord.RecordMetadata,
            InspectionDetailRecord.RecordMetadata,
            InspectionType.RecordMetadata,
            AttachmentRecord.RecordMetadata,
            ItemLinkRecord.RecordMetadata,
            CommentRecord.RecordMetadata,
            ProjectSettingRecord.RecordMetadata,
            ProjectRoleRecord.RecordMetadata,
            ProjectPermitRecord.RecordMetadata,
            GenericPickListRecord.RecordMetadata,
            LabelColorConfigurationRecord.RecordMetadata,
            ConnectionRecord.RecordMetadata,
            PulseSensorLinkObjectProperty.RecordMetadata,
            WorkflowStateRecord.RecordMetadata,
            WorkflowStepRecord.RecordMetadata,
            WorkflowStateValidatorRecord.RecordMetadata,            
            DailyInspectionReportRecord.RecordMetadata,
            SpiidComponentRecord.RecordMetadata,
        };

        static List<RecordMetadata> _defaultRmdsCx = new List<RecordMetadata>()
        {
            IntelCxItemRecord.RecordMetadata,
            IntelCxItemPhaseRecord.RecordMetadata,
            IntelCxItemPhaseSetRecord.RecordMetadata,
            IntelCxItemPhaseConfigurationRecord.RecordMetadata,
            IntelUPNRecord.RecordMetadata,
            IntelChecklistRecord.RecordMetadata,
            TaskDependencyRecord.RecordMetadata,
        };

        /// <summary>
        /// Used only with Cx off; with Cx on the seven Cx types replace it.
        /// </summary>
        static List<RecordMetadata> _defaultRmdsNonCx = new List<RecordMetadata>()
        {
            ChecklistRecord.RecordMetadata,
        };

        static List<RecordMetadata> _defaultRmdsNotVisible = new List<RecordMetadata>()
        {
            SavedQuery.RecordMetadata,
        };        

        /// <summary>
        /// Fresh list each call, 33 entries with Cx on and 27 with it off, so callers may change it
        /// without touching the static lists.
        /// </summary>
        public static List<RecordMetadata> DefaultRmds
        {
            get
            {
                List<RecordMetadata> rmdList = new List<RecordMetadata>();
                rmdList.AddRange(_defaultRmds);
                if (IsCxTurnedOn)
                {
                    rmdList.AddRange(_defaultRmdsCx);
                }
                else 
                {
                    rmdList.AddRange(_defaultRmdsNonCx);
                }

                return rmdList;
            }
        }

        public static List<RecordMetadata> DefaultRmdsAll
        {
            get
            {
                List<RecordMetadata> rmdList = new List<RecordMetadata>();
                rmdList.AddRange(DefaultRmds);
                rmdList.AddRange(_defaultRmdsNotVisible);

                return rmdList;
            }
        }

        /// <summary>
        /// Keeps source order and repeats, dropping each entry that RecordMetadatasEqual matches
        /// against any filter entry; an empty filter gives a copy.
        /// </summary>
        public static List<RecordMetadata> RmdsFilter(List<RecordMetadata> sourceList, List<RecordMetadata> filterList)
        {
            List<RecordMetadata> filtered = new List<RecordMetadata>();
            foreach (RecordMetadata rmd in sourceList)
            {
                bool ignore = false;
                foreach (RecordMetadata ignoreRmd in filterList)
                {                    
                    if (M6Geometry.ObjectProperties.Record.RecordMetadatasEqual(rmd, ignoreRmd))
                    {
                        ignore = true;
                        break;                        
                    }
                }
                if (!ignore)
                    filtered.Add(rmd);
            }

            return filtered;
        }

        /// <summary>
        /// Compares the filtered copies as multisets, ignoring order but counting repeats: [A, B]
        /// against [B, A] gives false, while [A, A] against [A, B] gives true once B is not found.
        /// Contains and Remove use the type's default equality, not RecordMetadatasEqual.
        /// </summary>
        public static bool RmdsChanged(List<RecordMetadata> oldL, List<RecordMetadata> newL, List<RecordMetadata> ignoreList)
        {            
            List<RecordMetadata> oldListFiltered = RmdsFilter(oldL, ignoreList);
            List<RecordMetadata> newListFiltered = RmdsFilter(newL, ignoreList);

            if (oldListFiltered.Count != newListFiltered.Count)
                return true;

            foreach (RecordMetadata newRmd in newListFiltered)
            {
                if (oldListFiltered.Contains(newRmd))
                {
                    oldListFiltered.Remove(newRmd);
                    continue;
                }
                return true;
            }

            if (oldListFiltered.Count > 0)
                return true;

            return false;            
        }

        /// <summary>
        /// Matches on field index and returns the 1-based column, e.g. ColumnIndex 0 gives 1; -1
        /// when there is no default layout or the field is absent from it.
        /// </summary>
        public static int GetColumnIndex(RecordMetadata rmd, FieldMetadata fmd)
        {
            RecordUIDescriptor ruid = rmd.DefaultRuid;

            if (ruid != null) 
            {
                for (int i = 0; i < ruid.FieldUiDescriptorCount; ++i)
                {
                    FieldUIDescriptor fuid = ruid.GetFieldUiDescriptor(i);
                    if (fuid.Fmd.Index == fmd.Index)
                    {                        
                        return fuid.ColumnIndex + 1;
                    }
                }    
            }            

            return -1;
        }
        
        /// <summary>
        /// Inverse of GetColumnIndex: column 3 matches ColumnIndex 2. ruid must not be null; null
        /// comes back when no field sits in that column.
        /// </summary>
        public static FieldUIDescriptor GetFuidFromColumnNumber(RecordUIDescriptor ruid, int colNum)
        {
            for (int i = 0; i < ruid.FieldUiDescriptorCount; ++i)
            {
                FieldUIDescriptor fuid = ruid.GetFieldUiDescriptor(i);
                if (fuid.ColumnIndex == colNum - 1)
                {
                    return fuid;
                }
            }

            return null;
        }

        /// <summary>
        /// With table info, the auto-tag fields come first, then the first unique-id field if not
        /// already listed; any later unique-id fields are left out.
        /// </summary>
        public static List<int> GetAutoTagFieldList(RecordMetadata rmd)
        {
            List<int> autoTagFieldList = new List<int>();
            if (rmd.HasRecordTableInfo)
            {
                autoTagFieldList.AddRange(rmd.RecordTableInfo.AutoTagFieldList);
                if (rmd.RecordTableInfo.UniqueIdTagCount > 0)
                {
                    int uniqueIdField = rmd.RecordTableInfo.UniqueIdTagList[0];
                    if (!autoTagFieldList.Contains(uniqueIdField))
                        autoTagFieldList.Add(uniqueIdField);
                }
            }
            else {
                autoTagFieldList.AddRange(rmd.DEPRECATEDAutoTagFieldList);
            }
            return autoTagFieldList;
        }      

        public static ProjectInfo CreateEmptyProjectInfo()
        {
            ProjectInfo.Builder pib = ProjectInfo.CreateBuilder();            
            pib.ProjectName = String.Empty;

            pib.ProjectGroupId = Guid.Convert(System.Guid.Empty);
            pib.ProjectId = Guid.Convert(System.Guid.Empty);
            pib.ProjectGroupVersion = Guid.Convert(System.Guid.Empty);
            pib.LatestVersion = Guid.Convert(System.Guid.Empty);

            return pib.Build();
        }

        /// <summary>
        /// A group id wins only when present and not empty; otherwise a present project id is
        /// returned even if empty. For CreateEmptyProjectInfo's result the answer is Guid.Empty.
        /// </summary>
        public static System.Guid GetProjectIdOrGroupId(ProjectInfo projectInfo)
        {
            if (projectInfo == null)
                return System.Guid.Empty;

            if (projectInfo.HasProjectGroupId)
            {
                System.Guid groupId = Guid.Convert(projectInfo.ProjectGroupId);
                if (!System.Guid.Empty.Equals(groupId))
                    return groupId;
            }
            if (projectInfo.HasProjectId)
                return Guid.Convert(projectInfo.ProjectId);

            return System.Guid.Empty;
        }

        /// <summary>
        /// Keeps queries whose key pair starts with tableName, sorted by the pair's second string;
        /// the GUID is dropped. Outer keys are unique pairs, so Add cannot meet a repeat.
        /// </summary>
        public static SortedDictionary<string, RecordQuery> FilterSavedQuery(string tableName, Dictionary<KeyValuePair<string, string>, KeyValuePair<Guid, RecordQuery>> savedQueryMap)
        {            
            SortedDictionary<string, RecordQuery> sortedSavedQueries = new SortedDictionary<string, RecordQuery>();
            foreach (KeyValuePair<KeyValuePair<string, string>, KeyValuePair<Guid, RecordQuery>> kvp in savedQueryMap)
            {                
                if (kvp.Key.Key == tableName)
                {
                    sortedSavedQueries.Add(kvp.Key.Value, kvp.Value.Value);
                }
            }

            return sortedSavedQueries;
        }

        /// <summary>
        /// ops[i] joins particles[i] and particles[i + 1]. Example: ((A AND B) OR C) gives
        /// particles [A, B, C] and ops [AND, OR]: the root yields C and OR, recursion on (A AND B)
        /// yields B and AND, and leaf A is added first. Only the left side is recursed, so a right
        /// particle with its own operator is appended whole.
        /// </summary>
        internal static void DecomposeQueryParticle(QueryParticle p, ref List<QueryParticle> particles, ref List<QueryParticle.Types.BoolType> ops)
        {
            QueryParticle rp = null;
            QueryParticle.Types.BoolType op = QueryParticle.Types.BoolType.AND;

            // Decompose first query particle
            QueryParticle lp = decomposeParticle(p, ref rp, ref op);

            // Check if right particle is valid and recursively decompose left particle
            if (rp != null)
            {
                DecomposeQueryParticle(lp, ref particles, ref ops);
                particles.Add(rp);
                ops.Add(op);
            }
            else
            {
                particles.Add(lp);
            }
        }

        /// <summary>
        /// A leaf comes back as is with rightParticle and op untouched; the caller passes rp as
        /// null and treats it still being null as the leaf case.
        /// </summary>
        private static QueryParticle decomposeParticle(QueryParticle p, ref QueryParticle rightParticle, ref QueryParticle.Types.BoolType op)
        {
            QueryParticle left_particle = p;

            // We are at the end of the decomposition
            if (!p.HasBooleanOp)
            {
                return left_particle;
            }

            op = p.BooleanOp;
            rightParticle = p.RightParticle;
            return p.LeftParticle;
        }
    }
}
