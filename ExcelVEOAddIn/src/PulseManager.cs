/*
 * Front end for sensor-network administration. Each method delegates to one shared BACnetAdmin,
 * and the fetching methods turn its rows into Excel tables through the add-in. Polling groups and
 * their sensors are read synchronously, into one table each. All BODs and all sensor data are read
 * on a separate STA thread in pages of 1000 rows, and each page is handed to the add-in's
 * Dispatcher to be written. Every table built here uses column 1 for VEO object ids and registers
 * the BACnetAdmin as its listener before its sheet is activated.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ExcelVEOAddIn {
    public class PulseManager {
        #region private variables
        /// <summary>
        /// Shared by every call, so settings stored on it by the setters below persist for later
        /// calls.
        /// </summary>
        private BACnetAdmin bacnetAdmin;
        #endregion

        public PulseManager() {
            this.bacnetAdmin = new BACnetAdmin();
        }

        #region public interface
        /// <summary>
        /// Query window bounds are stored on the shared BACnetAdmin rather than passed to each
        /// fetch.
        /// </summary>
        internal void SetQueryStart(DateTime start) {
            bacnetAdmin.QueryStart = start;
        }
        internal void SetQueryFinish(DateTime end) {
            bacnetAdmin.QueryFinish = end;
        }

        internal void SetConnectionString_Garvorio() {
            bacnetAdmin.SetConnectionString_Columbia();
        }

        internal void SetConnectionString_Demo() {
            bacnetAdmin.SetConnectionString_Demo();
        }

        /// <summary>
        /// Fetches the rows, converts them to a 2-D array and creates or updates the table. It then
        /// marks column 1 as the VEO id column, attaches the listener and shows the sheet.
        /// </summary>
        internal void GetPollingGroups() {
            List<List<Object>> pollingGroups = bacnetAdmin.GetPollingGroups();
            Object[,] objArray = Globals.ThisAddIn.convertListToObjectArray(pollingGroups);
            Globals.ThisAddIn.CreateOrUpdateVEOTable(BACnetAdmin.TABLE_ID_PollingGroups, "Polling Groups", objArray, true, true, true);
            Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_PollingGroups, string.Empty).SetColumnIndexUsedForVeoObjectId(1);
            Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_PollingGroups, string.Empty).AddVEOTableListener(bacnetAdmin);
            ((Microsoft.Office.Interop.Excel._Worksheet)Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_PollingGroups, string.Empty).Worksheet).Activate();
        }

        /// <summary>
        /// Same sequence as GetPollingGroups, applied to the current polling group's sensors and
        /// written to a separate table.
        /// </summary>
        internal void GetSensorsInPollingGroup() {
            List<List<Object>> pollingGroups = bacnetAdmin.GetSensorsInPollingGroup();
            Object[,] objArray = Globals.ThisAddIn.convertListToObjectArray(pollingGroups);
            Globals.ThisAddIn.CreateOrUpdateVEOTable(BACnetAdmin.TABLE_ID_SensorsInPollingGroup, "Current Polling Group", objArray, true, true, true);
            Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_SensorsInPollingGroup, string.Empty).SetColumnIndexUsedForVeoObjectId(1);
            Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_SensorsInPollingGroup, string.Empty).AddVEOTableListener(bacnetAdmin);
            ((Microsoft.Office.Interop.Excel._Worksheet)Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_SensorsInPollingGroup, string.Empty).Worksheet).Activate();
        }

        internal void GetAllBODs() {
            // Runs the paged fetch off the calling thread. The apartment state is set before Start
            // because it cannot be changed once the thread is running.
            Thread newThread = new Thread(new ThreadStart(backgroundGetAllBODs));
            newThread.SetApartmentState(ApartmentState.STA);
            newThread.Start();
        }

        /// <summary>
        /// Signature shared by both page handlers, so the worker can pass either one to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void handleDatabaseUpdateDelegate(int rangeStart, Object[,] objectArray, bool autofitColumns);

        private void backgroundGetAllBODs() {
            // A count below 1 means no connection is opened and no table is touched.
            int count = bacnetAdmin.GetBODCount();
            if (count < 1) {
                return;
            }
            bool notDone = true;
            int rangeStart = 0;
            // Page size. For a count of 2500, pages start at 0, 1000 and 2000; after the third,
            // rangeStart reaches 3000 and the loop ends.
            int rangeLength = 1000;
            // The timer starts after the count query and stops after the connection is closed.
            DateTime t1 = DateTime.Now;
            // One connection is reused for every page and closed after the loop.
            Guid connectionId = bacnetAdmin.OpenMultiQueryConnection();
            while (notDone) {
                Globals.ThisAddIn.ReportStatus("requesting BODs starting from " + rangeStart);
                List<List<Object>> pollingGroups = bacnetAdmin.GetBODs(rangeStart, rangeLength, connectionId);
                Object[,] objArray = Globals.ThisAddIn.convertListToObjectArray(pollingGroups);

                // Invoke waits until the page has been written, so pages reach the table in order.
                Globals.ThisAddIn.Dispatcher.Invoke(new handleDatabaseUpdateDelegate(handleDatabaseUpdateForBODPage), new object[] { rangeStart, objArray, false });
                rangeStart += rangeLength;
                if (rangeStart >= count) {
                    notDone = false;
                    Object[,] empty = new object[0, 0];
                    // The final call, with rangeStart -1 and an empty array, writes no rows but
                    // asks the table to autofit its columns.
                    Globals.ThisAddIn.Dispatcher.Invoke(new handleDatabaseUpdateDelegate(handleDatabaseUpdateForBODPage), new object[] { -1, empty, true });
                }
                // Short pause between pages before the next request.
                Thread.Sleep(150);
            }
            bacnetAdmin.CloseMultiQueryConnection(connectionId);
            DateTime t2 = DateTime.Now;
            TimeSpan TotalTime = t2.Subtract(t1);
            Globals.ThisAddIn.ReportStatus("Sensor descriptors retrieved in " + TotalTime.TotalSeconds.ToString("0.000") + " secs     (" + count + " BODs)");
        }

        private void handleDatabaseUpdateForBODPage(int rangeStart, Object[,] objectArray, bool autofitColumns) {
            // Only the page at rangeStart 0 passes true for both create flags; later pages and the
            // finishing call at -1 pass false.
            bool isFirstTask = rangeStart == 0;
            int taskCount = objectArray.GetUpperBound(0) + 1;
            // Row count comes from the first dimension. The finishing call has no rows but still
            // runs, because autofitColumns is true.
            if (taskCount > 0 || autofitColumns) {
                Globals.ThisAddIn.CreateOrUpdateVEOTable(BACnetAdmin.TABLE_ID_AllSensors, "All Sensors", objectArray, isFirstTask, isFirstTask, autofitColumns);
            }
            // Repeated for every page, including the finishing call.
            Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_AllSensors, string.Empty).SetColumnIndexUsedForVeoObjectId(1);
            Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_AllSensors, string.Empty).AddVEOTableListener(bacnetAdmin);
            ((Microsoft.Office.Interop.Excel._Worksheet)Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_AllSensors, string.Empty).Worksheet).Activate();
        }

        /// <summary>
        /// Same handling as the BOD page handler, but writes to the Sensor Query table.
        /// </summary>
        private void handleDatabaseUpdateForSensorDataPage(int rangeStart, Object[,] objectArray, bool autofitColumns) {
            bool isFirstTask = rangeStart == 0;
            int taskCount = objectArray.GetUpperBound(0) + 1;
            if (taskCount > 0 || autofitColumns) {
                Globals.ThisAddIn.CreateOrUpdateVEOTable(BACnetAdmin.TABLE_ID_SensorData, "Sensor Query", objectArray, isFirstTask, isFirstTask, autofitColumns);
            }
            Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_SensorData, string.Empty).SetColumnIndexUsedForVeoObjectId(1);
            Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_SensorData, string.Empty).AddVEOTableListener(bacnetAdmin);
            ((Microsoft.Office.Interop.Excel._Worksheet)Globals.ThisAddIn.getVeoTable(BACnetAdmin.TABLE_ID_SensorData, string.Empty).Worksheet).Activate();
        }

        internal void GetSensorData() {
            Thread newThread = new Thread(new ThreadStart(backgroundGetSensorData));
            newThread.SetApartmentState(ApartmentState.STA);
            newThread.Start();
        }

        private void backgroundGetSensorData() {
            // Same paging as backgroundGetAllBODs: 1000 rows per request over one connection, each
            // page written through the Dispatcher, then a final autofit call.
            int count = bacnetAdmin.GetSensorDataCount();
            if (count < 1) {
                return;
            }
            bool notDone = true;
            int rangeStart = 0;
            int rangeLength = 1000;
            DateTime t1 = DateTime.Now;
            Guid connectionId = bacnetAdmin.OpenMultiQueryConnection();
            while (notDone) {
                Globals.ThisAddIn.ReportStatus("requesting sensor data starting from " + rangeStart);
                List<List<Object>> pollingGroups = bacnetAdmin.GetSensorData(rangeStart, rangeLength, connectionId);
                Object[,] objArray = Globals.ThisAddIn.convertListToObjectArray(pollingGroups);

                Globals.ThisAddIn.Dispatcher.Invoke(new handleDatabaseUpdateDelegate(handleDatabaseUpdateForSensorDataPage), new object[] { rangeStart, objArray, false });
                rangeStart += rangeLength;
                if (rangeStart >= count) {
                    notDone = false;
                    Object[,] empty = new object[0, 0];
                    Globals.ThisAddIn.Dispatcher.Invoke(new handleDatabaseUpdateDelegate(handleDatabaseUpdateForSensorDataPage), new object[] { -1, empty, true });
                }
                Thread.Sleep(150);
            }
            bacnetAdmin.CloseMultiQueryConnection(connectionId);
            DateTime t2 = DateTime.Now;
            TimeSpan TotalTime = t2.Subtract(t1);
            Globals.ThisAddIn.ReportStatus("Sensor data retrieved in " + TotalTime.TotalSeconds.ToString("0.000") + " secs     (" + count + " values)");
        }

        /// <summary>
        /// Selection and alarm commands go straight to BACnetAdmin, which is also the listener
        /// registered on the tables built here.
        /// </summary>
        internal void AddSelectedSensorsToCurrentPollingGroup() {
            bacnetAdmin.AddSelectedSensorsToCurrentPollingGroup();
        }

        internal void RemoveSelectedSensorsFromCurrentPollingGroup() {
            bacnetAdmin.RemoveSelectedSensorsFromCurrentPollingGroup();
        }

        internal void CopyReadSensorCommandToClipboard() {
            bacnetAdmin.CopyReadSensorCommandToClipboard();
        }

        internal void RequestTriggerAlarm() {
            bacnetAdmin.RequestTriggerAlarm();
        }

        internal void RequestAlarmReturnToNormal() {
            bacnetAdmin.RequestAlarmReturnToNormal();
        }
        #endregion
    }
}
