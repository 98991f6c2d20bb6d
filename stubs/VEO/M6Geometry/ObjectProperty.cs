// Stand-in for M6Geometry.ObjectProperties.ObjectProperty, RevitParameter, PulseSensorLinkObjectProperty
// and RecordComparer, from the maker's record-model library M6Geometry. An object property is a record
// attached to a viewer object: eight common fields (property_id = the instance id, veo_object_id,
// property_group_name, property_name, property_value, created_by, created_on, created_by_id) followed by
// the fields of its kind. Record types made in the schema dialog have the same common fields.
using System;
using System.Collections.Generic;
using m6pb_cs;
using Guid = System.Guid;
using PGuid = m6pb_cs.Guid;
using VST = m6pb_cs.FieldMetadata.Types.FieldValueStorageType;

namespace M6Geometry.ObjectProperties
{
    public class ObjectProperty : Record
    {
        public static readonly FieldMetadata FMD_PROPERTY_ID = Common(0, "property_id", VST.GUID);
        public static readonly FieldMetadata FMD_VEO_OBJECT_ID = Common(1, "veo_object_id", VST.GUID);
        public static readonly FieldMetadata FMD_PROPERTY_GROUP_NAME = Common(2, "property_group_name", VST.FVST_STRING);
        public static readonly FieldMetadata FMD_PROPERTY_NAME = Common(3, "property_name", VST.FVST_STRING);
        public static readonly FieldMetadata FMD_PROPERTY_VALUE = Common(4, "property_value", VST.FVST_STRING);
        public static readonly FieldMetadata FMD_CREATED_BY = Common(5, "created_by", VST.FVST_STRING);
        public static readonly FieldMetadata FMD_CREATED_ON = Common(6, "created_on", VST.FVST_UTCTIMESTAMP);
        public static readonly FieldMetadata FMD_CREATED_BY_ID = Common(7, "created_by_id", VST.GUID);
        static readonly FieldMetadata[] commonFields = { FMD_PROPERTY_ID, FMD_VEO_OBJECT_ID, FMD_PROPERTY_GROUP_NAME, FMD_PROPERTY_NAME,
            FMD_PROPERTY_VALUE, FMD_CREATED_BY, FMD_CREATED_ON, FMD_CREATED_BY_ID };

        static FieldMetadata Common(int index, string name, VST type) =>
            new FieldMetadata.Builder { Index = index, FieldName = name, ValueStorageType = type }.Build();

        /// <summary>Adds the common fields (property_id as the instance id) to a new record type; returns the field count.</summary>
        public static int TemporaryInitCommonFieldMetadata(RecordMetadata.Builder rmd)
        {
            foreach (FieldMetadata f in commonFields) rmd.AddFieldMetadata(f);
            rmd.FieldIndexInstanceId = FMD_PROPERTY_ID.Index;
            return rmd.FieldMetadataCount;
        }

        internal static bool HasCommonFields(RecordMetadata rmd) =>
            GetFieldMetadata(rmd, FMD_PROPERTY_ID.FieldName) != null && GetFieldMetadata(rmd, FMD_VEO_OBJECT_ID.FieldName) != null;

        /// <summary>A schema starting with the common fields; a COBie sheet shows neither property_value nor created_by_id.</summary>
        protected static Schema CommonSchema(string id, string typeName, bool cobie)
        {
            var s = new Schema(id, typeName, "");
            s.Key(FMD_PROPERTY_ID.FieldName);
            foreach (FieldMetadata f in commonFields)
                if (f != FMD_PROPERTY_ID) s.Add(f, !cobie || f != FMD_PROPERTY_VALUE && f != FMD_CREATED_BY_ID, f == FMD_CREATED_BY_ID, f == FMD_CREATED_BY_ID);
            return s;
        }

        /// <summary>A COBie record type: the common fields, then each field of spec that is not a common one.</summary>
        protected static RecordMetadata CobieMetadata(string id, string typeName, string spec)
        {
            Schema s = CommonSchema(id, typeName, true);
            foreach (string token in spec.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                if (Array.FindIndex(commonFields, f => f.FieldName == token.Split(':')[0]) < 0) s.Fields(token);
            return s.Build();
        }

        internal ObjectProperty(RecordMetadata rmd) : base(rmd) { }

        protected ObjectProperty(RecordMetadata rmd, Guid veoObjectId, Guid propertyId) : base(rmd)
        {
            InstanceId = propertyId;
            SetValue(FMD_VEO_OBJECT_ID, veoObjectId);
        }

        /// <summary>Sets the fields named in spec (see Schema.Fields) from the values, in that order.</summary>
        protected ObjectProperty(RecordMetadata rmd, string spec, Guid veoObjectId, Guid propertyId, object[] values) : this(rmd, veoObjectId, propertyId)
        {
            string[] names = spec.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (names.Length != values.Length) throw new ArgumentException(rmd.RecordTypeName + " takes " + names.Length + " values after the two ids, not " + values.Length);
            for (int i = 0; i < names.Length; i++) SetValue(GetFieldMetadata(rmd, names[i].TrimStart('-').Split(':')[0]), values[i]);
        }

        public Guid VeoObjectId
        {
            get { object v = GetFieldValueObject(GetField(FMD_VEO_OBJECT_ID)); return v is Guid ? (Guid)v : Guid.Empty; }
        }
    }

    /// <summary>The field positions of a RevitParameter (index in its metadata and in its default UI descriptor).</summary>
    public static class pv2
    {
        public enum RevitParameterSchemaFieldIds { property_id, veo_object_id, property_group_name, parameter, value, created_by, created_on, created_by_id, parameter_id }
    }

    /// <summary>A parameter of a model object: the common fields (property_name = the parameter, property_value = its value) and the parameter id.</summary>
    public class RevitParameter : ObjectProperty
    {
        public static readonly RecordMetadata RecordMetadata = CommonSchema("3a2349c3-b894-4dfc-9cad-e2647e37eb74", "RevitParameter", false).Fields("parameter_id:i").Build();

        RevitParameter() : base(RecordMetadata) { }

        public RevitParameter(Guid veoObjectId, Guid propertyId, int parameterId, string groupName, string parameterName)
            : base(RecordMetadata, "parameter_id property_group_name property_name", veoObjectId, propertyId, new object[] { parameterId, groupName, parameterName }) { }

        public void SetRevitParameterValue_Double(double value) =>
            SetField(FMD_PROPERTY_VALUE, new Field.Builder { ValueStorageType = VST.DOUBLE, ValueDouble = value });

        public void SetRevitParameterValue_Int(int value) =>
            SetField(FMD_PROPERTY_VALUE, new Field.Builder { ValueStorageType = VST.FVST_INT32, ValueInt = value });

        /// <summary>The value as set (double, int or text); null when unset.</summary>
        public object GetRevitParameterValue() => GetFieldValueObject(GetField(FMD_PROPERTY_VALUE));
    }

    /// <summary>Links a viewer object to a Pulse/BACnet sensor by the sensor's id.</summary>
    public class PulseSensorLinkObjectProperty : ObjectProperty
    {
        public static readonly RecordMetadata RecordMetadata = CommonSchema("cb94b955-2fc8-46ff-9077-ec650042e57f", "PulseSensorLinkObjectProperty", false).Fields("sensor_id").Build();

        PulseSensorLinkObjectProperty() : base(RecordMetadata) { }
    }

    /// <summary>Orders records by the result order's column (see Record.CompareFieldValues).</summary>
    public class RecordComparer : IComparer<Record>
    {
        readonly ResultOrder order;

        public RecordComparer(ResultOrder order) { this.order = order; }

        public int Compare(Record a, Record b) =>
            Record.CompareFieldValues(order.Column, a == null ? null : a.GetField(order.Column), b == null ? null : b.GetField(order.Column));
    }
}
