// Stand-in for M6Geometry.ObjectProperties.COBie (the maker's record-model library M6Geometry): the
// object properties that fill the sheets of a COBie deliverable. Each is an ObjectProperty whose own
// fields are named as the sheet's columns; its constructor takes the viewer object id, the property id,
// then the values of the fields its Spec lists, in that order ('-' marks a field the sheet does not show).
using Guid = System.Guid;
using RecordMetadata = m6pb_cs.RecordMetadata;

namespace M6Geometry.ObjectProperties.COBie
{
    public class Document_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name category description approvalBy stage sheetName rowName directory file reference property_group_name created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("47279f8d-08e1-4468-bc2b-bae03f0f50d0", "Document_CobieProperty", Spec);
        Document_CobieProperty() : base(RecordMetadata) { }
        public Document_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }

    public class Contact_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name category description company phone department organizationCode givenName familyName street postalBox town stateRegion postalCode country created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("7d3f4d2f-3ecb-429c-bc2a-23c5e8aafe54", "Contact_CobieProperty", Spec);
        Contact_CobieProperty() : base(RecordMetadata) { }
        public Contact_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }

    public class Facility_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name category description projectName siteName linearUnits areaUnits volumeUnits currencyUnits areaMeasurement extSiteObject extSiteIdentifier extFacilityObject extFacilityIdentifier projectDescription siteDescription phase created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("25f9e587-7e37-4e9f-bcc5-155fb64667b2", "Facility_CobieProperty", Spec);
        Facility_CobieProperty() : base(RecordMetadata) { }
        public Facility_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }

    public class Floor_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name category description elevation:d height:d created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("8923b361-3e8a-40b5-b33e-9bece8135021", "Floor_CobieProperty", Spec);
        Floor_CobieProperty() : base(RecordMetadata) { }
        public Floor_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }

    public class Space_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name category description floorName roomTag usableHeight:d grossArea:d netArea:d created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("22ec8e5d-bbf2-4296-91ef-eac9915a99bb", "Space_CobieProperty", Spec);
        Space_CobieProperty() : base(RecordMetadata) { }
        public Space_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }

    public class Zone_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name category description spaceNames created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("e20ce960-0320-43af-ab77-9b8aeb1ff22d", "Zone_CobieProperty", Spec);
        Zone_CobieProperty() : base(RecordMetadata) { }
        public Zone_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }

    public class Type_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name category description assetType manufacturer modelNumber warrantyGuarantorParts warrantyDurationParts:i warrantyGuarantorLabor warrantyDurationLabor:i warrantyDurationUnit replacementCost expectedLife:i durationUnit warrantyDescription property_group_name created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("35ea732e-1733-4840-8e3f-1f3421b69817", "Type_CobieProperty", Spec);
        Type_CobieProperty() : base(RecordMetadata) { }
        public Type_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }

    public class Component_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name typeName description space serialNumber installationDate:t warrantyStartDate:t tagNumber barCode assetIdentifier property_group_name created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("0829fe33-8458-4880-8461-254ff8b43a28", "Component_CobieProperty", Spec);
        Component_CobieProperty() : base(RecordMetadata) { }
        public Component_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }

    public class System_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name category description componentNames created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("54248676-0100-4449-8bb9-79029e4cc17e", "System_CobieProperty", Spec);
        System_CobieProperty() : base(RecordMetadata) { }
        public System_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }

    public class Spare_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name category description typeName suppliers setNumber partNumber created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("a80db05a-076b-4734-9f62-54666ac94b01", "Spare_CobieProperty", Spec);
        Spare_CobieProperty() : base(RecordMetadata) { }
        public Spare_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }

    public class Resource_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name category description created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("ca89302f-c95d-4aa7-b1b3-ccafcb881f84", "Resource_CobieProperty", Spec);
        Resource_CobieProperty() : base(RecordMetadata) { }
        public Resource_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }

    public class Job_CobieProperty : ObjectProperty
    {
        const string Spec = "property_name category description -instruction resourceNames duration:i durationUnit start taskStartUnit frequency:i frequencyUnit taskNumber -taskName -taskStartup created_by created_on:t";
        public static readonly RecordMetadata RecordMetadata = CobieMetadata("eb909418-266f-4154-ac54-82e40b7fb7a9", "Job_CobieProperty", Spec);
        Job_CobieProperty() : base(RecordMetadata) { }
        public Job_CobieProperty(Guid veoObjectId, Guid propertyId, params object[] values) : base(RecordMetadata, Spec, veoObjectId, propertyId, values) { }
    }
}
