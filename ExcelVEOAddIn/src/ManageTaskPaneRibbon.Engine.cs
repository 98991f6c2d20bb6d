using System.Linq;
using Microsoft.Office.Tools.Ribbon;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelVEOAddIn
{
    /// <summary>
    /// The admin menu's engine dialogs: the Advanced dialog and the schema dialog, both run by
    /// ThisAddIn's VEOEngine, which hands their results back through VEOExcelUI.
    /// </summary>
    partial class ManageTaskPaneRibbon
    {
        /// <summary>
        /// The project's tables (without the saved queries' own table), the saved queries and the
        /// admin flags go in; the dialog's changes come back through VEOExcelUI on Apply.
        /// </summary>
        private void buttonAdvanced_Click(object sender, RibbonControlEventArgs e)
        {
            ThisAddIn addIn = Globals.ThisAddIn;
            addIn.VeoEngine.ShowAdvancedForm(addIn.ServerUrl,
                rmdsWithTable.Where(r => !r.RecordTypeName.Equals("SavedQuery")).OrderBy(r => r.RecordTypeName).ToList(),
                addIn.SavedQueryMap, menuAdminOptions.Visible,
                // EnableMITARELMode shows the item deleter and UIManager.Reset hides it again.
                btnItemDeleter.Visible,
                addIn.AdminPreserveModificationDetails, addIn.AdminCanModifyReadOnly, addIn.ShowLocationIDFields);
        }

        /// <summary>
        /// Designs a new table from the active sheet's name and header row; the table definition
        /// becomes a pending change that Save publishes.
        /// </summary>
        private void buttonDesignTable_Click(object sender, RibbonControlEventArgs e)
        {
            if (Globals.ThisAddIn.preConnectionCheck() && Globals.ThisAddIn.CanUserWriteToProject())
            {
                Excel.Worksheet sheet = (Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;
                Globals.ThisAddIn.VeoEngine.ShowSchemaDialog(sheet.Name, VEOExcelUtil.GetHeaderNames());
            }
        }
    }
}
