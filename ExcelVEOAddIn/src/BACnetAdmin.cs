/*
 * Backs the add-in's BACnet sheets with MySQL queries. It reads polling groups, sensor descriptors
 * and time-ranged sensor readings as lists of string rows, with a header row first whenever a read
 * starts at offset zero. It also writes or deletes polling-group membership. Selection state comes
 * in through GuidSelectionChanged, which records the active polling group, the chosen sensor ids
 * and a read-command string, and the membership, sensor-data and clipboard methods then act on
 * that state. Paged reads share a connection opened by OpenMultiQueryConnection and held in a map
 * until CloseMultiQueryConnection, while one-shot queries open and dispose their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;
using System.Windows.Forms;
using ExcelVEOEngine;
using log4net;
using M6Geometry.ObjectProperties;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelVEOAddIn
{
	public class BACnetAdmin : VEOTableListener {
        /// <summary>
        /// Fixed table ids that GuidSelectionChanged compares against to tell which sheet a
        /// selection came from.
        /// </summary>
        public static readonly Guid TABLE_ID_PollingGroups = new Guid("77777777-7777-7777-1111-777777777777");
        public static readonly Guid TABLE_ID_SensorsInPollingGroup = new Guid("77777777-7777-7777-2222-777777777777");
        public static readonly Guid TABLE_ID_AllSensors = new Guid("77777777-7777-7777-3333-777777777777");
        public static readonly Guid TABLE_ID_SensorData = new Guid("77777777-7777-7777-4444-777777777777");
        /// <summary>
        /// Used both for the timestamp bounds written into sensor-data SQL and for the local-time
        /// strings GetSensorData returns; it has no zone suffix and drops fractions of a second.
        /// </summary>
        public static readonly string ISODateFormatStr = "yyyy-MM-ddTHH:mm:ss";

		private string connectionString;
		private string clipboardString;
		/// <summary>
		/// Guid.Empty means no polling group is chosen; adding, removing and the in-group read
		/// refuse to run in that state.
		/// </summary>
		private Guid activePollingGroupId = Guid.Empty;
		/// <summary>
		/// Replaced wholesale on each selection in either sensor sheet, so it holds only the latest
		/// selection, in the order the table supplied it.
		/// </summary>
		private List<Guid> selectedSensorIdList = new List<Guid> ();
		/// <summary>
		/// Default window starts at today's local midnight converted to UTC, e.g. in UTC+2 that is
		/// 22:00 UTC the previous day; queryFinish is fixed when the object is built and does not
		/// advance on its own.
		/// </summary>
		private DateTime queryStart = DateTime.Today.ToUniversalTime ();
		private DateTime queryFinish = DateTime.UtcNow;

        /// <summary>
        /// Connections handed out by OpenMultiQueryConnection stay open here under a fresh Guid so
        /// paged reads can share one; only CloseMultiQueryConnection closes and removes them.
        /// </summary>
        private Dictionary<Guid, MySqlConnection> openConnectionMap = new Dictionary<Guid, MySqlConnection>();

		public BACnetAdmin() {
			connectionString = string.Empty;
		}

		// Methods ----------------------------------------------
        public void SetConnectionString(string cs)
        {
			connectionString = cs;
		}

        /// <summary>
        /// The add-in's BACNET_DB_HOST setting, when set, in place of the given host.
        /// </summary>
        private static string databaseHost(string host) {
            string setting = Properties.Settings.Default.BACNET_DB_HOST;
            // A null or empty setting counts as unset.
            return string.IsNullOrEmpty(setting) ? host : setting;
        }

        public void SetConnectionString_Columbia() {
            Guid projectId = new Guid("e051c539-0db4-4f21-8012-2dfa00eaf219");
			// The database name is "Project_" plus the lowercase project Guid with hyphens turned
			// into underscores.
			string dbName = "Project_" + projectId.ToString ().Replace ('-', '_');
            SetConnectionString(string.Format("server={0};uid={1};pwd={2};database={3}", databaseHost("db-production.example"), "DB_USER_PLACEHOLDER", "DB_PASSWORD_PLACEHOLDER", dbName));
        }

        public void SetConnectionString_Demo() {
            Guid projectId = new Guid("5cbbd402-78a9-4396-be86-76cf3ffc6a80");
            string dbName = "Project_" + projectId.ToString().Replace('-', '_');
            SetConnectionString(string.Format("server={0};uid={1};pwd={2};database={3}", databaseHost("db-demo.example"), "DB_USER_PLACEHOLDER", "DB_PASSWORD_PLACEHOLDER", dbName));
        }

		public List<List<object> > GetPollingGroups() {
            List<List<object>> values = new List<List<Object>>();
			try {
				using (MySqlConnection conn = new MySqlConnection (connectionString)) {
					conn.Open ();

                    //Show Columns
                    string s = "SHOW COLUMNS FROM PollingGroup";
                    // SHOW COLUMNS returns one row per column with its name in the first field, in
                    // table order, so this header row lines up with the fields of SELECT * below.
                    MySqlCommand cmd = new MySqlCommand(s, conn);
                    MySqlDataReader rdr = cmd.ExecuteReader();
                    List<Object> colValues = new List<Object>();
                    while (rdr.Read())
                    {
                        colValues.Add(rdr.GetString(0));
                    }
                    values.Add(colValues);
                    rdr.Close();

					// The command is reused only after the first reader is closed, because a MySQL
					// connection allows one open reader at a time.
					cmd.CommandText = "SELECT * FROM PollingGroup";
					rdr = cmd.ExecuteReader ();
					while (rdr.Read ()) {
                        List<object> a = new List<object>();
                        for (int i = 0; i < rdr.FieldCount; i++)
                        {
                            a.Add(rdr.GetString(i));
                        }
                        values.Add(a);
                    }
                    rdr.Close();
					conn.Close ();
				}
            } catch (Exception e) {
                // Errors are shown instead of thrown, so the caller gets whatever rows were
                // collected, possibly none.
                MessageBox.Show("Exception: " + e.Message);
            }
			return values;
		}

		public List<List<object> > GetSensorsInPollingGroup() {
            List<List<object>> values = new List<List<Object>>();

			if (activePollingGroupId.Equals (Guid.Empty)) {
				MessageBox.Show ("No Polling Group is selected");
				return values;
			}

			try {
				using (MySqlConnection conn = new MySqlConnection (connectionString)) {
					conn.Open();

                    //Show Columns names
					List<Object> colNames = new List<object>();
					colNames.Add ("sensor id");
					colNames.Add ("polling group Id");
					colNames.Add ("pg name");
					colNames.Add ("sensor name");
					colNames.Add ("description");
					values.Add (colNames);

                    //Query
					string s = @"SELECT BacnetObjectDescriptor.veo_sensor_id,PollingGroupAssociations.polling_group_id,PollingGroup.name,BacnetObjectDescriptor.name,BacnetObjectDescriptor.description
									FROM PollingGroupAssociations
									LEFT JOIN BacnetObjectDescriptor
									ON BacnetObjectDescriptor.veo_sensor_id = PollingGroupAssociations.veo_sensor_id
									LEFT JOIN PollingGroup
									ON PollingGroupAssociations.polling_group_id = PollingGroup.polling_group_id
									WHERE PollingGroupAssociations.polling_group_id = '{" + activePollingGroupId.ToString() + "}';";
					// Ids are stored in braces, so the filter quotes the Guid as '{...}'. The LEFT
					// JOINs keep an association even when its sensor or group row is missing,
					// leaving those fields NULL, which become empty strings below.
					MySqlCommand cmd = new MySqlCommand(s, conn);
                    MySqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read())
                    {
                        List<object> rowValues = new List<object>();
                        for (int i = 0; i < rdr.FieldCount; i++)
                        {
                            rowValues.Add(rdr.IsDBNull(i) ? "" : rdr.GetString(i));
                        }
						values.Add(rowValues);
                    }
                    rdr.Close();
					conn.Close();
				}
			} catch (Exception e) {
				MessageBox.Show("Exception: " + e.Message);
			}

			return values;
		}

		/// <summary>
		/// Counts descriptors under the same sensor_exists/out_of_service filter that GetBODs pages
		/// through, so callers can size pages; -1 means a failure that has already been shown.
		/// </summary>
		public int GetBODCount() {
			try {
				using (MySqlConnection conn = new MySqlConnection (connectionString)) {
					conn.Open ();

					string s = "SELECT COUNT(*) FROM BacnetObjectDescriptor WHERE sensor_exists=1 AND out_of_service=0";
					MySqlCommand cmd = new MySqlCommand (s, conn);
                    object count = cmd.ExecuteScalar();
					conn.Close ();

					// COUNT(*) arrives as a 64-bit value; past int.MaxValue Convert.ToInt32 throws
					// OverflowException, which the catch turns into -1.
					return Convert.ToInt32(count);
				}
            }
            catch (Exception e)
            {
				MessageBox.Show("Exception: " + e.Message);
			}
			return -1;
		}

		/// <summary>
		/// Opens immediately and has no catch, so a bad connection string throws to the caller
		/// here. The returned id must later be passed to CloseMultiQueryConnection.
		/// </summary>
		public Guid OpenMultiQueryConnection() {
			MySqlConnection conn = new MySqlConnection (connectionString);
			conn.Open ();
			Guid connectionId = Guid.NewGuid ();
			openConnectionMap.Add (connectionId, conn);
			return connectionId;
		}

		public void CloseMultiQueryConnection(Guid connectionId) {
			if (openConnectionMap.ContainsKey (connectionId)) {
				MySqlConnection conn = openConnectionMap [connectionId];
				conn.Close ();
				openConnectionMap.Remove (connectionId);
			} else {
				// An unknown id only shows a message; the map is left unchanged.
				MessageBox.Show ("CloseMultiQueryConnection called with unknown connectionId: " + connectionId);
			}
		}

		/// <summary>
		/// Reads one page of descriptors on a connection from OpenMultiQueryConnection. Only the
		/// page with rangeStart 0 gets the header, so pages appended in order form one table with
		/// one header.
		/// </summary>
		public List<List<object> > GetBODs(int rangeStart, int limit, Guid connectionId) {
			List<List<object> > values = new List<List<object> >();

			if (!openConnectionMap.ContainsKey (connectionId)) {
				// Unlike the query failures below, an unknown id goes to the status bar, and an
				// empty list is returned.
				Globals.ThisAddIn.ReportStatus ("GetBODs() called with unknown connectionId: " + connectionId);
				return values;
			}

			MySqlConnection conn = openConnectionMap [connectionId];
			try {
                //Show Columns names
				if (rangeStart == 0) {
					List<Object> colNames = new List<object>();
					colNames.Add ("sensor id");
					colNames.Add ("device");
					colNames.Add ("obj. type");
					colNames.Add ("obj. instance");
					colNames.Add ("name");
					colNames.Add ("description");
					colNames.Add ("polling group id");
					colNames.Add ("pg name");
					values.Add (colNames);
				}

                //Query
				string s = @"SELECT BacnetObjectDescriptor.veo_sensor_id,BacnetObjectDescriptor.device_instance,BacnetObjectDescriptor.object_type,BacnetObjectDescriptor.object_instance,
						BacnetObjectDescriptor.name,BacnetObjectDescriptor.description,
						PollingGroupAssociations.polling_group_id,PollingGroup.name
						FROM BacnetObjectDescriptor 
						LEFT JOIN PollingGroupAssociations
						ON BacnetObjectDescriptor.veo_sensor_id = PollingGroupAssociations.veo_sensor_id
						LEFT JOIN PollingGroup
						ON PollingGroupAssociations.polling_group_id = PollingGroup.polling_group_id
						WHERE sensor_exists=1 AND out_of_service=0
						LIMIT " + rangeStart + "," + limit;
				// LIMIT offset,count: rangeStart 200 with limit 100 yields the 201st through 300th
				// matching rows. A sensor associated with several groups appears once per
				// association, each with that group's id and name.
				MySqlCommand cmd = new MySqlCommand(s, conn);
                MySqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    List<object> rowValues = new List<object>();
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
						if (rdr.IsDBNull (i)) {
							rowValues.Add ("");
						} else {
							rowValues.Add(rdr.GetString(i));
						}
                    }
					values.Add(rowValues);
                }
				rdr.Close();
			} catch (Exception e) {
				MessageBox.Show("Exception: " + e.Message);
			}

			return values;
		}

		public void AddSelectedSensorsToCurrentPollingGroup () {
			if (activePollingGroupId.Equals (Guid.Empty)) {
				MessageBox.Show ("No polling group selected");
				return;
			}

			// Both guards run before any connection is opened.
			if (selectedSensorIdList.Count == 0) {
				MessageBox.Show ("No sensors selected");
				return;
			}

			try {
				using (MySqlConnection conn = new MySqlConnection (connectionString)) {
					conn.Open ();

					// REPLACE INTO overwrites a row that clashes on a primary or unique key
					// instead of failing on it.
					string s = @"REPLACE INTO PollingGroupAssociations (polling_group_id, veo_sensor_id)
								VALUES
							";

					// Builds one multi-row VALUES list with commas only between tuples, e.g. two
					// sensors give ('{g}', '{a}')\n,('{g}', '{b}')\n followed by ";".
					for (int i = 0; i < selectedSensorIdList.Count; i++) {
						Guid sensorId = selectedSensorIdList [i];
						s = s + "('{" + activePollingGroupId.ToString () + "}', '{" + sensorId.ToString () + "}')\n";
						if (i < selectedSensorIdList.Count - 1) {
							s = s + ",";
						}
					}
					s = s + ";";

					MySqlCommand cmd = new MySqlCommand (s, conn);
					// MySQL counts a replaced row as two affected rows (delete plus insert), so rc
					// can exceed the number of sensors sent.
					int rc = cmd.ExecuteNonQuery ();
					Globals.ThisAddIn.ReportStatus("Added " + rc + " sensors to pg " + activePollingGroupId);

					conn.Close ();
				}
				
			}
			catch (Exception e) {
				MessageBox.Show ("Exception: " + e.Message);
			}
		}

		public void RemoveSelectedSensorsFromCurrentPollingGroup () {
			if (activePollingGroupId.Equals (Guid.Empty)) {
				MessageBox.Show ("No polling group selected");
				return;
			}

			if (selectedSensorIdList.Count == 0) {
				MessageBox.Show ("No sensors selected");
				return;
			}

			try {
				using (MySqlConnection conn = new MySqlConnection (connectionString)) {
					conn.Open ();

					string s = "DELETE FROM PollingGroupAssociations WHERE\n";

					// The WHERE clause tests only veo_sensor_id, so every association of each
					// selected sensor is deleted whatever its group; the active group id appears
					// only in the status text. Two sensors give veo_sensor_id = '{a}'\n OR
					// veo_sensor_id = '{b}'\n.
					for (int i = 0; i < selectedSensorIdList.Count; i++) {
						Guid sensorId = selectedSensorIdList [i];
						s = s + "veo_sensor_id = '{" + sensorId.ToString () + "}'\n";
						if (i < selectedSensorIdList.Count - 1) {
							s = s + " OR ";
						}
					}
					s = s + ";";

					MySqlCommand cmd = new MySqlCommand (s, conn);
					int rc = cmd.ExecuteNonQuery ();
					Globals.ThisAddIn.ReportStatus("Removed " + rc + " sensors from pg " + activePollingGroupId);

					conn.Close ();
				}
				
			}
			catch (Exception e) {
				MessageBox.Show ("Exception: " + e.Message);
			}
		}

		public int GetSensorDataCount() {
			try {
				using (MySqlConnection conn = new MySqlConnection (connectionString)) {
					conn.Open ();
					// Count mode ignores the -1 range arguments and applies the same filter as
					// GetSensorData. With no sensors selected the id clause is dropped, so the
					// count covers every sensor's readings in the window.
					string s = createSensorDataQueryString (selectedSensorIdList, queryStart, queryFinish, true, -1, -1);
					MySqlCommand cmd = new MySqlCommand (s, conn);
					object count = cmd.ExecuteScalar ();
					conn.Close ();

					return Convert.ToInt32 (count);
				}
			}
			catch (Exception e) {
				MessageBox.Show("Exception: " + e.Message);
			}
			return -1;
		}

		/// <summary>
		/// Pages through readings for the selected sensors and the QueryStart–QueryFinish window on
		/// a shared connection; the header row comes only with rangeStart 0, and an empty selection
		/// returns nothing.
		/// </summary>
		public List<List<object> > GetSensorData(int rangeStart, int limit, Guid connectionId) {
			List<List<object> > values = new List<List<object> >();

			if (selectedSensorIdList.Count == 0) {
				MessageBox.Show ("No sensors selected");
				return values;
			}

			if (!openConnectionMap.ContainsKey (connectionId)) {
				// An unknown connection id is reported on the status bar, not in a message box.
				Globals.ThisAddIn.ReportStatus ("GetSensorData() called with unknown connectionId: " + connectionId);
				return values;
			}
		
			MySqlConnection conn = openConnectionMap [connectionId];
			try {
				//Show Columns names
				if (rangeStart == 0) {
					List<Object> colNames = new List<object>();
					colNames.Add ("sensor id");
					colNames.Add ("name");
					colNames.Add ("description");
					colNames.Add ("timestamp");
					colNames.Add ("value_float");
					colNames.Add ("value_int");
					values.Add (colNames);
				}

				//Query
				string s = createSensorDataQueryString (selectedSensorIdList, queryStart, queryFinish, false, rangeStart, limit);
				MySqlCommand cmd = new MySqlCommand(s, conn);
				MySqlDataReader rdr = cmd.ExecuteReader();
				while (rdr.Read())
				{
					List<object> rowValues = new List<object>();
					for (int i = 0; i < rdr.FieldCount; i++)
					{
						if (rdr.IsDBNull (i)) {
							rowValues.Add ("");
						} else if (i == 3) {
							// date column
							DateTime d = DateTime.Parse(rdr.GetString(i));
							// Stored timestamps are treated as UTC: SpecifyKind marks the value
							// UTC without shifting it, and ToLocalTime then converts it, so 12:00
							// stored shows as 14:00 in UTC+2. Index 3 is the timestamp only
							// because of the SELECT order in createSensorDataQueryString.
							d = DateTime.SpecifyKind (d, DateTimeKind.Utc);
							d = d.ToLocalTime ();
							rowValues.Add(d.ToString(ISODateFormatStr));
						} else {
							rowValues.Add(rdr.GetString(i));
						}
					}
					values.Add(rowValues);
				}
				rdr.Close();
			} catch (Exception e) {
				MessageBox.Show("Exception: " + e.Message);
			}

			return values;
		}

		/// <summary>
		/// Assembles the sensor-data SQL, either the full column list or a COUNT(*). Ids [a, b]
		/// give WHERE (SensorData.veo_sensor_id = '{a}' OR SensorData.veo_sensor_id = '{b}')\nAND
		/// followed by the inclusive timestamp range; with no ids, WHERE goes straight to the
		/// range.
		/// </summary>
		private string createSensorDataQueryString(List<Guid> sensorIdList, DateTime start, DateTime finish, bool countMode, int rangeStart, int limit) {
			string s = @"SELECT SensorData.veo_sensor_id,BacnetObjectDescriptor.name,BacnetObjectDescriptor.description,SensorData.timestamp,SensorData.value_float,SensorData.value_int
";
			if (countMode) {
				s = @"SELECT COUNT(*)
";
			}

			StringBuilder whereClause = new StringBuilder ();
			whereClause.Append ("\nWHERE ");
			for (int i = 0; i < sensorIdList.Count; i++) {
				if (i == 0) {
					whereClause.Append ("(");
				}
				if (i > 0) {
					whereClause.Append (" OR ");
				}
				whereClause.Append ("SensorData.veo_sensor_id = '{");
				whereClause.Append (sensorIdList[i].ToString());
				whereClause.Append("}'");
			}
			if (sensorIdList.Count > 0) {
				whereClause.Append (")\nAND ");
			}

			string startStr,finishStr;
			// The bounds are written as given with no zone conversion, so they must already be UTC
			// to match stored timestamps, as the defaults are; a local value set through
			// QueryStart or QueryFinish is compared as if it were UTC.
			startStr = start.ToString (ISODateFormatStr);
			finishStr = finish.ToString (ISODateFormatStr);

			whereClause.Append("SensorData.timestamp >= '");
			whereClause.Append(startStr);
			whereClause.Append("' AND SensorData.timestamp <= '");
			whereClause.Append(finishStr);
			whereClause.Append("'\n");

			// The where clause begins with a newline, which separates it from the ON condition it
			// follows.
			string q = s + @"FROM SensorData
				LEFT JOIN BacnetObjectDescriptor
				ON BacnetObjectDescriptor.veo_sensor_id = SensorData.veo_sensor_id" + whereClause.ToString ();
			
			// Outside count mode, rows are sorted by sensor and then by time, which keeps each
			// sensor's readings together and gives pages a defined order, followed by LIMIT
			// rangeStart,limit.
			if (!countMode) {
				q = q + @"ORDER BY SensorData.veo_sensor_id,SensorData.timestamp
				LIMIT " + rangeStart + "," + limit + ";";
			}
			return q;
		}

		private List<string> getColumnNames(string tableName) {
			List<string> colNames = new List<string> ();
			try {
				using (MySqlConnection conn = new MySqlConnection (connectionString)) {
					conn.Open ();

					// show columns from the table
					string s = "SHOW COLUMNS FROM `" + (tableName ?? string.Empty).Replace ("`", "``") + "`";
					MySqlCommand cmd = new MySqlCommand (s, conn);
					MySqlDataReader rdr = cmd.ExecuteReader ();
					while (rdr.Read ()) {
						colNames.Add (rdr.GetString (0));
					}
					rdr.Close ();
					conn.Close ();
				}
			} catch (Exception e) {
				MessageBox.Show ("Exception: " + e.Message);
			}
			return colNames;
		}

		public DateTime QueryStart {
			set { queryStart = value; }
			get { return queryStart; }
		}

		public DateTime QueryFinish {
			set { queryFinish = value; }
			get { return queryFinish; }
		}

		/// <summary>
		/// Routes a selection by table id: the polling-group sheet sets the active group, either
		/// sensor sheet replaces the sensor selection, and any other table changes neither. The
		/// clipboard command is cleared on every call and rebuilt only for the all-sensors sheet.
		/// </summary>
		public void GuidSelectionChanged(Guid tableId, List<Guid> list, Excel.Range visibleCells) {
			if (TABLE_ID_PollingGroups.Equals(tableId)) {

				// polling group list, save polling group id
				if (list.Count > 0) {
					// Only the first id is kept when several are chosen; the prompt is just a
					// warning.
					activePollingGroupId = list [0];
					Globals.ThisAddIn.ReportStatus("Current polling group: " + activePollingGroupId);
					if (list.Count > 1)
						MessageBox.Show ("Please select one polling group at a time");
				} else {
					activePollingGroupId = Guid.Empty;
				}
			} else if (TABLE_ID_AllSensors.Equals(tableId) || TABLE_ID_SensorsInPollingGroup.Equals(tableId)) {
				// all sensors list or in pg list, save sensor ids
				selectedSensorIdList.Clear ();
				selectedSensorIdList.AddRange (list);
				Globals.ThisAddIn.ReportStatus("Selected " + selectedSensorIdList.Count + " sensors");
			}

			clipboardString = string.Empty;
			if (TABLE_ID_AllSensors.Equals (tableId)) {
				int i = 0;
				// Only the first area of the visible cells, and the first row in that area, are
				// used.
				foreach (Excel.Range area in visibleCells.Areas) {
					if (i == 0) {
						// selected
						int j = 0;
						foreach (Excel.Range r in area.Rows) {
							if (j == 0) {
								// first selected only
								Excel.Range row = r.EntireRow;
								// Cells are relative to the entire row, so columns 2–4 are sheet
								// columns B–D, matching device, obj. type and obj. instance in the
								// GetBODs layout when the table starts in column A.
								Excel.Range deviceCell = row.Cells [1, 2] as Excel.Range;
								Excel.Range objectTypeCell = row.Cells [1, 3] as Excel.Range;
								Excel.Range objectInstanceCell = row.Cells [1, 4] as Excel.Range;
								// For example, device 1001, type 0 and instance 3 give
								// read:1001:0:3:85.
								clipboardString = "read:" + deviceCell.Value2 + ":" + objectTypeCell.Value2 + ":" + objectInstanceCell.Value2 + ":85";
								j++;
							}
						}
						i++;
					}
				}
			}
        }

		public void CopyReadSensorCommandToClipboard() {
			// clipboardString stays null until the first selection event and is empty after any
			// selection outside the all-sensors sheet.
			if (clipboardString == null || clipboardString.Equals (string.Empty)) {
				MessageBox.Show ("No valid clipboard text available");
				return;
			}

			Clipboard.SetText (this.clipboardString);
		}

		/// <summary>
		/// Sends one alarm request per selected object. The fixed heading line is always present;
		/// the name, current parameter value and local time are added only when the table finds a
		/// record for that id.
		/// </summary>
		public void RequestTriggerAlarm() {
			VEOTable t = Globals.ThisAddIn.GetActiveVeoTable();
			List<string> selectedIdList = t.GetSelectedVeoObjectIdList();
			foreach (String veoId in selectedIdList) {
                List<string> alarmValues = new List<string>();
                alarmValues.Add("ALARM!!        Temperature Out of Range");

                // new Guid throws FormatException on an id that does not parse, and nothing here
                // catches it.
                Record op = t.getObjectPropertyWithVeoId(new Guid(veoId));

                if (op != null) {
                    // A found record must be a RevitParameter, since the result of the cast is
                    // used without a null check.
                    RevitParameter rp = op as RevitParameter;
                    string name = rp.GetField(ObjectProperty.FMD_PROPERTY_NAME).ValueString;
                    alarmValues.Add("      name: \t\t" + name);
                    alarmValues.Add("      temperature: \t" + rp.GetRevitParameterValue());
                    alarmValues.Add("      updated: \t\t" + DateTime.Now.ToString());
                }

                string local_viewer_url = Globals.ThisAddIn.GetLocalViewerURL();

                M6Geometry.Utility.ExternalRequestHelperResult result = M6Geometry.Utility.ExternalRequestHelper.RequestAlarm(veoId, local_viewer_url, Guid.Empty.ToString(), alarmValues, m6pb_cs.Guid.Convert(Globals.ThisAddIn.ActiveVEOProject.ProjectId), Guid.Empty);
                if (result.Success) {
                    Globals.ThisAddIn.ReportStatus(result.Response);
				} else {
					// A failed request shows its error and the loop moves on to the next id.
					MessageBox.Show(result.ErrorMessage);
				}
			}
		}

		/// <summary>
		/// Unlike the trigger path, all selected ids go out in a single request, and an empty
		/// selection sends nothing.
		/// </summary>
		public void RequestAlarmReturnToNormal() {
			VEOTable t = Globals.ThisAddIn.GetActiveVeoTable();
			List<string> idList = t.GetSelectedVeoObjectIdList();
			if (idList.Count == 0) {
				return;
			}
		
			string local_viewer_url = Globals.ThisAddIn.GetLocalViewerURL();

			M6Geometry.Utility.ExternalRequestHelperResult result = M6Geometry.Utility.ExternalRequestHelper.RequestAlarmReturnToNormal(idList, local_viewer_url, Guid.Empty.ToString(), m6pb_cs.Guid.Convert(Globals.ThisAddIn.ActiveVEOProject.ProjectId), Guid.Empty);
			if (result.Success) {
                Globals.ThisAddIn.ReportStatus(result.Response);
				return;
			}

			MessageBox.Show(result.ErrorMessage);
		}
		
	}
}
