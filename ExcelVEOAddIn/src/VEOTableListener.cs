using System;
using System.Collections.Generic;
using m6pb_cs;
using log4net;
using SharedUI;
using Token = System.String;

namespace ExcelVEOAddIn
{
    /**
     * Interface to be implemented by anyone who wishes to listen to when the table selects a guid
     */
    public interface VEOTableListener
    {

        /**
         * Called when a guid is selected in the table.
         * @param list The list of guids that are selected, note if you want only comparable guids this list may be empty, to be completely sure we did not miss a guid use the visibleRange objects.
         * @param visibleCells The range of visible cells of in the same table, in the case of LibraryTable this may only be one cell, but in the case of the ExcelTable it could be many.
         */
        void GuidSelectionChanged(System.Guid tableId, List<System.Guid> list, Microsoft.Office.Interop.Excel.Range visibleCells);
    }
}
