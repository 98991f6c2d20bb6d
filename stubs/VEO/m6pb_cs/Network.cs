// Stand-in for the VEO protocol's generated protobuf messages (m6pb_cs):
// the envelope Message and the Msg_* requests and replies, users and access groups.
// protobuf-csharp-port shape: immutable message + Builder; the field values and the encoding are in
// Google.ProtocolBuffers.GeneratedMessage, each member here names its field number.
using System.Collections.Generic;
using Google.ProtocolBuffers;

namespace m6pb_cs
{
    public sealed class AccessGroup : GeneratedMessage<AccessGroup, AccessGroup.Builder>
    {
        public Guid ReferentId => Get<Guid>(1);
        public string Name => Get<string>(2);
        public EditAccessGroup.Types.AccessGroupType AccessGroupType => Get<EditAccessGroup.Types.AccessGroupType>(3);
        public IList<Guid> UserIdList => List<Guid>(4); public int UserIdCount => Count(4);
        public int SubGroupIdCount => Count(5);
        public Guid GetSubGroupId(int index) => Item<Guid>(5, index);
        public Guid Id => Get<Guid>(6);
        /// <summary>
        /// This builder can add user ids but has no member for field 5, the sub-group ids. The
        /// generated builder would give that repeated field AddSubGroupId, AddRangeSubGroupId,
        /// SetSubGroupId(index, value) and ClearSubGroupId, as it does for every repeated field.
        /// </summary>
        public sealed class Builder : GeneratedBuilder<AccessGroup, Builder>
        {
            public Guid ReferentId { get => Get<Guid>(1); set => Put(1, value); }
            public string Name { get => Get<string>(2); set => Put(2, value); }
            public EditAccessGroup.Types.AccessGroupType AccessGroupType { get => Get<EditAccessGroup.Types.AccessGroupType>(3); set => Put(3, value); }
            public Builder AddUserId(Guid value) => Add(4, value);
            public Guid Id { get => Get<Guid>(6); set => Put(6, value); }
        }
    }

    public sealed class AccessListRequest : GeneratedMessage<AccessListRequest, AccessListRequest.Builder>
    {
        public Types.ListType ListType => Get<Types.ListType>(1);
        public Guid RequestId => Get<Guid>(2);
        public Guid ReferentId => Get<Guid>(3);
        public static class Types
        {
            public enum ListType
            {
                // One meaning (the project's access list), spelled READ_WRITE in the engine and LIST_TYPE_PROJECT in Scaffold.
                LIST_TYPE_PROJECT = 1, READ_WRITE = LIST_TYPE_PROJECT,
            }
        }
        public sealed class Builder : GeneratedBuilder<AccessListRequest, Builder>
        {
            public Types.ListType ListType { get => Get<Types.ListType>(1); set => Put(1, value); }
            public Guid RequestId { get => Get<Guid>(2); set => Put(2, value); }
            public Guid ReferentId { get => Get<Guid>(3); set => Put(3, value); }
        }
    }

    public sealed class AccessListResponse : GeneratedMessage<AccessListResponse, AccessListResponse.Builder>
    {
        public IList<AccessGroup> AccessGroupList => List<AccessGroup>(1); public int AccessGroupCount => Count(1);
        public IList<User> UserList => List<User>(2);
        public sealed class Builder : GeneratedBuilder<AccessListResponse, Builder>
        {
            public Builder AddAccessGroup(AccessGroup value) => Add(1, value);
            public Builder AddUser(User value) => Add(2, value);
        }
    }

    public sealed class ClientType : GeneratedMessage<ClientType, ClientType.Builder>
    {
        public Types.ClientTypeEnum ClientType_ => Get<Types.ClientTypeEnum>(1);
        public static class Types
        {
            public enum ClientTypeEnum
            {
                EXCEL = 1,
            }
        }
        public sealed class Builder : GeneratedBuilder<ClientType, Builder>
        {
            public Types.ClientTypeEnum ClientType_ { get => Get<Types.ClientTypeEnum>(1); set => Put(1, value); }
            public Builder SetClientType_(Types.ClientTypeEnum value) => Set(1, value);
        }
    }

    public sealed class CreateLabelsRequest : GeneratedMessage<CreateLabelsRequest, CreateLabelsRequest.Builder>
    {
        public Guid RequestId => Get<Guid>(1);
        public Guid ProjectId => Get<Guid>(2);
        public string Prefix => Get<string>(3);
        public int PadTo => Get<int>(4);
        public IList<Guid> GuidList => List<Guid>(5);
        public sealed class Builder : GeneratedBuilder<CreateLabelsRequest, Builder>
        {
            public Guid RequestId { get => Get<Guid>(1); set => Put(1, value); }
            public Guid ProjectId { get => Get<Guid>(2); set => Put(2, value); }
            public string Prefix { get => Get<string>(3); set => Put(3, value); }
            public int PadTo { get => Get<int>(4); set => Put(4, value); }
            public IList<Guid> GuidList => List<Guid>(5);
        }
    }

    public sealed class CreateLabelsResponse : GeneratedMessage<CreateLabelsResponse, CreateLabelsResponse.Builder>
    {
        public IList<Label> LabelList => List<Label>(1); public int LabelCount => Count(1);
        public sealed class Builder : GeneratedBuilder<CreateLabelsResponse, Builder>
        {
            public Builder AddLabel(Label value) => Add(1, value);
        }
    }

    public sealed class FileInfo : GeneratedMessage<FileInfo, FileInfo.Builder>
    {
        public Guid Id => Get<Guid>(1);
        public Guid Version => Get<Guid>(2);
        public string Name => Get<string>(3);
        public string LogicalPath => Get<string>(4);
        public sealed class Builder : GeneratedBuilder<FileInfo, Builder>
        {
            public Guid Id { get => Get<Guid>(1); set => Put(1, value); }
            public Guid Version { get => Get<Guid>(2); set => Put(2, value); }
            public string Name { get => Get<string>(3); set => Put(3, value); }
            public string LogicalPath { get => Get<string>(4); set => Put(4, value); }
        }
    }

    public sealed class Label : GeneratedMessage<Label, Label.Builder>
    {
        public Guid Guid => Get<Guid>(1);
        public string Name => Get<string>(2);
        public sealed class Builder : GeneratedBuilder<Label, Builder>
        {
            public Guid Guid { get => Get<Guid>(1); set => Put(1, value); }
            public string Name { get => Get<string>(2); set => Put(2, value); }
        }
    }

    public sealed class Message : GeneratedMessage<Message, Message.Builder>
    {
        public Types.MessageType Type => Get<Types.MessageType>(1);
        public Guid MessageId => Get<Guid>(2);
        /// <summary>
        /// Of the singular fields on this envelope, only InReplyTo has a HasX test here.
        /// protobuf-csharp-port generates a HasX for each one, including these sub-message fields
        /// (for example HasMsgLogin).
        /// </summary>
        public Msg_Login MsgLogin => Get<Msg_Login>(3);
        public Msg_LoginReply MsgLoginReply => Get<Msg_LoginReply>(4);
        public Msg_Logout MsgLogout => Get<Msg_Logout>(5);
        public Msg_Info MsgInfo => Get<Msg_Info>(6);
        public Msg_Diagnostic MsgDiagnostic => Get<Msg_Diagnostic>(7);
        public Msg_Ack MsgAck => Get<Msg_Ack>(8);
        public Msg_Transfer MsgTransfer => Get<Msg_Transfer>(9);
        public Msg_Access MsgAccess => Get<Msg_Access>(10);
        public Msg_Label MsgLabel => Get<Msg_Label>(11);
        public Msg_RecordTableListRequest MsgRecordTableListRequest => Get<Msg_RecordTableListRequest>(12);
        public Msg_RecordTableListResponse MsgRecordTableListResponse => Get<Msg_RecordTableListResponse>(13);
        public Msg_RecordQueryRequest MsgRecordQueryRequest => Get<Msg_RecordQueryRequest>(14);
        public Msg_RecordQueryResponse MsgRecordQueryResponse => Get<Msg_RecordQueryResponse>(15);
        public Msg_PublishRequest MsgPublishRequest => Get<Msg_PublishRequest>(16);
        public Msg_PublishResponse MsgPublishResponse => Get<Msg_PublishResponse>(17);
        public Msg_PublishNotify MsgPublishNotify => Get<Msg_PublishNotify>(18);
        public Msg_PublishProcessed MsgPublishProcessed => Get<Msg_PublishProcessed>(19);
        public Guid InReplyTo => Get<Guid>(20); public bool HasInReplyTo => Has(20);
        public Msg_Subscribe MsgSubscribe => Get<Msg_Subscribe>(21);
        public GetRuidRequest MsgGetRuidRequest => Get<GetRuidRequest>(22);
        public GetRuidResponse MsgGetRuidResponse => Get<GetRuidResponse>(23);
        public static class Types
        {
            public enum MessageType
            {
                // One value per message kind; the engine's MSG_T_*/MSG* and Scaffold's spellings are aliases.
                MSGLOGIN = 1, MSGLOGINREPLY = 2, MSGLOGOUT = 3, MSGINFO = 4, MSGDIAGNOSTIC = 5, MSGACK = 6, MSGTRANSFER = 7,
                MSGACCESS = 8, MSG_T_ACCESS = MSGACCESS, MessageType_MSG_ACCESS = MSGACCESS,
                MSG_LABEL = 9,
                MSG_T_RECORD_TABLE_LIST_REQUEST = 10, MSGRECORDTABLELISTRESPONSE = 11,
                MSG_T_RECORD_QUERY_REQUEST = 12, MSGRECORDQUERYRESPONSE = 13,
                MSG_REQUEST_PUBLISH_BUNDLE = 14, MSG_T_PUBLISH_REQUEST = MSG_REQUEST_PUBLISH_BUNDLE,
                MSGPUBLISHRESPONSE = 15, MSGPUBLISHNOTIFY = 16, MSG_PUBLISH_PROCESSED = 17,
                MSG_SUBSCRIBE = 18, MSG_GET_RUID_REQUEST = 19, MSG_GET_RUID_RESPONSE = 20,
            }
        }
        public sealed class Builder : GeneratedBuilder<Message, Builder>
        {
            public Types.MessageType Type { get => Get<Types.MessageType>(1); set => Put(1, value); }
            public Guid MessageId { get => Get<Guid>(2); set => Put(2, value); }
            public Msg_Login MsgLogin { get => Get<Msg_Login>(3); set => Put(3, value); }
            public Msg_LoginReply MsgLoginReply { get => Get<Msg_LoginReply>(4); set => Put(4, value); }
            public Msg_Logout MsgLogout { get => Get<Msg_Logout>(5); set => Put(5, value); }
            public Msg_Info MsgInfo { get => Get<Msg_Info>(6); set => Put(6, value); }
            public Msg_Diagnostic MsgDiagnostic { get => Get<Msg_Diagnostic>(7); set => Put(7, value); }
            public Msg_Ack MsgAck { get => Get<Msg_Ack>(8); set => Put(8, value); }
            public Msg_Transfer MsgTransfer { get => Get<Msg_Transfer>(9); set => Put(9, value); }
            public Msg_Access MsgAccess { get => Get<Msg_Access>(10); set => Put(10, value); }
            public Msg_Label MsgLabel { get => Get<Msg_Label>(11); set => Put(11, value); }
            public Msg_RecordTableListRequest MsgRecordTableListRequest { get => Get<Msg_RecordTableListRequest>(12); set => Put(12, value); }
            public Msg_RecordTableListResponse MsgRecordTableListResponse { get => Get<Msg_RecordTableListResponse>(13); set => Put(13, value); }
            public Msg_RecordQueryRequest MsgRecordQueryRequest { get => Get<Msg_RecordQueryRequest>(14); set => Put(14, value); }
            public Msg_RecordQueryResponse MsgRecordQueryResponse { get => Get<Msg_RecordQueryResponse>(15); set => Put(15, value); }
            public Msg_PublishRequest MsgPublishRequest { get => Get<Msg_PublishRequest>(16); set => Put(16, value); }
            public Msg_PublishResponse MsgPublishResponse { get => Get<Msg_PublishResponse>(17); set => Put(17, value); }
            public Msg_PublishNotify MsgPublishNotify { get => Get<Msg_PublishNotify>(18); set => Put(18, value); }
            public Msg_PublishProcessed MsgPublishProcessed { get => Get<Msg_PublishProcessed>(19); set => Put(19, value); }
            public Guid InReplyTo { get => Get<Guid>(20); set => Put(20, value); }
            public Msg_Subscribe MsgSubscribe { get => Get<Msg_Subscribe>(21); set => Put(21, value); }
            public GetRuidRequest MsgGetRuidRequest { get => Get<GetRuidRequest>(22); set => Put(22, value); }
            public GetRuidResponse MsgGetRuidResponse { get => Get<GetRuidResponse>(23); set => Put(23, value); }
        }
    }

    public sealed class Msg_Access : GeneratedMessage<Msg_Access, Msg_Access.Builder>
    {
        public Types.AccessType AccessType => Get<Types.AccessType>(1);
        public AccessListRequest AccessListRequest => Get<AccessListRequest>(2);
        public AccessListResponse AccessListResponse => Get<AccessListResponse>(3);
        public static class Types
        {
            public enum AccessType
            {
                // An access list request: ACCESS_LIST_REQUEST (engine) = ACCESS_TYPE_LIST_QUERY (Scaffold).
                ACCESS_TYPE_LIST_QUERY = 1, ACCESS_LIST_REQUEST = ACCESS_TYPE_LIST_QUERY,
            }
        }
        public sealed class Builder : GeneratedBuilder<Msg_Access, Builder>
        {
            public Types.AccessType AccessType { get => Get<Types.AccessType>(1); set => Put(1, value); }
            public AccessListRequest AccessListRequest { get => Get<AccessListRequest>(2); set => Put(2, value); }
            public AccessListResponse AccessListResponse { get => Get<AccessListResponse>(3); set => Put(3, value); }
        }
    }

    public sealed class Msg_Ack : GeneratedMessage<Msg_Ack, Msg_Ack.Builder>
    { public sealed class Builder : GeneratedBuilder<Msg_Ack, Builder> { } }

    public sealed class Msg_Diagnostic : GeneratedMessage<Msg_Diagnostic, Msg_Diagnostic.Builder>
    { public sealed class Builder : GeneratedBuilder<Msg_Diagnostic, Builder> { } }

    public sealed class Msg_Info : GeneratedMessage<Msg_Info, Msg_Info.Builder>
    {
        public string TitleStr => Get<string>(1);
        public string MessageStr => Get<string>(2);
        public sealed class Builder : GeneratedBuilder<Msg_Info, Builder>
        {
            public string TitleStr { get => Get<string>(1); set => Put(1, value); }
            public string MessageStr { get => Get<string>(2); set => Put(2, value); }
        }
    }

    public sealed class Msg_Label : GeneratedMessage<Msg_Label, Msg_Label.Builder>
    {
        public Types.LabelMsgType LabelMsgType => Get<Types.LabelMsgType>(1);
        public CreateLabelsRequest CreateLabelsRequest => Get<CreateLabelsRequest>(2);
        public CreateLabelsResponse CreateLabelsResponse => Get<CreateLabelsResponse>(3);
        public static class Types
        {
            public enum LabelMsgType
            {
                CreateLabelRequest = 1, CreateLabelResponse = 2,
            }
        }
        public sealed class Builder : GeneratedBuilder<Msg_Label, Builder>
        {
            public Types.LabelMsgType LabelMsgType { get => Get<Types.LabelMsgType>(1); set => Put(1, value); }
            public CreateLabelsRequest CreateLabelsRequest { get => Get<CreateLabelsRequest>(2); set => Put(2, value); }
            public CreateLabelsResponse CreateLabelsResponse { get => Get<CreateLabelsResponse>(3); set => Put(3, value); }
        }
    }

    public sealed class Msg_Login : GeneratedMessage<Msg_Login, Msg_Login.Builder>
    {
        public UserCredentials UserCredentials => Get<UserCredentials>(1);
        public ClientType ClientType => Get<ClientType>(2);
        public sealed class Builder : GeneratedBuilder<Msg_Login, Builder>
        {
            public UserCredentials UserCredentials { get => Get<UserCredentials>(1); set => Put(1, value); }
            public ClientType ClientType { get => Get<ClientType>(2); set => Put(2, value); }
        }
    }

    public sealed class Msg_LoginReply : GeneratedMessage<Msg_LoginReply, Msg_LoginReply.Builder>
    {
        public bool Success => Get<bool>(1);
        public string ErrorMessage => Get<string>(2); public bool HasErrorMessage => Has(2);
        public string RedirectUrl => Get<string>(3); public bool HasRedirectUrl => Has(3);
        public Guid UserId => Get<Guid>(4);
        public Guid FirmId => Get<Guid>(5);
        public Types.UserType UserType => Get<Types.UserType>(6);
        public IList<ProjectInfo> ProjectInfoList => List<ProjectInfo>(7);
        public string AccountInfoHtml => Get<string>(8); public bool HasAccountInfoHtml => Has(8);
        public static class Types
        {
            public enum UserType
            {
                ADMIN = 1, READONLY = 2,
            }
        }
        public sealed class Builder : GeneratedBuilder<Msg_LoginReply, Builder>
        {
            public bool Success { get => Get<bool>(1); set => Put(1, value); }
            public string ErrorMessage { get => Get<string>(2); set => Put(2, value); }
            public string RedirectUrl { get => Get<string>(3); set => Put(3, value); }
            public Guid UserId { get => Get<Guid>(4); set => Put(4, value); }
            public Guid FirmId { get => Get<Guid>(5); set => Put(5, value); }
            public Types.UserType UserType { get => Get<Types.UserType>(6); set => Put(6, value); }
            public Builder AddProjectInfo(ProjectInfo value) => Add(7, value);
            public string AccountInfoHtml { get => Get<string>(8); set => Put(8, value); }
        }
    }

    public sealed class Msg_Logout : GeneratedMessage<Msg_Logout, Msg_Logout.Builder>
    { public sealed class Builder : GeneratedBuilder<Msg_Logout, Builder> { } }

    public sealed class Msg_PublishNotify : GeneratedMessage<Msg_PublishNotify, Msg_PublishNotify.Builder>
    {
        public Guid ProjectPublishId => Get<Guid>(1);
        public sealed class Builder : GeneratedBuilder<Msg_PublishNotify, Builder>
        {
            public Guid ProjectPublishId { get => Get<Guid>(1); set => Put(1, value); }
        }
    }

    public sealed class Msg_PublishProcessed : GeneratedMessage<Msg_PublishProcessed, Msg_PublishProcessed.Builder>
    {
        public Guid PublishId => Get<Guid>(1);
        public sealed class Builder : GeneratedBuilder<Msg_PublishProcessed, Builder>
        {
            public Guid PublishId { get => Get<Guid>(1); set => Put(1, value); }
        }
    }

    public sealed class Msg_PublishRequest : GeneratedMessage<Msg_PublishRequest, Msg_PublishRequest.Builder>
    {
        public Guid RequestId => Get<Guid>(1);
        public Guid ProjectId => Get<Guid>(2);
        public Guid PublishId => Get<Guid>(3);
        public int Segment => Get<int>(4);
        public bool IsLast => Get<bool>(5);
        public PublishPayload Payload => Get<PublishPayload>(6);
        public sealed class Builder : GeneratedBuilder<Msg_PublishRequest, Builder>
        {
            public Guid RequestId { get => Get<Guid>(1); set => Put(1, value); }
            public Guid ProjectId { get => Get<Guid>(2); set => Put(2, value); }
            public Guid PublishId { get => Get<Guid>(3); set => Put(3, value); }
            public int Segment { get => Get<int>(4); set => Put(4, value); }
            public bool IsLast { get => Get<bool>(5); set => Put(5, value); }
            public PublishPayload Payload { get => Get<PublishPayload>(6); set => Put(6, value); }
            public Builder SetPayload(PublishPayload value) => Set(6, value);
        }
    }

    public sealed class Msg_PublishResponse : GeneratedMessage<Msg_PublishResponse, Msg_PublishResponse.Builder>
    {
        public Guid RequestId => Get<Guid>(1);
        public Guid PublishId => Get<Guid>(2);
        public int Segment => Get<int>(3);
        public bool Success => Get<bool>(4);
        public string ErrorMessage => Get<string>(5);
        public sealed class Builder : GeneratedBuilder<Msg_PublishResponse, Builder>
        {
            public Guid RequestId { get => Get<Guid>(1); set => Put(1, value); }
            public Guid PublishId { get => Get<Guid>(2); set => Put(2, value); }
            public int Segment { get => Get<int>(3); set => Put(3, value); }
            public bool Success { get => Get<bool>(4); set => Put(4, value); }
            public string ErrorMessage { get => Get<string>(5); set => Put(5, value); }
        }
    }

    public sealed class Msg_RecordQueryRequest : GeneratedMessage<Msg_RecordQueryRequest, Msg_RecordQueryRequest.Builder>
    {
        public Guid RequestId => Get<Guid>(1);
        public Guid ProjectId => Get<Guid>(2);
        public RecordQuery RecordQuery => Get<RecordQuery>(3);
        public sealed class Builder : GeneratedBuilder<Msg_RecordQueryRequest, Builder>
        {
            public Guid RequestId { get => Get<Guid>(1); set => Put(1, value); }
            public Guid ProjectId { get => Get<Guid>(2); set => Put(2, value); }
            public RecordQuery RecordQuery { get => Get<RecordQuery>(3); set => Put(3, value); }
        }
    }

    public sealed class Msg_RecordQueryResponse : GeneratedMessage<Msg_RecordQueryResponse, Msg_RecordQueryResponse.Builder>
    {
        public Guid RequestId => Get<Guid>(1);
        public Guid TableId => Get<Guid>(2);
        public RecordMetadata RecordMetadata => Get<RecordMetadata>(3); public bool HasRecordMetadata => Has(3);
        public IList<Record> RecordList => List<Record>(4);
        public sealed class Builder : GeneratedBuilder<Msg_RecordQueryResponse, Builder>
        {
            public Guid RequestId { get => Get<Guid>(1); set => Put(1, value); }
            public Guid TableId { get => Get<Guid>(2); set => Put(2, value); }
            public RecordMetadata RecordMetadata { get => Get<RecordMetadata>(3); set => Put(3, value); }
            public Builder AddRecord(Record value) => Add(4, value);
        }
    }

    public sealed class Msg_RecordTableListRequest : GeneratedMessage<Msg_RecordTableListRequest, Msg_RecordTableListRequest.Builder>
    {
        public Guid RequestId => Get<Guid>(1);
        public Guid ProjectId => Get<Guid>(2);
        public sealed class Builder : GeneratedBuilder<Msg_RecordTableListRequest, Builder>
        {
            public Guid RequestId { get => Get<Guid>(1); set => Put(1, value); }
            public Guid ProjectId { get => Get<Guid>(2); set => Put(2, value); }
        }
    }

    public sealed class Msg_RecordTableListResponse : GeneratedMessage<Msg_RecordTableListResponse, Msg_RecordTableListResponse.Builder>
    {
        public IList<RecordMetadata> RecordMetadataList => List<RecordMetadata>(1);
        public sealed class Builder : GeneratedBuilder<Msg_RecordTableListResponse, Builder>
        {
            public Builder AddRecordMetadata(RecordMetadata value) => Add(1, value);
        }
    }

    public sealed class Msg_Subscribe : GeneratedMessage<Msg_Subscribe, Msg_Subscribe.Builder>
    {
        public Guid ProjectId => Get<Guid>(1);
        public bool Subscribe => Get<bool>(2);
        public sealed class Builder : GeneratedBuilder<Msg_Subscribe, Builder>
        {
            public Guid ProjectId { get => Get<Guid>(1); set => Put(1, value); }
            public bool Subscribe { get => Get<bool>(2); set => Put(2, value); }
        }
    }

    public sealed class Msg_Transfer : GeneratedMessage<Msg_Transfer, Msg_Transfer.Builder>
    { public sealed class Builder : GeneratedBuilder<Msg_Transfer, Builder> { } }

    public sealed class Project : GeneratedMessage<Project, Project.Builder>
    {
        public Guid Id => Get<Guid>(1);
        public Guid Version => Get<Guid>(2);
        public string Name => Get<string>(3);
        public string CreatedBy => Get<string>(4); public bool HasCreatedBy => Has(4);
        public DateTime DateCreated => Get<DateTime>(5); public bool HasDateCreated => Has(5);
        public sealed class Builder : GeneratedBuilder<Project, Builder>
        {
            public Guid Id { get => Get<Guid>(1); set => Put(1, value); }
            public Guid Version { get => Get<Guid>(2); set => Put(2, value); }
            public string Name { get => Get<string>(3); set => Put(3, value); }
            public string CreatedBy { get => Get<string>(4); set => Put(4, value); }
            public DateTime DateCreated { get => Get<DateTime>(5); set => Put(5, value); }
        }
    }

    public sealed class ProjectInfo : GeneratedMessage<ProjectInfo, ProjectInfo.Builder>
    {
        public Guid ProjectId => Get<Guid>(1); public bool HasProjectId => Has(1);
        public string ProjectName => Get<string>(2);
        public Guid LatestVersion => Get<Guid>(3);
        public Guid ProjectGroupId => Get<Guid>(4); public bool HasProjectGroupId => Has(4);
        public Guid ProjectGroupVersion => Get<Guid>(5);
        public sealed class Builder : GeneratedBuilder<ProjectInfo, Builder>
        {
            public Guid ProjectId { get => Get<Guid>(1); set => Put(1, value); }
            public Builder SetProjectId(Guid value) => Set(1, value);
            public string ProjectName { get => Get<string>(2); set => Put(2, value); }
            public Builder SetProjectName(string value) => Set(2, value);
            public Guid LatestVersion { get => Get<Guid>(3); set => Put(3, value); }
            public Guid ProjectGroupId { get => Get<Guid>(4); set => Put(4, value); }
            public Guid ProjectGroupVersion { get => Get<Guid>(5); set => Put(5, value); }
        }
    }

    public sealed class User : GeneratedMessage<User, User.Builder>
    {
        public Guid UserId => Get<Guid>(1);
        public string UserName => Get<string>(2);
        public string UserEmail => Get<string>(3);
        public Guid FirmId => Get<Guid>(4);
        public bool IsAdmin => Get<bool>(5);
        public bool IsReadOnly => Get<bool>(6);
        /// <summary>
        /// Only UserId and UserName have SetX methods on this builder. The generated builder has
        /// SetX and ClearX for every field, and the other fields here are written through their
        /// property setters.
        /// </summary>
        public sealed class Builder : GeneratedBuilder<User, Builder>
        {
            public Guid UserId { get => Get<Guid>(1); set => Put(1, value); }
            public Builder SetUserId(Guid value) => Set(1, value);
            public string UserName { get => Get<string>(2); set => Put(2, value); }
            public Builder SetUserName(string value) => Set(2, value);
            public string UserEmail { get => Get<string>(3); set => Put(3, value); }
            public Guid FirmId { get => Get<Guid>(4); set => Put(4, value); }
            public bool IsAdmin { get => Get<bool>(5); set => Put(5, value); }
            public bool IsReadOnly { get => Get<bool>(6); set => Put(6, value); }
        }
    }

    public sealed class UserCredentials : GeneratedMessage<UserCredentials, UserCredentials.Builder>
    {
        public string UserName => Get<string>(1);
        public string AccountName => Get<string>(2);
        public string Password => Get<string>(3);
        public int ClientVersionMajor => Get<int>(4);
        public int ClientVersionMinor => Get<int>(5);
        public int ClientVersionBuild => Get<int>(6);
        public sealed class Builder : GeneratedBuilder<UserCredentials, Builder>
        {
            public string UserName { get => Get<string>(1); set => Put(1, value); }
            public string AccountName { get => Get<string>(2); set => Put(2, value); }
            public string Password { get => Get<string>(3); set => Put(3, value); }
            public int ClientVersionMajor { get => Get<int>(4); set => Put(4, value); }
            public int ClientVersionMinor { get => Get<int>(5); set => Put(5, value); }
            public int ClientVersionBuild { get => Get<int>(6); set => Put(6, value); }
        }
    }

    public sealed class EditAccessGroup : GeneratedMessage<EditAccessGroup, EditAccessGroup.Builder>
    {
        public static class Types
        {
            public enum AccessGroupType
            {
                // A group of users: USER (ThisAddIn) = ACCESS_GROUP_USER (TeamManager).
                ACCESS_GROUP_USER = 1, USER = ACCESS_GROUP_USER,
            }
        }
        public sealed class Builder : GeneratedBuilder<EditAccessGroup, Builder> { }
    }

    /// <summary>Asks for a table's current metadata and UI descriptor.</summary>
    public sealed class GetRuidRequest : GeneratedMessage<GetRuidRequest, GetRuidRequest.Builder>
    {
        public Guid ProjectId => Get<Guid>(1);
        public Guid TableId => Get<Guid>(2);
        public sealed class Builder : GeneratedBuilder<GetRuidRequest, Builder>
        {
            public Guid ProjectId { get => Get<Guid>(1); set => Put(1, value); }
            public Guid TableId { get => Get<Guid>(2); set => Put(2, value); }
        }
    }

    public sealed class GetRuidResponse : GeneratedMessage<GetRuidResponse, GetRuidResponse.Builder>
    {
        public RecordMetadata RecordMetadata => Get<RecordMetadata>(1);
        public RecordUIDescriptor Ruid => Get<RecordUIDescriptor>(2);
        public sealed class Builder : GeneratedBuilder<GetRuidResponse, Builder>
        {
            public RecordMetadata RecordMetadata { get => Get<RecordMetadata>(1); set => Put(1, value); }
            public RecordUIDescriptor Ruid { get => Get<RecordUIDescriptor>(2); set => Put(2, value); }
        }
    }

    public sealed class LibraryQueryResponse : GeneratedMessage<LibraryQueryResponse, LibraryQueryResponse.Builder>
    { public sealed class Builder : GeneratedBuilder<LibraryQueryResponse, Builder> { } }
}
