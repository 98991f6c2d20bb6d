/*
 * Callback for selection changes, reporting a table's Guid and the selected Guids.
 */
using System;
using System.Collections.Generic;

namespace ExcelVEOEngine {
    public interface IVEOTableListener {
        void GuidSelectionChanged(Guid tableId, List<Guid> list);
    }
}
