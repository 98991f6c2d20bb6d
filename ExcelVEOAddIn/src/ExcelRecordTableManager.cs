using Scaffold_CSharp;

namespace ExcelVEOAddIn {
    /// <summary>
    /// The add-in's record table manager.
    /// </summary>
    class ExcelRecordTableManager : RecordTableManager {
        internal ExcelRecordTableManager(Managers managers) : base(managers)
        {
        }
    }
}
