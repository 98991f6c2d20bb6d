/*
 * Snapshots an ExcelVEOAddIn.ItemLinkRecord into plain properties. The constructor reads the
 * record's instance id and, for each of the two ends A and B, a key field and a type string,
 * converting the protocol-buffer guids to System.Guid.
 */
using System;
using M6Geometry.ObjectProperties;

using m6pb_cs;
using M6ProtocolBuffers_CSharp = m6pb_cs;
using Guid = System.Guid;

namespace Scaffold_CSharp
{
    /// <summary>
    /// Provides useful methods on ItemLinkRecords.
    /// </summary>
    public class ItemLinkRecordWrapper
    {
        public ItemLinkRecordWrapper(ExcelVEOAddIn.ItemLinkRecord r)
        {
            InstanceId = r.InstanceId;

            m6pb_cs.Field.Builder f_keyA = r.GetField(ExcelVEOAddIn.ItemLinkRecord.FMD_KEY_A);
            KeyA = M6ProtocolBuffers_CSharp.Guid.Convert(f_keyA.ValueGuid);

            LinkTypeA = r.GetField(ExcelVEOAddIn.ItemLinkRecord.FMD_ITEM_TYPE_A).ValueString;

            m6pb_cs.Field.Builder f_keyB = r.GetField(ExcelVEOAddIn.ItemLinkRecord.FMD_KEY_B);
            KeyB = M6ProtocolBuffers_CSharp.Guid.Convert(f_keyB.ValueGuid);

            LinkTypeB = r.GetField(ExcelVEOAddIn.ItemLinkRecord.FMD_ITEM_TYPE_B).ValueString;
        }

        /// <summary>
        /// The private setters are used only by the constructor, so these properties keep the
        /// values read there.
        /// </summary>
        public Guid InstanceId { get; private set; }
        public Guid KeyA { get; private set; }
        public string LinkTypeA { get; private set; }
        public Guid KeyB { get; private set; }
        public string LinkTypeB { get; private set; }
    }
}
