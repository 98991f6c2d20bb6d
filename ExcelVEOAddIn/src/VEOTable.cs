using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ExcelVEOEngine;
using Google.ProtocolBuffers;
using M6Geometry.ObjectProperties;
using M6Geometry.Utility;
using Microsoft.Office.Interop.Excel;
using m6pb_cs;
using Scaffold_CSharp;
using SharedUI_CSharp;
using VeoGeneral;
using Range = Microsoft.Office.Interop.Excel.Range;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;

namespace ExcelVEOAddIn
{
    public class VEOTable
    {
        #region Member variables
        private Guid tableId;
        private string tableName;
        private Microsoft.Office.Interop.Excel.Worksheet worksheet;

        private bool settingCellValue = false;

        private bool currentlyProcessingUpdate = false;

        // Holds the previously selected value, used to implement read only fields.
        private object lastSelectedCellValue;

        // Holds metadata currently associated with this table
        private RecordMetadata activeMetadata;

        // Holds RUID currently associated with this table
        private RecordUIDescriptor activeRuid;

        // Holds the row count in worksheet as of the last sync
        // (i.e. as of the last table insertion or update)
        private int lastKnownRowCount;

        // Need to cache adapter because we can't find the column index for VEO Object ID anymore
        private RecordToRowAdapter adapter;
        #endregion  // Member variables


        private int columnIndexUsedForVeoObjectId = -1;

        public int ColumnIndexUsedForInstanceId
        {
            get { return adapter.ColumnIndexUsedForPropertyId; }
        }

        private Dictionary<Guid, Record> objectPropertyMap = new Dictionary<Guid, Record>();

        private int highestRow = 1;
        private int colNumMin = 1;
        private int colNumMax = 1;

        private List<string> selectedVeoObjectIdStrings = new List<string>();


        private List<VEOTableListener> veoTableListenerList = new List<VEOTableListener>();


        private int headerRow = 1;

        // The maximum number of rows to create in a single ProjectDiff;
        private int MAX_ROWS_PER_DIFF = 10000;

        // The maximum number of columns that we will attempt to read
        private int MAX_COLUMN_COUNT = 1000;

        // Save the last selected property Id and value pairs for the whole worksheet.
        // This is used to handle the edit to the Property ID column.
        private Dictionary<int, object> lastSelectedPropertyIdValueMap = new Dictionary<int, object>();

        private object missing = System.Type.Missing;
        #region Class methods
        public VEOTable(Guid tableId, string tableName, Microsoft.Office.Interop.Excel.Worksheet worksheet)
        {
            this.tableId = tableId;
            this.tableName = tableName;
            this.worksheet = worksheet;

            this.worksheet.Tab.Color = VeoUtil.GetExcelColor(System.Drawing.Color.Red);

        }
        #endregion Class methods

        #region Public properties
        public RecordMetadata ActiveMetadata
        {
            get { return activeMetadata; }
            set { activeMetadata = value; }
        }

        public RecordUIDescriptor ActiveRuid
        {
            get { return activeRuid; }
        }
        #endregion Public properties

        #region TableListener methods

        public void AddVEOTableListener(VEOTableListener listener)
        {
            if (!veoTableListenerList.Contains(listener))
            {
                veoTableListenerList.Add(listener);
            }
        }

        public void RemoveVEOTableListener(VEOTableListener listener)
        {
            veoTableListenerList.Remove(listener);
        }

        public List<string> GetSelectedVeoObjectIdList()
        {
            return new List<string>(selectedVeoObjectIdStrings);
        }

        public List<Guid> GetSelectedGuids()
        {
            List<Guid> returnValue = new List<Guid>();

            foreach (string veoId in selectedVeoObjectIdStrings)
            {
                returnValue.Add(new Guid(veoId));
            }

            return returnValue;
        }
        #endregion TableListener methods

        #region Public methods
        /// <summary>
        /// Set the column index used for VEO object id.
        /// </summary>
        /// <param name="colIndex"></param>
        public void SetColumnIndexUsedForVeoObjectId(int colIndex)
        {
            columnIndexUsedForVeoObjectId = colIndex;
        }
        public void MarkEditableFields()
        {
            this.adapter.MarkEditableFields(worksheet, headerRow);
        }
        #endregion Public methods

        #region Private methods

        // Helper function for beginning a table update.  Call this function at the beginning of any table
        // update.
        private void beginTableUpdate()
        {

            ExcelUtil.ExcelTryCatchRepeat(delegate()
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;
                currentlyProcessingUpdate = true;
            }
            , 20, 50);
        }

        // Helper function for ending a table update.  Call this function at the end (or in a finally block)
        // of any table update.
        private void endTableUpdate()
        {
            ExcelUtil.ExcelTryCatchRepeat(delegate()
            {
                currentlyProcessingUpdate = false;
                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;

                lastKnownRowCount = worksheet.UsedRange.Rows.Count;
            }
            , 20, 50);
        }


        public void UpdateOptimized(RecordMetadata rmd, List<Record> objectPropertyList, bool replaceTable)
        {
            beginTableUpdate();

            // save the state of the worksheet before we modify it
            VEOTableState state = new VEOTableState(worksheet);

            //Turn off autofilter
            worksheet.AutoFilterMode = false;

            try
            {
                // The adapter is created once, from the first metadata, and kept afterwards. A
                // later call with different metadata still uses the first adapter.
                if (adapter == null)
                {
                    adapter = RecordToRowAdapterFactory.GetAdapter(rmd);
                }

                // Replacing the table clears the cells, the backing map and the selection. It also
                // sets up validators: auto tag fields show a warning, and unique id fields are
                // checked for duplicates.
                if (replaceTable)
                {
                    if (rmd.HasRecordTableInfo)
                    {
                        foreach (int i in rmd.RecordTableInfo.AutoTagFieldList)
                        {
                            adapter.SetValidatorForField(rmd.FieldMetadataList[i], showAutoTagWarning);
                        }
                        foreach (int i in rmd.RecordTableInfo.UniqueIdTagList)
                        {
                            adapter.SetValidatorForField(rmd.FieldMetadataList[i], runDuplicateIdentifierCheck);
                        }
                    }
                    this.columnIndexUsedForVeoObjectId = -1;
                    selectedVeoObjectIdStrings.Clear();
                    worksheet.Cells.Clear();
                    objectPropertyMap.Clear();
                    highestRow = 1;
                }

                // The project role table always uses the built-in ProjectRoleRecord metadata in
                // place of the one passed in.
                if (m6pb_cs.Guid.Convert(rmd.Id) == ProjectRoleRecord.RecordMetadataId)
                {
                    // Since Project role addin is already deprecated, use Project Role Record with RecordAccessRoleRef without object scope
                    rmd = ProjectRoleRecord.RecordMetadata;
                }

                activeRuid = rmd.DefaultRuid;

                headerRow = 1;
                Range rangeToAutoFit = null;


                if (objectPropertyList.Count > 0)
                {
                    int startRow = 2; // put the rows of new data beneath the headers
                    // When appending, new rows go under the last written row. For example, with
                    // highestRow 11, they start on row 12.
                    if (!replaceTable)
                    {
                        startRow = highestRow + 1;
                    }
                    rangeToAutoFit = addRowsOptimized(objectPropertyList, startRow);
                }
                AdjustColumnWidths(rangeToAutoFit);

                adapter.PrepareWorksheet(worksheet, headerRow);

                // restore the state after we're done adding data to the worksheet
                state.restoreState(worksheet);
            }
            finally
            {
                endTableUpdate();
            }
        }

        private bool showAutoTagWarning(FieldMetadata fmd, Field.Builder field, Record record)
        {
            // if the input is too long to be an AutoTag field then just stop here.
            if (field.HasValueString && field.ValueString.Length > 255)
            {
                MessageBox.Show("The value entered is longer than the maximum allowed length for Tag values (255 characters)", "Error");
                return false;
            }

            // if we're supposed to show the warning then do so
            if (Globals.ThisAddIn.WarnOnAutoTag)
            {
                MessageBoxWithCheckbox cb = new MessageBoxWithCheckbox("You have updated an Auto Tag field.\nThe corresponding tag in the VEO Viewer will not be updated automatically.\nUse the Batch Auto Tag feature to update this information in the model.",
                    "VEO Excel Plugin", "Cancel", "OK", true);
                cb.ShowDialog();
                if (cb.IsChecked)
                {
                    // if true then they don't want to see the warning anymore.
                    Globals.ThisAddIn.WarnOnAutoTag = false;
                }
                // If they chose to cancel then reject the change
                if (cb.DialogResult == DialogResult.Yes)
                {
                    return false;
                }
            }
            return true;
        }

        private bool runDuplicateIdentifierCheck(FieldMetadata fmd, Field.Builder field, Record record)
        {
            object fieldValue = Record.GetFieldValueAsExcelObject(field, null);
            // An identifier that is null or blank is always rejected, because it cannot be checked
            // for uniqueness.
            if (fieldValue == null || String.IsNullOrEmpty(fieldValue.ToString()))
            {
                MessageBox.Show("A blank identifier may cause unexpected behavior. Please use a unique value for the identifier.");
                return false;
            }

            // The record being edited is left out by its instance id, so a record is never
            // reported as a duplicate of itself.
            IEnumerable<Field.Builder> otherFieldValues = from kvp in objectPropertyMap
                                                          where kvp.Key != record.InstanceId
                                                          select kvp.Value.GetField(fmd);

            foreach (Field.Builder otherField in otherFieldValues)
            {
                if (Record.FieldValuesEqual(fmd, field, otherField))
                {
                    MessageBox.Show(String.Format("Identifier is already associated with another record: {0}", fieldValue.ToString()));
                    return false;
                }
            }

            return true;
        }

        private void AdjustColumnWidths(Range range)
        {
            if (range != null)
            {
                range.EntireRow.AutoFit();
                range.EntireColumn.AutoFit();
            }
        }

        private Range addRowsOptimized(List<Record> objectPropertyList, int startRow)
        {
            int rowCount = objectPropertyList.Count;
            int colCount = adapter.ColumnCount;

            // store all the data in an object array
            object[,] objectArray = new object[rowCount, colCount];
            // Each record is also stored in the backing map by instance id. A duplicate id
            // overwrites the older entry.
            for (int i = 0; i < rowCount; i++)
            {
                adapter.LoadRecordIntoRow(ref objectArray, i, objectPropertyList[i]);

                // add the new object data to our backing map.
                objectPropertyMap[objectPropertyList[i].InstanceId] = objectPropertyList[i];
            }

            Range rangeToAutoFit = null;

            try
            {
                // mass import the data

                // get range to import data
                rangeToAutoFit = (Range)worksheet.get_Range(worksheet.Cells[startRow, 1], worksheet.Cells[startRow + rowCount - 1, colCount]);

                // import data
                rangeToAutoFit.Value2 = objectArray;

                highestRow += objectPropertyList.Count;

                //resets the max number of rows in the sheet
                Range actualRange = ExcelUtil.GetActualUsedRange(worksheet);
                lastKnownRowCount = actualRange.Rows.Count;
            }
            catch (OutOfMemoryException)
            {
                MessageBox.Show("The data is too large for Excel to handle. Please consider using queries instead.", "VEO Excel Plugin");
                rangeToAutoFit = null;
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception encountered on trying to populate VEO Table: " + e.Message, "VEO Excel Plugin");
            }

            return rangeToAutoFit;
        }


        public void Update(object[,] objectArray, bool replaceTable, bool firstRowIsHeader, bool autoFitColumns)
        {

            beginTableUpdate();


            this.columnIndexUsedForVeoObjectId = -1;
            selectedVeoObjectIdStrings.Clear();

            try
            {
                if (replaceTable)
                {
                    worksheet.Cells.Clear();
                    highestRow = 1;
                    colNumMin = 1;
                    colNumMax = 1;
                }

                int startRow = highestRow;
                int numRowsToAdd = objectArray.GetUpperBound(0) + 1;
                int colNumMaxForsTheseRows = objectArray.GetUpperBound(1) + 1;
                // colNumMax is kept one higher than the widest block written so far. For example,
                // a 5-column block sets it to 6.
                if (colNumMaxForsTheseRows >= colNumMax)
                {
                    colNumMax = colNumMaxForsTheseRows + 1;
                }

                if (numRowsToAdd > 0)
                {
                    Range range = (Range)worksheet.get_Range(worksheet.Cells[startRow, 1], worksheet.Cells[startRow + numRowsToAdd - 1, colNumMaxForsTheseRows]);
                    range.Value2 = objectArray;
                    highestRow += numRowsToAdd;

                    if (firstRowIsHeader)
                    {
                        range = (Range)worksheet.get_Range(worksheet.Cells[1, 1], worksheet.Cells[1, colNumMaxForsTheseRows]);
                        range.Font.Bold = true;
                    }
                }

                if (autoFitColumns)
                {
                    for (int i = this.colNumMin; i <= this.colNumMax; i++)
                    {
                        Range rangeToAutoFit = worksheet.Cells[missing, i] as Range;
                        double w = Convert.ToDouble(rangeToAutoFit.EntireColumn.ColumnWidth);
                        // If a column was hidden, than autofit won't work.  So give it some width, then autofit
                        if (w == 0.0)
                        {
                            rangeToAutoFit.EntireColumn.ColumnWidth = 1;
                        }
                        rangeToAutoFit.EntireColumn.AutoFit();
                    }
                }
            }
            finally
            {
                endTableUpdate();
            }
        }


        public void HandleSheetSelectionChange(Range Target)
        {
            // figure out if we actually need the special cells below or not
            int maxRow = worksheet.UsedRange.Rows.Count;
            int rowCount = Target.Rows.Count;
            int areaCount = Target.Areas.Count;

            Range rangeToEvaluate;
            // SpecialCells is used only for multi-row or multi-area selections, so rows hidden by
            // a filter are left out. A single row is used as is.
            if (rowCount == 1 && areaCount == 1)
            {
                rangeToEvaluate = Target;
            }
            else
            {
                rangeToEvaluate = Target.SpecialCells(XlCellType.xlCellTypeVisible, System.Type.Missing);
            }

            selectedVeoObjectIdStrings.Clear();
            if (columnIndexUsedForVeoObjectId > -1)
            {
                int count = rangeToEvaluate.Areas.Count;
                if (count > 0)
                {
                    foreach (Range rangeArea in rangeToEvaluate.Areas)
                    {
                        foreach (Range rangeRow in rangeArea.Rows)
                        {
                            Range rowRange = rangeRow.EntireRow;
                            Range veoObjectIdCell = rowRange.Cells[1, this.columnIndexUsedForVeoObjectId] as Range;
                            int row = veoObjectIdCell.Row;
                            int column = veoObjectIdCell.Column;

                            // Rows past the used range end this area's loop. This keeps
                            // whole-column selections from walking the entire sheet.
                            if (row > maxRow)
                            {
                                break;
                            }

                            if (veoObjectIdCell.Value2 != null)
                            {
                                try
                                {
                                    string veoIdString = veoObjectIdCell.Value2.ToString();
                                    // Parsing checks that the cell holds a GUID. Cells that do not
                                    // parse are reported in the status bar and skipped.
                                    Guid veoId = new Guid(veoIdString);
                                    if (!selectedVeoObjectIdStrings.Contains(veoIdString))
                                    {
                                        selectedVeoObjectIdStrings.Add(veoIdString);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Globals.ThisAddIn.ReportStatus(e.Message + " at row/col " + row + "/" + column);
                                }
                            }
                        }
                    }
                }
                Globals.ThisAddIn.ReportStatus("Selected " + this.selectedVeoObjectIdStrings.Count + " VEO object id(s)");

                {
                    List<Guid> guidList = GetSelectedGuids();
                    foreach (VEOTableListener listener in veoTableListenerList)
                    {
                        listener.GuidSelectionChanged(tableId, guidList, rangeToEvaluate);
                    }
                }
            }

            // Handle auto-select tag in viewer when the selection changes
            if (Globals.ThisAddIn.AutoSelect)
            {
                RequestSelectObjectsOrTagInViewer();
            }
            #region Check for CxDependencies task pane update
            int veoIdField = Target.Row + Target.Rows.Count;

            //if this is a cxdependencies table and enough of it is selected, display the popup.
            Globals.ThisAddIn.TaskPaneControl_CxDependencies.HandleSheetSelectionChange(this, Target);
            Globals.ThisAddIn.TaskPaneControl_CxPhaseSummary.HandleSheetSelectionChange(this, Target);
            #endregion Check for CxDependencies task pane update
            int maxRowCount = worksheet.UsedRange.Rows.Count;


            {
                // The task pane is updated only when the first selected row holds an instance id
                // that is in the backing map; the header row, a new row and others are passed over.
                Range propertyIdRange = worksheet.Cells[Target.Row, adapter.ColumnIndexUsedForPropertyId] as Range;
                Guid instanceId;
                if (propertyIdRange.Value2 != null && Guid.TryParse(propertyIdRange.Value2.ToString(), out instanceId) && objectPropertyMap.ContainsKey(instanceId))
                {
                    // Update the task pane

                    adapter.SelectionChanged(Target, objectPropertyMap[instanceId]);
                }

                // Save to the last selected cell value
                lastSelectedCellValue = Target.Value2;

                // save the last selected property id and value pairs, used to prevent
                // user manual editing to the property id column
                lastSelectedPropertyIdValueMap.Clear();
                // Saved ids are recorded only when the selection includes the property id column,
                // because HandleSheetChange restores ids only in that case.
                if (
                    adapter.ColumnIndexUsedForPropertyId < Target.Column ||
                    adapter.ColumnIndexUsedForPropertyId > Target.Column + Target.Columns.Count - 1
                    )
                    return;

                // veoIdField is one past the last selected row. For example, selecting rows 4 to 6
                // gives 7.
                for (int i = Target.Row; i < veoIdField; i++)
                {
                    // if the row is out of bounds then do nothing
                    if (i > maxRowCount)
                        return;
                    // else get the value for the objectPropertyId cell
                    Range cell = (Range)worksheet.Cells[i, adapter.ColumnIndexUsedForPropertyId];
                    if (cell.Value2 != null)
                    {
                        // and store it so we can manage edits and deletes
                        lastSelectedPropertyIdValueMap[i] = cell.Value2;
                    }
                }

            }

        } // end public void HandleSheetSelectionChange(Range Target)


        public void HandleSheetChange(Range Target)
        {
            if (!Globals.ThisAddIn.CanUserWriteToProject())
            {
                return;
            }

            // Lock the cell back after editing
            if (settingCellValue || currentlyProcessingUpdate)
                return;

            // if the target is the mismatch column or any columns after it, just ignore it.
            if (Target.Column > adapter.ColumnCount)
                return;


            try
            {
                settingCellValue = true;

                // disable screen updating and event handling to save some cycles.
                Globals.ThisAddIn.Application.ScreenUpdating = false;
                Globals.ThisAddIn.Application.EnableEvents = false;

                // if this is the 1st row the user selected then just stop
                // because that's the header row
                int row = Target.Row;
                // set value to the last known value
                if (row == headerRow)
                {
                    Target.Value2 = lastSelectedCellValue;
                    return;
                }

                int col = Target.Column;
                int rowsCount = Target.Rows.Count;
                int columnsCount = Target.Columns.Count;

                // the row where the new row values will start
                int newTableContentRow = objectPropertyMap.Count + headerRow + 1;

                // business logic : if a user does a right click and inserts a new row then the new row will just "push" the existing content down
                //   so we'll update the existing record or "push" it up,
                // however, if the user selected a range at the end of the list and then copy/pasted the (relatively) large data set and past it
                // into the wokrsheet, it may blow past the end of the record list.  in that case we just want to add the new records to the end
                Range actualRange = ExcelUtil.GetActualUsedRange(worksheet);

                int newRowCount = actualRange.Rows.Count;
                bool updateExistingRow = true;

                // if the new row count is less than the last known row count then a delete has taken place
                if (newRowCount < lastKnownRowCount)
                {
                    handleRowDeletion(Target);
                    // counted again: a deletion the user answers No to puts its rows back.
                    lastKnownRowCount = ExcelUtil.GetActualUsedRange(worksheet).Rows.Count;
                    return;
                }

                // if it isn't a deletion, it might be an add.  check for that.
                if (newRowCount > lastKnownRowCount)
                {
                    // if the user is trying to add a new row and they did it anywhere but the next row after 
                    // the end of the existing table then show an error.
                    if (row > newTableContentRow)
                    {
                        MessageBox.Show ("New records must be added in next available row");
                        Target.Value2 = null;
                        return;
                    }
                    // otherwise the user may have done a cut/paste and overwritten a bunch of non contiguous data
                    // in that case there may not have been a corresponding delete in the worksheet so we need to do a "refresh"
                    // the subequent if catches the case where the user pastes moer rows than previously existed.
                    // in that case newRowCount > newTableContentRow + rowsCount -1, but below we check to see if newRowCount > lastKnownRowCount + rowsCount
                    // and negative updates from before.
                    // if you paste less rows than are presently in the table there will oftne be a delete, and we catch that earlier.
                    // so we don't have to huge extra logic about having more rows pasted into an existing table.
                    else if ((newRowCount == (newTableContentRow + rowsCount - 1)) || (newRowCount > (lastKnownRowCount + rowsCount)))
                    {
                        updateExistingRow = false;
                        // adjust the new row start index to be at the top row in the selection
                        newTableContentRow = row;
                    }
                }
                else // starting to think this is the catchall case
                {
                    // if this change happened past where the existing records in the table are then don't do anything
                    // accept for it to appear when the new row is added in the table.
                    if (row >= newTableContentRow)
                        return;
                    // do we want to ignore the case when one row is added and then another is added lower in the list?
                    // in this case the row record will "shift down" and make lastKnown row less than new row count
                    // so the above if statement won't evaluate to true
                    // however, bneathath tat case this if statement will evaluate to true.
                    // the solution is for us to check to see if the lastKnow row count plus the number of selected rows is greater than the last row in the table
                    else if (lastKnownRowCount >= newTableContentRow)
                    {
                        updateExistingRow = false;
                        // adjust the new row start index to be at the top row in the selection
                        newTableContentRow = row;
                    }
                }

                List<RecordPair> updatedRecordPairList = new List<RecordPair>();
                List<M6Geometry.ObjectProperties.Record> newRecordRecordList = new List<Record>();

                for (int i = row; i < row + rowsCount; i++)
                {
                    // print to the status line the pending updates that we're making.
                    if ((i % 17) == 0)
                    {
                        ((Microsoft.Office.Interop.Excel.Worksheet)worksheet.Application.ActiveSheet).Application.StatusBar = string.Format("Processing {0} rows ({1}% complete)", rowsCount, (100 * (i - row) / rowsCount));
                    }

                    Range range1 = worksheet.Cells[i, col] as Range;
                    // total hack HACK HACK
                    Range range2;
                    // The width of the range read from each row is capped at MAX_COLUMN_COUNT
                    // columns, so selecting entire rows does not read every column of the sheet.
                    if (columnsCount < MAX_COLUMN_COUNT)
                    {
                        range2 = worksheet.Cells[i, col + columnsCount - 1] as Range;
                    }
                    else
                    {
                        range2 = worksheet.Cells[i, MAX_COLUMN_COUNT] as Range;
                    }


                    Range range = worksheet.get_Range(range1, range2);


                    Range propertyIdRange = worksheet.Cells[i, adapter.ColumnIndexUsedForPropertyId] as Range;

                    // if value is null then we're in a "new" row and need to add a new object.
                    if (updateExistingRow && (i <= lastKnownRowCount))
                    {
                        // the property id column may not be edited by the user, so put the old ids back
                        if (adapter.ColumnIndexUsedForPropertyId >= col && adapter.ColumnIndexUsedForPropertyId <= col + columnsCount - 1)
                        {
                            MessageBox.Show("Property ID column is not supposed to be changed by users. Your changes will not be saved.", "Error");
                            settingCellValue = true;
                            for (int j = row; j < row + rowsCount; j++)
                            {
                                Range idCell = worksheet.Cells[j, adapter.ColumnIndexUsedForPropertyId] as Range;
                                if (lastSelectedPropertyIdValueMap.ContainsKey(j))
                                {
                                    idCell.Value2 = lastSelectedPropertyIdValueMap[j];
                                }
                            }
                            return;
                        }

                        Guid instanceId = new Guid(propertyIdRange.Value2.ToString());
                        Record updatedRecord = adapter.GetUpdatedRecord(range, objectPropertyMap[instanceId]);
                        RecordPair rp = new RecordPair(objectPropertyMap[instanceId], updatedRecord);
                        updatedRecordPairList.Add(rp);

                        // The backing map is changed to the edited record right away, so the next
                        // edit compares against the new values.
                        objectPropertyMap[rp.A.InstanceId] = rp.B;
                    }
                    else
                    {
                        // A new row must have an empty id cell. Ids are assigned only through
                        // CreateNewRecord, so a pasted id stops processing before any diff is
                        // built.
                        if (propertyIdRange.Value2 != null)
                        {
                            MessageBox.Show("New record with id detected. New records will be automatically assigned ids.\r\nNo changes have been added, but the worksheet may be in an inconsistent state. \r\n\r\nPlease save or discard your changes now to prevent unknown behavior.");
                            return;
                        }

                        //default record , assuming the Name column is index 0 and is a field of Name table 
                        Record newRecord = adapter.CreateNewRecord(range);
                        newRecordRecordList.Add(newRecord);
                    }

                    // check for things like updated project settings in here.
                    // only necessary for project setting records (the project settings table), and doing this check
                    // too much is pretty costly so we need to either do it once after the entire update or only for the project
                    // setting records.
                    CheckForUpdatedSettings(i);
                }


                // Updates, then adds, then writing the new rows into the sheet, at
                // newTableContentRow, which is either the end of the table or the top of the
                // selection.
                createRecordDiffsForUpdatedRecords(updatedRecordPairList);
                createRecordDiffsForNewRecords(newRecordRecordList);
                addRowsOptimized(newRecordRecordList, newTableContentRow);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error");
                Globals.ThisAddIn.ReportStatus(e.Message);
            }
            finally
            {
                settingCellValue=false;

                Globals.ThisAddIn.Application.ScreenUpdating = true;
                Globals.ThisAddIn.Application.EnableEvents = true;
            }

        } // end public void HandleSheetChange(Range Target)




        private void CheckForUpdatedSettings(int row)
        {
            // This runs only for the project settings table. The setting name is read from column
            // 3 and its value from column 4.
            if(activeMetadata.RecordTypeName == ExcelVEOAddIn.ProjectSettingRecord.RecordMetadata.RecordTypeName)
            {
                // check to see if IntelCxEnabled was turned on.
                // if so disable table creation
                // the setting name is in the third column and its value in the fourth.
                Range settingsName = worksheet.Cells[row, 3] as Range;
                if( settingsName.Value2.ToString() == "IntelCxEnabled" )
                {
                    Range settingsValue = worksheet.Cells[row, 4] as Range;

                    /// NOTE: only disable table creation on switch of intelCxEnabled from "N/A" to something
                    /// meaningful, regardless of whether it is true or not. This is in accordance with MITAREL Ext 11.3
                    /// as implemented in Message Project Indexer.
                    if (settingsValue.Value2 != null)
                    {
                        Globals.Ribbons.ManageTaskPaneRibbon.DisableTableCreation();

                        string intelCxEnabled = settingsValue.Value2.ToString();

                        // if it's "yes", "true", or "1" the convert the field to a boolean.
                        if (intelCxEnabled.Equals("yes", StringComparison.CurrentCultureIgnoreCase) ||
                            intelCxEnabled.Equals("true", StringComparison.CurrentCultureIgnoreCase) ||
                            intelCxEnabled.Equals("1", StringComparison.CurrentCultureIgnoreCase))
                        {
                            VEOProtoHelper.IsCxTurnedOn = true;
                        }
                    }
                }
            }
        }



        private void handleRowDeletion(Range Target)
        {
            int numRowsRemoved = 0;
            // The number of removed rows is summed over all areas of the changed range.
            foreach (Range area in Target.Areas)
            {
                numRowsRemoved += area.Rows.Count;
            }

            object[,] existRowArrays = (object[,])worksheet.UsedRange.Value2;
            int row = headerRow + 1;
            // The map starts with every known record. Each instance id still found in the sheet is
            // removed from it, and so are ids already pending deletion, so what remains is the set
            // of records deleted by this action.
            Dictionary<Guid, Record> rowToBeRemovedGuidMap = new Dictionary<Guid, Record>(objectPropertyMap);

            for (int i = row; i <= worksheet.UsedRange.Rows.Count; i++)
            {
                // if the Property Metadata Instance ID is null that means it was just added and hasn't
                // been used before and this isn't a add, not a delete
                if (existRowArrays[i, adapter.ColumnIndexUsedForPropertyId] != null)
                {
                    Guid id = new Guid(existRowArrays[i, adapter.ColumnIndexUsedForPropertyId].ToString());
                    rowToBeRemovedGuidMap.Remove(id);
                }
            }

            // remove all the guids in the project diff collection too
            List<Guid> guidList = Globals.ThisAddIn.ProjectDiffManager.GetObjectPropertyIdListForPendingDeletes(tableId);
            foreach (Guid g in guidList)
            {
                rowToBeRemovedGuidMap.Remove(g);
            }

            // if we added more deletes than expected, pop an error and log in situ.
            if (rowToBeRemovedGuidMap.Count != numRowsRemoved)
            {
                MessageBox.Show("WARNING: Inconsistent deletion detected. No deletion is made. Please save any changes and re-sync current table. Please contact MITAREL Support for any futher assistance.", "VEO Excel Plugin");
                Globals.ThisAddIn.ReportStatus("WARNING: Unexpected number of rows found: " + rowToBeRemovedGuidMap.Count + " vs. " + numRowsRemoved + " rows in selection");
                return;
            }

            // if all the rows are selected, pop a confirmation dialog box
            bool allRowsMarkedForDeletion = false;
            if (rowToBeRemovedGuidMap.Count == objectPropertyMap.Count)
            {
                DialogResult dr = MessageBox.Show("WARNING: You are about to delete ALL rows in current table. Are you sure?", "VEO Excel Plugin", MessageBoxButtons.YesNo);
                if (dr == DialogResult.No)
                {
                    putRemovedRowsBack(Target, rowToBeRemovedGuidMap.Values.ToList());
                    return;
                }
                else
                {
                    allRowsMarkedForDeletion = true;
                }
            }

            // check to see if the user has marked enough rows to pop
            // a confirmation that that's what they meant to do.
            if (rowToBeRemovedGuidMap.Count > 5 && !allRowsMarkedForDeletion)
            {
                DialogResult dr = MessageBox.Show("WARNING: You are about to delete " + rowToBeRemovedGuidMap.Count + " rows in current table. Are you sure?", "VEO Excel Plugin", MessageBoxButtons.YesNo);
                if (dr == DialogResult.No)
                {
                    putRemovedRowsBack(Target, rowToBeRemovedGuidMap.Values.ToList());
                    return;
                }
            }

            // update the internal data structure.
            foreach (Guid id in rowToBeRemovedGuidMap.Keys)
            {
                objectPropertyMap.Remove(id);
            }

            // now add the delete
            List<Record> recordList = new List<Record>(rowToBeRemovedGuidMap.Values);
            createRecordDiffsForRemovedRecords(recordList);

        }

        private void putRemovedRowsBack(Range Target, List<Record> removedRecords)
        {
            // each area's first row and row count are read before anything is inserted: the areas move down with the rows inserted above them.
            List<int[]> areas = new List<int[]>();
            foreach (Range area in Target.Areas)
            {
                areas.Add(new int[] { area.Row, area.Rows.Count });
            }
            int recordIndex = 0;
            foreach (int[] area in areas.OrderBy(a => a[0]))
            {
                Microsoft.Office.Interop.Excel.Range r = worksheet.Rows[area[0], System.Reflection.Missing.Value] as Microsoft.Office.Interop.Excel.Range;
                int rowCount = area[1];
                for (int j = 0; j < rowCount; j++)
                {
                    r.Insert(Microsoft.Office.Interop.Excel.XlInsertShiftDirection.xlShiftDown, System.Reflection.Missing.Value);
                }
                // add the rows that's been removed back.
                addRowsOptimized(removedRecords.GetRange(recordIndex, rowCount), r.Row - rowCount);
                recordIndex += rowCount;
            }
        }

        private void createRecordDiffsForNewRecords(List<Record> recordList)
        {
            // make a queue out of the list because we want to run through it in increments then delete the processed
            // records from the queue.
            List<Record> recordQueue = new List<Record>(recordList);

            // don't create a whole project table build for just 1 item
            if (recordQueue.Count == 1)
            {
                // overriding the default summary text can only be done on the veo excel plugin side during runtime.
                String diffDescription = String.Format("Created new {0} record {1}", activeMetadata.HasRecordTypeName ? activeMetadata.RecordTypeName : "",  recordList[0].InstanceId);

                // use the automatic function to create a project diff.
                Globals.ThisAddIn.RecordTableManager.createProjectDiffIfChangedAndAddToProjectDiffManager(null, recordList[0], false, diffDescription);
            }
            else
            {
                // keep looping until there's no more records in the queue.
                while (recordQueue.Count > 0)
                {
                    int recordCount = 0;

                    ProjectDiff_RecordTable.Builder prt = ProjectDiff_RecordTable.CreateBuilder();
                    prt.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.RowsAdded;
                    prt.TableId = activeMetadata.Id;
                    prt.TableDefinition = activeMetadata;

                    // the max number of rows we put into one diff is MAX_ROWS_PER_DIFF
                    // (or until the list of records is empty)
                    for (; recordQueue.Count > 0 && recordCount < MAX_ROWS_PER_DIFF; recordCount++)
                    {
                        Record rcd = recordQueue[0];
                        recordQueue.RemoveAt(0);
                        Globals.ThisAddIn.RecordTableManager.SetCreationInfoForCurrentUser(Globals.ThisAddIn.NetworkManager.User, rcd);
                        m6pb_cs.Record.Builder fmrb = m6pb_cs.Record.CreateBuilder();
                        rcd.ToRecord(fmrb);
                        prt.AddRow(fmrb);
                    }

                    // and finally, put the newly built table diff into a project diff and add to project diff manager
                    ProjectDiff.Builder pd = ProjectDiff.CreateBuilder();
                    pd.ProjectDiffId = Guid.NewGuid().Convert();
                    pd.ProjectDiffRecordTable = prt.Build();
                    pd.SummaryText = String.Format("Created {0} {1} records.", prt.RowCount, activeMetadata.RecordTypeName);
                    pd.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.FILE_SYNCTABLE;
                    Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(pd.Build());
                }
            }

        }

        private void createRecordDiffsForUpdatedRecords(List<RecordPair> recordPairList)
        {
            // A single update is handed to the manager, which creates a diff only if the record
            // changed.
            if (recordPairList.Count == 1)
            {
                // overriding the default summary text can only be done on the veo excel plugin side during runtime.
                Guid recordInstanceId = recordPairList[0].A.InstanceId;

                String diffDescription = String.Format("Updated {0} record {1}", activeMetadata.HasRecordTypeName ? activeMetadata.RecordTypeName : "", recordInstanceId.ToString());

                // use the automatic function to create a project diff and add it to the project diff manager.
                Globals.ThisAddIn.RecordTableManager.createProjectDiffIfChangedAndAddToProjectDiffManager(recordPairList[0].A, recordPairList[0].B, true, diffDescription);
            }
            else
            {
                // make a queue out of the list because we want to run through it in increments then delete the processed
                // records from the queue.
                List<RecordPair> recordPairQueue = new List<RecordPair>(recordPairList);

                // keep looping until there's no more records in the queue.
                while (recordPairQueue.Count > 0)
                {
                    int updateCount = 0;
                    ProjectDiff_RecordTable.Builder prt = ProjectDiff_RecordTable.CreateBuilder();
                    prt.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.RowsUpdated;
                    prt.TableId = activeMetadata.Id;
                    prt.TableDefinition = activeMetadata;

                    // the max number of rows we put into one diff is MAX_ROWS_PER_DIFF
                    // (or until the list of records is empty)
                    for (; recordPairQueue.Count > 0 && updateCount < MAX_ROWS_PER_DIFF; updateCount++)
                    {
                        RecordPair rp = recordPairQueue[0];
                        recordPairQueue.RemoveAt(0);

                        ColumnUpdate.Builder cu = ColumnUpdate.CreateBuilder();

                        // add the primary key, used to identify the record.
                        Column.Builder primCol = Column.CreateBuilder();
                        primCol.Index = activeMetadata.FieldIndexInstanceId;
                        Field.Builder primKeyField = Field.CreateBuilder();
                        primKeyField.ValueGuid = rp.A.InstanceId.Convert();
                        primCol.Field = primKeyField.Build();
                        cu.AddPrimaryKey(primCol);

                        // go through the fields of the old record
                        // and compare the values in there with the values in the new record.
                        // for those that don't match, add the position (col) and the value to the column fields
                        // for the row update.
                        foreach (FieldMetadata fmd in activeMetadata.FieldMetadataList)
                        {
                            Field.Builder av = rp.A.GetField(fmd);
                            Field.Builder bv = rp.B.GetField(fmd);

                            if (!Record.FieldValuesEqual(fmd, av, bv))
                            {
                                Column.Builder updateCol = Column.CreateBuilder();
                                updateCol.Index = fmd.Index;
                                updateCol.Field = bv.Build();

                                cu.AddUpdate(updateCol);

                                Column.Builder undoCol = Column.CreateBuilder();
                                undoCol.Index = fmd.Index;
                                undoCol.Field = av.Build();

                                cu.AddUndo(undoCol);
                            }
                        }

                        // if the column update is empty then ignore it to save diff space.
                        if (cu.UpdateCount > 0)
                        {
                            prt.AddColumnUpdate(cu);
                        }
                    }
                    if (prt.ColumnUpdateCount > 0)
                    {
                        // and finally, put the newly built table diff into a project diff and add to project diff manager
                        ProjectDiff.Builder pd = ProjectDiff.CreateBuilder();
                        pd.ProjectDiffId = Guid.NewGuid().Convert();
                        pd.ProjectDiffRecordTable = prt.Build();
                        pd.SummaryText = String.Format("Updated {0} {1} records.", prt.ColumnUpdateCount, activeMetadata.RecordTypeName);
                        pd.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.FILE_SYNCTABLE;
                        Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(pd.Build());
                    }
                }
            }
        }

        private void createRecordDiffsForRemovedRecords(List<Record> recordList)
        {
            // keep looping until there's no more records in the queue.
            while (recordList.Count > 0)
            {
                int deleteCount = 0;
                Record recordToDelete = recordList[0];
                ProjectDiff_RecordTable.Builder prt = ProjectDiff_RecordTable.CreateBuilder();
                prt.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.RowsRemoved;
                prt.TableId = activeMetadata.Id;
                prt.TableDefinition = activeMetadata;

                // the max number of rows we put into one diff is MAX_ROWS_PER_DIFF
                // (or until the list of records is empty)
                for (; recordList.Count > 0 && deleteCount < MAX_ROWS_PER_DIFF; deleteCount++)
                {
                    Record currentRecord = recordList[0];
                    recordList.RemoveAt(0);

                    m6pb_cs.Record.Builder fmrb = m6pb_cs.Record.CreateBuilder();
                    currentRecord.ToRecord(fmrb);
                    prt.AddRow(fmrb);
                }

                // and finally, put the newly built table diff into a project diff and add it to the project diff manager
                ProjectDiff.Builder pd = ProjectDiff.CreateBuilder();
                pd.ProjectDiffId = Guid.NewGuid().Convert();
                pd.ProjectDiffRecordTable = prt.Build();
                // When a batch holds one record, its summary names that record's instance id.
                if (deleteCount == 1)
                {
                    pd.SummaryText = String.Format("Deleted {0} record {1}", activeMetadata.HasRecordTypeName ? activeMetadata.RecordTypeName : "a", recordToDelete.InstanceId);
                }
                else
                {
                    pd.SummaryText = String.Format("Deleted {0} {1} records.", prt.RowCount, activeMetadata.RecordTypeName);
                }
                pd.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.FILE_SYNCTABLE;
                Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff(pd.Build());
            }
        }



        public void HandleDoubleClick(Range Target, ref bool Cancel)
        {

        }

        public void RequestSelectObjectsOrTagInViewer()
        {
            List<string> veoIdList = GetSelectedVeoObjectIdList();

            // if no VEO ID list is selected, try to convert the selected cell to tag before sending the request
            if (veoIdList.Count == 0)
            {
                ExcelViewerHelper.ConvertSelectedCellToTagAndSelectInViewer();
            }
            else
            {
                String urlString = Globals.ThisAddIn.GetLocalViewerURL();
                bool frame = Globals.ThisAddIn.AutoFrame;

                ExternalRequestHelperResult er = ExternalRequestHelper.RequestSelectVeoIdList(
                    veoIdList,
                    urlString,
                    Guid.Empty.ToString(),
                    frame,
                    Globals.ThisAddIn.ActiveVEOProject.ProjectId.Convert(),
                    Guid.Empty);

                if (er.Success == true)
                {
                    Globals.ThisAddIn.ReportStatus(er.Response);
                }
                else
                {
                    MessageBox.Show(er.ErrorMessage);
                }
            }
        }

        #region Methods to identify Rows/Columns to be edited
        public int GetColumn(FieldMetadata fmd)
        {
            if (activeRuid != null)
            {
                for (int i = 0; i < activeRuid.FieldUiDescriptorCount; i++)
                {
                    FieldUIDescriptor fuid = activeRuid.GetFieldUiDescriptor(i);
                    if (fuid.Fmd.Index == fmd.Index)
                    {
                        // Field descriptors count columns from 0, while worksheet columns start at
                        // 1, so 1 is added. -1 means the field has no column.
                        return fuid.ColumnIndex + 1;
                    }
                }
            }
            return -1;
        }

        #endregion //Methods to identify Rows/Columns to be edited

        public Record getObjectPropertyWithVeoId(Guid veoId)
        {
            foreach (Record op in objectPropertyMap.Values)
            {
                if (op is ObjectProperty)
                {
                    ObjectProperty oop = op as ObjectProperty;
                    if (veoId.Equals(oop.VeoObjectId))
                    {
                        return oop;
                    }
                }
            }
            return null;
        }

        public List<Record> GetRecords()
        {
            List<Record> objectPropertyList = new List<Record>();
            objectPropertyList.AddRange(objectPropertyMap.Values);
            return objectPropertyList;
        }

        public Record getRecordWithInstanceId(Guid instanceId)
        {
            if (objectPropertyMap.ContainsKey(instanceId))
            {
                return objectPropertyMap[instanceId];
            }

            //no matching property found
            return null;
        }

        public Microsoft.Office.Interop.Excel.Range GetRangeOfCell(Guid recordInstanceId, FieldMetadata fmd)
        {
            if (objectPropertyMap.ContainsKey(recordInstanceId) == false)
            {
                return null;
            }
            string foundInstanceIdString = recordInstanceId.ToString();

            int startRow = 2;

            Range actualIdCol = worksheet.get_Range(this.worksheet.Cells[startRow, ColumnIndexUsedForInstanceId], this.worksheet.Cells[objectPropertyMap.Count + 1, ColumnIndexUsedForInstanceId]);
            // With a single data row, Value2 is a scalar string rather than an array, so that row
            // is handled separately.
            if (actualIdCol.Value2 is string)
            {
                if (foundInstanceIdString.Equals(actualIdCol.Value2.ToString()))
                {
                    int foundColumn = GetColumn(fmd);
                    if (foundColumn == -1)
                    {
                        return null;
                    }
                    Range returnValue = worksheet.Cells[startRow, foundColumn] as Range;
                    return returnValue;
                }
            }
            else
            {
                object[,] instanceIdCell = (object[,])actualIdCol.Value2;

                int maxRow = instanceIdCell.GetLength(0);
                // The Value2 array from Excel starts at 1. Array row 1 is worksheet row 2.
                for (int testRow = 1; testRow < maxRow + 1; testRow++)
                {
                    string testValue = instanceIdCell[testRow, 1].ToString();

                    if (foundInstanceIdString.Equals(testValue))
                    {
                        int foundColumn = GetColumn(fmd);
                        if (foundColumn == -1)
                        {
                            return null;
                        }
                        Range returnValue = worksheet.Cells[testRow + startRow - 1, foundColumn] as Range;
                        return returnValue;
                    }
                }
            }

            //no matching property found, perhaps a new one was just added with no annotationId
            return null;
        }

        #region Methods to Select and Manipulate Cells on the basis of User Request
        public void SelectCellMatchingField(FieldMetadata fmd, Field.Builder fieldToMatch, FieldUIDescriptor fuid)
        {
            int colNum = GetColumn(fmd);
            Range rangeToSearch = worksheet.Cells[missing, colNum] as Range;
            Range foundCell = rangeToSearch.Find(Record.GetFieldValueAsExcelObject(fieldToMatch, fuid), System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, XlSearchDirection.xlNext, System.Type.Missing, System.Type.Missing, System.Type.Missing);
            // Find gives null when no cell in the column holds the value; nothing is selected then.
            if (foundCell != null)
                foundCell.Select();
        }

        public Record GetRecordMatchingField(FieldMetadata fmd, Field.Builder fieldToMatch, FieldUIDescriptor fuid)
        {
            try
            {
                int colNum = GetColumn(fmd);
                Range rangeToSearch = worksheet.Cells[missing, colNum] as Range;
                Range foundCell = rangeToSearch.Find(Record.GetFieldValueAsExcelObject(fieldToMatch, fuid), System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, XlSearchDirection.xlNext, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                string address = foundCell.get_Address(XlReferenceStyle.xlR1C1, missing, XlReferenceStyle.xlA1, missing, missing);

                // return null if nothing there
                if (foundCell.Rows.Count == 0)
                {
                    return null;
                }

                Range propertyIdRange = worksheet.Cells[foundCell.Row, adapter.ColumnIndexUsedForPropertyId] as Range;
                Guid instanceId = new Guid(propertyIdRange.Value2.ToString());

                // make sure the instance ID exists in the map
                // if it doesn't, it's probably the column specified isn't and Id
                if (objectPropertyMap.ContainsKey(instanceId) == false)
                {
                    return null;
                }

                return objectPropertyMap[instanceId];
            }
            catch (Exception)
            {
                return null;
            }
        }

        public List<Record> GetRecordsMatchingField(FieldMetadata fmd, Field.Builder fieldToMatch)
        {
            // for each instance id
            List<Record> matchingRecords = new List<Record>();
            foreach (Record r in objectPropertyMap.Values)
            {
                Field.Builder fb = r.GetField(fmd);
                if (Record.FieldValuesEqual(fmd, fb, fieldToMatch))
                {
                    matchingRecords.Add(r);
                }

            }

            return matchingRecords;
        }

        #endregion //Methods to Select and Manipulate Cells on the basis of User Request

        #region Public properties

        public Microsoft.Office.Interop.Excel.Worksheet Worksheet
        {
            get { return worksheet; }
        }

        public Guid TableId
        {
            get { return tableId; }
        }

        public string TableName
        {
            get { return tableName; }
        }
        #endregion Public properties


        private int getExcelColor(RGBA_uint8 c)
        {
            int r = c.R;
            int g = c.G;
            int b = c.B;
            return VeoUtil.GetExcelColor(r, g, b);
        }



        #endregion Private methods


        internal void BringToFront()
        {
            Microsoft.Office.Interop.Excel.Worksheet w = (Microsoft.Office.Interop.Excel.Worksheet)Globals.ThisAddIn.Application.ActiveSheet;

            if (this.worksheet != w)
            {
                this.worksheet.Activate();
            }
        }

        /// <summary>
        /// Keeps the window panes, the autofilter criteria and up to three sort keys so they can be
        /// applied again after a refresh.
        /// </summary>
        class VEOTableState
        {
            private bool frozenPanes = false;
            private bool splitPanes = false;
            private int splitRow = 0;
            private int splitColumn = 0;
            private AutoFilter autoFilter = null;
            private bool filterShown = false;
            private bool filterUsed = false;
            private Microsoft.Office.Interop.Excel.Range filterRange = null;
            private Microsoft.Office.Interop.Excel.Filters filters = null;
            private Microsoft.Office.Interop.Excel.Sort sort = null;
            private bool[] filterIsUsed = null;
            private object[] filterCrit1s = null;
            private object[] filterCrit2s = null;
            private Microsoft.Office.Interop.Excel.XlAutoFilterOperator[] filterOps = null;
            private int filterFirstColumn = -1;
            private int filterFirstRow = -1;
            private int filtersCount = 0;
            private List<VEOSortField> sortFields = new List<VEOSortField>();


            public VEOTableState(Microsoft.Office.Interop.Excel.Worksheet worksheet)
            {
                frozenPanes = Globals.ThisAddIn.Application.ActiveWindow.FreezePanes;
                splitPanes = Globals.ThisAddIn.Application.ActiveWindow.Split;
                splitRow = Globals.ThisAddIn.Application.ActiveWindow.SplitRow;
                splitColumn = Globals.ThisAddIn.Application.ActiveWindow.SplitColumn;
                autoFilter = worksheet.AutoFilter;
                filterShown = worksheet.AutoFilterMode;
                filterUsed = worksheet.FilterMode;

                if (autoFilter != null)
                {
                    filterShown = true;
                    filterRange = autoFilter.Range;
                    filterFirstRow = filterRange.Row;
                    filterFirstColumn = filterRange.Column;
                    filters = autoFilter.Filters;
                    filtersCount = filters.Count;
                    // The arrays get one extra slot because the filter index runs from 1 to
                    // filtersCount, the same way Excel numbers them.
                    filterIsUsed = new bool[filtersCount + 1];
                    filterCrit1s = new object[filtersCount + 1];
                    filterCrit2s = new object[filtersCount + 1];
                    filterOps = new Microsoft.Office.Interop.Excel.XlAutoFilterOperator[filtersCount + 1];

                    for (int i = 1; i <= filtersCount; i++)
                    {
                        Microsoft.Office.Interop.Excel.Filter currentFilter = filters[i];

                        if (currentFilter.On)
                        {
                            filterUsed = true;
                            filterIsUsed[i] = true;
                            filterOps[i] = currentFilter.Operator;

                            // Reading a criterion can throw when it is not set. In that case it is
                            // stored as null.
                            try
                            {
                                filterCrit1s[i] = currentFilter.Criteria1;
                            }
                            catch (Exception e)
                            {
                                System.Console.WriteLine(e.Message);
                                filterCrit1s[i] = null;
                            }
                            try
                            {
                                filterCrit2s[i] = currentFilter.Criteria2;
                            }
                            catch (Exception e)
                            {
                                System.Console.WriteLine(e.Message);
                                filterCrit2s[i] = null;
                            }
                        }
                    }

                    sort = autoFilter.Sort;
                    foreach (Microsoft.Office.Interop.Excel.SortField sortField in sort.SortFields)
                    {
                        // Only the first three sort priorities are restored later, because
                        // Range.Sort takes three keys.
                        sortFields.Add(new VEOSortField { SortOrder = sortField.Order, Column = sortField.Key.Column, Priority = (int)sortField.Priority });
                    }
                }
            }

            public void restoreState(Microsoft.Office.Interop.Excel.Worksheet worksheet)
            {
                try
                {
                    // freeze panes must be unfrozen before it can be changed.
                    Globals.ThisAddIn.Application.ActiveWindow.FreezePanes = false;
                    Globals.ThisAddIn.Application.ActiveWindow.Split = false;
                    if (splitPanes) // Split was on
                    {
                        Globals.ThisAddIn.Application.ActiveWindow.Split = true;
                        Globals.ThisAddIn.Application.ActiveWindow.SplitRow = splitRow;
                        Globals.ThisAddIn.Application.ActiveWindow.SplitColumn = splitColumn;
                    }

                    if (frozenPanes) // Frozen panes on
                    {
                        Globals.ThisAddIn.Application.ActiveWindow.FreezePanes = true;
                    }

                    if (filterShown) // filter was on.
                    {

                        // If a filter was shown but no criterion was on, only the dropdowns are
                        // shown again, using an empty filter on field 1.
                        if (!filterUsed)
                        {
                            // turn filter on or off
                            bool filterSetting = worksheet.AutoFilterMode;
                            System.Console.WriteLine(filterSetting);
                            filterRange.AutoFilter(1,
                                System.Type.Missing, XlAutoFilterOperator.xlAnd,
                                System.Type.Missing, true);
                        }
                        else
                        {
                            for (int i = 1; i <= filtersCount; i++)
                            {
                                if (filterIsUsed[i])
                                {
                                    try
                                    {

                                        if (filterCrit1s[i] == null && filterCrit2s[i] != null)
                                        {
                                            filterRange.AutoFilter(i, System.Type.Missing,
                                                filterOps[i], filterCrit2s[i], true);
                                        }
                                        else if (filterCrit1s[i] != null && filterCrit2s[i] == null)
                                        {
                                            // A value-list filter is applied again with xlAnd, not
                                            // with its own xlFilterValues operator.
                                            if (filterOps[i] != XlAutoFilterOperator.xlFilterValues)
                                            {
                                                filterRange.AutoFilter(i, filterCrit1s[i],
                                                    filterOps[i], System.Type.Missing, true);
                                            }
                                            else
                                            {
                                                filterRange.AutoFilter(i, filterCrit1s[i],
                                                    XlAutoFilterOperator.xlAnd, System.Type.Missing, true);
                                            }
                                        }
                                        else if (filterCrit1s[i] != null && filterCrit2s[i] != null)
                                        {
                                            filterRange.AutoFilter(i, filterCrit1s[i],
                                                filterOps[i], filterCrit2s[i], true);
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        System.Console.WriteLine(e.Message);
                                    }
                                }
                            }

                        }
                        // restore the sort order
                        if (sort != null)
                        {
                            VEOSortField primaryReorderField = sortFields.Find(x => x.Priority == 1);

                            if (primaryReorderField != null)
                            {
                                VEOSortField secondaryReorderField = sortFields.Find(x => x.Priority == 2);
                                VEOSortField tertiaryReorderField = sortFields.Find(x => x.Priority == 3);

                                filterRange.Sort(primaryReorderField != null ? filterRange.Columns[primaryReorderField.Column] : System.Type.Missing,
                                    (Microsoft.Office.Interop.Excel.XlSortOrder)(primaryReorderField != null ? (int)primaryReorderField.SortOrder : 1),
                                    secondaryReorderField != null ? filterRange.Columns[secondaryReorderField.Column] : System.Type.Missing,
                                    System.Type.Missing,
                                    (Microsoft.Office.Interop.Excel.XlSortOrder)(secondaryReorderField != null ? (int)secondaryReorderField.SortOrder : 1),
                                    tertiaryReorderField != null ? filterRange.Columns[tertiaryReorderField.Column] : System.Type.Missing,
                                    (Microsoft.Office.Interop.Excel.XlSortOrder)(tertiaryReorderField != null ? (int)tertiaryReorderField.SortOrder : 1),
                                    Microsoft.Office.Interop.Excel.XlYesNoGuess.xlGuess,
                                    System.Type.Missing,
                                    System.Type.Missing,
                                    Microsoft.Office.Interop.Excel.XlSortOrientation.xlSortRows,
                                    Microsoft.Office.Interop.Excel.XlSortMethod.xlPinYin,
                                    Microsoft.Office.Interop.Excel.XlSortDataOption.xlSortNormal,
                                    Microsoft.Office.Interop.Excel.XlSortDataOption.xlSortNormal,
                                    Microsoft.Office.Interop.Excel.XlSortDataOption.xlSortNormal);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }



            class VEOSortField
            {
                public Microsoft.Office.Interop.Excel.XlSortOrder SortOrder;
                public Int32 Column;
                public Int32 Priority;
            }

        }


    }
}
