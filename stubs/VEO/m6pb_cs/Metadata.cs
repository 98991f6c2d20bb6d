// Stand-in for the VEO protocol's generated protobuf messages (m6pb_cs):
// the record model: fields, field/record metadata, UI descriptors, records, queries.
// protobuf-csharp-port shape: immutable message + Builder; the field values and the encoding are in
// Google.ProtocolBuffers.GeneratedMessage, each member here names its field number.
using System.Collections.Generic;
using Google.ProtocolBuffers;

namespace m6pb_cs
{
    public sealed class Field : GeneratedMessage<Field, Field.Builder>
    {
        public FieldMetadata.Types.FieldValueStorageType ValueStorageType => Get<FieldMetadata.Types.FieldValueStorageType>(1);
        public bool HasValueStorageType => Has(1);
        public string ValueString => Get<string>(2); public bool HasValueString => Has(2);
        public int ValueInt => Get<int>(3); public bool HasValueInt => Has(3);
        public long ValueLong => Get<long>(4); public bool HasValueLong => Has(4);
        public float ValueFloat => Get<float>(5); public bool HasValueFloat => Has(5);
        public double ValueDouble => Get<double>(6); public bool HasValueDouble => Has(6);
        public Guid ValueGuid => Get<Guid>(7); public bool HasValueGuid => Has(7);
        public DateTime ValueTimestamp => Get<DateTime>(8); public bool HasValueTimestamp => Has(8);
        public uint ValueUnsignedInt => Get<uint>(9); public bool HasValueUnsignedInt => Has(9);
        public ByteString ValueBytes => Get<ByteString>(10); public bool HasValueBytes => Has(10);
        /// <summary>
        /// Of the SetX and ClearX methods that a protobuf-csharp-port builder generates for every
        /// singular field, this stub declares only SetValueString and SetValueGuid. The other
        /// values are written through the property setters.
        /// </summary>
        public sealed class Builder : GeneratedBuilder<Field, Builder>
        {
            public FieldMetadata.Types.FieldValueStorageType ValueStorageType { get => Get<FieldMetadata.Types.FieldValueStorageType>(1); set => Put(1, value); }
            public bool HasValueStorageType => Has(1);
            public string ValueString { get => Get<string>(2); set => Put(2, value); }
            public bool HasValueString => Has(2);
            public Builder SetValueString(string value) => Set(2, value);
            public int ValueInt { get => Get<int>(3); set => Put(3, value); } public bool HasValueInt => Has(3);
            public long ValueLong { get => Get<long>(4); set => Put(4, value); } public bool HasValueLong => Has(4);
            public float ValueFloat { get => Get<float>(5); set => Put(5, value); } public bool HasValueFloat => Has(5);
            public double ValueDouble { get => Get<double>(6); set => Put(6, value); }
            public bool HasValueDouble => Has(6);
            public Guid ValueGuid { get => Get<Guid>(7); set => Put(7, value); }
            public bool HasValueGuid => Has(7);
            public Builder SetValueGuid(Guid value) => Set(7, value);
            public DateTime ValueTimestamp { get => Get<DateTime>(8); set => Put(8, value); }
            public bool HasValueTimestamp => Has(8);
            public uint ValueUnsignedInt { get => Get<uint>(9); set => Put(9, value); }
            public bool HasValueUnsignedInt => Has(9);
            public ByteString ValueBytes { get => Get<ByteString>(10); set => Put(10, value); }
            public bool HasValueBytes => Has(10);
        }
    }

    public sealed class FieldMetadata : GeneratedMessage<FieldMetadata, FieldMetadata.Builder>
    {
        public Types.FieldValueStorageType ValueStorageType => Get<Types.FieldValueStorageType>(1);
        /// <summary>
        /// FieldName, Index and ValueStorageType have no HasX test here, while protobuf-csharp-port
        /// generates a HasX property for every singular field. In this stub, only
        /// StringColumnCapacity can be tested for presence on the message.
        /// </summary>
        public string FieldName => Get<string>(2);
        public int Index => Get<int>(3);
        public int StringColumnCapacity => Get<int>(4); public bool HasStringColumnCapacity => Has(4);
        public static class Types
        {
            public enum FieldValueStorageType
            {
                // Spellings of three schema generations. Distinct values where the code tells them apart (TEXT
                // beside STRING and kEnumerated beside kString in one switch, the FVST_* in one condition).
                STRING = 1, kString = STRING, FVST_STRING = STRING, TYPE_STRING = STRING,
                TEXT = 2,
                LIST = 3, kEnumerated = LIST,
                INT = 4, kInt = INT, INT32 = INT, FVST_INT32 = INT,
                UNSIGNED_INT = 5, kUnsignedInt = UNSIGNED_INT,
                LONG = 6, kLong = LONG, FVST_INT64 = LONG,
                FLOAT = 7, kFloat = FLOAT,
                DOUBLE = 8, kDouble = DOUBLE,
                GUID = 9, kGuid = GUID,
                TIMESTAMP = 10, kTimestamp = TIMESTAMP, FVST_UTCTIMESTAMP = TIMESTAMP,
                FVST_LOCAL_TIMESTAMP = 11,
                FVST_BOOL = 12,
                kBytes = 13,
            }
        }
        public sealed class Builder : GeneratedBuilder<FieldMetadata, Builder>
        {
            public Types.FieldValueStorageType ValueStorageType { get => Get<Types.FieldValueStorageType>(1); set => Put(1, value); }
            public string FieldName { get => Get<string>(2); set => Put(2, value); }
            public int Index { get => Get<int>(3); set => Put(3, value); }
            public int StringColumnCapacity { get => Get<int>(4); set => Put(4, value); }
        }
    }

    public sealed class FieldRelationshipInfo : GeneratedMessage<FieldRelationshipInfo, FieldRelationshipInfo.Builder>
    {
        public IList<int> FieldIndexList => List<int>(1); public int FieldIndexCount => Count(1);
        public string Name => Get<string>(2);
        public sealed class Builder : GeneratedBuilder<FieldRelationshipInfo, Builder>
        {
            public Builder AddFieldIndex(int value) => Add(1, value);
            public string Name { get => Get<string>(2); set => Put(2, value); }
            public Builder SetName(string value) => Set(2, value);
        }
    }

    public sealed class FieldUIDescriptor : GeneratedMessage<FieldUIDescriptor, FieldUIDescriptor.Builder>
    {
        public FieldMetadata Fmd => Get<FieldMetadata>(1);
        public int ColumnIndex => Get<int>(2);
        public string FieldDisplayName => Get<string>(3);
        public int ColumnWidth => Get<int>(4); public bool HasColumnWidth => Has(4);
        public bool ReadOnly => Get<bool>(5);
        public bool Hide => Get<bool>(6);
        public bool Required => Get<bool>(7);
        public bool IsBold => Get<bool>(8);
        public RGBA_uint8 ColorFg => Get<RGBA_uint8>(9); public bool HasColorFg => Has(9);
        public RGBA_uint8 ColorBg => Get<RGBA_uint8>(10); public bool HasColorBg => Has(10);
        public Types.GuidSubtype GuidSubtype => Get<Types.GuidSubtype>(11);
        public static class Types
        {
            public enum GuidSubtype
            {
                USER_IDENTIFIER = 1,
            }
        }
        public sealed class Builder : GeneratedBuilder<FieldUIDescriptor, Builder>
        {
            public FieldMetadata Fmd { get => Get<FieldMetadata>(1); set => Put(1, value); }
            public int ColumnIndex { get => Get<int>(2); set => Put(2, value); }
            public string FieldDisplayName { get => Get<string>(3); set => Put(3, value); }
            public int ColumnWidth { get => Get<int>(4); set => Put(4, value); }
            public bool ReadOnly { get => Get<bool>(5); set => Put(5, value); }
            public bool Hide { get => Get<bool>(6); set => Put(6, value); }
            public bool Required { get => Get<bool>(7); set => Put(7, value); }
            public bool IsBold { get => Get<bool>(8); set => Put(8, value); }
            public RGBA_uint8 ColorFg { get => Get<RGBA_uint8>(9); set => Put(9, value); }
            public RGBA_uint8 ColorBg { get => Get<RGBA_uint8>(10); set => Put(10, value); }
            public Types.GuidSubtype GuidSubtype { get => Get<Types.GuidSubtype>(11); set => Put(11, value); }
        }
    }

    public sealed partial class Guid : GeneratedMessage<Guid, Guid.Builder>
    {
        public Types.StorageType StorageType => Get<Types.StorageType>(1);
        public Types.ByteOrder ByteOrder => Get<Types.ByteOrder>(2);
        public ByteString ByteArray => Get<ByteString>(3);
        public string GuidStr => Get<string>(4);
        public static class Types
        {
            public enum StorageType
            {
                // Unset (0) is neither, which GuidHelper reads as an empty Guid.
                BYTEARRAY = 1, STRING = 2,
            }
            public enum ByteOrder
            {
                // BO_DIRECT: System.Guid.ToByteArray() order; BO_MICROSOFT: first three groups byte-swapped.
                BO_DIRECT = 1, BO_MICROSOFT = 2,
            }
        }
        public sealed class Builder : GeneratedBuilder<Guid, Builder>
        {
            public Types.StorageType StorageType { get => Get<Types.StorageType>(1); set => Put(1, value); }
            public Types.ByteOrder ByteOrder { get => Get<Types.ByteOrder>(2); set => Put(2, value); }
            public ByteString ByteArray { get => Get<ByteString>(3); set => Put(3, value); }
            public string GuidStr { get => Get<string>(4); set => Put(4, value); }
        }
    }

    public sealed class QueryParticle : GeneratedMessage<QueryParticle, QueryParticle.Builder>
    {
        public Types.ParticleType ParticleType => Get<Types.ParticleType>(1);
        public Types.BoolType BooleanOp => Get<Types.BoolType>(2); public bool HasBooleanOp => Has(2);
        public QueryParticle LeftParticle => Get<QueryParticle>(3);
        public QueryParticle RightParticle => Get<QueryParticle>(4);
        public Types.EvalType EvalType => Get<Types.EvalType>(5);
        public FieldMetadata FieldType => Get<FieldMetadata>(6);
        public Field Field => Get<Field>(7);
        public static class Types
        {
            public enum EvalType
            {
                EQUALS = 1, EQ = EQUALS,
                NOT_EQUALS = 2,
                LESS_THAN = 3,
                LESS_EQUALS = 4, BINARY_LESS_THAN_OR_EQUALS = LESS_EQUALS, Le = LESS_EQUALS,
                GREATER_THAN = 5, Gt = GREATER_THAN,
                GREATER_EQUALS = 6, BINARY_GREATER_THAN_OR_EQUALS = GREATER_EQUALS,
                LIKE = 7,
            }
            public enum BoolType
            {
                AND = 1, And = AND, OR = 2,
            }
            public enum ParticleType
            {
                // Each spelling is set only on a particle that joins Left and Right with BooleanOp; a leaf
                // comparison leaves it unset.
                BOOLEAN = 1, BINARY = BOOLEAN, BoolOp = BOOLEAN,
            }
        }
        public sealed class Builder : GeneratedBuilder<QueryParticle, Builder>
        {
            public Types.ParticleType ParticleType { get => Get<Types.ParticleType>(1); set => Put(1, value); }
            public Types.BoolType BooleanOp { get => Get<Types.BoolType>(2); set => Put(2, value); }
            public QueryParticle LeftParticle { get => Get<QueryParticle>(3); set => Put(3, value); }
            public QueryParticle RightParticle { get => Get<QueryParticle>(4); set => Put(4, value); }
            public Types.EvalType EvalType { get => Get<Types.EvalType>(5); set => Put(5, value); }
            public FieldMetadata FieldType { get => Get<FieldMetadata>(6); set => Put(6, value); }
            public Field Field { get => Get<Field>(7); set => Put(7, value); }
        }
    }

    public sealed class RGBA_uint8 : GeneratedMessage<RGBA_uint8, RGBA_uint8.Builder>
    {
        public int R => Get<int>(1);
        public int G => Get<int>(2);
        public int B => Get<int>(3);
        public sealed class Builder : GeneratedBuilder<RGBA_uint8, Builder>
        {
            public int R { get => Get<int>(1); set => Put(1, value); }
            public int G { get => Get<int>(2); set => Put(2, value); }
            public int B { get => Get<int>(3); set => Put(3, value); }
        }
    }

    public sealed class Record : GeneratedMessage<Record, Record.Builder>
    {
        public Guid TypeId => Get<Guid>(1);
        public IList<Field> FieldList => List<Field>(2);
        public int FieldCount => Count(2);
        public Field GetField(int index) => Item<Field>(2, index);
        public sealed class Builder : GeneratedBuilder<Record, Builder>
        {
            public Guid TypeId { get => Get<Guid>(1); set => Put(1, value); }
            public Builder AddField(Field value) => Add(2, value); public Builder ClearField() => Clear(2);
        }
    }

    public sealed class RecordMetadata : GeneratedMessage<RecordMetadata, RecordMetadata.Builder>
    {
        public Guid Id => Get<Guid>(1);
        public string RecordTypeName => Get<string>(2); public bool HasRecordTypeName => Has(2);
        public IList<FieldMetadata> FieldMetadataList => List<FieldMetadata>(3);
        public int FieldMetadataCount => Count(3);
        public FieldMetadata GetFieldMetadata(int index) => Item<FieldMetadata>(3, index);
        public RecordTableInfo RecordTableInfo => Get<RecordTableInfo>(4); public bool HasRecordTableInfo => Has(4);
        public RecordUIDescriptor DefaultRuid => Get<RecordUIDescriptor>(5);
        public int FieldIndexInstanceId => Get<int>(6); public bool HasFieldIndexInstanceId => Has(6);
        public int DEPRECATEDAssetTagField => Get<int>(7);
        public IList<int> DEPRECATEDAutoTagFieldList => List<int>(8);
        public sealed class Builder : GeneratedBuilder<RecordMetadata, Builder>
        {
            public Guid Id { get => Get<Guid>(1); set => Put(1, value); }
            public string RecordTypeName { get => Get<string>(2); set => Put(2, value); }
            public IList<FieldMetadata> FieldMetadataList => List<FieldMetadata>(3);
            public int FieldMetadataCount => Count(3);
            public Builder AddFieldMetadata(FieldMetadata value) => Add(3, value);
            public Builder AddFieldMetadata(FieldMetadata.Builder value) => Add(3, value.Build());
            public RecordTableInfo RecordTableInfo { get => Get<RecordTableInfo>(4); set => Put(4, value); }
            public bool HasRecordTableInfo => Has(4);
            public Builder SetRecordTableInfo(RecordTableInfo.Builder value) => Set(4, value.Build());
            public RecordUIDescriptor DefaultRuid { get => Get<RecordUIDescriptor>(5); set => Put(5, value); }
            public int FieldIndexInstanceId { get => Get<int>(6); set => Put(6, value); }
            public int DEPRECATEDAssetTagField { get => Get<int>(7); set => Put(7, value); }
        }
    }

    public sealed class RecordQuery : GeneratedMessage<RecordQuery, RecordQuery.Builder>
    {
        public Guid TableId => Get<Guid>(1);
        public QueryParticle Particle => Get<QueryParticle>(2); public bool HasParticle => Has(2);
        public sealed class Builder : GeneratedBuilder<RecordQuery, Builder>
        {
            public Guid TableId { get => Get<Guid>(1); set => Put(1, value); }
            public QueryParticle Particle { get => Get<QueryParticle>(2); set => Put(2, value); }
        }
    }

    public sealed class RecordTableInfo : GeneratedMessage<RecordTableInfo, RecordTableInfo.Builder>
    {
        public Types.RecordTableTypeHint RecordTableTypeHint => Get<Types.RecordTableTypeHint>(1);
        public IList<int> PrimaryKeyList => List<int>(2);
        public IList<int> UniqueIdTagList => List<int>(3); public int UniqueIdTagCount => Count(3);
        public IList<int> AutoTagFieldList => List<int>(4);
        public IList<int> SpatialFieldList => List<int>(5); public int SpatialFieldCount => Count(5);
        public IList<FieldRelationshipInfo> DependentFieldInfoList => List<FieldRelationshipInfo>(7);
        public IList<ResultOrder> DefaultResultOrderList => List<ResultOrder>(8);
        public int DefaultResultOrderCount => Count(8);
        public static class Types
        {
            public enum RecordTableTypeHint
            {
                ASSET = 1, INSPECTION = 2, INSPECTION_DETAIL = 3, Issue = 4,
            }
        }
        public sealed class Builder : GeneratedBuilder<RecordTableInfo, Builder>
        {
            public Types.RecordTableTypeHint RecordTableTypeHint { get => Get<Types.RecordTableTypeHint>(1); set => Put(1, value); }
            public Builder AddPrimaryKey(int value) => Add(2, value);
            public IList<int> UniqueIdTagList => List<int>(3);
            public int UniqueIdTagCount => Count(3);
            public Builder AddUniqueIdTag(int value) => Add(3, value);
            public Builder AddAutoTagField(int value) => Add(4, value);
            /// <summary>
            /// Field 6 can be set through this builder, but RecordTableInfo declares no property to
            /// read it back. A generated message exposes a getter for every field its builder can
            /// set.
            /// </summary>
            public Builder SetThumbnailIdField(int value) => Set(6, value);
            public Builder AddDependentFieldInfo(FieldRelationshipInfo value) => Add(7, value);
            public Builder AddDependentFieldInfo(FieldRelationshipInfo.Builder value) => Add(7, value.Build());
            public Builder AddDefaultResultOrder(ResultOrder value) => Add(8, value);
            public Builder AddDefaultResultOrder(ResultOrder.Builder value) => Add(8, value.Build());
        }
    }

    public sealed class RecordUIDescriptor : GeneratedMessage<RecordUIDescriptor, RecordUIDescriptor.Builder>
    {
        public IList<FieldUIDescriptor> FieldUiDescriptorList => List<FieldUIDescriptor>(1);
        public int FieldUiDescriptorCount => Count(1);
        public FieldUIDescriptor GetFieldUiDescriptor(int index) => Item<FieldUIDescriptor>(1, index);
        public sealed class Builder : GeneratedBuilder<RecordUIDescriptor, Builder>
        {
            public IList<FieldUIDescriptor> FieldUiDescriptorList => List<FieldUIDescriptor>(1);
            public int FieldUiDescriptorCount => Count(1);
            public Builder AddFieldUiDescriptor(FieldUIDescriptor value) => Add(1, value);
            public Builder AddFieldUiDescriptor(FieldUIDescriptor.Builder value) => Add(1, value.Build());
            public Builder SetFieldUiDescriptor(int index, FieldUIDescriptor.Builder value) => SetAt(1, index, value.Build());
        }
    }

    public sealed class ResultOrder : GeneratedMessage<ResultOrder, ResultOrder.Builder>
    {
        public FieldMetadata Column => Get<FieldMetadata>(1);
        public sealed class Builder : GeneratedBuilder<ResultOrder, Builder>
        {
            public FieldMetadata Column { get => Get<FieldMetadata>(1); set => Put(1, value); }
        }
    }

    public sealed class M6Text : GeneratedMessage<M6Text, M6Text.Builder>
    { public sealed class Builder : GeneratedBuilder<M6Text, Builder> { } }
}
