// Stand-in for the VEO protocol's generated protobuf messages (m6pb_cs):
// project diffs, column updates, the spatial-hierarchy directory and publish payloads.
// protobuf-csharp-port shape: immutable message + Builder; the field values and the encoding are in
// Google.ProtocolBuffers.GeneratedMessage, each member here names its field number.
using System.Collections.Generic;
using Google.ProtocolBuffers;

namespace m6pb_cs
{
    public sealed class Column : GeneratedMessage<Column, Column.Builder>
    {
        public int Index => Get<int>(1);
        public Field Field => Get<Field>(2);
        public sealed class Builder : GeneratedBuilder<Column, Builder>
        {
            public int Index { get => Get<int>(1); set => Put(1, value); }
            public Field Field { get => Get<Field>(2); set => Put(2, value); }
        }
    }

    public sealed class ColumnUpdate : GeneratedMessage<ColumnUpdate, ColumnUpdate.Builder>
    {
        public IList<Column> PrimaryKeyList => List<Column>(1);
        public IList<Column> UpdateList => List<Column>(2); public int UpdateCount => Count(2);
        /// <summary>
        /// Only the count of field 3 is exposed here, with no list or indexer, unlike
        /// protobuf-csharp-port generated messages, which give each repeated field a list, a count
        /// and an item getter.
        /// </summary>
        public int UndoCount => Count(3);
        public sealed class Builder : GeneratedBuilder<ColumnUpdate, Builder>
        {
            public Builder AddPrimaryKey(Column value) => Add(1, value);
            public Builder AddPrimaryKey(Column.Builder value) => Add(1, value.Build());
            public int UpdateCount => Count(2);
            public Builder AddUpdate(Column value) => Add(2, value);
            public Builder AddUpdate(Column.Builder value) => Add(2, value.Build());
            public Builder AddUndo(Column value) => Add(3, value);
            public Builder AddUndo(Column.Builder value) => Add(3, value.Build());
        }
    }

    public sealed class DirNode : GeneratedMessage<DirNode, DirNode.Builder>
    {
        public string Name => Get<string>(1);
        public Guid Id => Get<Guid>(2);
        public Guid Parent => Get<Guid>(3);
        public IList<Guid> LabelList => List<Guid>(4);
        public IList<Guid> ChildList => List<Guid>(5);
        public IList<Guid> LeafList => List<Guid>(6);
        public sealed class Builder : GeneratedBuilder<DirNode, Builder>
        {
            public string Name { get => Get<string>(1); set => Put(1, value); }
            public Builder SetName(string value) => Set(1, value);
            public Guid Id { get => Get<Guid>(2); set => Put(2, value); }
            public Builder SetId(Guid value) => Set(2, value);
            public Guid Parent { get => Get<Guid>(3); set => Put(3, value); }
            public Builder SetParent(Guid value) => Set(3, value);
            public Builder AddLabel(Guid value) => Add(4, value);
            public Builder AddChild(Guid value) => Add(5, value);
            public Builder AddLeaf(Guid value) => Add(6, value);
        }
    }

    public sealed class DirectoryDiff : GeneratedMessage<DirectoryDiff, DirectoryDiff.Builder>
    {
        public Types.DirectoryDiffType Type => Get<Types.DirectoryDiffType>(1);
        public string SummaryText => Get<string>(2);
        public DirNode Node => Get<DirNode>(3);
        public Guid NewParentNodeId => Get<Guid>(4);
        public Guid OldParentNodeId => Get<Guid>(5);
        public Guid LeafId => Get<Guid>(6);
        public Guid NodeId => Get<Guid>(7);
        public string OldName => Get<string>(8);
        public string NewName => Get<string>(9);
        public static class Types
        {
            public enum DirectoryDiffType
            {
                DDIFF_NODE_ADD = 1, DDIFF_NODE_REMOVE = 2, DDIFF_NODE_SETNAME = 3, DDIFF_NODE_MOVE = 4,
                DDIFF_LEAF_ADD = 5, DDIFF_LEAF_REMOVE = 6, DDIFF_NODE_MOVE_LEAF = 7, DDIFF_CLEAR_ALL = 8,
            }
        }
        public sealed class Builder : GeneratedBuilder<DirectoryDiff, Builder>
        {
            public Types.DirectoryDiffType Type { get => Get<Types.DirectoryDiffType>(1); set => Put(1, value); }
            public Builder SetType(Types.DirectoryDiffType value) => Set(1, value);
            public string SummaryText { get => Get<string>(2); set => Put(2, value); }
            public Builder SetSummaryText(string value) => Set(2, value);
            public DirNode Node { get => Get<DirNode>(3); set => Put(3, value); }
            public Builder SetNode(DirNode value) => Set(3, value);
            public Guid NewParentNodeId { get => Get<Guid>(4); set => Put(4, value); }
            public Builder SetNewParentNodeId(Guid value) => Set(4, value);
            public Guid OldParentNodeId { get => Get<Guid>(5); set => Put(5, value); }
            public Builder SetOldParentNodeId(Guid value) => Set(5, value);
            public Guid LeafId { get => Get<Guid>(6); set => Put(6, value); }
            public Builder SetLeafId(Guid value) => Set(6, value);
            public Guid NodeId { get => Get<Guid>(7); set => Put(7, value); }
            public Builder SetNodeId(Guid value) => Set(7, value);
            public string OldName { get => Get<string>(8); set => Put(8, value); }
            public Builder SetOldName(string value) => Set(8, value);
            public string NewName { get => Get<string>(9); set => Put(9, value); }
            public Builder SetNewName(string value) => Set(9, value);
        }
    }

    public sealed class DirectoryTable : GeneratedMessage<DirectoryTable, DirectoryTable.Builder>
    {
        public IList<DirectoryTableEntry> EntryList => List<DirectoryTableEntry>(1);
        public int EntryCount => Count(1);
        public DirectoryTableEntry GetEntry(int index) => Item<DirectoryTableEntry>(1, index);
        public IList<LabelTableEntry> LabelEntryList => List<LabelTableEntry>(2);
        public sealed class Builder : GeneratedBuilder<DirectoryTable, Builder>
        {
            public Builder AddEntry(DirectoryTableEntry value) => Add(1, value);
            public Builder AddEntry(DirectoryTableEntry.Builder value) => Add(1, value.Build());
            /// <summary>
            /// Unlike the other adders in this stub, this one has no overload taking a
            /// LabelTableEntry.Builder. protobuf-csharp-port generates both forms for a repeated
            /// message field.
            /// </summary>
            public Builder AddLabelEntry(LabelTableEntry value) => Add(2, value);
        }
    }

    public sealed class DirectoryTableEntry : GeneratedMessage<DirectoryTableEntry, DirectoryTableEntry.Builder>
    {
        public Guid Key => Get<Guid>(1);
        public DirNode Node => Get<DirNode>(2);
        public sealed class Builder : GeneratedBuilder<DirectoryTableEntry, Builder>
        {
            public Guid Key { get => Get<Guid>(1); set => Put(1, value); }
            public Builder SetKey(Guid value) => Set(1, value);
            public DirNode Node { get => Get<DirNode>(2); set => Put(2, value); }
            public Builder SetNode(DirNode value) => Set(2, value);
        }
    }

    public sealed class LabelTableEntry : GeneratedMessage<LabelTableEntry, LabelTableEntry.Builder>
    {
        public Guid LabelId => Get<Guid>(1);
        public string Label => Get<string>(2);
        public sealed class Builder : GeneratedBuilder<LabelTableEntry, Builder>
        {
            public Guid LabelId { get => Get<Guid>(1); set => Put(1, value); }
            public string Label { get => Get<string>(2); set => Put(2, value); }
        }
    }

    public sealed class ProjectDiff : GeneratedMessage<ProjectDiff, ProjectDiff.Builder>
    {
        public Guid ProjectDiffId => Get<Guid>(1);
        public string SummaryText => Get<string>(2);
        public Types.VeoCommandCallback VeoCommandCallback => Get<Types.VeoCommandCallback>(3);
        public ProjectDiff_RecordTable ProjectDiffRecordTable => Get<ProjectDiff_RecordTable>(4);
        /// <summary>
        /// This is the only Has accessor on ProjectDiff in this stub. Generated
        /// protobuf-csharp-port messages give a Has property to every singular field, so the other
        /// fields here cannot be tested for presence.
        /// </summary>
        public bool HasProjectDiffRecordTable => Has(4);
        public static class Types
        {
            public enum VeoCommandCallback
            {
                // Only ever set. Aliases: the engine's CreateEmptyTable is ThisAddIn's CALLBACK_ADDING_TABLE_ON_IMPORT
                // (the same table create/delete/saved query jobs); ItemDeleter_v2's DB_ACC_CX_DELETE_RECORD_DIFF is
                // ItemDeleter's CX_DELETE_ITEM.
                CALLBACK_ADDING_TABLE_ON_IMPORT = 1, CreateEmptyTable = CALLBACK_ADDING_TABLE_ON_IMPORT,
                CX_DELETE_ITEM = 2, DB_ACC_CX_DELETE_RECORD_DIFF = CX_DELETE_ITEM,
                FILE_SYNCTABLE = 3, ADD_PROJECT_DIFF = 4, ABSOLUTE_REFRESH = 5, UPDATE_RECORDS = 6, CX_ADDITEMMENU = 7,
                CREATE_RECORD = 8, POST_ADD_RECIEVE_ATTRIB_UPDATE = 9, PDIFF_CBCMD_DIRECTORY = 10, PublishSpiids = 11,
                VEOCOMMAND_TABLE_DISPLAY_FROM_DIFF = 12,
            }
        }
        public sealed class Builder : GeneratedBuilder<ProjectDiff, Builder>
        {
            public Guid ProjectDiffId { get => Get<Guid>(1); set => Put(1, value); }
            public Builder SetProjectDiffId(Guid value) => Set(1, value);
            public string SummaryText { get => Get<string>(2); set => Put(2, value); }
            public Builder SetSummaryText(string value) => Set(2, value);
            public Types.VeoCommandCallback VeoCommandCallback { get => Get<Types.VeoCommandCallback>(3); set => Put(3, value); }
            public Builder SetVeoCommandCallback(Types.VeoCommandCallback value) => Set(3, value);
            public ProjectDiff_RecordTable ProjectDiffRecordTable { get => Get<ProjectDiff_RecordTable>(4); set => Put(4, value); }
            public Builder SetProjectDiffRecordTable(ProjectDiff_RecordTable value) => Set(4, value);
            /// <summary>
            /// This writes field 5, but ProjectDiff in this stub has no getter or Has for that
            /// field, so the document can be set and not read back. A generated message would
            /// expose it alongside the record table.
            /// </summary>
            public Builder SetProjectDiffDocument(ProjectDiff_Document value) => Set(5, value);
        }
    }

    public sealed class ProjectDiff_Document : GeneratedMessage<ProjectDiff_Document, ProjectDiff_Document.Builder>
    {
        public Types.DocumentDiffType DocumentDiffType => Get<Types.DocumentDiffType>(1);
        public static class Types
        {
            public enum DocumentDiffType
            {
                PDOC_DOC_DIRECTORY = 1,
            }
        }
        public sealed class Builder : GeneratedBuilder<ProjectDiff_Document, Builder>
        {
            public Types.DocumentDiffType DocumentDiffType { get => Get<Types.DocumentDiffType>(1); set => Put(1, value); }
            public Builder SetDocumentDiffType(Types.DocumentDiffType value) => Set(1, value);
            /// <summary>
            /// Field 2 can only be added to here. The message side has no list or count for it,
            /// unlike a generated repeated field.
            /// </summary>
            public Builder AddDirectoryDiff(DirectoryDiff value) => Add(2, value);
        }
    }

    public sealed class ProjectDiff_RecordTable : GeneratedMessage<ProjectDiff_RecordTable, ProjectDiff_RecordTable.Builder>
    {
        public Types.RecordTableDiffType DiffType => Get<Types.RecordTableDiffType>(1);
        public Guid TableId => Get<Guid>(2);
        public RecordMetadata TableDefinition => Get<RecordMetadata>(3);
        public IList<Record> RowList => List<Record>(4); public int RowCount => Count(4);
        public int UndoRowCount => Count(5);
        public IList<ColumnUpdate> ColumnUpdateList => List<ColumnUpdate>(6);
        public string RuidName => Get<string>(7);
        public RecordUIDescriptor Ruid => Get<RecordUIDescriptor>(8);
        public static class Types
        {
            public enum RecordTableDiffType
            {
                // By what each diff carries: a table definition (with any rows), its removal, rows added (a row
                // whose id exists is replaced), rows replaced with undo rows, column updates, rows deleted, a
                // UI descriptor. UpdateColumns/UpdateRows/DeleteRows are told apart in ProjectDiffManager.
                ADD_TABLE_DEFINITION = 1, RECORD_TABLE_ADD = ADD_TABLE_DEFINITION, CREATE_TABLE_AND_ROWS = ADD_TABLE_DEFINITION,
                REMOVE_TABLE_DEFINITION = 2, RECORD_TABLE_DELETE = REMOVE_TABLE_DEFINITION,
                ADD_OR_REPLACE_ROW = 3, RECORD_TABLE_ADD_OR_UPDATE = ADD_OR_REPLACE_ROW, RT_ROW_ADD = ADD_OR_REPLACE_ROW,
                AddRecord = ADD_OR_REPLACE_ROW, RowsAdded = ADD_OR_REPLACE_ROW, ADD = ADD_OR_REPLACE_ROW,
                INSERT = ADD_OR_REPLACE_ROW, CREATE_RECORD = ADD_OR_REPLACE_ROW, UPDATE = ADD_OR_REPLACE_ROW,
                UPDATE_ROW = 4, RT_ROW_UPDATE = UPDATE_ROW, UpdateRows = UPDATE_ROW,
                UpdateColumns = 5, UPDATE_RECORD = UpdateColumns, RowsUpdated = UpdateColumns, TABLE_UPDATE = UpdateColumns,
                DELETE_ROW = 6, DELETE_RECORD = DELETE_ROW, RowsRemoved = DELETE_ROW, DeleteRows = DELETE_ROW,
                DELETE = DELETE_ROW, Remove = DELETE_ROW,
                ADD_RECORD_UI_DESCRIPTOR = 7,
            }
        }
        public sealed class Builder : GeneratedBuilder<ProjectDiff_RecordTable, Builder>
        {
            public Types.RecordTableDiffType DiffType { get => Get<Types.RecordTableDiffType>(1); set => Put(1, value); }
            public Guid TableId { get => Get<Guid>(2); set => Put(2, value); }
            public RecordMetadata TableDefinition { get => Get<RecordMetadata>(3); set => Put(3, value); }
            public int RowCount => Count(4);
            public Builder AddRow(Record value) => Add(4, value);
            public Builder AddRow(Record.Builder value) => Add(4, value.Build());
            public Builder AddUndoRow(Record value) => Add(5, value);
            public Builder AddUndoRow(Record.Builder value) => Add(5, value.Build());
            public int ColumnUpdateCount => Count(6);
            public Builder AddColumnUpdate(ColumnUpdate value) => Add(6, value);
            public Builder AddColumnUpdate(ColumnUpdate.Builder value) => Add(6, value.Build());
            public string RuidName { get => Get<string>(7); set => Put(7, value); }
            public Builder SetRuidName(string value) => Set(7, value);
            public RecordUIDescriptor Ruid { get => Get<RecordUIDescriptor>(8); set => Put(8, value); }
            public Builder SetRuid(RecordUIDescriptor value) => Set(8, value);
        }
    }

    public sealed class PublishPayload : GeneratedMessage<PublishPayload, PublishPayload.Builder>
    {
        public IList<ProjectDiff> DiffList => List<ProjectDiff>(1);
        public IList<PersistenceManagerItemPayload> PayloadList => List<PersistenceManagerItemPayload>(2);
        public sealed class Builder : GeneratedBuilder<PublishPayload, Builder>
        {
            public Builder AddDiff(ProjectDiff value) => Add(1, value);
            public Builder AddPayload(PersistenceManagerItemPayload value) => Add(2, value);
        }
    }

    /// <summary>
    /// In this stub the payload has no fields or accessors at all, so anything added to a
    /// PublishPayload is an empty message.
    /// </summary>
    public sealed class PersistenceManagerItemPayload : GeneratedMessage<PersistenceManagerItemPayload, PersistenceManagerItemPayload.Builder>
    { public sealed class Builder : GeneratedBuilder<PersistenceManagerItemPayload, Builder> { } }
}
