/*
 * Scans every Cx item record that the CxManager holds and, for each of the item's phase records,
 * builds an edited copy in which the signee and responsible team/person fields are filled in or
 * cleared according to the phase status. Each copy that differs from its original is kept as an
 * original/copy pair in UpdatedCxItemPhaseList, and nothing is written back to the records here.
 * Go runs that scan first and then asks the user whether to create pending changes, make a report
 * only, or cancel. CreateOneTimeOperationsSummarySheet is separate: it writes a changelog supplied
 * by the caller, keyed by Cx item Guid, into a new worksheet.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using M6Geometry.ObjectProperties;
using m6pb_cs;
using DateTime = System.DateTime;
using System.Text;
using CxLibrary;
using Messenger_CSharp;
using Microsoft.Office.Interop.Excel;
using Scaffold_CSharp;

namespace ExcelVEOAddIn.Cx
{
    public class OneTimeOperations
    {
        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Source of the Cx item records and their phase records; it is set once by the constructor
        /// and only read afterwards.
        /// </summary>
        CxManager cxManager;

        /// <summary>
        /// Go maps the dialog's Yes answer to REPORT_AND_FIX, No to REPORT_ONLY and any other
        /// answer to CANCEL.
        /// </summary>
        internal enum OneTimeOperationsResult
        {
            REPORT_ONLY,
            REPORT_AND_FIX,
            ERROR,
            CANCEL,
        };

        /// <summary>
        /// Holds pairs of (original phase, edited copy), and only phases whose copy differs are
        /// added. The list is never cleared, so each Go call appends to the pairs left by earlier
        /// calls.
        /// </summary>
        private List<RecordPair> updatedCxItemPhaseList = new List<RecordPair>();
        /// <summary>
        /// Returns the same list instance rather than a copy, so callers see any later additions.
        /// </summary>
        internal List<RecordPair> UpdatedCxItemPhaseList {  get { return updatedCxItemPhaseList; } }

        internal OneTimeOperations(CxManager cxManager)
        {
            this.cxManager = cxManager;
        }

        /// <summary>
        /// The scan runs before the dialog is shown, so the pair list is already filled even when
        /// the user cancels or chooses report only.
        /// </summary>
        internal OneTimeOperationsResult Go()
        {
            logger.Info("Go()");

            checkCxItemsForUnsignedPhaseCompletions();

            // Closing a YesNoCancel message box returns Cancel, so dismissing the dialog also
            // yields CANCEL.
            DialogResult selection = MessageBox.Show("Click \"Yes\" to create pending changes for OneTimeOperations.\r\n" +
                "Click \"No\" to create a report only.\r\n",
                "Create ProjectDiffs?", MessageBoxButtons.YesNoCancel);

            if (DialogResult.Yes == selection)
                return OneTimeOperationsResult.REPORT_AND_FIX;
            if (DialogResult.No == selection)
                return OneTimeOperationsResult.REPORT_ONLY;
            return OneTimeOperationsResult.CANCEL;
        }

        /// <summary>
        /// Walks items, then phases. Complete phases get any missing signee names and responsible
        /// Guids filled in. Non-complete phases have their signee names cleared. In Progress phases
        /// also get missing responsible Guids filled in. A pair of fields is filled only when both
        /// fields are empty; if only one is empty, an error is logged and the pair is left alone.
        /// </summary>
        private void checkCxItemsForUnsignedPhaseCompletions()
        {
            foreach (IntelCxItemRecord x in cxManager.CxItemRecordList)
            {
                // guarantee values
                m6pb_cs.Record.Builder builder = m6pb_cs.Record.CreateBuilder();
                x.ToRecord(builder);
                M6Geometry.ObjectProperties.Record record = M6Geometry.ObjectProperties.Record.FromRecord(builder.Build()); // refresh state

                // The item id is used only in log messages; a null id is logged as <null> and an
                // empty one as <empty>.
                string cxItemId = x.GetField(IntelCxItemRecord.FMD_CX_ITEM_ID).ValueString;
                if (cxItemId == null)
                    cxItemId = "<null>";
                else if (cxItemId == null || cxItemId.Length == 0)
                    cxItemId = "<empty>";

                List<IntelCxItemPhaseRecord> phases = cxManager.GetPhaseRecordsForCxItemWithoutQuery(x);

                // Continue, not break: an item with no phases is skipped, and later items are
                // still checked.
                if (phases.Count == 0)
                {
                    logger.WarnFormat("{0}\t{1}\tCx Item has empty phase list", x.InstanceId, cxItemId);
                    continue;
                }

                foreach (IntelCxItemPhaseRecord y in phases)
                {
                    // guarantee values
                    m6pb_cs.Record.Builder builder2 = m6pb_cs.Record.CreateBuilder();
                    y.ToRecord(builder2);
                    // The copy is made by serializing y and rebuilding it with FromRecord. All
                    // edits go to copyPhase, so y stays unchanged as the baseline for the
                    // comparison at the end of the loop.
                    IntelCxItemPhaseRecord copyPhase = (M6Geometry.ObjectProperties.Record.FromRecord(builder2.Build()) as IntelCxItemPhaseRecord); // refresh state

                    // These field builders are read from the original y, so the tests below always
                    // see the values as they were before any edits to the copy.
                    string phaseName = y.GetField(IntelCxItemPhaseRecord.FMD_PHASE_NAME).ValueString;
                    Field.Builder signeeTeamName = y.GetField(IntelCxItemPhaseRecord.FMD_SIGNEE_TEAM_NAME);
                    Field.Builder signeeUserName = y.GetField(IntelCxItemPhaseRecord.FMD_SIGNEE_USER_NAME);
                    Field.Builder responsibleTeam = y.GetField(IntelCxItemPhaseRecord.FMD_RESPONSIBLE_TEAM);
                    Field.Builder responsiblePerson = y.GetField(IntelCxItemPhaseRecord.FMD_RESPONSIBLE_PERSON);

                    // A Complete phase must have both signee names and both responsible Guids; the
                    // status is matched by ordinal string equality against the helper constant.
                    if (y.GetField(IntelCxItemPhaseRecord.FMD_STATUS).ValueString.Equals(IntelCxItemStatusHelper.STATUS_Complete))
                    {
                        if (false == signeeTeamName.HasValueString || false == signeeUserName.HasValueString)
                        {
                            // Both signee names are missing, so they are derived from the phase's
                            // modified-by user: the m6pb Guid is converted to a System.Guid, and
                            // the user name and team are then looked up through TeamManager.
                            if (false == signeeTeamName.HasValueString && false == signeeUserName.HasValueString)
                            {
                                Field.Builder modifiedBy = y.GetField(IntelCxItemPhaseRecord.FMD_MODIFIED_BY);
                                System.Guid userId = m6pb_cs.Guid.Convert(modifiedBy.ValueGuid);
                                string userName = Globals.ThisAddIn.TeamManager.GetUserNameForUserId(userId);
                                string teamName = Globals.ThisAddIn.TeamManager.getTeamForUser(userId).Name;

                                // Listed test user names and one excluded team name are never
                                // written. The match ignores case under the current culture, and a
                                // skipped user is only logged as a warning.
                                if (false == "tester1".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                    false == "tester2".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                    false == "tester3".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                    false == "tester4".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                    false == "MITAREL".Equals(teamName, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // A fresh Field builder carrying only ValueString replaces the
                                    // copy's field, leaving y untouched.
                                    Field.Builder input = Field.CreateBuilder();
                                    input.ValueString = teamName;
                                    copyPhase.SetField(IntelCxItemPhaseRecord.FMD_SIGNEE_TEAM_NAME, input);

                                    Field.Builder input2 = Field.CreateBuilder();
                                    input2.ValueString = userName;
                                    copyPhase.SetField(IntelCxItemPhaseRecord.FMD_SIGNEE_USER_NAME, input2);
                                }
                                else
                                {
                                    logger.WarnFormat("Signee fixer skipping user {0}", userName);
                                }
                            }
                            else
                            {
                                logger.ErrorFormat("signee mismatch for Cx Item {0} phase {1}  team: {2}  user: {3}", cxItemId, phaseName, signeeTeamName.ValueString, signeeUserName.ValueString);
                            }
                        }

                        // Responsible team and person hold Guids rather than strings, so presence
                        // is tested with HasValueGuid; the same both-missing or one-missing rule
                        // applies.
                        if (false == responsibleTeam.HasValueGuid || false == responsiblePerson.HasValueGuid)
                        {
                            if (false == responsibleTeam.HasValueGuid && false == responsiblePerson.HasValueGuid)
                            {
                                // responsibleTeam and responsiblePerson are blank. Copy for phase completer from above...
                                Field.Builder signeeUserField = copyPhase.GetField(IntelCxItemPhaseRecord.FMD_SIGNEE_USER_NAME);
                                string userName = signeeUserField.ValueString;
                                if (String.IsNullOrEmpty(userName))
                                {
                                    // An empty signee name is only logged and the lookups still
                                    // run; the guard below then skips the write because the name
                                    // is empty.
                                    logger.Error("oops");
                                }
                                System.Guid userId = Globals.ThisAddIn.TeamManager.GetUserIdForUserName(userName);

                                Field.Builder signeeTeamField = copyPhase.GetField(IntelCxItemPhaseRecord.FMD_SIGNEE_TEAM_NAME);
                                string teamName = signeeTeamField.ValueString;
                                System.Guid groupId = Globals.ThisAddIn.TeamManager.GetGroupIdForGroupName(teamName);

                                // Unlike the signee block, this guard also requires non-empty user
                                // and team names, so an unresolved signee leaves the responsible
                                // fields blank.
                                if (false == String.IsNullOrEmpty(userName) && false == String.IsNullOrEmpty(teamName) &&
                                    false == "tester1".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                    false == "tester2".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                    false == "tester3".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                    false == "tester4".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                    false == "MITAREL".Equals(teamName, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    Field.Builder input = Field.CreateBuilder();
                                    input.ValueGuid = m6pb_cs.Guid.Convert(groupId);
                                    copyPhase.SetField(IntelCxItemPhaseRecord.FMD_RESPONSIBLE_TEAM, input);

                                    Field.Builder input2 = Field.CreateBuilder();
                                    input2.ValueGuid = m6pb_cs.Guid.Convert(userId);
                                    copyPhase.SetField(IntelCxItemPhaseRecord.FMD_RESPONSIBLE_PERSON, input2);
                                }
                                else
                                {
                                    logger.WarnFormat("Responsible person/team fixer skipping user {0}", userName);
                                }
                            }
                            else
                            {
                                logger.ErrorFormat("Responsible person/team mismatch for Cx Item {0} phase {1}  team: {2}  user: {3}", cxItemId, phaseName, responsibleTeam.ValueGuid, responsiblePerson.ValueGuid);
                            }
                        }
                    }
                    else
                    {
                        // Set fields signeeTeamName and signeeUserName to empty if not completed:

                        if (signeeTeamName.HasValueString || signeeUserName.HasValueString)
                        {
                            Field.Builder input = Field.CreateBuilder();
                            copyPhase.SetField(IntelCxItemPhaseRecord.FMD_SIGNEE_TEAM_NAME, input);

                            Field.Builder input2 = Field.CreateBuilder();
                            copyPhase.SetField(IntelCxItemPhaseRecord.FMD_SIGNEE_USER_NAME, input2);
                        }

                        // Guarantee that phase owner (status = In Progress) has a user and team.

                        if (y.GetField(IntelCxItemPhaseRecord.FMD_STATUS).ValueString.Equals(IntelCxItemStatusHelper.STATUS_InProgress))
                        {
                            if (false == responsibleTeam.HasValueGuid || false == responsiblePerson.HasValueGuid)
                            {
                                if (false == responsibleTeam.HasValueGuid && false == responsiblePerson.HasValueGuid)
                                {
                                    // responsibleTeam and responsiblePerson are blank. Copy for phase owner modified-by user from above:
                                    Field.Builder modifiedBy = y.GetField(IntelCxItemPhaseRecord.FMD_MODIFIED_BY);
                                    // A missing modified-by Guid is only logged, and the
                                    // conversion and lookups below still run on whatever ValueGuid
                                    // holds.
                                    if (false == modifiedBy.HasValueGuid)
                                    {
                                        logger.Error("oops");
                                    }

                                    System.Guid userId = m6pb_cs.Guid.Convert(modifiedBy.ValueGuid);
                                    string userName = Globals.ThisAddIn.TeamManager.GetUserNameForUserId(userId);
                                    // getTeamForUser is called once for the team's GroupId and
                                    // again for its Name; both values come from the same user id.
                                    System.Guid teamId = Globals.ThisAddIn.TeamManager.getTeamForUser(userId).GroupId;
                                    string teamName = Globals.ThisAddIn.TeamManager.getTeamForUser(userId).Name;

                                    if (false == "tester1".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                        false == "tester2".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                        false == "tester3".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                        false == "tester4".Equals(userName, StringComparison.CurrentCultureIgnoreCase) &&
                                        false == "MITAREL".Equals(teamName, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        // Here the team Guid comes straight from the user's team,
                                        // whereas the Complete branch resolves it from the team
                                        // name.
                                        Field.Builder input = Field.CreateBuilder();
                                        input.ValueGuid = m6pb_cs.Guid.Convert(teamId);
                                        copyPhase.SetField(IntelCxItemPhaseRecord.FMD_RESPONSIBLE_TEAM, input);

                                        Field.Builder input2 = Field.CreateBuilder();
                                        input2.ValueGuid = m6pb_cs.Guid.Convert(userId);
                                        copyPhase.SetField(IntelCxItemPhaseRecord.FMD_RESPONSIBLE_PERSON, input2);
                                    }
                                    else
                                    {
                                        logger.WarnFormat("Responsible person/team fixer skipping user {0}", userName);
                                    }
                                }
                                else
                                {
                                    logger.ErrorFormat("Responsible person/team mismatch for Cx Item {0} phase {1}  team: {2}  user: {3}", cxItemId, phaseName, responsibleTeam.ValueString, responsiblePerson.ValueString);
                                }
                            }
                        }
                    }

                    // The copy is compared with the untouched original, so phases that already
                    // satisfy the rules produce no pair, and only real edits reach
                    // UpdatedCxItemPhaseList.
                    if (false == M6Geometry.ObjectProperties.Record.RecordsAreEqual(y, copyPhase))
                    {
                        updatedCxItemPhaseList.Add(new RecordPair(y, copyPhase));
                    }
                }
            }
        }

        /// <summary>
        /// Each value is changelog text for one Cx item; both line breaks and tabs separate its
        /// cells, and each dictionary entry becomes one worksheet row in key enumeration order.
        /// </summary>
        public void CreateOneTimeOperationsSummarySheet(Dictionary<System.Guid, StringBuilder> changelogCxItemPhases)
        {

            try
            {
                logger.Info(System.Reflection.MethodBase.GetCurrentMethod().Name);
                // Screen updating and events are switched off while cells are written. The finally
                // block sets both back to true even if an exception is thrown, whatever their
                // earlier state was.
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;

                Workbook wb = Globals.ThisAddIn.Application.ActiveWorkbook;

                // Add a worksheet
                Worksheet varSheet = wb.Worksheets.Add(Type.Missing,
                                                    Type.Missing,
                                                    Type.Missing,
                                                    Type.Missing)
                                                    as Worksheet;
                DateTime dt = DateTime.Now;
                ExcelUtil.ApplyNameToWorksheet("OneTimeOperations Summary", varSheet);

                // row tracks the next row to write: the banner goes on row 1, row 2 is left blank,
                // and the diff section starts on row 3.
                int row = 1;

                // Banner
                Range range = varSheet.Range[varSheet.Cells[row, 1], varSheet.Cells[row, 2]];
                // The second cell holds the local time, formatted by the current culture.
                range.Value2 = new string[] { "Summary for One Time Operation processed at ", dt.ToString() };
                range.Font.Bold = true;

                row += 2;

                // With an empty changelog, only the banner is written before autofit and
                // activation.
                if (changelogCxItemPhases.Count > 0)
                {

                    range = varSheet.Range[varSheet.Cells[row, 1], varSheet.Cells[row, 1]];
                    range.Value2 = "Diffs:";
                    range.Font.Bold = true;

                    row += 1;

                    string[] diffHeaders = { "Cx Item GUID", "Cx Item ID", "Diff 1 (or phase name)", "Diff 2 (or phase name)",
                        "Diff 3 (or phase name)","Diff 4 (or phase name)","Diff 5 (or phase name)","Diff 6 (or phase name)",
                        "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
            };

                    // The bold header range is exactly as wide as diffHeaders, so the blank
                    // trailing entries extend the header formatting past the named columns.
                    range = varSheet.Range[varSheet.Cells[row, 1], varSheet.Cells[row, diffHeaders.Length]];
                    range.Value2 = diffHeaders;
                    range.Font.Bold = true;

                    row += 1;

                    List<List<object>> data = new List<List<object>>();
                    foreach (System.Guid id in changelogCxItemPhases.Keys)
                    {
                        // Line breaks become tabs before splitting, so multi-line and
                        // tab-separated text both end up as cells in one row. Example: "A\tB\r\nC"
                        // becomes "A\tB\tC" and yields cells A, B and C; a trailing line break
                        // yields a trailing empty cell.
                        string phaseChanges = changelogCxItemPhases[id].ToString().Replace("\r\n", "\t");
                        string[] changesList = phaseChanges.Split(new char[] { '\t' });
                        List<object> changeCells = new List<object>(changesList);

                        data.Add(changeCells);
                    }

                    // The rows can have different lengths, so they are turned into one rectangular
                    // array before a single bulk write.
                    object[,] array = ExcelUtil.To2dArray(data);

                    int r1 = row;
                    {
                        int rcount = array.GetLength(0);
                        int ccount = array.GetLength(1);
                        // Example: with three changelog entries and a 3x5 array, data starts on
                        // row 5 (banner row 1, Diffs row 3, headers row 4), so the range is A5:E7.
                        Range r2 = varSheet.Range[varSheet.Cells[r1, 1], varSheet.Cells[r1 + rcount - 1, ccount]];
                        r2.Value2 = array;
                        row += data.Count;
                    }
                }

                // Column widths are fitted to the whole used range, headers included, and the new
                // sheet is then shown to the user.
                varSheet.UsedRange.Columns.AutoFit();
                varSheet.Activate();

            }
            finally
            {
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }
        }

    }
}
