// Stand-in for the generated record classes (namespace ExcelVEOAddIn) that the maker's schema tool
// emits for each built-in record table: every class derives from M6Geometry's Record and declares, in
// field-index order, one FMD_* field per column (the Key is the field FieldIndexInstanceId names), then
// its static RecordMetadata (type name = class name, a fixed id) and RecordMetadataId. Record finds
// them all by their RecordMetadata field on first use, so FromRecord returns these classes.
using M6Geometry.ObjectProperties;
using Guid = System.Guid;
using FieldMetadata = m6pb_cs.FieldMetadata;
using RecordMetadata = m6pb_cs.RecordMetadata;
using Hint = m6pb_cs.RecordTableInfo.Types.RecordTableTypeHint;

namespace ExcelVEOAddIn
{
    public class AttachmentRecord : Record
    {
        static readonly Schema S = new Schema("3b6e73a7-1078-4c87-aedb-c98916d60bac", "AttachmentRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_KEY = S.Ref("KEY");
        public static readonly FieldMetadata FMD_CONTEXT = S.Str("CONTEXT");
        public static readonly FieldMetadata FMD_DOC_ID = S.Ref("DOC_ID");
        public static readonly FieldMetadata FMD_DOC_REV = S.Ref("DOC_REV");
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public AttachmentRecord() : base(RecordMetadata, true) { }
    }

    public class ChecklistQuestionCategoryRecord : Record
    {
        static readonly Schema S = new Schema("6b2022e0-ae7c-41f5-844b-0f35ec583803", "ChecklistQuestionCategoryRecord");
        public static readonly FieldMetadata FMD_TEMPLATE_ID = S.Ref("TEMPLATE_ID");
        public static readonly FieldMetadata FMD_CATEGORY_ID = S.Key("CATEGORY_ID");
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly FieldMetadata FMD_PARENT_CATEGORY_ID = S.Ref("PARENT_CATEGORY_ID");
        public static readonly FieldMetadata FMD_SORT_ORDER = S.Int("SORT_ORDER");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        ChecklistQuestionCategoryRecord() : base(RecordMetadata, true) { }
    }

    public class ChecklistQuestionRecord : Record
    {
        static readonly Schema S = new Schema("0783b33e-e3db-4942-9790-4eaf7494a09d", "ChecklistQuestionRecord");
        public static readonly FieldMetadata FMD_TEMPLATE_ID = S.Ref("TEMPLATE_ID");
        public static readonly FieldMetadata FMD_QUESTION_ID = S.Key("QUESTION_ID");
        public static readonly FieldMetadata FMD_QUESTION_TEXT = S.Str("QUESTION_TEXT");
        public static readonly FieldMetadata FMD_QUESTION_TYPE = S.Str("QUESTION_TYPE");
        public static readonly FieldMetadata FMD_INPUT_RANGE = S.Str("INPUT_RANGE");
        public static readonly FieldMetadata FMD_RESOLUTION_CRITERIA = S.Str("RESOLUTION_CRITERIA");
        public static readonly FieldMetadata FMD_CATEGORY_ID = S.Ref("CATEGORY_ID");
        public static readonly FieldMetadata FMD_SORT_ORDER = S.Int("SORT_ORDER");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        ChecklistQuestionRecord() : base(RecordMetadata, true) { }
    }

    public class ChecklistQuestionResponseRecord : Record
    {
        static readonly Schema S = new Schema("45c2cd69-81cc-4da2-93d3-fefb98f0893d", "ChecklistQuestionResponseRecord");
        public static readonly FieldMetadata FMD_RESPONSE_ID = S.Key("RESPONSE_ID");
        public static readonly FieldMetadata FMD_TEMPLATE_ID = S.Ref("TEMPLATE_ID");
        public static readonly FieldMetadata FMD_CHECKLIST_ID = S.Ref("CHECKLIST_ID");
        public static readonly FieldMetadata FMD_QUESTION_ID = S.Ref("QUESTION_ID");
        public static readonly FieldMetadata FMD_RESPONSE = S.Str("RESPONSE");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public ChecklistQuestionResponseRecord() : base(RecordMetadata, true) { }
    }

    public class ChecklistRecord : Record
    {
        static readonly Schema S = new Schema("5c0bd934-3d6d-441b-a76f-0b45730a793a", "ChecklistRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        ChecklistRecord() : base(RecordMetadata, true) { }
    }

    public class ChecklistTemplateRecord : Record
    {
        static readonly Schema S = new Schema("bf920cbe-8415-49fa-84bb-0ad97eba2389", "ChecklistTemplateRecord");
        public static readonly FieldMetadata FMD_TEMPLATE_ID = S.Key("TEMPLATE_ID");
        public static readonly FieldMetadata FMD_TEMPLATE_NAME = S.Str("TEMPLATE_NAME");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly FieldMetadata FMD_READ_ACCESS_GROUP = S.Ref("READ_ACCESS_GROUP");
        public static readonly FieldMetadata FMD_WRITE_ACCESS_GROUP = S.Ref("WRITE_ACCESS_GROUP");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        ChecklistTemplateRecord() : base(RecordMetadata, true) { }
    }

    public class CommentRecord : Record
    {
        static readonly Schema S = new Schema("ceb20168-ebb3-454f-bcc2-3120d0e6362d", "CommentRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_TEXT = S.Str("TEXT");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        CommentRecord() : base(RecordMetadata, true) { }
    }

    public class ConnectionRecord : Record
    {
        static readonly Schema S = new Schema("d12e7130-953f-496c-ab19-0913e34ed8bc", "ConnectionRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        ConnectionRecord() : base(RecordMetadata, true) { }
    }

    public class DailyInspectionReportRecord : Record
    {
        static readonly Schema S = new Schema("6686571b-f7b0-4de6-94de-610ccb26cf78", "DailyInspectionReportRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly FieldMetadata FMD_LAST_MODIFIED_BY = S.User("LAST_MODIFIED_BY");
        public static readonly FieldMetadata FMD_LAST_MODIFIED_DATE = S.Time("LAST_MODIFIED_DATE");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        DailyInspectionReportRecord() : base(RecordMetadata, true) { }
    }

    public class GenericPickListRecord : Record
    {
        static readonly Schema S = new Schema("2e1cc6c7-e711-43f0-a3a8-7ea9fbab9c21", "GenericPickListRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_CATEGORY = S.Str("CATEGORY");
        public static readonly FieldMetadata FMD_LIST_NAME = S.Str("LIST_NAME");
        public static readonly FieldMetadata FMD_ITEM_NAME = S.Str("ITEM_NAME");
        public static readonly FieldMetadata FMD_ORDINAL = S.Int("ORDINAL");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public GenericPickListRecord() : base(RecordMetadata, true) { }
    }

    public class InspectionDetailRecord : Record
    {
        static readonly Schema S = new Schema("72a1ff00-07aa-4359-b7d2-a8ada940f5ea", "InspectionDetailRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_PARENT_INSTANCE_ID = S.Ref("PARENT_INSTANCE_ID");
        public static readonly FieldMetadata FMD_STATUS = S.Str("STATUS");
        public static readonly FieldMetadata FMD_LAST_MODIFIED_DATE = S.Time("LAST_MODIFIED_DATE");
        public static readonly RecordMetadata RecordMetadata = S.Build(Hint.INSPECTION_DETAIL);
        public static readonly Guid RecordMetadataId = S.Id;
        InspectionDetailRecord() : base(RecordMetadata, true) { }
    }

    public class InspectionRecord : Record
    {
        static readonly Schema S = new Schema("a263034b-758c-410f-a96d-05865356c93f", "InspectionRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_SUBCONTRACTOR = S.Ref("SUBCONTRACTOR");
        public static readonly FieldMetadata FMD_LAST_MODIFIED_DATE = S.Time("LAST_MODIFIED_DATE");
        public static readonly RecordMetadata RecordMetadata = S.Build(Hint.INSPECTION);
        public static readonly Guid RecordMetadataId = S.Id;
        InspectionRecord() : base(RecordMetadata, true) { }
    }

    public class InspectionType : Record
    {
        static readonly Schema S = new Schema("7f654c5f-bae3-4dbc-85df-bdaa82896150", "InspectionType");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        InspectionType() : base(RecordMetadata, true) { }
    }

    public class IntelChecklistRecord : Record
    {
        static readonly Schema S = new Schema("50483e00-123e-412a-95df-c59e882c8be7", "IntelChecklistRecord");
        public static readonly FieldMetadata FMD_CHECKLIST_ID = S.Key("CHECKLIST_ID");
        public static readonly FieldMetadata FMD_TEMPLATE_ID = S.Ref("TEMPLATE_ID");
        public static readonly FieldMetadata FMD_SPIID = S.Str("SPIID");
        public static readonly FieldMetadata FMD_STATUS = S.Str("STATUS");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly FieldMetadata FMD_CX_ITEM_NUMBER = S.Str("CX_ITEM_NUMBER");
        public static readonly FieldMetadata FMD_CX_ITEM_DESCRIPTION = S.Str("CX_ITEM_DESCRIPTION");
        public static readonly FieldMetadata FMD_CX_PHASE = S.Str("CX_PHASE");
        public static readonly FieldMetadata FMD_WORKSPACE = S.Str("WORKSPACE");
        public static readonly FieldMetadata FMD_MAJOR_DISCIPLINE = S.Str("MAJOR_DISCIPLINE");
        public static readonly FieldMetadata FMD_DISCIPLINE = S.Str("DISCIPLINE");
        public static readonly FieldMetadata FMD_CORE_UPN = S.Str("CORE_UPN");
        public static readonly FieldMetadata FMD_SUB_UPN = S.Str("SUB_UPN");
        public static readonly FieldMetadata FMD_CAMPUS = S.Str("CAMPUS");
        public static readonly FieldMetadata FMD_BUILDING = S.Str("BUILDING");
        public static readonly FieldMetadata FMD_LEVEL = S.Str("LEVEL");
        public static readonly FieldMetadata FMD_ROOM = S.Str("ROOM");
        public static readonly FieldMetadata FMD_SPATIAL_HIERARCHY = S.Ref("SPATIAL_HIERARCHY");
        public static readonly FieldMetadata FMD_SPATIAL_NODE_LOCATION = S.Ref("SPATIAL_NODE_LOCATION");
        public static readonly FieldMetadata FMD_MILESTONE = S.Str("MILESTONE");
        public static readonly FieldMetadata FMD_PACKAGE = S.Str("PACKAGE");
        public static readonly FieldMetadata FMD_WBS = S.Str("WBS");
        public static readonly FieldMetadata FMD_RESPONSIBLE_TEAM = S.Ref("RESPONSIBLE_TEAM");
        public static readonly FieldMetadata FMD_RESPONSIBLE_PERSON = S.User("RESPONSIBLE_PERSON");
        public static readonly FieldMetadata FMD_READ_ACCESS_GROUP = S.Ref("READ_ACCESS_GROUP");
        public static readonly FieldMetadata FMD_WRITE_ACCESS_GROUP = S.Ref("WRITE_ACCESS_GROUP");
        public static readonly FieldMetadata FMD_CREATED_BY = S.User("CREATED_BY");
        public static readonly FieldMetadata FMD_CREATED_AT = S.Time("CREATED_AT");
        public static readonly FieldMetadata FMD_MODIFIED_BY = S.User("MODIFIED_BY");
        public static readonly FieldMetadata FMD_MODIFIED_DATE = S.Time("MODIFIED_DATE");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public IntelChecklistRecord() : base(RecordMetadata, true) { }
    }

    public class IntelCxItemPhaseConfigurationRecord : Record
    {
        static readonly Schema S = new Schema("2b32f3ee-d498-4140-8e4a-f98c2f82548b", "IntelCxItemPhaseConfigurationRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        IntelCxItemPhaseConfigurationRecord() : base(RecordMetadata, true) { }
    }

    public class IntelCxItemPhaseRecord : Record
    {
        static readonly Schema S = new Schema("9603559b-3fa9-43c3-ac57-4cb9bc73ca13", "IntelCxItemPhaseRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_PARENT_INSTANCE_ID = S.Ref("PARENT_INSTANCE_ID");
        public static readonly FieldMetadata FMD_PHASE_NAME = S.Str("PHASE_NAME");
        public static readonly FieldMetadata FMD_ORDINAL = S.Int("ORDINAL");
        public static readonly FieldMetadata FMD_STATUS = S.Str("STATUS");
        public static readonly FieldMetadata FMD_SCHEDULED_DATE_BASELINE = S.Time("SCHEDULED_DATE_BASELINE");
        public static readonly FieldMetadata FMD_SCHEDULED_DATE_FORECAST = S.Time("SCHEDULED_DATE_FORECAST");
        public static readonly FieldMetadata FMD_DATE_COMPLETED = S.Time("DATE_COMPLETED");
        public static readonly FieldMetadata FMD_RESPONSIBLE_TEAM = S.Ref("RESPONSIBLE_TEAM");
        public static readonly FieldMetadata FMD_RESPONSIBLE_PERSON = S.User("RESPONSIBLE_PERSON");
        public static readonly FieldMetadata FMD_SIGNEE_TEAM_NAME = S.Str("SIGNEE_TEAM_NAME");
        public static readonly FieldMetadata FMD_SIGNEE_USER_NAME = S.Str("SIGNEE_USER_NAME");
        public static readonly FieldMetadata FMD_EXT_ID_2 = S.Str("EXT_ID_2");
        public static readonly FieldMetadata FMD_MODIFIED_BY = S.User("MODIFIED_BY");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public IntelCxItemPhaseRecord() : base(RecordMetadata, true) { }
    }

    public class IntelCxItemPhaseSetRecord : Record
    {
        static readonly Schema S = new Schema("ac690f15-9d65-43b1-81ae-38bd1c5f886e", "IntelCxItemPhaseSetRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_WORKSPACE_NAME = S.Str("WORKSPACE_NAME");
        public static readonly FieldMetadata FMD_PHASE_NAME = S.Str("PHASE_NAME");
        public static readonly FieldMetadata FMD_ORDINAL = S.Int("ORDINAL");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public IntelCxItemPhaseSetRecord() : base(RecordMetadata, true) { }
    }

    public class IntelCxItemRecord : Record
    {
        static readonly Schema S = new Schema("dabb393c-5767-45b9-8823-fab947fbdfd2", "IntelCxItemRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_CX_ITEM_ID = S.Str("CX_ITEM_ID");
        public static readonly FieldMetadata FMD_CX_ITEM_DESCRIPTION = S.Str("CX_ITEM_DESCRIPTION");
        public static readonly FieldMetadata FMD_CX_ITEM_EQUIPMENT_TYPE = S.Str("CX_ITEM_EQUIPMENT_TYPE");
        public static readonly FieldMetadata FMD_WORKSPACE = S.Str("WORKSPACE");
        public static readonly FieldMetadata FMD_MAJOR_DISCIPLINE = S.Str("MAJOR_DISCIPLINE");
        public static readonly FieldMetadata FMD_DISCIPLINE = S.Str("DISCIPLINE");
        public static readonly FieldMetadata FMD_CORE_UPN = S.Int("CORE_UPN");
        public static readonly FieldMetadata FMD_SUB_UPN = S.Int("SUB_UPN");
        public static readonly FieldMetadata FMD_NEW_REUSED_FUTURE = S.Str("NEW_REUSED_FUTURE");
        public static readonly FieldMetadata FMD_STATUS = S.Str("STATUS");
        public static readonly FieldMetadata FMD_INACTIVE = S.Int("INACTIVE");
        public static readonly FieldMetadata FMD_SCHEDULED_DATE_BASELINE = S.Time("SCHEDULED_DATE_BASELINE");
        public static readonly FieldMetadata FMD_SCHEDULED_DATE_FORECAST = S.Time("SCHEDULED_DATE_FORECAST");
        public static readonly FieldMetadata FMD_DATE_COMPLETED = S.Time("DATE_COMPLETED");
        public static readonly FieldMetadata FMD_EXT_ID_1 = S.Str("EXT_ID_1");
        public static readonly FieldMetadata FMD_CAMPUS = S.Str("CAMPUS");
        public static readonly FieldMetadata FMD_BUILDING = S.Str("BUILDING");
        public static readonly FieldMetadata FMD_LEVEL = S.Str("LEVEL");
        public static readonly FieldMetadata FMD_ROOM = S.Str("ROOM");
        public static readonly FieldMetadata FMD_SPATIAL_HIERARCHY = S.Ref("SPATIAL_HIERARCHY");
        public static readonly FieldMetadata FMD_SPATIAL_NODE_LOCATION = S.Ref("SPATIAL_NODE_LOCATION");
        public static readonly FieldMetadata FMD_MILESTONE = S.Str("MILESTONE");
        public static readonly FieldMetadata FMD_PACKAGE = S.Str("PACKAGE");
        public static readonly FieldMetadata FMD_WBS = S.Str("WBS");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public IntelCxItemRecord() : base(RecordMetadata, true) { }
    }

    public class IntelUPNRecord : Record
    {
        static readonly Schema S = new Schema("ff052218-a9c0-42e8-a58d-4fa81990dc3a", "IntelUPNRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_UPN = S.Int("UPN");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        IntelUPNRecord() : base(RecordMetadata, true) { }
    }

    public class IssueDescriptionTemplateRecord : Record
    {
        static readonly Schema S = new Schema("708d4bcc-961a-4768-bb53-05464f9babeb", "IssueDescriptionTemplateRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        IssueDescriptionTemplateRecord() : base(RecordMetadata, true) { }
    }

    public class IssueOpenStatusConfigurationRecord : Record
    {
        static readonly Schema S = new Schema("d3e2c954-3128-46ac-a1da-248c0b0bf8fc", "IssueOpenStatusConfigurationRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_ISSUE_STATUS = S.Str("ISSUE_STATUS");
        public static readonly FieldMetadata FMD_OPEN_STATUS = S.Str("OPEN_STATUS");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        IssueOpenStatusConfigurationRecord() : base(RecordMetadata, true) { }
    }

    public class IssueRecord : Record
    {
        static readonly Schema S = new Schema("d42fc43a-5235-4aa2-87d6-1f71764910af", "IssueRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_SPIID = S.Str("SPIID");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly FieldMetadata FMD_STATUS = S.Str("STATUS");
        public static readonly FieldMetadata FMD_RESPONSIBLE_TEAM = S.Ref("RESPONSIBLE_TEAM");
        public static readonly FieldMetadata FMD_OPENED_DATE = S.Time("OPENED_DATE");
        public static readonly FieldMetadata FMD_LAST_MODIFIED_DATE = S.Time("LAST_MODIFIED_DATE");
        public static readonly RecordMetadata RecordMetadata = S.Build(Hint.Issue);
        public static readonly Guid RecordMetadataId = S.Id;
        IssueRecord() : base(RecordMetadata, true) { }
    }

    public class ItemLinkRecord : Record
    {
        static readonly Schema S = new Schema("93bc7167-966b-4fc7-8b75-e8af7f2b7b2e", "ItemLinkRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_KEY_A = S.Ref("KEY_A");
        public static readonly FieldMetadata FMD_ITEM_TYPE_A = S.Str("ITEM_TYPE_A");
        public static readonly FieldMetadata FMD_KEY_B = S.Ref("KEY_B");
        public static readonly FieldMetadata FMD_ITEM_TYPE_B = S.Str("ITEM_TYPE_B");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public ItemLinkRecord() : base(RecordMetadata, true) { }
    }

    public class LabelColorConfigurationRecord : Record
    {
        static readonly Schema S = new Schema("4e333747-1227-4120-b886-9a00caad3af2", "LabelColorConfigurationRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        LabelColorConfigurationRecord() : base(RecordMetadata, true) { }
    }

    public class ProjectPermitRecord : Record
    {
        static readonly Schema S = new Schema("493b8038-cfe1-48c5-8535-074fcf495271", "ProjectPermitRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        ProjectPermitRecord() : base(RecordMetadata, true) { }
    }

    public class ProjectRoleRecord : Record
    {
        static readonly Schema S = new Schema("589b8fe6-87a3-4170-82c5-00cd467832a1", "ProjectRoleRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_ROLE_CATEGORY = S.Str("ROLE_CATEGORY");
        public static readonly FieldMetadata FMD_ROLE_NAME = S.Str("ROLE_NAME");
        public static readonly FieldMetadata FMD_ASSIGNMENT_TYPE = S.Str("ASSIGNMENT_TYPE");
        public static readonly FieldMetadata FMD_ASSIGNED_PERSON = S.User("ASSIGNED_PERSON");
        public static readonly FieldMetadata FMD_ASSIGNED_TEAM = S.Ref("ASSIGNED_TEAM");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        ProjectRoleRecord() : base(RecordMetadata, true) { }
    }

    public class ProjectSettingRecord : Record
    {
        static readonly Schema S = new Schema("4f088335-2188-4cbc-b45c-a6bf05f6f97f", "ProjectSettingRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_SETTING_CATEGORY = S.Str("SETTING_CATEGORY");
        public static readonly FieldMetadata FMD_SETTING_NAME = S.Str("SETTING_NAME");
        public static readonly FieldMetadata FMD_SETTING_VALUE = S.Str("SETTING_VALUE");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        ProjectSettingRecord() : base(RecordMetadata, true) { }
    }

    public class SavedQuery : Record
    {
        static readonly Schema S = new Schema("a2aadc6b-ed3e-446b-a1c9-556ccd28cf85", "SavedQuery");
        public static readonly FieldMetadata FMD_QUERY_ID = S.Key("QUERY_ID");
        public static readonly FieldMetadata FMD_TABLE_ID = S.Ref("TABLE_ID");
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly FieldMetadata FMD_BYTES = S.Bytes("BYTES");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public SavedQuery() : base(RecordMetadata, true) { }
    }

    public class SpatialHierarchyRecord : Record
    {
        static readonly Schema S = new Schema("155a7700-ab11-4c18-b5d2-30c4e8d95745", "SpatialHierarchyRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly FieldMetadata FMD_PROTOBUF_BYTES = S.Bytes("PROTOBUF_BYTES");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public SpatialHierarchyRecord() : base(RecordMetadata, true) { }
    }

    public class SpiidComponentRecord : Record
    {
        static readonly Schema S = new Schema("a9fc7e9d-0347-4840-b38c-1132f961d2cf", "SpiidComponentRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_NAME = S.Str("NAME");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        SpiidComponentRecord() : base(RecordMetadata, true) { }
    }

    public class TaskDependencyRecord : Record
    {
        static readonly Schema S = new Schema("f788b420-d827-4f07-8553-9325f6c919b2", "TaskDependencyRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_TASK_TYPE = S.Str("TASK_TYPE");
        public static readonly FieldMetadata FMD_ID_A = S.Str("ID_A");
        public static readonly FieldMetadata FMD_GUID_A = S.Ref("GUID_A");
        public static readonly FieldMetadata FMD_ID_B = S.Str("ID_B");
        public static readonly FieldMetadata FMD_GUID_B = S.Ref("GUID_B");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public TaskDependencyRecord() : base(RecordMetadata, true) { }
    }

    public class TrackedIssueHistoryRecord : Record
    {
        static readonly Schema S = new Schema("ec8716e7-1232-4039-bcde-1609fbbdc061", "TrackedIssueHistoryRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_PARENT_INSTANCE_ID = S.Ref("PARENT_INSTANCE_ID");
        public static readonly FieldMetadata FMD_SPIID = S.Str("SPIID");
        public static readonly FieldMetadata FMD_STATUS = S.Str("STATUS");
        public static readonly FieldMetadata FMD_DUE_DATE = S.Time("DUE_DATE");
        public static readonly FieldMetadata FMD_LAST_MODIFIED_DATE = S.Time("LAST_MODIFIED_DATE");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        TrackedIssueHistoryRecord() : base(RecordMetadata, true) { }
    }

    public class TrackedIssueRecord : Record
    {
        static readonly Schema S = new Schema("f7e16891-a9db-4fcf-b989-e878a9ebf620", "TrackedIssueRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_SPIID = S.Str("SPIID");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly FieldMetadata FMD_STATUS = S.Str("STATUS");
        public static readonly FieldMetadata FMD_OPEN_STATUS = S.Str("OPEN_STATUS");
        public static readonly FieldMetadata FMD_DUE_DATE = S.Time("DUE_DATE");
        public static readonly FieldMetadata FMD_CX_ITEM_NUMBER = S.Str("CX_ITEM_NUMBER");
        public static readonly FieldMetadata FMD_CX_PHASE = S.Str("CX_PHASE");
        public static readonly FieldMetadata FMD_CORE_UPN = S.Str("CORE_UPN");
        public static readonly FieldMetadata FMD_SUB_UPN = S.Str("SUB_UPN");
        public static readonly FieldMetadata FMD_RESPONSIBLE_PERSON = S.User("RESPONSIBLE_PERSON");
        public static readonly FieldMetadata FMD_SUBCONTRACTOR = S.Ref("SUBCONTRACTOR");
        public static readonly FieldMetadata FMD_CAMPUS = S.Str("CAMPUS");
        public static readonly FieldMetadata FMD_BUILDING = S.Str("BUILDING");
        public static readonly FieldMetadata FMD_LEVEL = S.Str("LEVEL");
        public static readonly FieldMetadata FMD_ROOM = S.Str("ROOM");
        public static readonly FieldMetadata FMD_SPATIAL_HIERARCHY = S.Ref("SPATIAL_HIERARCHY");
        public static readonly FieldMetadata FMD_SPATIAL_NODE_LOCATION = S.Ref("SPATIAL_NODE_LOCATION");
        public static readonly FieldMetadata FMD_LAST_MODIFIED_BY = S.User("LAST_MODIFIED_BY");
        public static readonly FieldMetadata FMD_LAST_MODIFIED_DATE = S.Time("LAST_MODIFIED_DATE");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        TrackedIssueRecord() : base(RecordMetadata, true) { }
    }

    public class WorkflowStateRecord : Record
    {
        static readonly Schema S = new Schema("66406c80-82a5-4d83-b6ae-8d81a37f87e5", "WorkflowStateRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_CATEGORY = S.Str("CATEGORY");
        public static readonly FieldMetadata FMD_CONTEXT = S.Str("CONTEXT");
        public static readonly FieldMetadata FMD_NOUN = S.Str("NOUN");
        public static readonly FieldMetadata FMD_MAJOR_MODE = S.Str("MAJOR_MODE");
        public static readonly FieldMetadata FMD_MINOR_MODE = S.Str("MINOR_MODE");
        public static readonly FieldMetadata FMD_ORDINAL = S.Int("ORDINAL");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public WorkflowStateRecord() : base(RecordMetadata, true) { }
    }

    public class WorkflowStateValidatorRecord : Record
    {
        static readonly Schema S = new Schema("a1e9aaed-ed80-4269-a3d5-7fcef5dd124e", "WorkflowStateValidatorRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_CATEGORY = S.Str("CATEGORY");
        public static readonly FieldMetadata FMD_CONTEXT = S.Str("CONTEXT");
        public static readonly FieldMetadata FMD_STATE_ID = S.Ref("STATE_ID");
        public static readonly FieldMetadata FMD_VALIDATOR_NAME = S.Str("VALIDATOR_NAME");
        public static readonly FieldMetadata FMD_VALIDATOR_TYPE = S.Str("VALIDATOR_TYPE");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public WorkflowStateValidatorRecord() : base(RecordMetadata, true) { }
    }

    public class WorkflowStepRecord : Record
    {
        static readonly Schema S = new Schema("86dbc54a-17e4-4a43-bb54-d44c1a5d9747", "WorkflowStepRecord");
        public static readonly FieldMetadata FMD_INSTANCE_ID = S.Key();
        public static readonly FieldMetadata FMD_CATEGORY = S.Str("CATEGORY");
        public static readonly FieldMetadata FMD_CONTEXT = S.Str("CONTEXT");
        public static readonly FieldMetadata FMD_CURRENT_STATE_ID = S.Ref("CURRENT_STATE_ID");
        public static readonly FieldMetadata FMD_ROLE = S.Str("ROLE");
        public static readonly FieldMetadata FMD_FUTURE_STATE_ID = S.Ref("FUTURE_STATE_ID");
        public static readonly FieldMetadata FMD_ORDINAL = S.Int("ORDINAL");
        public static readonly FieldMetadata FMD_DESCRIPTION = S.Str("DESCRIPTION");
        public static readonly RecordMetadata RecordMetadata = S.Build();
        public static readonly Guid RecordMetadataId = S.Id;
        public WorkflowStepRecord() : base(RecordMetadata, true) { }
    }
}
