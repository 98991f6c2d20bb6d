/*
 * Builds a fixed set of Cx workflow rules as three record tables: states, steps between states,
 * and validators attached to states. Each table is submitted as an UPDATE diff and also written
 * into an Excel worksheet table. CreateWorkflowRules creates one row builder and one record list
 * per table, passes all six to createWorkflows, and only builds the diffs after they are filled.
 * createWorkflows runs the catch-all rules, then the checkpoint validators, then the
 * per-discipline rules, each appending to the same builders and lists through shared creation
 * helpers. Steps and validators link to states by the state record's InstanceId, so each state
 * they name is created first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using System.Reflection;
using ExcelVEOAddIn.Cx;

using log4net;
using log4net.Config;

namespace ExcelVEOAddIn.Cx
{
    class IntelCxWorkflowHelper
    {
        /// <summary>
        /// Logger keyed to the declaring type, found by reflection so no class name literal is
        /// needed; it is used once, to log the entry method's name.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Positions in roleSuffixList, so this enum's order must match that list's order exactly:
        /// the map below casts each value to an int index into it. E.g. (int)RoleIndex.EHS_GROUP is
        /// 6, which selects the seventh suffix, "EHS Group".
        /// </summary>
        enum RoleIndex { DB_AE, DB_SUPER, DB_QC, INTEL_QA, INTEL_CSO, INTEL_PE, EHS_GROUP, INTEL_MICRO, INTEL_PM, VENDOR };
        /// <summary>
        /// Each name drives one pass of the discipline rules, which builds the noun field "CxItem_"
        /// + name, so "I&amp;C" yields "CxItem_I&amp;C". There are 18 names, so that pass runs 18
        /// times.
        /// </summary>
        static List<string> disciplineNameList = new List<string>() { "PMECH", "MECH", "FP", "I&C", "WWS", "IT", "LSS", "SEC", "PSSS.BG", "PSSS.BCD", "PSSS.PCD", "PSSS.SG", "ARCHCLR", "ARCH", "ELEC", "CIV", "ST", "PROG" };
        /// <summary>
        /// The discipline pass joins a discipline, a space and one of these suffixes into a step's
        /// role string, e.g. "MECH" and "DB QC" give "MECH DB QC". This field must stay declared
        /// above roleToPhaseNameMap, because static field initializers run in text order and the
        /// map reads this list while it is built.
        /// </summary>
        static List<string> roleSuffixList = new List<string>() { "DB AE", "DB Super", "DB QC", "Intel QA", "Intel CSO", "Intel PE", "EHS Group", "Intel Micro", "Intel PM", "Vendor" };
        /// <summary>
        /// Maps a role suffix to the phases that role may move, picked by index into
        /// CxLibrary.IntelCxConfig.PhaseNameList. The highest index used is 14, so that list needs
        /// at least 15 entries or the type initializer throws. Nine of the ten suffixes have an
        /// entry; the sixth suffix (enum position 5) has none, so later ContainsKey checks skip it
        /// and no steps are made for it. Keys must stay distinct or the collection initializer
        /// throws.
        /// </summary>
        static Dictionary<string, List<string>> roleToPhaseNameMap = new Dictionary<string, List<string>>()
        {
            { roleSuffixList[(int)RoleIndex.DB_AE], new List<string>() { CxLibrary.IntelCxConfig.PhaseNameList[1] } },
            { roleSuffixList[(int)RoleIndex.DB_SUPER], new List<string>() { CxLibrary.IntelCxConfig.PhaseNameList[0], CxLibrary.IntelCxConfig.PhaseNameList[4], CxLibrary.IntelCxConfig.PhaseNameList[5] } },
            { roleSuffixList[(int)RoleIndex.DB_QC], new List<string>() { CxLibrary.IntelCxConfig.PhaseNameList[2] } },
            { roleSuffixList[(int)RoleIndex.INTEL_QA], new List<string>() { CxLibrary.IntelCxConfig.PhaseNameList[2] } },
            { roleSuffixList[(int)RoleIndex.INTEL_CSO], new List<string>() {
                CxLibrary.IntelCxConfig.PhaseNameList[13],
                CxLibrary.IntelCxConfig.PhaseNameList[6],
                CxLibrary.IntelCxConfig.PhaseNameList[12],
                CxLibrary.IntelCxConfig.PhaseNameList[14],
                CxLibrary.IntelCxConfig.PhaseNameList[8],
                CxLibrary.IntelCxConfig.PhaseNameList[11]
            } },
            { roleSuffixList[(int)RoleIndex.EHS_GROUP], new List<string>() { CxLibrary.IntelCxConfig.PhaseNameList[3], CxLibrary.IntelCxConfig.PhaseNameList[8] } },
            { roleSuffixList[(int)RoleIndex.INTEL_MICRO], new List<string>() { CxLibrary.IntelCxConfig.PhaseNameList[13] } },
            { roleSuffixList[(int)RoleIndex.INTEL_PM], new List<string>() { CxLibrary.IntelCxConfig.PhaseNameList[7], CxLibrary.IntelCxConfig.PhaseNameList[10] } },
            { roleSuffixList[(int)RoleIndex.VENDOR], new List<string>() { CxLibrary.IntelCxConfig.PhaseNameList[12] } }
        };

        // Intel Cx Rules
        internal static void CreateWorkflowRules()
        {
            // Logs only the name of this method, obtained by reflection at run time.
            logger.Info(System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Row builder for the state table, marked as an UPDATE diff against the state table's
            // metadata id; the list beside it collects the same records as objects for the
            // worksheet table.
            var wsBuilder_States = m6pb_cs.ProjectDiff_RecordTable.CreateBuilder();
            wsBuilder_States.DiffType = m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType.UPDATE;
            wsBuilder_States.TableId = m6pb_cs.Guid.Convert(WorkflowStateRecord.RecordMetadataId);
            wsBuilder_States.TableDefinition = WorkflowStateRecord.RecordMetadata;
            List<M6Geometry.ObjectProperties.Record> recordList_States = new List<M6Geometry.ObjectProperties.Record>();

            // Step table gets the same setup as the state table, keyed to the step record
            // metadata.
            var wsBuilder_Steps = m6pb_cs.ProjectDiff_RecordTable.CreateBuilder();
            wsBuilder_Steps.DiffType = m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType.UPDATE;
            wsBuilder_Steps.TableId = m6pb_cs.Guid.Convert(WorkflowStepRecord.RecordMetadataId);
            wsBuilder_Steps.TableDefinition = WorkflowStepRecord.RecordMetadata;
            List<M6Geometry.ObjectProperties.Record> recordList_Steps = new List<M6Geometry.ObjectProperties.Record>();

            // Validator table gets the same setup, keyed to the validator record metadata.
            var wsBuilder_Validators = m6pb_cs.ProjectDiff_RecordTable.CreateBuilder();
            wsBuilder_Validators.DiffType = m6pb_cs.ProjectDiff_RecordTable.Types.RecordTableDiffType.UPDATE;
            wsBuilder_Validators.TableId = m6pb_cs.Guid.Convert(WorkflowStateValidatorRecord.RecordMetadataId);
            wsBuilder_Validators.TableDefinition = WorkflowStateValidatorRecord.RecordMetadata;
            List<M6Geometry.ObjectProperties.Record> recordList_Validators = new List<M6Geometry.ObjectProperties.Record>();

            // Fills all three builders and lists together; the Build calls below come after this
            // returns, so each diff carries the rows added here.
            createWorkflows(wsBuilder_States, recordList_States, wsBuilder_Steps, recordList_Steps, wsBuilder_Validators, recordList_Validators);

            // Add update to diff list
            var diffBuilder = m6pb_cs.ProjectDiff.CreateBuilder();
            // Each of the three diffs gets its own new Guid, so no two share an id.
            diffBuilder.ProjectDiffId = m6pb_cs.Guid.Convert(System.Guid.NewGuid()); // generate unique diffId id
            diffBuilder.ProjectDiffRecordTable = wsBuilder_States.Build();
            // The count is read after createWorkflows, so it covers all state rows: 4 catch-all
            // states, one Complete state per validated phase, and the per-discipline states.
            diffBuilder.SummaryText = "Created workflow states with " + recordList_States.Count + " items";
            // All three diffs use this same callback value.
            diffBuilder.VeoCommandCallback = m6pb_cs.ProjectDiff.Types.VeoCommandCallback.CX_ADDITEMMENU;
            // The states diff is queued before its worksheet table is written; steps and
            // validators follow the same order.
            Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(diffBuilder.Build());

            // One flag, passed to all three table calls below.
            bool buildVEO = true;
            // The worksheet table is built from the object list, not from the built diff. Only the
            // states sheet is activated, so it is the one left showing; the steps and validators
            // sheets are written without activation.
            VEOTable veoTable_States = Globals.ThisAddIn.CreateOrUpdateVEOTableOptimized(WorkflowStateRecord.RecordMetadata, recordList_States, buildVEO);
            veoTable_States.Worksheet.Activate();

            // Add update to diff list
            var diffBuilder_Steps = m6pb_cs.ProjectDiff.CreateBuilder();
            diffBuilder_Steps.ProjectDiffId = m6pb_cs.Guid.Convert(System.Guid.NewGuid()); // generate unique diffId id
            diffBuilder_Steps.ProjectDiffRecordTable = wsBuilder_Steps.Build();
            // Count of step rows, e.g. 3 catch-all steps plus the per-discipline steps.
            diffBuilder_Steps.SummaryText = "Created workflow steps with " + recordList_Steps.Count + " items";
            diffBuilder_Steps.VeoCommandCallback = m6pb_cs.ProjectDiff.Types.VeoCommandCallback.CX_ADDITEMMENU;
            Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(diffBuilder_Steps.Build());
            // Steps table is written after its diff is queued, following the same pattern as the
            // states.
            VEOTable veoTable_Steps = Globals.ThisAddIn.CreateOrUpdateVEOTableOptimized(WorkflowStepRecord.RecordMetadata, recordList_Steps, buildVEO);

            // Add update to diff list
            var diffBuilder_Validators = m6pb_cs.ProjectDiff.CreateBuilder();
            diffBuilder_Validators.ProjectDiffId = m6pb_cs.Guid.Convert(System.Guid.NewGuid()); // generate unique diffId id
            diffBuilder_Validators.ProjectDiffRecordTable = wsBuilder_Validators.Build();
            // Count of validator rows, which depends on how many phases fall in the major, minor
            // and remaining groups.
            diffBuilder_Validators.SummaryText = "Created workflow validators with " + recordList_Validators.Count + " items";
            diffBuilder_Validators.VeoCommandCallback = m6pb_cs.ProjectDiff.Types.VeoCommandCallback.CX_ADDITEMMENU;
            Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(diffBuilder_Validators.Build());
            // Validators are written last, matching the order in which the three diffs were
            // submitted.
            VEOTable veoTable_Validators = Globals.ThisAddIn.CreateOrUpdateVEOTableOptimized(WorkflowStateValidatorRecord.RecordMetadata, recordList_Validators, buildVEO);
        }

        static private void createWorkflows(m6pb_cs.ProjectDiff_RecordTable.Builder b_States, List<M6Geometry.ObjectProperties.Record> recordList_States, m6pb_cs.ProjectDiff_RecordTable.Builder b_Steps, List<M6Geometry.ObjectProperties.Record> recordList_Steps, 
            m6pb_cs.ProjectDiff_RecordTable.Builder b_Validators, List<M6Geometry.ObjectProperties.Record> recordList_Validators)
        {
            // These category and context builders are shared by every catch-all and discipline
            // record this call creates; the validator helpers make their own, with a different
            // context.
            var fb_Category = m6pb_cs.Field.CreateBuilder();
            fb_Category.ValueString = "Cx";

            var fb_Context = m6pb_cs.Field.CreateBuilder();
            fb_Context.ValueString = "UpdatePhaseStatus";

            // Call order sets row order in each table: catch-all rows first, then validator states
            // and validators, then discipline rows, all appended to the same builders and lists.
            createDefaultCatchallRules(b_States, recordList_States, b_Steps, recordList_Steps, fb_Category, fb_Context);

            // Adds only to the state and validator tables; it takes no step builder.
            createMajorMinorCheckpointValidatorRules(b_States, recordList_States, b_Validators, recordList_Validators);

            createDisciplineSpecificRules(b_States, recordList_States, b_Steps, recordList_Steps, fb_Category, fb_Context);
        }

        /// <summary>
        /// For each discipline, creates three states (not started, in progress, complete) for every
        /// phase any role maps to. Then, for each role and mapped phase, it adds three forward
        /// steps between those states. States are shared by all roles within a discipline, so two
        /// roles mapped to the same phase get steps over the same state records. Worked count, if
        /// the picked phase names are distinct: the union covers 14 phases, giving 42 states, and
        /// 18 role-phase pairs give 54 steps per discipline; across 18 disciplines that is 756
        /// states and 972 steps.
        /// </summary>
        private static void createDisciplineSpecificRules(m6pb_cs.ProjectDiff_RecordTable.Builder b_States, List<M6Geometry.ObjectProperties.Record> recordList_States, 
            m6pb_cs.ProjectDiff_RecordTable.Builder b_Steps, List<M6Geometry.ObjectProperties.Record> recordList_Steps, m6pb_cs.Field.Builder fbCategory, m6pb_cs.Field.Builder fbContext)
        {
            // Specific disciplines a,b, ... and DB AE, DB Super, ... roles
            foreach (string discipline in disciplineNameList)
            {
                // (discipline, role, phase name mappings)
                var fb_Noun = m6pb_cs.Field.CreateBuilder();
                // The noun is per discipline, so each discipline gets its own state records,
                // separate from every other discipline's.
                fb_Noun.ValueString = "CxItem_" + discipline;

                // Create the set of phases that will be relevant to all roles for this discipline
                // (parasitically creates phases that we will require sufficient for the exact set of phase transitions we want to support in practice below
                List<string> relevantPhases = new List<string>();
                // Walks roleSuffixList rather than the map, so phases appear in role order; roles
                // without a map entry add nothing.
                foreach (string role in roleSuffixList)
                {
                    if (roleToPhaseNameMap.ContainsKey(role))
                    {
                        // This indexer read is guarded by the ContainsKey check above, so it
                        // cannot throw KeyNotFoundException.
                        var roleMappedPhases = roleToPhaseNameMap[role];
                        foreach (string phase in roleMappedPhases)
                        {
                            // Linear Contains keeps first-seen order and drops repeats. E.g.
                            // PhaseNameList[2] is mapped under both RoleIndex.DB_QC and enum
                            // position 3 but is listed once, so it gets one set of states.
                            if (!relevantPhases.Contains(phase)) // no dupes
                                relevantPhases.Add(phase);
                        }
                    }
                }

                // Create the state tuples for the relevant phases
                //   if (phase, threeStatesForPhase) not in map 
                //      ... create (phase, threeStatesForPhase) object tuple in map
                // where threeStatesForPhase is a tuple (notStartedState_forPhase, inProgressState_forPhase, completeState_forPhase)
                var phaseToStateTupleMap = new Dictionary<string, List<WorkflowStateRecord>>();
                // Every phase yields exactly three state records, so each map value holds indices
                // 0, 1 and 2, which the step loop reads.
                foreach (string phaseName in relevantPhases)
                {
                    // Ordinal restarts at 0 per phase, so within a phase the states are numbered
                    // 0, 1, 2 in not-started, in-progress, complete order.
                    int ord = 0;
                    // create states
                    var notStartedState_forPhase = createWorkflowStateRecord(fbCategory, fbContext, fb_Noun, phaseName, CxLibrary.IntelCxItemStatusHelper.STATUS_NotStarted, "", b_States, ord++);
                    recordList_States.Add(notStartedState_forPhase);

                    var inProgressState_forPhase = createWorkflowStateRecord(fbCategory, fbContext, fb_Noun, phaseName, CxLibrary.IntelCxItemStatusHelper.STATUS_InProgress, "", b_States, ord++);
                    recordList_States.Add(inProgressState_forPhase);

                    var completeState_forPhase = createWorkflowStateRecord(fbCategory, fbContext, fb_Noun, phaseName, CxLibrary.IntelCxItemStatusHelper.STATUS_Complete, "", b_States, ord++);
                    recordList_States.Add(completeState_forPhase);

                    // Position matters: 0 is not started, 1 in progress and 2 complete, and the
                    // step loop relies on these positions.
                    List<WorkflowStateRecord> stateTupleForPhase = new List<WorkflowStateRecord>() { notStartedState_forPhase, inProgressState_forPhase, completeState_forPhase};
                    // Indexer assignment, not Add, so a repeated phase would overwrite rather than
                    // throw; relevantPhases holds no repeats in any case.
                    phaseToStateTupleMap[phaseName] = stateTupleForPhase;
                }

                // Now we can just iterate over (discipline, role, phase name) mappings and create steps between phase NonStarted -> Inprogress, NonStarted->Complete, and InProgress->Complete
                foreach (string role in roleSuffixList)
                {
                    // Same guard and role order as the first pass, so every phase looked up here
                    // was placed in phaseToStateTupleMap above.
                    if (roleToPhaseNameMap.ContainsKey(role))
                    {
                        var roleMappedPhases = roleToPhaseNameMap[role];
                        foreach (string phase in roleMappedPhases)
                        {
                            // E.g. discipline "ELEC" with role "DB Super" gives "ELEC DB Super".
                            // The map lookup on the next line cannot miss, because every phase of
                            // this role was added to relevantPhases and so to the map.
                            string UIRoleName = discipline + " " + role;
                            // lookup states for discipline, phase tuple (Not Started, In Progress, Complete)
                            var setOfStatesForDiscplAndPhase = phaseToStateTupleMap[phase];

                            // Only forward moves are created; no step leads from complete or in
                            // progress back to an earlier status. All three steps pass ordinal 0.
                            var stepRecord_NotStartedToInProgress = createWorkflowStepRecord(fbCategory, fbContext, 
                                setOfStatesForDiscplAndPhase[0], UIRoleName, setOfStatesForDiscplAndPhase[1], 
                                phase + " Not Started -> In Progress", b_Steps, 0);
                            recordList_Steps.Add(stepRecord_NotStartedToInProgress);

                            // Lets a role go straight from not started to complete without passing
                            // through in progress.
                            var stepRecord_NotStartedToComplete = createWorkflowStepRecord(fbCategory, fbContext, setOfStatesForDiscplAndPhase[0], UIRoleName, setOfStatesForDiscplAndPhase[2], 
                                phase + " Not Started -> Complete", b_Steps, 0);
                            recordList_Steps.Add(stepRecord_NotStartedToComplete);

                            // The third step completes the set for this role and phase, so each
                            // role-phase pair adds exactly 3 rows.
                            var stepRecord_InProgressToComplete = createWorkflowStepRecord(fbCategory, fbContext, setOfStatesForDiscplAndPhase[1], UIRoleName, setOfStatesForDiscplAndPhase[2], 
                                phase + " In Progress -> Complete", b_Steps, 0);
                            recordList_Steps.Add(stepRecord_InProgressToComplete);
                        }
                    }
                }
            }
        }

        // Define the default across-the-board ruleset
        private static void createDefaultCatchallRules(m6pb_cs.ProjectDiff_RecordTable.Builder b_States, List<M6Geometry.ObjectProperties.Record> recordList_States, m6pb_cs.ProjectDiff_RecordTable.Builder b_Steps, List<M6Geometry.ObjectProperties.Record> recordList_Steps, m6pb_cs.Field.Builder fbCategory, m6pb_cs.Field.Builder fbContext)
        {
            // create a Default Catchall Rule for all disciplines                     
            int ordinal = 0;

            // Catch ALl State
            var fbNoun_CatchAll = m6pb_cs.Field.CreateBuilder();
            // Wildcard noun, so these four states are not tied to any discipline's "CxItem_" noun.
            fbNoun_CatchAll.ValueString = "*"; // start in * state
            // The catch-all state uses "*" for both major and minor mode and is the source of
            // every catch-all step. It takes ordinal 0, and the ordinal then restarts, so the
            // not-started state below also gets 0.
            var catchAllState = createWorkflowStateRecord(fbCategory, fbContext, fbNoun_CatchAll, "*", "*", "catch-all", b_States, ordinal++);
            recordList_States.Add(catchAllState);

            // 3 states
            ordinal = 0;
            // Major mode "*" rather than a phase name, so these three status states are not bound
            // to one phase.
            WorkflowStateRecord notStartedState = createWorkflowStateRecord(fbCategory, fbContext, fbNoun_CatchAll, "*", CxLibrary.IntelCxItemStatusHelper.STATUS_NotStarted, "", b_States, ordinal++);
            recordList_States.Add(notStartedState);

            WorkflowStateRecord inProgressState = createWorkflowStateRecord(fbCategory, fbContext, fbNoun_CatchAll, "*", CxLibrary.IntelCxItemStatusHelper.STATUS_InProgress, "", b_States, ordinal++);
            recordList_States.Add(inProgressState);

            WorkflowStateRecord completeState = createWorkflowStateRecord(fbCategory, fbContext, fbNoun_CatchAll, "*", CxLibrary.IntelCxItemStatusHelper.STATUS_Complete, "", b_States, ordinal++);
            recordList_States.Add(completeState);

            // 3 "Transitions"
            ordinal = 0;
            // State transitions
            WorkflowStepRecord stepRecord_NotStarted = createWorkflowStepRecord(fbCategory, fbContext, catchAllState, "*", notStartedState, "catch-all -> Not Started", b_Steps, ordinal++);
            // Steps go only from the catch-all state to each status, with ordinals 0, 1, 2; no
            // step links the status states to each other.
            recordList_Steps.Add(stepRecord_NotStarted);

            WorkflowStepRecord stepRecord_InProgress = createWorkflowStepRecord(fbCategory, fbContext, catchAllState, "*", inProgressState, "catch-all -> In Progress", b_Steps, ordinal++);
            recordList_Steps.Add(stepRecord_InProgress);

            WorkflowStepRecord stepRecord_Complete = createWorkflowStepRecord(fbCategory, fbContext, catchAllState, "*", completeState, "catch-all -> Complete", b_Steps, ordinal++);
            recordList_Steps.Add(stepRecord_Complete);
        }

        /// <summary>
        /// Gives phases a Complete state carrying validators: four for major checkpoints, three for
        /// minor, and one for the rest. A phase in both the major and minor lists gets both sets,
        /// each on its own new Complete state. A phase in either list is skipped by the remainder
        /// loop.
        /// </summary>
        private static void createMajorMinorCheckpointValidatorRules(m6pb_cs.ProjectDiff_RecordTable.Builder b_States, List<M6Geometry.ObjectProperties.Record> recordList_States, 
            m6pb_cs.ProjectDiff_RecordTable.Builder b_Validators, List<M6Geometry.ObjectProperties.Record> recordList_Validators)
        {
            // Major phases
            foreach (string phase in CxLibrary.IntelCxConfig.MajorCheckpointPhases)
            {
                createMajorCheckpointValidatorsForPhase(phase, b_States, recordList_States, b_Validators, recordList_Validators);
            }

            // Minor phases
            foreach (string phase in CxLibrary.IntelCxConfig.MinorCheckpointPhases)
            {
                createMinorCheckpointValidatorsForPhase(phase, b_States, recordList_States, b_Validators, recordList_Validators);
            }

            // Remainder of the phases (not Major or Minor checkpoints)
            foreach (string phase in CxLibrary.IntelCxConfig.PhaseNameList)
            {
                // Checks both lists, so a phase in neither gets one Complete state with only the
                // checklist validator.
                if (!CxLibrary.IntelCxConfig.MajorCheckpointPhases.Contains(phase) && !CxLibrary.IntelCxConfig.MinorCheckpointPhases.Contains(phase))
                {
                    createValidatorsForNonMajorMinorPhase(phase, b_States, recordList_States, b_Validators, recordList_Validators);
                }
            }
        }

        /// <summary>
        /// Creates one Complete state for the phase under the wildcard noun and the validator
        /// context, then four named validators that point at that state by InstanceId.
        /// </summary>
        private static void createMajorCheckpointValidatorsForPhase(string phaseName, m6pb_cs.ProjectDiff_RecordTable.Builder b_States, List<M6Geometry.ObjectProperties.Record> recordList_States, m6pb_cs.ProjectDiff_RecordTable.Builder b_Validators, List<M6Geometry.ObjectProperties.Record> recordList_Validators)
        {
            // Own category and context builders, separate from the ones createWorkflows passes
            // around; the context "UpdatePhaseStatus_Validator" keeps these states distinct from
            // discipline states of the same phase and status.
            var fbCategory = m6pb_cs.Field.CreateBuilder();
            fbCategory.ValueString = "Cx";

            var fbContext = m6pb_cs.Field.CreateBuilder();
            fbContext.ValueString = "UpdatePhaseStatus_Validator";

            var fbNoun = m6pb_cs.Field.CreateBuilder();
            fbNoun.ValueString = "*";

            // Ordinal is a literal 0, and only the Complete status gets a state here, in line with
            // the description text about moving the phase to Complete.
            var completeState = createWorkflowStateRecord(fbCategory, fbContext, fbNoun, phaseName, CxLibrary.IntelCxItemStatusHelper.STATUS_Complete, "validators to move " + phaseName + " to Complete", b_States, 0);
            recordList_States.Add(completeState);

            // valOrd counts up per validator and is passed to each creation call.
            int valOrd = 0;
            var majorCheckpointValidator_AllPredecessorPhasesComplete = createWorkflowStateValidatorRecord(fbCategory, fbContext, completeState, "AllPredecessorPhasesComplete", "Validate all " + phaseName + " predecessor phases complete", b_Validators, valOrd++);
            recordList_Validators.Add(majorCheckpointValidator_AllPredecessorPhasesComplete);

            var majorCheckpointValidator_AllChecklistsClosed = createWorkflowStateValidatorRecord(fbCategory, fbContext, completeState, "AllChecklistsClosed", "Validate all " + phaseName + " checklists closed", b_Validators, valOrd++);
            recordList_Validators.Add(majorCheckpointValidator_AllChecklistsClosed);

            var majorCheckpointValidator_AllIssuesClosed = createWorkflowStateValidatorRecord(fbCategory, fbContext, completeState, "AllIssuesClosed", "Validate all " + phaseName + " issues closed", b_Validators, valOrd++);
            recordList_Validators.Add(majorCheckpointValidator_AllIssuesClosed);

            // Unlike the other three validators, this description names the fixed phase
            // PhaseNameList[5] rather than phaseName, and only major checkpoints get this
            // validator.
            var majorCheckpointValidator_AllPredecessorCxItemsCCC = createWorkflowStateValidatorRecord(fbCategory, fbContext, completeState, "AllPredecessorCxItemsCCC", "Validate all predecessor Cx items have completed " + CxLibrary.IntelCxConfig.PhaseNameList[5], b_Validators, valOrd++);
            recordList_Validators.Add(majorCheckpointValidator_AllPredecessorCxItemsCCC);
        }

        /// <summary>
        /// Same as the major case minus the AllPredecessorCxItemsCCC validator, so each minor phase
        /// gets one state and three validators.
        /// </summary>
        private static void createMinorCheckpointValidatorsForPhase(string phaseName, m6pb_cs.ProjectDiff_RecordTable.Builder b_States, List<M6Geometry.ObjectProperties.Record> recordList_States, m6pb_cs.ProjectDiff_RecordTable.Builder b_Validators, List<M6Geometry.ObjectProperties.Record> recordList_Validators)
        {
            var fbCategory = m6pb_cs.Field.CreateBuilder();
            fbCategory.ValueString = "Cx";

            var fbContext = m6pb_cs.Field.CreateBuilder();
            fbContext.ValueString = "UpdatePhaseStatus_Validator";

            var fbNoun = m6pb_cs.Field.CreateBuilder();
            fbNoun.ValueString = "*";

            // A new Complete state is made for each call, so a phase that is also a major
            // checkpoint ends up with two such states.
            var completeState = createWorkflowStateRecord(fbCategory, fbContext, fbNoun, phaseName, CxLibrary.IntelCxItemStatusHelper.STATUS_Complete, "validators to move " + phaseName + " to Complete", b_States, 0);
            recordList_States.Add(completeState);

            int valOrd = 0;
            var minorCheckpointValidatorState_AllPredecessorPhasesComplete = createWorkflowStateValidatorRecord(fbCategory, fbContext, completeState, "AllPredecessorPhasesComplete", "Validate all " + phaseName + " predecessor phases complete", b_Validators, valOrd++);
            recordList_Validators.Add(minorCheckpointValidatorState_AllPredecessorPhasesComplete);

            var minorCheckpointValidatorState_AllChecklistsClosed = createWorkflowStateValidatorRecord(fbCategory, fbContext, completeState, "AllChecklistsClosed", "Validate all " + phaseName + " checklists closed", b_Validators, valOrd++);
            recordList_Validators.Add(minorCheckpointValidatorState_AllChecklistsClosed);

            var minorCheckpointValidatorState_AllIssuesClosed = createWorkflowStateValidatorRecord(fbCategory, fbContext, completeState, "AllIssuesClosed", "Validate all " + phaseName + " issues closed", b_Validators, valOrd++);
            recordList_Validators.Add(minorCheckpointValidatorState_AllIssuesClosed);
        }

        /// <summary>
        /// Smallest set: one Complete state and only the AllChecklistsClosed validator.
        /// </summary>
        private static void createValidatorsForNonMajorMinorPhase(string phaseName, m6pb_cs.ProjectDiff_RecordTable.Builder b_States, List<M6Geometry.ObjectProperties.Record> recordList_States, m6pb_cs.ProjectDiff_RecordTable.Builder b_Validators, List<M6Geometry.ObjectProperties.Record> recordList_Validators)
        {
            var fbCategory = m6pb_cs.Field.CreateBuilder();
            fbCategory.ValueString = "Cx";

            var fbContext = m6pb_cs.Field.CreateBuilder();
            fbContext.ValueString = "UpdatePhaseStatus_Validator";

            var fbNoun = m6pb_cs.Field.CreateBuilder();
            fbNoun.ValueString = "*";

            var completeState = createWorkflowStateRecord(fbCategory, fbContext, fbNoun, phaseName, CxLibrary.IntelCxItemStatusHelper.STATUS_Complete, "validators to move " + phaseName + " to Complete", b_States, 0);
            recordList_States.Add(completeState);

            int valOrd = 0;
            var validatorState_AllChecklistsClosed = createWorkflowStateValidatorRecord(fbCategory, fbContext, completeState, "AllChecklistsClosed", "Validate all " + phaseName + " checklists closed", b_Validators, valOrd++);
            recordList_Validators.Add(validatorState_AllChecklistsClosed);
        }

        /// <summary>
        /// Builds a state record from the given field builders plus new ones for modes, ordinal and
        /// description. It stamps creation info for the current network user, adds a row converted
        /// from the record to builder b, and returns the record object. The caller must add that
        /// object to its own list; this method only feeds the diff builder, so the worksheet list
        /// depends on that separate Add.
        /// </summary>
        private static WorkflowStateRecord createWorkflowStateRecord(m6pb_cs.Field.Builder fbCategory, m6pb_cs.Field.Builder fbContext, m6pb_cs.Field.Builder fbNoun, string majorMode, string minorMode, string description, m6pb_cs.ProjectDiff_RecordTable.Builder b, int ordinal)
        {
            WorkflowStateRecord record = new WorkflowStateRecord();
            record.SetField(WorkflowStateRecord.FMD_CATEGORY, fbCategory);
            record.SetField(WorkflowStateRecord.FMD_CONTEXT, fbContext);
            record.SetField(WorkflowStateRecord.FMD_NOUN, fbNoun);

            var fbMajorMode = m6pb_cs.Field.CreateBuilder();
            fbMajorMode.ValueString = majorMode;
            record.SetField(WorkflowStateRecord.FMD_MAJOR_MODE, fbMajorMode);

            var fbMinorMode = m6pb_cs.Field.CreateBuilder();
            fbMinorMode.ValueString = minorMode;
            record.SetField(WorkflowStateRecord.FMD_MINOR_MODE, fbMinorMode);

            var fbOrd = m6pb_cs.Field.CreateBuilder();
            fbOrd.ValueInt = ordinal;
            record.SetField(WorkflowStateRecord.FMD_ORDINAL, fbOrd);

            var fbDesc = m6pb_cs.Field.CreateBuilder();
            fbDesc.ValueString = description;
            record.SetField(WorkflowStateRecord.FMD_DESCRIPTION, fbDesc);

            // Creation info is set before ToRecord, so the row added to the diff carries it.
            Globals.ThisAddIn.RecordTableManager.SetCreationInfoForCurrentUser(Globals.ThisAddIn.NetworkManager.User, record);

            var bRecord = m6pb_cs.Record.CreateBuilder();
            record.ToRecord(bRecord);
            b.AddRow(bRecord);

            return record;
        }

        /// <summary>
        /// Links two states by their InstanceId Guids rather than by names, so both state records
        /// must already exist. Role is a plain string such as "*" or "MECH DB AE".
        /// </summary>
        private static WorkflowStepRecord createWorkflowStepRecord(m6pb_cs.Field.Builder fbCategory, m6pb_cs.Field.Builder fbContext, WorkflowStateRecord currentState, string role, WorkflowStateRecord futureState, string description, m6pb_cs.ProjectDiff_RecordTable.Builder b_Steps, int ordinal)
        {
            WorkflowStepRecord record = new WorkflowStepRecord();
            record.SetField(WorkflowStepRecord.FMD_CATEGORY, fbCategory);
            record.SetField(WorkflowStepRecord.FMD_CONTEXT, fbContext);

            var fbCurrentState = m6pb_cs.Field.CreateBuilder();
            fbCurrentState.ValueGuid = m6pb_cs.Guid.Convert(currentState.InstanceId);
            record.SetField(WorkflowStepRecord.FMD_CURRENT_STATE_ID, fbCurrentState);

            var fbRole = m6pb_cs.Field.CreateBuilder();
            fbRole.ValueString = role;
            record.SetField(WorkflowStepRecord.FMD_ROLE, fbRole);

            var fbFutureState = m6pb_cs.Field.CreateBuilder();
            fbFutureState.ValueGuid = m6pb_cs.Guid.Convert(futureState.InstanceId);
            record.SetField(WorkflowStepRecord.FMD_FUTURE_STATE_ID, fbFutureState);

            var fbOrd = m6pb_cs.Field.CreateBuilder();
            fbOrd.ValueInt = ordinal;
            record.SetField(WorkflowStepRecord.FMD_ORDINAL, fbOrd);

            var fbDesc = m6pb_cs.Field.CreateBuilder();
            fbDesc.ValueString = description;
            record.SetField(WorkflowStepRecord.FMD_DESCRIPTION, fbDesc);

            // Same stamping as for states, done before the row is converted.
            Globals.ThisAddIn.RecordTableManager.SetCreationInfoForCurrentUser(Globals.ThisAddIn.NetworkManager.User, record);

            var bRecord = m6pb_cs.Record.CreateBuilder();
            record.ToRecord(bRecord);
            // The row goes to the step table builder; the caller adds the returned object to
            // recordList_Steps.
            b_Steps.AddRow(bRecord);

            return record;
        }

        /// <summary>
        /// Attaches one named validator to a state by that state's InstanceId. Type, category and
        /// context are the same for every validator a helper creates, so only the name and
        /// description tell validators on one state apart.
        /// </summary>
        private static WorkflowStateValidatorRecord createWorkflowStateValidatorRecord(m6pb_cs.Field.Builder fbCategory, m6pb_cs.Field.Builder fbContext, WorkflowStateRecord state, string validatorName, string description, m6pb_cs.ProjectDiff_RecordTable.Builder b_Validators, int ordinal)
        {
            WorkflowStateValidatorRecord record = new WorkflowStateValidatorRecord();
            record.SetField(WorkflowStateValidatorRecord.FMD_CATEGORY, fbCategory);
            record.SetField(WorkflowStateValidatorRecord.FMD_CONTEXT, fbContext);

            var fbState = m6pb_cs.Field.CreateBuilder();
            fbState.ValueGuid = m6pb_cs.Guid.Convert(state.InstanceId);
            record.SetField(WorkflowStateValidatorRecord.FMD_STATE_ID, fbState);

            var fbValType = m6pb_cs.Field.CreateBuilder();
            // Every validator gets this same type string; the name field below is what
            // distinguishes them.
            fbValType.ValueString = "NamedValidator";
            record.SetField(WorkflowStateValidatorRecord.FMD_VALIDATOR_TYPE, fbValType);

            var fbValQualifier = m6pb_cs.Field.CreateBuilder();
            fbValQualifier.ValueString = validatorName;
            record.SetField(WorkflowStateValidatorRecord.FMD_VALIDATOR_NAME, fbValQualifier);

            var fbDesc = m6pb_cs.Field.CreateBuilder();
            fbDesc.ValueString = description;
            record.SetField(WorkflowStateValidatorRecord.FMD_DESCRIPTION, fbDesc);

            // Stamped with the current network user before conversion, like states and steps.
            Globals.ThisAddIn.RecordTableManager.SetCreationInfoForCurrentUser(Globals.ThisAddIn.NetworkManager.User, record);

            var bRecord = m6pb_cs.Record.CreateBuilder();
            record.ToRecord(bRecord);
            // The row goes to the validator table builder; the caller adds the returned object to
            // recordList_Validators.
            b_Validators.AddRow(bRecord);

            return record;
        }
    }
}
