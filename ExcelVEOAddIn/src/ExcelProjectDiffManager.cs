/*
 * Extends the base handling of a label-creation response by writing each newly assigned id name
 * back into its worksheet cell. The base method builds the mapping list; when it has at most 25
 * entries, each one finds its table by record type and its cell by instance id and id field, and
 * the cell gets the new name. Larger lists show a message and leave the cells for the next server
 * query.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;

using m6pb_cs;
using Google.ProtocolBuffers;
using Messenger_CSharp;
using Microsoft.Office.Tools.Excel;
using Microsoft.Office.Interop.Excel;
using ExcelVEOEngine;
using Scaffold_CSharp;


namespace ExcelVEOAddIn {
    class ExcelProjectDiffManager : Scaffold_CSharp.ProjectDiffManager {
        internal ExcelProjectDiffManager(Managers managers) : base(managers)
        {
        }

        protected override List<SpiidMappingItem> HandleCreateLabelResponse(CreateLabelsResponse clr, SpiidRequestBatch batch, Action<string,string> HandleDirNodeRename=null) {

            // Directory-node renames are not handled here, so passing a callback throws.
            if (HandleDirNodeRename != null)
                throw new NotSupportedException();

            var mappingList = base.HandleCreateLabelResponse(clr, batch, HandleDirNodeRename);

            var processUpdates = true;
            // With 25 mappings the cells are written; with 26 none are.
            if (mappingList.Count > 25) {
                MessageBox.Show("There are too many Id cells to update quickly.  They will be updated after the next server query.", "Info");
                processUpdates = false;
            }

            if(processUpdates)
                try {
                    // Turning off screen updating and events keeps each cell write from redrawing
                    // Excel or raising sheet event handlers; the finally block turns both back on
                    // even if a write throws.
                    Globals.ThisAddIn.Application.ScreenUpdating = false;
                    Globals.ThisAddIn.Application.EnableEvents = false;

                    foreach (var mapping in mappingList) {
                        var instanceId = m6pb_cs.Guid.Convert(mapping.Spiid.Guid);
                        var veo = Globals.ThisAddIn.getVeoTable(mapping.RmdId);
                        // Mappings whose record type has no table, or whose cell cannot be found,
                        // are skipped.
                        if (veo==null)
                            continue;
                        Microsoft.Office.Interop.Excel.Range cell = veo.GetRangeOfCell(instanceId, mapping.FmdOfSpiidField);
                        if (cell != null)
                            cell.Value2 = mapping.Spiid.Name;
                    }

                } finally {
                    Globals.ThisAddIn.Application.ScreenUpdating = true;
                    Globals.ThisAddIn.Application.EnableEvents = true;
                }

            return mappingList;
        }
    }
}
