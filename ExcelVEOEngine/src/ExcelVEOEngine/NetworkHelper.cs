/*
 * Builds outgoing protobuf requests and hands them to the shared NetworkManager. Each method fills
 * a specific request builder, then wraps it in an m6pb_cs.Message envelope. The envelope carries a
 * Type tag and a fresh MessageId. Sending is fire-and-forget: nothing here waits for or matches a
 * reply. The responses for the table list, query and publish requests are the message types
 * VEOMessageHandler has handlers for.
 */
using log4net;
using System.Text;
using ExcelVEOAddIn;
using M6Geometry;
using M6Geometry.ObjectProperties;
using M6Geometry.Primitives;
using m6pb_cs;

namespace ExcelVEOEngine {
    internal class NetworkHelper {
		private NetworkManager networkManager;
 
		public NetworkHelper(NetworkManager nm) {
			networkManager = nm;
		}

        /// <summary>
        /// Both the inner RequestId and the envelope MessageId are new random Guids, so two calls
        /// for the same project are distinct requests.
        /// </summary>
        internal void SendRecordTableListRequest(System.Guid thisProjectOrGroupId)
        {
            Msg_RecordTableListRequest.Builder builder = Msg_RecordTableListRequest.CreateBuilder();
            builder.RequestId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
            builder.ProjectId = m6pb_cs.Guid.Convert(thisProjectOrGroupId);
            m6pb_cs.Message.Builder mb = m6pb_cs.Message.CreateBuilder();
            // The Type tag names which payload field is populated, so the tag and the
            // MsgRecordTableListRequest assignment must be changed together.
            mb.Type = m6pb_cs.Message.Types.MessageType.MSG_T_RECORD_TABLE_LIST_REQUEST;
            mb.MessageId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
            mb.MsgRecordTableListRequest = builder.Build();
            networkManager.SendMessage(mb);
        }

        /// <summary>
        /// The query is attached unchanged; only the project and a new RequestId are added around
        /// it.
        /// </summary>
        internal void SendQuery(System.Guid projectId, m6pb_cs.RecordQuery rq)
        {
            Msg_RecordQueryRequest.Builder builder = Msg_RecordQueryRequest.CreateBuilder();
            builder.RequestId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
            builder.ProjectId = m6pb_cs.Guid.Convert(projectId);
            builder.RecordQuery = rq;
            m6pb_cs.Message.Builder mb = m6pb_cs.Message.CreateBuilder();
            mb.Type = m6pb_cs.Message.Types.MessageType.MSG_T_RECORD_QUERY_REQUEST;
            mb.MessageId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
            mb.MsgRecordQueryRequest = builder.Build();
            networkManager.SendMessage(mb);
        }

        /// <summary>
        /// Nests three layers: an AccessListRequest asking for the READ_WRITE list, inside a
        /// Msg_Access tagged ACCESS_LIST_REQUEST, inside the MSG_T_ACCESS envelope.
        /// </summary>
        internal void GetAccessGroupInfo()
        {
            AccessListRequest.Builder builder = AccessListRequest.CreateBuilder();
            builder.ListType = AccessListRequest.Types.ListType.READ_WRITE;
            builder.RequestId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
            // send an access request message
            Msg_Access.Builder accessMessage = Msg_Access.CreateBuilder();
            accessMessage.AccessType = Msg_Access.Types.AccessType.ACCESS_LIST_REQUEST;
            accessMessage.AccessListRequest = builder.Build();
            m6pb_cs.Message.Builder builder1 = m6pb_cs.Message.CreateBuilder();
            builder1.Type = m6pb_cs.Message.Types.MessageType.MSG_T_ACCESS;
            builder1.MessageId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
            builder1.MsgAccess = accessMessage.Build();
            networkManager.SendMessage(builder1);
        }

        /// <summary>
        /// The publish request arrives fully built, for example from
        /// ProjectDiffManager.CreatePublishRequestMessage. Its RequestId and PublishId are
        /// therefore kept as given, and only the envelope gets a new MessageId.
        /// </summary>
        internal void SendPublishRequest(Msg_PublishRequest pr)
        {
            m6pb_cs.Message.Builder mb = m6pb_cs.Message.CreateBuilder();
            mb.Type = m6pb_cs.Message.Types.MessageType.MSG_T_PUBLISH_REQUEST;
            mb.MessageId = m6pb_cs.Guid.Convert(System.Guid.NewGuid());
            mb.MsgPublishRequest = pr;
            networkManager.SendMessage(mb);
        }
	}
}
