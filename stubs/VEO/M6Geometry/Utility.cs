// Stand-in for M6Geometry.RecordQueryHelper, M6Geometry.TagNameValuePair and
// M6Geometry.Utility.ExternalRequestHelper(+Result) from the maker's library M6Geometry: query building,
// and the requests the add-in sends to the local 3D viewer (another program) over HTTP.
//
// Viewer wire format: GET (no items) or POST (items) to http://<url>/<command>?clientId=<id>[&name=value...]
// where <url> is what the caller passes ("localhost:port"; "http://" is added when it has no scheme).
// A POST body is UTF-8 text, one item per line; a tag is "name<TAB>value". The reply body is UTF-8 text,
// one item per line. HTTP 200: Success, Response = the body. Another status: failure, ErrorMessage = the
// body (or the status when empty). No connection: failure, ErrorMessage = the error's message.
//   selectTag          POST tag                     autoFrame, projectId, sceneId
//   tagSelected        POST tags                    autoFrame, projectId, sceneId   (tag the viewer's selection)
//   batchAutoTag       POST unique-id tag, tags     autoFrame, projectId, sceneId
//   numObjectsForTag   POST tag                     reply "NUM TAGS: <n>"; unknown tag: error "TAG NOT FOUND ..."
//   getSelectedTags    GET                          reply: the selected objects' tags
//   getSelectedVeoId   GET                          reply: the selected object ids
//   selectVeoIdList    POST object ids              autoFrame, projectId, sceneId
//   applyVisualReport  POST "color<TAB>id" lines    reportName, idColumn
//   alarm              POST alarm text lines        veoId, projectId, sceneId
//   alarmReturnToNormal POST object ids             projectId, sceneId
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using m6pb_cs;
using Guid = System.Guid;
using PGuid = m6pb_cs.Guid;

namespace M6Geometry
{
    public class TagNameValuePair
    {
        public TagNameValuePair(string tagName, string tagValue) { TagName = tagName; TagValue = tagValue; }
        public string TagName { get; }
        public string TagValue { get; }
    }

    /// <summary>Builds record queries: leaf particles "field equals value", joined with AND.</summary>
    public static class RecordQueryHelper
    {
        public static QueryParticle.Builder CreateStringMatchParticle(string value, FieldMetadata fmd) =>
            Match(new Field.Builder { ValueString = value }, fmd);

        public static QueryParticle.Builder CreateGuidMatchParticle(Guid value, FieldMetadata fmd) =>
            Match(new Field.Builder { ValueGuid = PGuid.Convert(value) }, fmd);

        static QueryParticle.Builder Match(Field.Builder value, FieldMetadata fmd) =>
            new QueryParticle.Builder { FieldType = fmd, Field = value.Build(), EvalType = QueryParticle.Types.EvalType.EQUALS };

        public static QueryParticle.Builder CreateQueryParticleAND(QueryParticle.Builder left, QueryParticle.Builder right) =>
            new QueryParticle.Builder
            {
                ParticleType = QueryParticle.Types.ParticleType.BOOLEAN, BooleanOp = QueryParticle.Types.BoolType.AND,
                LeftParticle = left.Build(), RightParticle = right.Build(),
            };

        public static RecordQuery.Builder CreateRecordQuery(QueryParticle.Builder particle, Guid tableId) =>
            new RecordQuery.Builder { TableId = PGuid.Convert(tableId), Particle = particle.Build() };
    }
}

namespace M6Geometry.Utility
{
    public class ExternalRequestHelperResult
    {
        public bool Success { get; set; }
        public string Response { get; set; } = "";
        public string ErrorMessage { get; set; } = "";
    }

    public static class ExternalRequestHelper
    {
        public static ExternalRequestHelperResult RequestSelectTag(TagNameValuePair tag, string url, string clientId, bool autoFrame, Guid projectId, Guid sceneId) =>
            Send(url, "selectTag", clientId, new[] { Line(tag) }, Scope(autoFrame, projectId, sceneId));

        public static ExternalRequestHelperResult RequestTagSelected(List<TagNameValuePair> tags, string url, string clientId, bool autoFrame, Guid projectId, Guid sceneId) =>
            Send(url, "tagSelected", clientId, tags.Select(Line), Scope(autoFrame, projectId, sceneId));

        public static ExternalRequestHelperResult RequestBatchAutoTag(TagNameValuePair uniqueIdTag, List<TagNameValuePair> tags, bool autoFrame, string url, string clientId, Guid projectId, Guid sceneId) =>
            Send(url, "batchAutoTag", clientId, new[] { uniqueIdTag }.Concat(tags).Select(Line), Scope(autoFrame, projectId, sceneId));

        public static ExternalRequestHelperResult RequestNumObjectsForTag(TagNameValuePair tag, string url, string clientId) =>
            Send(url, "numObjectsForTag", clientId, new[] { Line(tag) });

        public static ExternalRequestHelperResult RequestGetSelectedTags(string url, string clientId) =>
            Send(url, "getSelectedTags", clientId, null);

        /// <summary>The ids are the reply's lines that are Guids; Response keeps the whole reply.</summary>
        public static ExternalRequestHelperResult RequestGetSelectedVeoId(string url, string clientId, out List<Guid> veoIds)
        {
            ExternalRequestHelperResult result = Send(url, "getSelectedVeoId", clientId, null);
            veoIds = new List<Guid>();
            Guid g;
            if (result.Success) foreach (string line in result.Response.Split('\n')) if (Guid.TryParse(line.Trim(), out g)) veoIds.Add(g);
            return result;
        }

        public static ExternalRequestHelperResult RequestSelectVeoIdList(List<string> veoIds, string url, string clientId, bool autoFrame, Guid projectId, Guid sceneId) =>
            Send(url, "selectVeoIdList", clientId, veoIds, Scope(autoFrame, projectId, sceneId));

        public static ExternalRequestHelperResult RequestApplyVisualReport(string reportName, string idColumnName, Dictionary<string, List<string>> colorToIdMap, string url, string clientId) =>
            Send(url, "applyVisualReport", clientId, colorToIdMap.SelectMany(kv => kv.Value.Select(id => Clean(kv.Key) + "\t" + Clean(id))),
                "reportName", reportName, "idColumn", idColumnName);

        public static ExternalRequestHelperResult RequestAlarm(string veoId, string url, string clientId, List<string> alarmValues, Guid projectId, Guid sceneId) =>
            Send(url, "alarm", clientId, alarmValues, "veoId", veoId, "projectId", projectId.ToString(), "sceneId", sceneId.ToString());

        public static ExternalRequestHelperResult RequestAlarmReturnToNormal(List<string> veoIds, string url, string clientId, Guid projectId, Guid sceneId) =>
            Send(url, "alarmReturnToNormal", clientId, veoIds, "projectId", projectId.ToString(), "sceneId", sceneId.ToString());

        static string[] Scope(bool autoFrame, Guid projectId, Guid sceneId) =>
            new[] { "autoFrame", autoFrame ? "true" : "false", "projectId", projectId.ToString(), "sceneId", sceneId.ToString() };

        static string Clean(string s) => (s ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');

        static string Line(TagNameValuePair tag) => Clean(tag.TagName) + "\t" + Clean(tag.TagValue);

        /// <summary>One request in the format at the top of this file; query holds name, value pairs.</summary>
        static ExternalRequestHelperResult Send(string url, string command, string clientId, IEnumerable<string> items, params string[] query)
        {
            var uri = new StringBuilder((url.Contains("://") ? url : "http://" + url).TrimEnd('/'));
            uri.Append('/').Append(command).Append("?clientId=").Append(Uri.EscapeDataString(clientId ?? ""));
            for (int i = 0; i + 1 < query.Length; i += 2) uri.Append('&').Append(query[i]).Append('=').Append(Uri.EscapeDataString(query[i + 1] ?? ""));
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri.ToString());
                request.Timeout = 15000;
                if (items != null)
                {
                    byte[] body = Encoding.UTF8.GetBytes(string.Join("\n", items));
                    request.Method = "POST";
                    request.ContentType = "text/plain; charset=utf-8";
                    request.ContentLength = body.Length;
                    using (Stream s = request.GetRequestStream()) s.Write(body, 0, body.Length);
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                    return new ExternalRequestHelperResult { Success = true, Response = Body(response) };
            }
            catch (WebException e) when (e.Response is HttpWebResponse)
            {
                using (var response = (HttpWebResponse)e.Response)
                {
                    string text = Body(response);
                    return new ExternalRequestHelperResult { ErrorMessage = text.Length > 0 ? text : (int)response.StatusCode + " " + response.StatusDescription };
                }
            }
            catch (Exception e) when (e is WebException || e is IOException || e is UriFormatException || e is NotSupportedException)
            {
                return new ExternalRequestHelperResult { ErrorMessage = e.Message };
            }
        }

        static string Body(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) return reader.ReadToEnd().TrimEnd('\r', '\n');
        }
    }
}
