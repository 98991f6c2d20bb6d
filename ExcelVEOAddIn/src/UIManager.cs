using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using log4net;
using m6pb_cs;
using m6pb_cs.ngx;
using ExcelVEOEngine;

using M6Geometry.ObjectProperties;
using M6Geometry;

using CxLibrary;

namespace ExcelVEOAddIn
{
	/// <summary>
	/// Decides ribbon visibility and admin rights from the first ProjectRole and ProjectSetting
	/// query responses after a session starts.
	/// </summary>
	public class UIManager
	{
		/// <summary>
		/// Starts read-only; only a matching Project Admin role or a vendor user clears it.
		/// </summary>
		private bool currentUserIsReadOnly = true;

		private bool initialProjectSettingsQueryReceived = false;
		private bool initialProjectRolesQueryReceived = false;

		public bool UserTriggeredProjectSettingsQuery = false;
		public bool UserTriggeredProjectRolesQuery = false;

		/// <summary>
		/// Always call this method before recording a session has started.
		/// Hide all ribbons and turn off all functionality, until a session has been recording
		/// and the user has been determined to be an mitarel user
		/// </summary>
		public void Reset()
		{
			// Features are hidden here and only switched back on by the initial query responses,
			// so this must run before those responses arrive.
			currentUserIsReadOnly = true;

			initialProjectSettingsQueryReceived = false;
			initialProjectRolesQueryReceived = false;

			UserTriggeredProjectSettingsQuery = false;
			UserTriggeredProjectRolesQuery = false;

			Globals.Ribbons.ManageTaskPaneRibbon.SetReportsTabVisible(false);
			Globals.Ribbons.ManageTaskPaneRibbon.SetIntelCxTabVisible(false);
			Globals.Ribbons.ManageTaskPaneRibbon.SetPulseTabVisible(false);
			Globals.Ribbons.ManageTaskPaneRibbon.SetAdminOptionsMenuVisible(false);
			Globals.Ribbons.ManageTaskPaneRibbon.btnItemDeleter.Visible = false;
			Globals.Ribbons.ManageTaskPaneRibbon.btnFixCxItemPhaseDrift.Visible = false;
			Globals.Ribbons.ManageTaskPaneRibbon.buttonShowSpatialHierarchyEditor.Visible = false;
			Globals.Ribbons.ManageTaskPaneRibbon.groupInspectionReports.Visible = false;
			Globals.Ribbons.ManageTaskPaneRibbon.groupIssueReports.Visible = false;
			Globals.Ribbons.ManageTaskPaneRibbon.groupChecklistReports.Visible = false;
		}

		/// <summary>
		/// Clear the initial query flags so that the project settings and roles are processed again
		/// </summary>
		public void ResetRelatedToProjectUpdate()
		{
			// Leaves visibility and read-only state as they are; only lets the next responses be
			// handled again.
			initialProjectSettingsQueryReceived = false;
			initialProjectRolesQueryReceived = false;
		}

		/// <summary>
		/// After performing a RecordQuery, handle the result from the server.
		/// In this function, only ProjectSetting and ProjectRoles records may be processed.
		/// Once a successful (not failed) response for the query is received,
		/// handle the initial administration query only
		/// </summary>
		/// <param name="rqr"></param>
		/// <returns></returns>
		public bool handleRecordQueryResponse(Msg_RecordQueryResponse rqr)
		{
			System.Guid tableId = m6pb_cs.Guid.Convert(rqr.TableId);

            RecordMetadata rmd = rqr.RecordMetadata;

			//Ignore the event IF...
			if ((rmd.RecordTypeName == ProjectSettingRecord.RecordMetadata.RecordTypeName && UserTriggeredProjectSettingsQuery)
					||
					(rmd.RecordTypeName == ProjectRoleRecord.RecordMetadata.RecordTypeName && UserTriggeredProjectRolesQuery))
			{
				return false;
			}

			//... or if we have already processed the initial query
			if ((rmd.RecordTypeName == ProjectSettingRecord.RecordMetadata.RecordTypeName && initialProjectSettingsQueryReceived)
					||
					(rmd.RecordTypeName == ProjectRoleRecord.RecordMetadata.RecordTypeName && initialProjectRolesQueryReceived))
			{
				return true;
			}


			//Handle initial response for ProjectRoles
			if (!initialProjectRolesQueryReceived && rmd.RecordTypeName == ProjectRoleRecord.RecordMetadata.RecordTypeName)
			{
				foreach (m6pb_cs.Record r in rqr.RecordList)
				{
                    M6Geometry.ObjectProperties.Record eoRecord = M6Geometry.ObjectProperties.Record.FromRecord(r);

					if (eoRecord == null) continue;

					Field.Builder fb = eoRecord.GetField(ProjectRoleRecord.FMD_ROLE_CATEGORY);
					// A role counts only when category is exactly "General" and name exactly
					// "Project Admin"; the comparison is ordinal and case-sensitive.
					if (!fb.ValueString.Equals("General")) continue;

					fb = eoRecord.GetField(ProjectRoleRecord.FMD_ROLE_NAME);
					if (!fb.ValueString.Equals("Project Admin")) continue;

					fb = eoRecord.GetField(ProjectRoleRecord.FMD_ASSIGNED_PERSON);
					System.Guid assignedPerson = m6pb_cs.Guid.Convert(fb.ValueGuid);
					System.Guid currentUserId = m6pb_cs.Guid.Convert(Globals.ThisAddIn.NetworkManager.User.UserId);
					// The first match makes the user writable; with no match the flag stays as it
					// was.
					if (currentUserId.Equals(assignedPerson))
					{
						currentUserIsReadOnly = false;
						break;
					}
				}

				// Runs even when the role list is empty, so vendor users still get admin options.
				CurrentUserRoleCanUpdateDatabase();
				initialProjectRolesQueryReceived = true;

				return true;
			}

			//Handle initial response for ProjectSettings
			if (!initialProjectSettingsQueryReceived && rmd.RecordTypeName == ProjectSettingRecord.RecordMetadata.RecordTypeName)
			{
				foreach (m6pb_cs.Record r in rqr.RecordList)
				{
                    M6Geometry.ObjectProperties.Record eoRecord = M6Geometry.ObjectProperties.Record.FromRecord(r);

					if (eoRecord == null) continue;

					Field.Builder fb = eoRecord.GetField(ProjectSettingRecord.FMD_SETTING_CATEGORY);

                    if (fb.ValueString.Equals("Excel"))
                    {
                        fb = eoRecord.GetField(ProjectSettingRecord.FMD_SETTING_NAME);
                        if (fb.ValueString.Equals("ReportsEnabled"))
                        {
                            fb = eoRecord.GetField(ProjectSettingRecord.FMD_SETTING_VALUE);
                            // Only "yes", "true" or "1", in any case, turn a feature on; any other
                            // value leaves it hidden. Nothing here hides a feature again.
                            if (fb.ValueString.Equals("yes", StringComparison.CurrentCultureIgnoreCase)
                                || fb.ValueString.Equals("true", StringComparison.CurrentCultureIgnoreCase)
                                || fb.ValueString.Equals("1", StringComparison.CurrentCultureIgnoreCase))
                            {
                                Globals.Ribbons.ManageTaskPaneRibbon.SetReportsTabVisible(true);
                            }
                        }
                        else if (fb.ValueString.Equals("PulseEnabled"))
                        {
                            fb = eoRecord.GetField(ProjectSettingRecord.FMD_SETTING_VALUE);
                            if (fb.ValueString.Equals("yes", StringComparison.CurrentCultureIgnoreCase)
                                || fb.ValueString.Equals("true", StringComparison.CurrentCultureIgnoreCase)
                                || fb.ValueString.Equals("1", StringComparison.CurrentCultureIgnoreCase))
                            {
                                Globals.Ribbons.ManageTaskPaneRibbon.SetPulseTabVisible(true);
                            }
                        }
                    }
					else if(fb.ValueString.Equals("MobileServices"))
                    {
                        fb = eoRecord.GetField(ProjectSettingRecord.FMD_SETTING_NAME);
                        if (fb.ValueString.Equals("InspectionsEnabled"))
                        {
							fb = eoRecord.GetField(ProjectSettingRecord.FMD_SETTING_VALUE);
							if (fb.ValueString.Equals("yes", StringComparison.CurrentCultureIgnoreCase)
							    || fb.ValueString.Equals("true", StringComparison.CurrentCultureIgnoreCase)
							    || fb.ValueString.Equals("1", StringComparison.CurrentCultureIgnoreCase))
							{
								Globals.Ribbons.ManageTaskPaneRibbon.groupInspectionReports.Visible = true;
							}
						}
                        else if (fb.ValueString.Equals("IssuesEnabled"))
                        {
							fb = eoRecord.GetField(ProjectSettingRecord.FMD_SETTING_VALUE);
							if (fb.ValueString.Equals("yes", StringComparison.CurrentCultureIgnoreCase)
							    || fb.ValueString.Equals("true", StringComparison.CurrentCultureIgnoreCase)
							    || fb.ValueString.Equals("1", StringComparison.CurrentCultureIgnoreCase))
							{
								Globals.Ribbons.ManageTaskPaneRibbon.groupIssueReports.Visible = true;
							}
						}
                        else if (fb.ValueString.Equals("ChecklistsEnabled"))
                        {
							fb = eoRecord.GetField(ProjectSettingRecord.FMD_SETTING_VALUE);
							if (fb.ValueString.Equals("yes", StringComparison.CurrentCultureIgnoreCase)
							    || fb.ValueString.Equals("true", StringComparison.CurrentCultureIgnoreCase)
							    || fb.ValueString.Equals("1", StringComparison.CurrentCultureIgnoreCase))
							{
								Globals.Ribbons.ManageTaskPaneRibbon.groupChecklistReports.Visible = true;
							}
						}
						else if (fb.ValueString.Equals("IntelCxEnabled"))
                        {
							fb = eoRecord.GetField(ProjectSettingRecord.FMD_SETTING_VALUE);
							if (fb.ValueString.Equals("yes", StringComparison.CurrentCultureIgnoreCase)
							    || fb.ValueString.Equals("true", StringComparison.CurrentCultureIgnoreCase)
							    || fb.ValueString.Equals("1", StringComparison.CurrentCultureIgnoreCase))
							{
								Globals.Ribbons.ManageTaskPaneRibbon.SetIntelCxTabVisible(true);

								//--> START OF - LegacyCxSettingFix
								ExcelVEOEngine.VEOProtoHelper.IsCxTurnedOn = true;
								// Enabling IntelCx adds each Cx record type to the defaults once,
								// skipping those already there, so repeated responses add no
								// duplicates.
								var CxRecords = new List<RecordMetadata>
                                {
                                    IntelCxItemRecord.RecordMetadata, 
                                    IntelCxItemPhaseRecord.RecordMetadata, 
                                    IntelCxItemPhaseSetRecord.RecordMetadata, 
                                    IntelUPNRecord.RecordMetadata, 
                                    IntelChecklistRecord.RecordMetadata, 
                                    TaskDependencyRecord.RecordMetadata
                                };

								foreach (RecordMetadata CxRecord in CxRecords)
								{
									if(!ExcelVEOEngine.VEOProtoHelper.DefaultRmds.Contains(CxRecord))
										ExcelVEOEngine.VEOProtoHelper.DefaultRmds.Add(CxRecord);
								}

                                // The plain checklist type is removed from the defaults whenever
                                // Cx is on.
                                if (ExcelVEOEngine.VEOProtoHelper.DefaultRmds.Contains(ChecklistRecord.RecordMetadata))
                                {
                                    ExcelVEOEngine.VEOProtoHelper.DefaultRmds.Remove(ChecklistRecord.RecordMetadata);
                                }

                                Globals.Ribbons.ManageTaskPaneRibbon.EnableRMDs(CxRecords);

                                //<-- END OF - LegacyCxSettingFix
                            }
                        }
                    }
				}

				// Set only after every record is processed, so an exception partway leaves the
				// flag false and a later response is handled again.
				initialProjectSettingsQueryReceived = true;

				return true;
			}

			return false;
		}


		/// <summary>
		/// A user is deemed as readonly in the database (they cannot update any values, nor use any reporting functionality) UNLESS they have:
		/// 1 - AND an assigned person with their password GUID value in the ProjectRole data
		/// 2 - OR they are a super user or belong to the vendor's domain
		/// </summary>
		public bool CurrentUserRoleCanUpdateDatabase()
		{
			// Try using the authenticated user email when determining whether user is read only
			// Given complexity in authentication path, lets keep it simple! 
			// I.e. using the re-direct in CloudCheck and continuing, requires a few more time consuming, messy and error prone code changes

			User authenticatedUser = Globals.ThisAddIn.NetworkManager.User;

			// An existing writable state is kept; only a still-read-only user is checked for
			// vendor status.
			currentUserIsReadOnly = (currentUserIsReadOnly ? !isMitarelUser(authenticatedUser) : false);

			if (!currentUserIsReadOnly)
				Globals.Ribbons.ManageTaskPaneRibbon.SetAdminOptionsMenuVisible(true);

			return !currentUserIsReadOnly;
		}
		/// <summary>
		/// Return true if the given user is the super user, or its email ends in the vendor's domain
		/// (Matches on the user name also, so email check works for regular Super Users)
		/// </summary>
		/// <param name="user"></param>
		/// <returns></returns>
		private bool isMitarelUser(User user)
		{
			// UserEmail and UserName are dereferenced when the user is not null, so a null email
			// or name throws. The username "superuser" is matched exactly.
			if (user != null)
				if ("superuser".Equals(user.UserName) ||
						user.UserEmail.EndsWith("@vendor.example", StringComparison.CurrentCultureIgnoreCase) ||
						user.UserName.EndsWith("@vendor.example", StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}

			return false;
		}

		public void ResetWithUserEmail()
		{
			User authenticatedUser = Globals.ThisAddIn.NetworkManager.User;

			if (isMitarelUser(authenticatedUser))
			{
				// Vendor users get the extra mode regardless of project roles.
				Globals.Ribbons.ManageTaskPaneRibbon.EnableMITARELMode();
			}
		}
	}
}
