/*
 * Gathers the records to delete, starting from GUIDs the user selected in one column of the active
 * Excel sheet, then writes a summary worksheet and turns the gathered records into removal diffs.
 * Go reads and checks the selection, which also sets targetType from the sheet name. It then hands
 * the GUIDs to the matching process method. Those methods follow outgoing item links to issues,
 * checklists and comments, and put every record found into recordsToDelete, keyed first by record
 * metadata id and then by instance id. Checklist responses come from an asynchronous query, so
 * completion may be signalled from that query's callback rather than from Go. Callers should wait
 * for the callback before calling Report, which lists the gathered set, or Fix, which submits one
 * Remove diff per record type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
 
using Microsoft.Office.Interop.Excel;

using log4net;

using M6Geometry.ObjectProperties;

using m6pb_cs;
using DateTime = System.DateTime;

using Excel = Microsoft.Office.Interop.Excel;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;

using Scaffold_CSharp;

  namespace ExcelVEOAddIn.Cx {
  internal class ItemDeleter_v2 {
    private static readonly ILog logger = LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

    /// <summary>
    /// Go sets InProgress at once, Error when the selection is rejected, and Done when the
    /// gathering finishes, either inside Go or later in the last checklist response callback.
    /// </summary>
    public enum ItemDeleterStatus {
      NotStarted,
      Done,
      Error,
      InProgress
    }

    public ItemDeleterStatus Status {
      get;
      private set;
    }

    /// <summary>
    /// These three types are the only ones a deletion can start from; getSelectedGuids matches the
    /// active sheet name against their RecordTypeName.
    /// </summary>
    public ItemDeleter_v2( CxManager cxManager ) {
      Status = ItemDeleterStatus.NotStarted;
      this.cxManager = cxManager;
      deletableRecordMetadatas.Add( IntelCxItemRecord.RecordMetadata );
      deletableRecordMetadatas.Add( IntelChecklistRecord.RecordMetadata );
      deletableRecordMetadatas.Add( TrackedIssueRecord.RecordMetadata );
    }

    /// <summary>
    /// The callback runs exactly once per successful path: immediately if no asynchronous query was
    /// started, otherwise from the response handler when pendingQueries drops back to zero. It also
    /// runs, with Status set to Error, when the selection is rejected.
    /// </summary>
    public void Go( Action callback ) {
      _callback = callback;

      Status = ItemDeleterStatus.InProgress;

      // Besides reading the GUIDs, this call sets targetType, which the dispatch below depends on,
      // so it must come first.
      IEnumerable<Guid> selectedGuids = getSelectedGuids();

      if ( selectedGuids == null ) {
        Status = ItemDeleterStatus.Error;
        callback();
        return;
      }

      if ( Record.RecordMetadatasEqual( targetType, IntelCxItemRecord.RecordMetadata ) ) {
        processCxItemsForDeletion( selectedGuids );
      }
      else if ( Record.RecordMetadatasEqual( targetType, IntelChecklistRecord.RecordMetadata ) ) {
        processIntelChecklistsForDeletion( selectedGuids );
      }
      else if ( Record.RecordMetadatasEqual( targetType, TrackedIssueRecord.RecordMetadata ) ) {
        processTrackedIssuesForDeletion( selectedGuids );
      }

      // asyncFlag is set only when a checklist response query was issued somewhere in the
      // recursion; in that case Done and the callback are left to the query's completion handler.
      if ( !asyncFlag ) {
        Status = ItemDeleterStatus.Done;
        callback();
      }

    }

    /// <summary>
    /// Writes one section per record type present in recordsToDelete onto a new sheet. Each section
    /// is a blank row, a bold title row, a bold column header row and then the sorted data rows.
    /// With two Cx items, for example, the title sits on row 1, row 4 reads "Cx Items", row 5 holds
    /// the headers, rows 6 and 7 hold the data, and the next section starts after the blank row 8.
    /// </summary>
    public void Report() {
      try {
        logger.Info( MethodBase.GetCurrentMethod().Name );
        // Screen updating and events are switched off while many cells are written, and the
        // finally block switches both back on even if a write throws.
        Globals.ThisAddIn.Application.ScreenUpdating = false;
        Globals.ThisAddIn.Application.EnableEvents = false;

        Workbook activeWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;

        Worksheet newWorksheet = activeWorkbook.Worksheets.Add() as Worksheet;

        DateTime startTime = DateTime.Now;

        ExcelUtil.ApplyNameToWorksheet( "Deletion Summary", newWorksheet );

        int currentRow = 1;

        Range row = newWorksheet.Range[newWorksheet.Cells[currentRow, 1], newWorksheet.Cells[currentRow, 2]];
        row.Value2 = new string[] { "Deletion Summary processed at ", startTime.ToString() };
        row.Font.Bold = true;
        // The title takes row 1 and row 2 is left blank; each section's currentRow++ below adds
        // one more blank row before its title.
        currentRow += 2;

        // Process Cx Items
        if ( recordsToDelete.ContainsKey( IntelCxItemRecord.RecordMetadataId ) ) {
          currentRow++;
          AppendHeader( newWorksheet, new string[] { "Cx Items" }, ref currentRow );
          AppendHeader( newWorksheet, new string[] { "Instance Id", "Cx Item ID" }, ref currentRow );

          // Records are stored by instance id in hash order, so each section sorts them here to
          // give a stable, readable order, in this case by Cx item ID string.
          List<IntelCxItemRecord> recordList = recordsToDelete[IntelCxItemRecord.RecordMetadataId]
            .Select( ( KeyValuePair<Guid, Record> kvp ) => {
              return kvp.Value as IntelCxItemRecord;
            } )
            .OrderBy( ( IntelCxItemRecord cxItem ) => {
              return cxItem.GetField( IntelCxItemRecord.FMD_CX_ITEM_ID ).ValueString;
            } )
            .ToList();

          List<List<object>> log = recordList.Select( ( IntelCxItemRecord cxItem ) => {
            return new List<object>() { cxItem.InstanceId.ToString(), cxItem.GetField( IntelCxItemRecord.FMD_CX_ITEM_ID ).ValueString };
          } ).ToList();

          AppendLog( newWorksheet, log, ref currentRow );
        }

        // Process Cx Item Phases
        if ( recordsToDelete.ContainsKey( IntelCxItemPhaseRecord.RecordMetadataId ) ) {
          currentRow++;
          AppendHeader( newWorksheet, new string[] { "Cx Item Phases" }, ref currentRow );
          AppendHeader( newWorksheet, new string[] { "Instance Id", "Cx Item GUID", "Phase Name" }, ref currentRow );

          // Phases are grouped under their parent Cx item GUID and then ordered by the ordinal
          // string. Because the ordinal is compared as text, "10" sorts before "2".
          List<IntelCxItemPhaseRecord> recordList = recordsToDelete[IntelCxItemPhaseRecord.RecordMetadataId]
            .Select( ( KeyValuePair<Guid, Record> kvp ) => {
              return kvp.Value as IntelCxItemPhaseRecord;
            } )
            .OrderBy( ( IntelCxItemPhaseRecord cxItemPhase ) => {
              return m6pb_cs.Guid.Convert( cxItemPhase.GetField( IntelCxItemPhaseRecord.FMD_PARENT_INSTANCE_ID ).ValueGuid );
            } )
            .ThenBy( ( IntelCxItemPhaseRecord cxItemPhase ) => {
              return cxItemPhase.GetField( IntelCxItemPhaseRecord.FMD_ORDINAL ).ValueString;
            } )
            .ToList();

          List<List<object>> log = recordList.Select( ( IntelCxItemPhaseRecord cxItemPhase ) => {
            return new List<object>() { cxItemPhase.InstanceId.ToString(), m6pb_cs.Guid.Convert( cxItemPhase.GetField( IntelCxItemPhaseRecord.FMD_PARENT_INSTANCE_ID ).ValueGuid ).ToString(), cxItemPhase.GetField( IntelCxItemPhaseRecord.FMD_PHASE_NAME ).ValueString };
          } ).ToList();

          AppendLog( newWorksheet, log, ref currentRow );
        }

        // Process Intel Checklists
        if ( recordsToDelete.ContainsKey( IntelChecklistRecord.RecordMetadataId ) ) {
          currentRow++;
          AppendHeader( newWorksheet, new string[] { "Checklists" }, ref currentRow );
          AppendHeader( newWorksheet, new string[] { "Instance Id", "Cx Item Id", "Phase", "Checklist Id" }, ref currentRow );

          // Checklists are ordered by Cx item number and then by the SPIID field, both compared as
          // strings.
          List<IntelChecklistRecord> recordList = recordsToDelete[IntelChecklistRecord.RecordMetadataId]
            .Select( ( KeyValuePair<Guid, Record> kvp ) => {
              return kvp.Value as IntelChecklistRecord;
            } )
            .OrderBy( ( IntelChecklistRecord checklist ) => {
              return checklist.GetField( IntelChecklistRecord.FMD_CX_ITEM_NUMBER ).ValueString;
            } )
            .ThenBy( ( IntelChecklistRecord checklist ) => {
              return checklist.GetField( IntelChecklistRecord.FMD_SPIID ).ValueString;
            } )
            .ToList();

          List<List<object>> log = recordList.Select( ( IntelChecklistRecord checklist ) => {
            return new List<object>() { checklist.InstanceId.ToString(), checklist.GetField( IntelChecklistRecord.FMD_CX_ITEM_NUMBER ).ValueString, checklist.GetField( IntelChecklistRecord.FMD_CX_PHASE ).ValueString, checklist.GetField( IntelChecklistRecord.FMD_SPIID ).ValueString };
          } ).ToList();

          AppendLog( newWorksheet, log, ref currentRow );
        }

        // Process Checklist Responses
        if ( recordsToDelete.ContainsKey( ChecklistQuestionResponseRecord.RecordMetadataId ) ) {
          currentRow++;
          AppendHeader( newWorksheet, new string[] { "Checklist Responses" }, ref currentRow );
          AppendHeader( newWorksheet, new string[] { "Instance Id", "Checklist Id" }, ref currentRow );

          // Responses are grouped by the GUID of the checklist that owns them.
          List<ChecklistQuestionResponseRecord> recordList = recordsToDelete[ChecklistQuestionResponseRecord.RecordMetadataId]
            .Select( ( KeyValuePair<Guid, Record> kvp ) => {
              return kvp.Value as ChecklistQuestionResponseRecord;
            } )
            .OrderBy( ( ChecklistQuestionResponseRecord response ) => {
              return m6pb_cs.Guid.Convert( response.GetField( ChecklistQuestionResponseRecord.FMD_CHECKLIST_ID ).ValueGuid );
            } )
            .ToList();

          List<List<object>> log = recordList.Select( ( ChecklistQuestionResponseRecord response ) => {
            return new List<object>() { response.InstanceId.ToString(), m6pb_cs.Guid.Convert( response.GetField( ChecklistQuestionResponseRecord.FMD_CHECKLIST_ID ).ValueGuid ).ToString() };
          } ).ToList();

          AppendLog( newWorksheet, log, ref currentRow );
        }

        // Process Tracked Issues
        if ( recordsToDelete.ContainsKey( TrackedIssueRecord.RecordMetadataId ) ) {
          currentRow++;

          AppendHeader( newWorksheet, new string[] { "Issues" }, ref currentRow );
          AppendHeader( newWorksheet, new string[] { "Instance Id", "Cx Item Id", "Phase", "Issue Id" }, ref currentRow );

          // Issues use the same item number, then SPIID, ordering as checklists.
          List<TrackedIssueRecord> recordList = recordsToDelete[TrackedIssueRecord.RecordMetadataId]
            .Select( ( KeyValuePair<Guid, Record> kvp ) => {
              return kvp.Value as TrackedIssueRecord;
            } )
            .OrderBy( ( TrackedIssueRecord issue ) => {
              return issue.GetField( TrackedIssueRecord.FMD_CX_ITEM_NUMBER ).ValueString;
            } )
            .ThenBy( ( TrackedIssueRecord issue ) => {
              return issue.GetField( TrackedIssueRecord.FMD_SPIID ).ValueString;
            } )
            .ToList();

          List<List<object>> log = recordList.Select( ( TrackedIssueRecord issue ) => {
            return new List<object>() { issue.InstanceId.ToString(), issue.GetField( TrackedIssueRecord.FMD_CX_ITEM_NUMBER ).ValueString, issue.GetField( TrackedIssueRecord.FMD_CX_PHASE ).ValueString, issue.GetField( TrackedIssueRecord.FMD_SPIID ).ValueString };
          } ).ToList();


          AppendLog( newWorksheet, log, ref currentRow );
        }

        // Process Issue Histories
        if ( recordsToDelete.ContainsKey( TrackedIssueHistoryRecord.RecordMetadataId ) ) {
          currentRow++;
          AppendHeader( newWorksheet, new string[] { "Issue Histories" }, ref currentRow );
          AppendHeader( newWorksheet, new string[] { "Instance Id", "Parent Issue Id", "History Id" }, ref currentRow );

          // Histories are grouped under their parent issue GUID and then ordered by SPIID.
          List<TrackedIssueHistoryRecord> recordList = recordsToDelete[TrackedIssueHistoryRecord.RecordMetadataId]
            .Select( ( KeyValuePair<Guid, Record> kvp ) => {
              return kvp.Value as TrackedIssueHistoryRecord;
            } )
            .OrderBy( ( TrackedIssueHistoryRecord history ) => {
              return m6pb_cs.Guid.Convert( history.GetField( TrackedIssueHistoryRecord.FMD_PARENT_INSTANCE_ID ).ValueGuid );
            } )
            .ThenBy( ( TrackedIssueHistoryRecord history ) => {
              return history.GetField( TrackedIssueHistoryRecord.FMD_SPIID ).ValueString;
            } )
            .ToList();

          List<List<object>> log = recordList.Select( ( TrackedIssueHistoryRecord history ) => {
            return new List<object>() { history.InstanceId.ToString(), m6pb_cs.Guid.Convert( history.GetField( TrackedIssueHistoryRecord.FMD_PARENT_INSTANCE_ID ).ValueGuid ).ToString(), history.GetField( TrackedIssueHistoryRecord.FMD_SPIID ).ValueString };
          } ).ToList();


          AppendLog( newWorksheet, log, ref currentRow );
        }

        // Process Comments
        if ( recordsToDelete.ContainsKey( CommentRecord.RecordMetadataId ) ) {
          currentRow++;
          AppendHeader( newWorksheet, new string[] { "Comments" }, ref currentRow );
          AppendHeader( newWorksheet, new string[] { "Instance Id" }, ref currentRow );

          // Comments have no other reported column, so they are sorted and listed only by their
          // instance id field.
          List<CommentRecord> recordList = recordsToDelete[CommentRecord.RecordMetadataId]
            .Select( ( KeyValuePair<Guid, Record> kvp ) => {
              return kvp.Value as CommentRecord;
            } )
            .OrderBy( ( CommentRecord comment ) => {
              return m6pb_cs.Guid.Convert( comment.GetField( CommentRecord.FMD_INSTANCE_ID ).ValueGuid );
            } )
            .ToList();

          List<List<object>> log = recordList.Select( ( CommentRecord comment ) => {
            return new List<object>() { comment.InstanceId.ToString() };
          } ).ToList();

          AppendLog( newWorksheet, log, ref currentRow );
        }

        // Process Item Links
        if ( recordsToDelete.ContainsKey( ItemLinkRecord.RecordMetadataId ) ) {
          currentRow++;
          AppendHeader( newWorksheet, new string[] { "Item Links" }, ref currentRow );
          AppendHeader( newWorksheet, new string[] { "Instance Id", "Item Type A", "Key A", "Item Type B", "Key B" }, ref currentRow );

          // Links are ordered by the A-side item type, then the B-side item type, then the A-side
          // key.
          List<ItemLinkRecord> recordList = recordsToDelete[ItemLinkRecord.RecordMetadataId]
            .Select( ( KeyValuePair<Guid, Record> kvp ) => {
              return kvp.Value as ItemLinkRecord;
            } )
            .OrderBy( ( ItemLinkRecord link ) => {
              return link.GetField( ItemLinkRecord.FMD_ITEM_TYPE_A ).ValueString;
            } )
            .ThenBy( ( ItemLinkRecord link ) => {
              return link.GetField( ItemLinkRecord.FMD_ITEM_TYPE_B ).ValueString;
            } )
            .ThenBy( ( ItemLinkRecord link ) => {
              return m6pb_cs.Guid.Convert( link.GetField( ItemLinkRecord.FMD_KEY_A ).ValueGuid );
            } )
            .ToList();

          List<List<object>> log = recordList.Select( ( ItemLinkRecord link ) => {
            return new List<object>() { link.InstanceId.ToString(), link.GetField( ItemLinkRecord.FMD_ITEM_TYPE_A ).ValueString, m6pb_cs.Guid.Convert( link.GetField( ItemLinkRecord.FMD_KEY_A ).ValueGuid ).ToString(), link.GetField( ItemLinkRecord.FMD_ITEM_TYPE_B ).ValueString, m6pb_cs.Guid.Convert( link.GetField( ItemLinkRecord.FMD_KEY_B ).ValueGuid ).ToString() };
          } ).ToList();

          AppendLog( newWorksheet, log, ref currentRow );
        }

        // Columns are fitted only after every section is written, so the widths account for all
        // rows.
        newWorksheet.UsedRange.Columns.AutoFit();

        newWorksheet.Activate();
      }
      finally {
        Globals.ThisAddIn.Application.ScreenUpdating = true;
        Globals.ThisAddIn.Application.EnableEvents = true;
      }

    }

    /// <summary>
    /// Submits one Remove diff per record type gathered. First() cannot fail here because
    /// AddRecordsToDeletionSet creates an inner dictionary only when it is about to add a record to
    /// it, so every group holds at least one record. The returned GUID list is not used.
    /// </summary>
    public void Fix() {
      foreach ( KeyValuePair<Guid, Dictionary<Guid, Record>> kvp in recordsToDelete ) {
        Dictionary<Guid, Record> recordMap = kvp.Value;
        Record rec = recordMap.First().Value;
        createRecordDiffsForRemovedRecords( rec.GetRecordMetadata(), recordMap.Values.ToList(), true );
      }
    }

    /// <summary>
    /// Writes the strings across columns 1 to strings.Length of currentRow in bold, then moves
    /// currentRow to the next row. Four strings, for example, fill columns A through D.
    /// </summary>
    private void AppendHeader( Worksheet worksheet, string[] strings, ref int currentRow ) {
      Range newRow = worksheet.Range[worksheet.Cells[currentRow, 1], worksheet.Cells[currentRow, 1 + strings.Length - 1]];
      newRow.Value2 = strings;
      newRow.Font.Bold = true;
      currentRow++;
    }

    /// <summary>
    /// Writes the rows as one two-dimensional block, which is a single assignment rather than one
    /// call per cell. Three rows of four values at startRow 6 fill A6:D8 and leave currentRow at 9.
    /// The column count is taken from the converted array, and the row count is added from
    /// log.Count.
    /// </summary>
    private void AppendLog( Worksheet worksheet, List<List<object>> log, ref int currentRow ) {
      object[,] objArray = ExcelUtil.To2dArray( log );
      int startRow = currentRow;
      int rowCount = objArray.GetLength( 0 );
      int columnCount = objArray.GetLength( 1 );
      Range newRows = worksheet.Range[worksheet.Cells[startRow, 1], worksheet.Cells[startRow + rowCount - 1, columnCount]];
      newRows.Value2 = objArray;
      currentRow += log.Count;
    }

    /// <summary>
    /// Returns null after showing a message or logging an error on any problem. This covers no
    /// workbook or sheet, a sheet name that matches none or several deletable types, a selection
    /// wider than one column, an empty selection, or a cell that does not parse as a GUID.
    /// Otherwise it returns the distinct GUIDs found, and a repeated GUID is kept only once by the
    /// HashSet.
    /// </summary>
    private IEnumerable<Guid> getSelectedGuids() {
      Workbook activeWorkbook = Globals.ThisAddIn.Application.ActiveWorkbook;

      if ( activeWorkbook == null ) {
        logger.Error( "no active workbook" );
        return null;
      }

      Worksheet activeSheet = activeWorkbook.ActiveSheet as Worksheet;

      if ( activeSheet == null ) {
        logger.Error( "no active worksheet" );
        return null;
      }

      // The sheet name is compared with each deletable RecordTypeName while ignoring case; exactly
      // one match is required.
      IEnumerable<RecordMetadata> matchingRecordMetadatas = deletableRecordMetadatas.Where( ( RecordMetadata x ) => {
        return x.RecordTypeName.Equals( activeSheet.Name, StringComparison.CurrentCultureIgnoreCase );
      } );

      if ( matchingRecordMetadatas.Count() != 1 ) {
        MessageBox.Show( String.Format ( "please select guids from one of the following tables: \r\n\t{0}", string.Join( "\r\n\t", deletableRecordMetadatas.Select( ( RecordMetadata x ) => {
          return x.RecordTypeName;
        } ).ToArray() )));
        return null;
      }

      // targetType is set only after the sheet check passes, and Go uses it to pick the process
      // method.
      targetType = matchingRecordMetadatas.First();

      Range activeRange = (Range)Globals.ThisAddIn.Application.Selection;
      HashSet<Guid> guids = new HashSet<Guid>();


      Range cellsToProcess = activeRange;

      // For a multi-row or multi-area selection, only the visible cells are kept, so rows hidden
      // by a filter are not deleted. The result can split into several areas, one per visible run
      // of rows.
      if ( activeRange.Areas.Count > 1 || activeRange.Rows.Count > 1 ) {
        cellsToProcess = activeRange.Cells.SpecialCells( Excel.XlCellType.xlCellTypeVisible, System.Reflection.Missing.Value );
      }

      foreach ( Range area in cellsToProcess.Areas ) {
        int firstColumn = area.Column;
        int numColumns = area.Columns.Count;

        // Every area must be a single column, because only column 1 of each value array is read.
        if ( numColumns != 1 ) {
          MessageBox.Show( "Please select cells in a single column." );
          return null;
        }

        int numRows = area.Rows.Count;

        // Value2 of a multi-cell area is a one-based object[rows, cols] array, while a single cell
        // gives a scalar value; the two branches below handle each shape.
        object areaValue = area.Value2;

        if ( areaValue == null ) {
          MessageBox.Show( "Please select at least one cell containing a GUID" );
          return null;
        }

        if ( areaValue is object[,] ) {
          object[,] valueArray = areaValue as object[,];

          if ( valueArray != null && valueArray.GetLength( 0 ) > 0 ) {
            for ( int row = 1; row <= numRows; row++ ) {
              object value = valueArray[row, 1];

              // Blank cells inside a multi-cell area are skipped, but a lone blank cell already
              // failed the null check above.
              if ( value != null ) {
                string strValue = value.ToString();
                Guid guid = Guid.Empty;
                try {
                  guid = new Guid( strValue );
                }
                catch ( FormatException ) {
                  MessageBox.Show( String.Format ( "Error converting cell from range {0} row {1} to Guid", area.get_Address().ToString(), row ) );
                  return null;
                }
                guids.Add( guid );
              }
            }
          }
        }
        else {
          Guid guid = Guid.Empty;
          try {
            guid = new Guid( areaValue.ToString() );
          }
          catch ( FormatException ) {
            MessageBox.Show( String.Format ( "Error converting cell {0} to Guid", area.get_Address().ToString() ) );
            return null;
          }
          guids.Add( guid );
        }
      }
      return guids;
    }

    /// <summary>
    /// Starts from the Cx item GUIDs and looks each one up; unknown GUIDs are dropped. It collects
    /// the phases of the items found and follows every link whose A side is one of the items or
    /// phases, including linked issues, checklists and comments. The links themselves are deleted
    /// too. The items and phases are then added to the deletion set.
    /// </summary>
    private void processCxItemsForDeletion( IEnumerable<Guid> cxItemIds ) {

      if ( cxItemIds.Count() == 0 ) {
        return;
      }

      IEnumerable<IntelCxItemRecord> cxItemRecords = cxItemIds.Select( ( Guid x ) => { return cxManager.getCxItemWithCxItemGuid( x ); } ).Where( ( IntelCxItemRecord x ) => { return x != null; } ).ToList();

      IEnumerable<IntelCxItemPhaseRecord> cxItemPhaseRecords = cxItemRecords.SelectMany( ( IntelCxItemRecord x ) => { return cxManager.GetPhaseRecordsForCxItemWithoutQuery( x ); } ).Where( ( IntelCxItemPhaseRecord x ) => { return x != null; } ).ToList();

      IEnumerable<Guid> cxItemPhaseIds = cxItemPhaseRecords.Select( ( IntelCxItemPhaseRecord phase ) => { return phase.InstanceId; } ).ToList();

      IEnumerable<ItemLinkRecordWrapper> links = cxManager.ItemLinkWrapperList.Where( ( ItemLinkRecordWrapper x ) => {
        // The raw selected ids are used here, so outgoing links from a GUID with no matching Cx
        // item record are still followed.
        return cxItemIds.Contains( x.KeyA ) || cxItemPhaseIds.Contains( x.KeyA );
      } ).ToList();

      processItemLinks( links );

      AddRecordsToDeletionSet( cxItemRecords );

      AddRecordsToDeletionSet( cxItemPhaseRecords );
    }

    /// <summary>
    /// Links that point to a checklist (KeyB) are deleted without following their source. Links
    /// from a checklist (KeyA) are followed for issues and comments but not for further checklists.
    /// The checklists' question responses are then fetched asynchronously, and their outgoing links
    /// are followed for all three kinds.
    /// </summary>
    private void processIntelChecklistsForDeletion( IEnumerable<Guid> checklistIds ) {

      if ( checklistIds.Count() == 0 ) {
        return;
      }

      IEnumerable<ItemLinkRecordWrapper> curLinks = cxManager.ItemLinkWrapperList.Where( ( ItemLinkRecordWrapper x ) => {
        return checklistIds.Contains( x.KeyB );
      } ).ToList();

      deleteLinks( curLinks );

      curLinks = cxManager.ItemLinkWrapperList.Where( ( ItemLinkRecordWrapper x ) => {
        return checklistIds.Contains( x.KeyA );
      } ).ToList();

      // The flags are issues true, checklists false and comments true, so a checklist's own links
      // do not lead back into this method.
      processItemLinks( curLinks, true, false, true );

      IEnumerable<IntelChecklistRecord> checklistRecords = checklistIds.Select( ( Guid checklistId ) => { return cxManager.getChecklist( checklistId ); } ).Where( ( IntelChecklistRecord x ) => { return x != null; } ).ToList();

      AddRecordsToDeletionSet( checklistRecords );

      List<m6pb_cs.Guid> guids = new List<m6pb_cs.Guid>( checklistIds.Select( ( Guid id ) => { return m6pb_cs.Guid.Convert( id ); } ) );
      if ( guids.Count > 0 ) {
        // Marks the work as asynchronous before the query starts, so Go does not signal
        // completion, and counts the query so that only the last handler to finish signals Done.
        asyncFlag = true;
        pendingQueries++;
        cxManager.getChecklistQuestionResponsesForChecklistIds( guids, ( List<m6pb_cs.Record> questionRecordlist ) => {
          // Raw records that do not convert to ChecklistQuestionResponseRecord become null and are
          // filtered out.
          IEnumerable<ChecklistQuestionResponseRecord> responses = questionRecordlist.Select( ( m6pb_cs.Record question ) => { return Record.FromRecord( question ) as ChecklistQuestionResponseRecord; } ).Where( ( ChecklistQuestionResponseRecord x ) => { return x != null; } ).ToList();
          IEnumerable<Guid> questionIds = responses.Select( ( ChecklistQuestionResponseRecord question ) => { return question.InstanceId; } ).ToList();

          IEnumerable<ItemLinkRecordWrapper> innerLinks = cxManager.ItemLinkWrapperList.Where( ( ItemLinkRecordWrapper x ) => {
            return questionIds.Contains( x.KeyA );
          } ).ToList();

          processItemLinks( innerLinks, true, true, true );

          AddRecordsToDeletionSet( responses );

          // The handler must decrement only after its records are added, so Done is never reported
          // while this batch's responses are still missing from the set.
          pendingQueries--;
          if ( pendingQueries == 0 ) {
            Status = ItemDeleterStatus.Done;
            _callback();
          }
        } );
      }
    }

    /// <summary>
    /// Links that point to an issue are deleted only. The issue's history records are gathered, and
    /// links from the issue or a history are followed for checklists and comments, but not for
    /// further issues. The issues and histories are then added to the set. Unknown issue GUIDs are
    /// dropped by the null filter.
    /// </summary>
    private void processTrackedIssuesForDeletion( IEnumerable<Guid> issueIds ) {

      if ( issueIds.Count() == 0 ) {
        return;
      }

      IEnumerable<ItemLinkRecordWrapper> curLinks = cxManager.ItemLinkWrapperList.Where( ( ItemLinkRecordWrapper x ) => {
        return issueIds.Contains( x.KeyB );
      } ).ToList();

      deleteLinks( curLinks );

      IEnumerable<TrackedIssueRecord> issueRecords = issueIds.Select( ( Guid issueId ) => { return cxManager.getTrackedIssueRecord( issueId ); } ).Where( ( TrackedIssueRecord x ) => { return x != null; } ).ToList();

      IEnumerable<TrackedIssueHistoryRecord> historyRecords = issueRecords.SelectMany( ( TrackedIssueRecord issue ) => { return cxManager.GetIssueHistoryRecordsForIssueWithoutQuery( issue ); } ).Where( ( TrackedIssueHistoryRecord x ) => { return x != null; } ).ToList();

      IEnumerable<Guid> issueHistoryIds = historyRecords.Select( ( TrackedIssueHistoryRecord issueHistory ) => { return issueHistory.InstanceId; } ).ToList();

      IEnumerable<ItemLinkRecordWrapper> links = cxManager.ItemLinkWrapperList.Where( ( ItemLinkRecordWrapper x ) => {
        return issueIds.Contains( x.KeyA ) || issueHistoryIds.Contains( x.KeyA );
      } ).ToList();

      processItemLinks( links, false );

      AddRecordsToDeletionSet( issueRecords );

      AddRecordsToDeletionSet( historyRecords );
    }

    /// <summary>
    /// Picks the comments whose keys are in commentIds from the manager's comment map; comments do
    /// not have their own links followed. An empty id list adds nothing.
    /// </summary>
    private void processCommentsForDeletion( IEnumerable<Guid> commentIds ) {

      IEnumerable<CommentRecord> commentRecords = cxManager.CommentMap.Where( ( KeyValuePair<Guid, CommentRecord> kvp ) => { return commentIds.Contains( kvp.Key ); } ).Select( ( KeyValuePair<Guid, CommentRecord> kvp ) => { return kvp.Value; } ).ToList();

      AddRecordsToDeletionSet( commentRecords );

    }

    /// <summary>
    /// For each kind that is switched on, the B-side keys of links whose B type is that kind are
    /// passed to the matching process method, and then every link given is deleted, whatever the
    /// flags. Callers turn off the kind they are already handling, so issues do not recurse into
    /// issues and checklists do not recurse into checklists.
    /// </summary>
    private void processItemLinks( IEnumerable<ItemLinkRecordWrapper> links, bool includeIssues = true, bool includeChecklists = true, bool includeComments = true ) {
      if ( includeIssues ) {
        processTrackedIssuesForDeletion( links.Where( ( ItemLinkRecordWrapper link ) => {
          return link.LinkTypeB == ItemLinkManager.ITEM_LINK_TYPE_Issue; } )
          .Select( ( ItemLinkRecordWrapper link ) => {
            return link.KeyB;
          } ).ToList() );
      }

      if ( includeChecklists ) {
        processIntelChecklistsForDeletion( links.Where( ( ItemLinkRecordWrapper link ) => {
          return link.LinkTypeB == ItemLinkManager.ITEM_LINK_TYPE_Checklist;
        } )
          .Select( ( ItemLinkRecordWrapper link ) => {
            return link.KeyB;
          } ).ToList() );
      }

      if ( includeComments ) {
        processCommentsForDeletion( links.Where( ( ItemLinkRecordWrapper link ) => {
          return link.LinkTypeB == ItemLinkManager.ITEM_LINK_TYPE_Comment;
        } )
          .Select( ( ItemLinkRecordWrapper link ) => {
            return link.KeyB;
          } ).ToList() );
      }

      deleteLinks( links );
    }

    /// <summary>
    /// Link wrappers are converted into ItemLinkRecord instances so that they can be grouped,
    /// reported and serialized like other records.
    /// </summary>
    private void deleteLinks( IEnumerable<ItemLinkRecordWrapper> links ) {
      IEnumerable<ItemLinkRecord> linkRecords = links.Select( ( ItemLinkRecordWrapper link ) => { return getItemLinkRecord( link ); } ).ToList();

      AddRecordsToDeletionSet( linkRecords );
    }

    /// <summary>
    /// Groups records under their metadata id and then their instance id. A record reached again by
    /// another path keeps its first entry, so a record linked from several deleted items is listed
    /// and removed once.
    /// </summary>
    private void AddRecordsToDeletionSet<T>( IEnumerable<T> records ) where T : Record {
      foreach ( T item in records ) {
        Record rec = item;
        Guid recordMetadataGuid = rec.GetRecordMetadataId();
        Guid instanceId = rec.InstanceId;
        if ( !recordsToDelete.ContainsKey( recordMetadataGuid ) ) {
          recordsToDelete.Add( recordMetadataGuid, new Dictionary<Guid, Record>() );
        }
        if ( !recordsToDelete[recordMetadataGuid].ContainsKey( instanceId ) ) {
          recordsToDelete[recordMetadataGuid].Add( instanceId, rec );
        }
      }
    }

    /// <summary>
    /// Builds a record with the link's instance id and both sides' type and key fields. These are
    /// the four fields Report reads for the Item Links section.
    /// </summary>
    private ItemLinkRecord getItemLinkRecord( ItemLinkRecordWrapper linkWrapper ) {
      ItemLinkRecord ilr = new ItemLinkRecord();
      ilr.InstanceId = linkWrapper.InstanceId;
      Field.Builder fieldBuilder = Field.CreateBuilder();
      fieldBuilder.ValueString = linkWrapper.LinkTypeA;
      ilr.SetField( ItemLinkRecord.FMD_ITEM_TYPE_A, fieldBuilder );
      fieldBuilder = Field.CreateBuilder();
      fieldBuilder.ValueGuid = m6pb_cs.Guid.Convert( linkWrapper.KeyA );
      ilr.SetField( ItemLinkRecord.FMD_KEY_A, fieldBuilder );
      fieldBuilder = Field.CreateBuilder();
      fieldBuilder.ValueString = linkWrapper.LinkTypeB;
      ilr.SetField( ItemLinkRecord.FMD_ITEM_TYPE_B, fieldBuilder );
      fieldBuilder = Field.CreateBuilder();
      fieldBuilder.ValueGuid = m6pb_cs.Guid.Convert( linkWrapper.KeyB );
      ilr.SetField( ItemLinkRecord.FMD_KEY_B, fieldBuilder );
      return ilr;
    }

    public Dictionary<Guid, Dictionary<Guid, Record>> RecordsToDelete {
      get {
        return recordsToDelete;
      }
    }

    /// <summary>
    /// Packs all records of one type into a single Remove record-table diff, with each record
    /// serialized as a row. It returns their instance ids as m6pb GUIDs. An empty list returns an
    /// empty result without building a diff. When addDiff is false, the diff is built but never
    /// handed to ProjectDiffManager. For three records the summary reads "Deleted 3 " plus the type
    /// name plus " records.".
    /// </summary>
    private List<m6pb_cs.Guid> createRecordDiffsForRemovedRecords( RecordMetadata rmd, List<Record> recordList, bool addDiff ) {
      List<m6pb_cs.Guid> ret = new List<m6pb_cs.Guid>();
      if ( recordList.Count == 0 ) {
        return ret;
      }

      // create our new record diffs.. 
      ProjectDiff_RecordTable.Builder recordDiff = ProjectDiff_RecordTable.CreateBuilder();
      recordDiff.DiffType = ProjectDiff_RecordTable.Types.RecordTableDiffType.Remove;
      recordDiff.TableId = rmd.Id;
      recordDiff.TableDefinition = rmd;

      foreach ( Record rec in recordList ) {
        m6pb_cs.Record.Builder RecordBuilder = m6pb_cs.Record.CreateBuilder();
        rec.ToRecord( RecordBuilder );
        recordDiff.AddRow( RecordBuilder );
        ret.Add( m6pb_cs.Guid.Convert( rec.InstanceId ) );
      }

      ProjectDiff.Builder diff = ProjectDiff.CreateBuilder();
      // Each diff gets a fresh random id, so repeated calls produce separate diffs.
      diff.ProjectDiffId = m6pb_cs.Guid.Convert( Guid.NewGuid() );
      diff.ProjectDiffRecordTable = recordDiff.Build();
      diff.SummaryText = "Deleted " + recordList.Count + " " + rmd.RecordTypeName + " records.";
      diff.VeoCommandCallback = ProjectDiff.Types.VeoCommandCallback.DB_ACC_CX_DELETE_RECORD_DIFF;

      // Add diff to the manager
      if ( addDiff ) {
        Globals.ThisAddIn.ProjectDiffManager.AddProjectDiff( diff.Build() );
      }

      return ret;
    }

    /// <summary>
    /// Outer key is the record metadata id and inner key is the record instance id. This is the
    /// single set that the process methods fill and that Report and Fix read.
    /// </summary>
    private Dictionary<Guid, Dictionary<Guid, Record>> recordsToDelete = new Dictionary<Guid, Dictionary<Guid, Record>>();
    private CxManager cxManager;
    private Dictionary<Guid, ProjectDiff_RecordTable.Builder> deletionDiffMap = new Dictionary<Guid, ProjectDiff_RecordTable.Builder>();
    private Dictionary<Guid, String> tableNameMap = new Dictionary<Guid, String>();
    private HashSet<RecordMetadata> deletableRecordMetadatas = new HashSet<RecordMetadata>();
    private RecordMetadata targetType;
    /// <summary>
    /// Set when a checklist response query is issued and never cleared; after that point,
    /// completion is signalled only through pendingQueries reaching zero.
    /// </summary>
    private bool asyncFlag;
    private int pendingQueries;
    /// <summary>
    /// Stored by Go so that asynchronous response handlers can signal completion after Go has
    /// returned.
    /// </summary>
    private Action _callback;
  }
}
