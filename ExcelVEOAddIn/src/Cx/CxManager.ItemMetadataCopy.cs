using System;
using System.Linq;
using System.Text;
using System.Timers;
using System.Collections.Generic;

using MySql.Data.MySqlClient;

using Microsoft.Office.Interop.Excel;

using M6Geometry.ObjectProperties;

using m6pb_cs;
using Record = M6Geometry.ObjectProperties.Record;
using DateTime = System.DateTime;

using CxLibrary.Reports;

using Messenger_CSharp;


namespace ExcelVEOAddIn.Cx
{
	/// <summary>
	/// Intel-specific sub-class of the DataSource class. This is a singleton class (in terms of just one 
	/// instantiation to work with in the excel Add-In) which is already instantiated in the base class. Since 
	/// there's only one instantiation, making its constructors private is more trouble than it's worth.
	/// </summary>
	partial class CxManager : IntelPivotTableHelper.DataSource
	{
        /// <summary>
        /// To reference the current class for logging purposes only.
        /// </summary>
        private static readonly log4net.ILog logger =
                        log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Tuple class to support pairing CxItem and Checklist and CxItem and Issue FMDs.
        /// </summary>
        internal class FmdPair
        {
            /// <summary>
            /// Only one of IssueFmd and ChecklistFmd is expected per pair; the comparison code uses
            /// IssueFmd when it is not null and falls back to ChecklistFmd otherwise.
            /// </summary>
            public FieldMetadata IssueFmd;
            public FieldMetadata ChecklistFmd;
            public FieldMetadata CxItemFmd;
        }


        /// <summary>
        /// Levels at which pivot items can be matched.
        /// </summary>
        private enum MatchLevel
        {
            /// <summary>
            /// The numeric values rise with matching depth, so a higher level means a more specific
            /// match.
            /// </summary>
            None = 0,
            Workspace = 1,
            Phase = 2,
            UPN = 3,
            NRF = 4
        }


		/// <summary>
		/// This public call will build a list of reciprocal Checklist and CxItem FMDs that are used
		/// in the MatchChecklistAgainstCxItems method below.
		/// </summary>
		/// <returns></returns>
        internal static List<FmdPair> getChecklistFmdPairs()
        {
            // The order of this list decides the order in which fields are compared or copied; the
            // CX item id pair comes first.
            List<FmdPair> fmdPairList = new List<FmdPair>();

            FmdPair tuple1 = new FmdPair();
            tuple1.CxItemFmd = IntelCxItemRecord.FMD_CX_ITEM_ID;
            tuple1.ChecklistFmd = IntelChecklistRecord.FMD_CX_ITEM_NUMBER;
            fmdPairList.Add(tuple1);

            FmdPair tuple2 = new FmdPair();
            tuple2.CxItemFmd = IntelCxItemRecord.FMD_WORKSPACE;
            tuple2.ChecklistFmd = IntelChecklistRecord.FMD_WORKSPACE;
            fmdPairList.Add(tuple2);

            FmdPair tuple3 = new FmdPair();
            tuple3.CxItemFmd = IntelCxItemRecord.FMD_MAJOR_DISCIPLINE;
            tuple3.ChecklistFmd = IntelChecklistRecord.FMD_MAJOR_DISCIPLINE;
            fmdPairList.Add(tuple3);

            // Core UPN and Sub UPN pairs are stored as different types on each side, so
            // crossRecordFieldCopy and FieldValuesEqual convert them rather than comparing
            // directly.
            FmdPair tuple4 = new FmdPair();
            tuple4.CxItemFmd = IntelCxItemRecord.FMD_CORE_UPN;
            tuple4.ChecklistFmd = IntelChecklistRecord.FMD_CORE_UPN;
            fmdPairList.Add(tuple4);

            FmdPair tuple5 = new FmdPair();
            tuple5.CxItemFmd = IntelCxItemRecord.FMD_DISCIPLINE;
            tuple5.ChecklistFmd = IntelChecklistRecord.FMD_DISCIPLINE;
            fmdPairList.Add(tuple5);

            FmdPair tuple6 = new FmdPair();
            tuple6.CxItemFmd = IntelCxItemRecord.FMD_SUB_UPN;
            tuple6.ChecklistFmd = IntelChecklistRecord.FMD_SUB_UPN;
            fmdPairList.Add(tuple6);

            FmdPair tuple7 = new FmdPair();
            tuple7.CxItemFmd = IntelCxItemRecord.FMD_CX_ITEM_DESCRIPTION;
            tuple7.ChecklistFmd = IntelChecklistRecord.FMD_CX_ITEM_DESCRIPTION;
            fmdPairList.Add(tuple7);

            FmdPair tuple8 = new FmdPair();
            tuple8.CxItemFmd = IntelCxItemRecord.FMD_SPATIAL_HIERARCHY;
            tuple8.ChecklistFmd = IntelChecklistRecord.FMD_SPATIAL_HIERARCHY;
            fmdPairList.Add(tuple8);

            FmdPair tuple9 = new FmdPair();
            tuple9.CxItemFmd = IntelCxItemRecord.FMD_SPATIAL_NODE_LOCATION;
            tuple9.ChecklistFmd = IntelChecklistRecord.FMD_SPATIAL_NODE_LOCATION;
            fmdPairList.Add(tuple9);

            FmdPair tuple10 = new FmdPair();
            tuple10.CxItemFmd = IntelCxItemRecord.FMD_MILESTONE;
            tuple10.ChecklistFmd = IntelChecklistRecord.FMD_MILESTONE;
            fmdPairList.Add(tuple10);

            FmdPair tuple11 = new FmdPair();
            tuple11.CxItemFmd = IntelCxItemRecord.FMD_PACKAGE;
            tuple11.ChecklistFmd = IntelChecklistRecord.FMD_PACKAGE;
            fmdPairList.Add(tuple11);

            FmdPair tuple12 = new FmdPair();
            tuple12.CxItemFmd = IntelCxItemRecord.FMD_WBS;
            tuple12.ChecklistFmd = IntelChecklistRecord.FMD_WBS;
            fmdPairList.Add(tuple12);

            return fmdPairList;
        }


        /// <summary>
        /// The Issue counterpart of getChecklistFmdPairs: the reciprocal Issue and CxItem FMDs used
        /// by compareCxItemMetadataVsIssueMetadata. The CX item id pair comes first.
        /// </summary>
        internal static List<FmdPair> getIssueFmdPairs()
        {
            List<FmdPair> fmdPairList = new List<FmdPair>();

            FmdPair tuple1 = new FmdPair();
            tuple1.CxItemFmd = IntelCxItemRecord.FMD_CX_ITEM_ID;
            tuple1.IssueFmd = TrackedIssueRecord.FMD_CX_ITEM_NUMBER;
            fmdPairList.Add(tuple1);

            // Core UPN and Sub UPN are integers on the CX item and strings on the issue.
            FmdPair tuple2 = new FmdPair();
            tuple2.CxItemFmd = IntelCxItemRecord.FMD_CORE_UPN;
            tuple2.IssueFmd = TrackedIssueRecord.FMD_CORE_UPN;
            fmdPairList.Add(tuple2);

            FmdPair tuple3 = new FmdPair();
            tuple3.CxItemFmd = IntelCxItemRecord.FMD_SUB_UPN;
            tuple3.IssueFmd = TrackedIssueRecord.FMD_SUB_UPN;
            fmdPairList.Add(tuple3);

            FmdPair tuple4 = new FmdPair();
            tuple4.CxItemFmd = IntelCxItemRecord.FMD_SPATIAL_HIERARCHY;
            tuple4.IssueFmd = TrackedIssueRecord.FMD_SPATIAL_HIERARCHY;
            fmdPairList.Add(tuple4);

            FmdPair tuple5 = new FmdPair();
            tuple5.CxItemFmd = IntelCxItemRecord.FMD_SPATIAL_NODE_LOCATION;
            tuple5.IssueFmd = TrackedIssueRecord.FMD_SPATIAL_NODE_LOCATION;
            fmdPairList.Add(tuple5);

            return fmdPairList;
        }


        /// <summary>
		/// Sub that performs a Checklist generating a cross record list of like-kind FMDs between the child (Intel checklist) and its
		/// parent (CX item) The Core UPN and Sub UPN fields require special handling due to their changing data types from Checklist
		/// to CX Item.
		/// </summary>
		/// <param name="fmdPair"></param>
		/// <param name="fbCxItem"></param>
		/// <returns></returns>
        private static Field.Builder crossRecordFieldCopy(FmdPair fmdPair, Field.Builder fbCxItem)
		{
			FieldMetadata checkfmd;
			// Issue metadata takes priority, so a pair with both set is treated as an issue pair.
			checkfmd = fmdPair.IssueFmd != null ? fmdPair.IssueFmd : fmdPair.ChecklistFmd;

			// Matching storage types are copied as is; only the UPN fields may differ in type, and
			// any other mismatch is rejected below.
			if (fmdPair.CxItemFmd.ValueStorageType != checkfmd.ValueStorageType)
			{
				if (Record.FieldMetadatasEqual(TrackedIssueRecord.FMD_CORE_UPN, fmdPair.IssueFmd) ||
					Record.FieldMetadatasEqual(TrackedIssueRecord.FMD_SUB_UPN, fmdPair.IssueFmd) ||
					Record.FieldMetadatasEqual(IntelChecklistRecord.FMD_CORE_UPN, fmdPair.ChecklistFmd) ||
					Record.FieldMetadatasEqual(IntelChecklistRecord.FMD_SUB_UPN, fmdPair.ChecklistFmd))
				{
					// The CX item side holds the UPN as an integer; the checklist or issue side
					// receives it as its decimal string, for example 42 becomes "42".
					int checklistValue = fbCxItem.ValueInt;
					Field.Builder fbChecklistOrIssue = m6pb_cs.Field.CreateBuilder();
					fbChecklistOrIssue.ValueString = Convert.ToString(checklistValue);
					return fbChecklistOrIssue;
				}
				// A type mismatch on any field other than the UPN fields has no conversion rule.
				throw new ArgumentOutOfRangeException();
			}

			// A new builder is created from the built value so the caller's builder is not shared
			// with the result.
			Field.Builder fbChecklist = m6pb_cs.Field.CreateBuilder(fbCxItem.Build());
			return fbChecklist;
		}
		

		/// <summary>
		/// Sub that again performs cross record comparison checking to see if you see what is in the child (Intel checklist)
		/// and compar it to its parent (CX item) Also there is special handling of the Core and Sub UPN fields due to their
		/// changing data type between Checklist and CX Item.
		/// </summary>
		/// <param name="fmdPair"></param>
		/// <param name="fbCxItem"></param>
		/// <param name="fbIssueOrChecklist"></param>
		/// <returns></returns>
		private static bool FieldValuesEqual(FmdPair fmdPair, Field.Builder fbCxItem, Field.Builder fbIssueOrChecklist)
		{
			FieldMetadata checkfmd;
			checkfmd = fmdPair.IssueFmd != null ? fmdPair.IssueFmd : fmdPair.ChecklistFmd;

			bool cxItemNull = Record.FieldIsNull(fmdPair.CxItemFmd, fbCxItem);
			bool checkIssueNull = Record.FieldIsNull(checkfmd, fbIssueOrChecklist);

			// Two null fields count as equal; exactly one null field counts as unequal.
			if (cxItemNull)
			{
				if (checkIssueNull)
				{
					return true; // no match required
				}
			}
			if (cxItemNull || checkIssueNull)
			{
				return false; // match not required
			}

			if (fmdPair.CxItemFmd.ValueStorageType != checkfmd.ValueStorageType)
			{
				if (Record.FieldMetadatasEqual(TrackedIssueRecord.FMD_CORE_UPN, fmdPair.IssueFmd) ||
					Record.FieldMetadatasEqual(TrackedIssueRecord.FMD_SUB_UPN, fmdPair.IssueFmd) ||
					Record.FieldMetadatasEqual(IntelChecklistRecord.FMD_CORE_UPN, fmdPair.ChecklistFmd) ||
					Record.FieldMetadatasEqual(IntelChecklistRecord.FMD_SUB_UPN, fmdPair.ChecklistFmd))
				{
					// The integer on the CX item side is compared numerically with the parsed
					// string, so "007" matches 7.
					int cxItemValue = fbCxItem.ValueInt;
					string checklistOrIssueString = fbIssueOrChecklist.ValueString;
					// An empty string cannot be parsed, so it never matches, even against zero.
					if ("".Equals(checklistOrIssueString))
					{
						return false;
					}
					try
					{
						// Text that does not parse as an integer is treated as a mismatch rather
						// than an error; values outside the int range throw OverflowException,
						// which this handler does not catch.
						int checklistValue = Convert.ToInt32(checklistOrIssueString);
						return cxItemValue == checklistValue;
					}
					catch (FormatException e)
					{
						return false;
					}
				}
                throw new ArgumentOutOfRangeException();
			}

			switch (fmdPair.CxItemFmd.ValueStorageType)
			{
				case FieldMetadata.Types.FieldValueStorageType.kString:
				case FieldMetadata.Types.FieldValueStorageType.kEnumerated:
					// Enumerated values are compared by their string form, just like plain
					// strings, and the comparison is case-sensitive.
					return fbCxItem.ValueString.Equals(fbIssueOrChecklist.ValueString);

				// Guids are converted to System.Guid so the comparison is done by value.
				case FieldMetadata.Types.FieldValueStorageType.kGuid:
					System.Guid lguid = m6pb_cs.Guid.Convert(fbCxItem.ValueGuid);
					System.Guid rguid = m6pb_cs.Guid.Convert(fbIssueOrChecklist.ValueGuid);
					return lguid.Equals(rguid);

				case FieldMetadata.Types.FieldValueStorageType.kInt:
					return fbCxItem.ValueInt.Equals(fbIssueOrChecklist.ValueInt);

				case FieldMetadata.Types.FieldValueStorageType.kUnsignedInt:
					return fbCxItem.ValueUnsignedInt.Equals(fbIssueOrChecklist.ValueUnsignedInt);

				case FieldMetadata.Types.FieldValueStorageType.kLong:
					return fbCxItem.ValueLong.Equals(fbIssueOrChecklist.ValueLong);

				case FieldMetadata.Types.FieldValueStorageType.kDouble:
					return fbCxItem.ValueDouble.Equals(fbIssueOrChecklist.ValueDouble);

				case FieldMetadata.Types.FieldValueStorageType.kFloat:
					return fbCxItem.ValueFloat.Equals(fbIssueOrChecklist.ValueFloat);

				case FieldMetadata.Types.FieldValueStorageType.kTimestamp:
					return fbCxItem.ValueTimestamp.Equals(fbIssueOrChecklist.ValueTimestamp);

				case FieldMetadata.Types.FieldValueStorageType.kBytes:
					return fbCxItem.ValueBytes.Equals(fbIssueOrChecklist.ValueBytes);

				// A storage type added later must be given a case here, or the comparison throws.
				default:
					throw new NotImplementedException("Unknown storage type: " + fmdPair.CxItemFmd.ValueStorageType);
			}
		}


        /// <summary>
        /// Compares the issue with its CX item over the given pairs. The issue is never changed:
        /// updatedIssue is a copy of it that takes the CX item's value of every pair that differs.
        /// Returns whether any pair differed.
        /// </summary>
        internal static bool compareCxItemMetadataVsIssueMetadata(IntelCxItemRecord cxItem, TrackedIssueRecord issue, List<FmdPair> issueFmdPairs, out TrackedIssueRecord updatedIssue)
        {
            m6pb_cs.Record.Builder builder = m6pb_cs.Record.CreateBuilder();
            issue.ToRecord(builder);
            updatedIssue = Record.FromRecord(builder.Build()) as TrackedIssueRecord;
            return copyCxItemMetadata(cxItem, updatedIssue, issueFmdPairs);
        }


        /// <summary>
        /// The checklist counterpart of compareCxItemMetadataVsIssueMetadata.
        /// </summary>
        internal static bool compareCxItemMetadataVsChecklistMetadata(IntelCxItemRecord cxItem, IntelChecklistRecord checklist, List<FmdPair> checklistFmdPairs, out IntelChecklistRecord updatedChecklist)
        {
            m6pb_cs.Record.Builder builder = m6pb_cs.Record.CreateBuilder();
            checklist.ToRecord(builder);
            updatedChecklist = Record.FromRecord(builder.Build()) as IntelChecklistRecord;
            return copyCxItemMetadata(cxItem, updatedChecklist, checklistFmdPairs);
        }


        /// <summary>
        /// Copies the CX item's value into the issue or checklist for every pair whose values
        /// differ, and returns whether it copied any.
        /// </summary>
        private static bool copyCxItemMetadata(IntelCxItemRecord cxItem, Record issueOrChecklist, List<FmdPair> fmdPairs)
        {
            bool updateNeeded = false;
            foreach (FmdPair fmdPair in fmdPairs)
            {
                FieldMetadata checkfmd = fmdPair.IssueFmd != null ? fmdPair.IssueFmd : fmdPair.ChecklistFmd;
                Field.Builder fbCxItem = cxItem.GetField(fmdPair.CxItemFmd);
                if (!FieldValuesEqual(fmdPair, fbCxItem, issueOrChecklist.GetField(checkfmd)))
                {
                    issueOrChecklist.SetField(checkfmd, crossRecordFieldCopy(fmdPair, fbCxItem));
                    updateNeeded = true;
                }
            }
            return updateNeeded;
        }
	}
	

	/// <summary>
	/// Public wrapper around start and baseline dates to facilitate the display in the PhaseDates control,
	/// comparing Start dates and Baseline dates (which can differ due to the FutureHardwareDate input).
	/// </summary>
	public class PhaseDateOffset
	{
		public string Workspace;
		public int UPN;
		public string Phase;
		public int Offset;
		public string FromPhase;
		public string NewReusedFuture;

		public PhaseDateOffset()
		{
			Workspace = "";
			UPN = 0;
			Phase = "";
			Offset = 0;
			FromPhase = "";
			NewReusedFuture = "";
		}
	}


	/// <summary>
	/// Public wrapper for holding three kinds of possible Baseline dates within a triple, basically a C# tuple
	/// class or @DataClass in Groovy code.
	/// </summary>
	public class MilestoneBaselineDateTriple
	{
		/// <summary>
		/// The three phases come from fixed positions in PhaseNameList, so the list needs at least
		/// 15 entries and must keep this order.
		/// </summary>
		public static readonly string Phase1 = CxLibrary.IntelCxConfig.PhaseNameList[4];
		public static readonly string Phase2 = CxLibrary.IntelCxConfig.PhaseNameList[5];
		public static readonly string Phase3 = CxLibrary.IntelCxConfig.PhaseNameList[14];

		public MilestoneBaselineDateTriple()
		{
			// DateTime.MinValue marks a baseline date that has not been set.
			BaselineDate1 = DateTime.MinValue;
			BaselineDate2 = DateTime.MinValue;
			BaselineDate3 = DateTime.MinValue;
		}

		public DateTime BaselineDate1;
		public DateTime BaselineDate2;
		public DateTime BaselineDate3;
	}
}
