namespace ExcelVEOAddIn
{
    using Microsoft.Office.Tools.Ribbon;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "10.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonReadOnlyCollection {
        
        internal ManageTaskPaneRibbon ManageTaskPaneRibbon {
            get {
                return this.GetRibbon<ManageTaskPaneRibbon>();
            }
        }
    }
}
