/*
 * Forwards the Pulse tab's commands to the add-in's PulseManager, which holds the chosen database
 * and the query span; the ribbon keeps no Pulse state of its own beyond its control labels. The
 * database buttons first switch PulseManager's connection string and then relabel the menu, so the
 * menu text names the last choice made. The two edit boxes go through pulseQueryTime and pass a
 * value on only when it parses, so an empty or unreadable box leaves that end of the span
 * unchanged. Every other button calls one PulseManager method with no arguments from the ribbon.
 */
using System;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;

namespace ExcelVEOAddIn
{
    /// <summary>
    /// The Pulse tab: the BACnet database to use, the time span of sensor queries, and PulseManager's
    /// commands that fill the Pulse sheets, change the current polling group and talk to the viewer.
    /// </summary>
    partial class ManageTaskPaneRibbon
    {
        private void buttonPulseGarvorio_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.PulseManager.SetConnectionString_Garvorio();
            // The menu text is built from the pressed button's own label, so renaming the button
            // in the designer renames the menu text too.
            menuPulseDatabase.Label = "Database: " + buttonPulseGarvorio.Label;
        }

        private void buttonPulseDemo_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.PulseManager.SetConnectionString_Demo();
            menuPulseDatabase.Label = "Database: " + buttonPulseDemo.Label;
        }

        /// <summary>
        /// The box's text as a local date and time, in UTC as the database keeps its timestamps; an
        /// empty box keeps the span as it is.
        /// </summary>
        private static bool pulseQueryTime(RibbonEditBox box, out DateTime utc)
        {
            // MinValue only fills the out parameter; callers read utc only when the result is
            // true.
            utc = DateTime.MinValue;
            // Trim makes a box holding only spaces count as empty, so clearing the box shows no
            // message.
            if (box.Text.Trim().Length == 0)
            {
                return false;
            }
            DateTime local;
            // Parsing follows the current culture, so the order of day and month depends on the
            // user's settings.
            if (!DateTime.TryParse(box.Text, out local))
            {
                MessageBox.Show("Not a date and time: " + box.Text);
                return false;
            }
            // A parsed text with no offset has an unspecified Kind and is converted as local time;
            // in a zone at UTC+2, 10:00 becomes 08:00 UTC.
            utc = local.ToUniversalTime();
            return true;
        }

        private void editBoxPulseQueryStart_TextChanged(object sender, RibbonControlEventArgs e)
        {
            DateTime start;
            if (pulseQueryTime(editBoxPulseQueryStart, out start))
            {
                // Each box updates only its own end of the span; start and finish are never
                // compared here.
                Globals.ThisAddIn.PulseManager.SetQueryStart(start);
            }
        }

        private void editBoxPulseQueryFinish_TextChanged(object sender, RibbonControlEventArgs e)
        {
            DateTime finish;
            if (pulseQueryTime(editBoxPulseQueryFinish, out finish))
            {
                Globals.ThisAddIn.PulseManager.SetQueryFinish(finish);
            }
        }

        private void buttonPulsePollingGroups_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.PulseManager.GetPollingGroups();
        }

        private void buttonPulseGroupSensors_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.PulseManager.GetSensorsInPollingGroup();
        }

        private void buttonPulseAllSensors_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.PulseManager.GetAllBODs();
        }

        private void buttonPulseSensorData_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.PulseManager.GetSensorData();
        }

        private void buttonPulseAddSensors_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.PulseManager.AddSelectedSensorsToCurrentPollingGroup();
        }

        private void buttonPulseRemoveSensors_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.PulseManager.RemoveSelectedSensorsFromCurrentPollingGroup();
        }

        private void buttonPulseCopyReadCommand_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.PulseManager.CopyReadSensorCommandToClipboard();
        }

        private void buttonPulseTriggerAlarm_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.PulseManager.RequestTriggerAlarm();
        }

        private void buttonPulseAlarmToNormal_Click(object sender, RibbonControlEventArgs e)
        {
            Globals.ThisAddIn.PulseManager.RequestAlarmReturnToNormal();
        }
    }
}
