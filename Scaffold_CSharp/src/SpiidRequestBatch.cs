/*
 * Describes a SPIID request batch by prefix, generation, padding and parent record instance id.
 * Value equality and hashing cover those four values, so equal batches compare and hash alike.
 * Static helpers recognise a temporary SPIID and strip its placeholder segment. SpiidEntry pairs a
 * record with the metadata of the field holding its SPIID.
 */
using M6Geometry.ObjectProperties;
using m6pb_cs;
using System;
using System.Text.RegularExpressions;
using Guid = System.Guid;
using Record = M6Geometry.ObjectProperties.Record;

namespace Scaffold_CSharp
{
    public class SpiidEntry
    {
        public Record Record;
        public FieldMetadata FmdOfSpiidField;

        public SpiidEntry(Record r, FieldMetadata fmd)
        {
            this.Record = r;
            this.FmdOfSpiidField = fmd;
        }
    }

    public class SpiidRequestBatch
    {
        public string Prefix { get; set; }
        public int Padding { get; private set; }
        public int Generation { get; private set; }
        public Guid ParentRecordInstanceId { get; private set; }

        /// <summary>
        /// Defaults to generation 0, padding 5 and parent Guid.Empty.
        /// </summary>
        public SpiidRequestBatch(string prefix)
        {
            this.Prefix = prefix;
            this.Generation = 0;
            this.Padding = 5;
            this.ParentRecordInstanceId = Guid.Empty;
        }

        public SpiidRequestBatch(string prefix, int padding)
        {
            this.Prefix = prefix;
            this.Generation = 0;
            this.Padding = padding;
            this.ParentRecordInstanceId = Guid.Empty;
        }

        public SpiidRequestBatch(string prefix, int generation, int padding, Guid parentInstanceId)
        {
            this.Prefix = prefix;
            this.Generation = generation;
            this.Padding = padding;
            this.ParentRecordInstanceId = parentInstanceId;
        }

        /// <summary>
        /// Splits on '-' and blanks the last segment when it contains TBD followed by digits. The
        /// join keeps the trailing dash, so "AB-CD-TBD12" becomes "AB-CD-", while "AB-CD-7" comes
        /// back unchanged.
        /// </summary>
        public static string GetSpiidPrefixFromTempSpiid(Record r, string tempSpiid)
        {
            string[] tempSpiidSplit = tempSpiid.Split(new char[] { '-' });

            // The match is unanchored, so TBD plus digits anywhere in the last segment counts, as
            // in "XTBD3".
            Regex rx = new Regex(@"TBD([0-9]+)");
            Match m = rx.Match(tempSpiidSplit[tempSpiidSplit.Length - 1]);
            if (m.Success)
            {
                //This SPIID is incremental and needs to be assigned from the server
                tempSpiidSplit[tempSpiidSplit.Length - 1] = "";
            }

            string prefix = string.Join("-", tempSpiidSplit);
            return prefix;
        }

        /// <summary>
        /// Uses the same last-segment test as GetSpiidPrefixFromTempSpiid, so both agree on which
        /// strings are temporary.
        /// </summary>
        public static bool IsTempSpiid(string tempSpiid)
        {
            string[] tempSpiidSplit = tempSpiid.Split(new char[] { '-' });

            Regex rx = new Regex(@"TBD([0-9]+)");
            Match m = rx.Match(tempSpiidSplit[tempSpiidSplit.Length - 1]);
            return m.Success;
        }

        /// <summary>
        /// Value equality over all four properties, with Prefix compared by ordinal string
        /// equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (!(obj is SpiidRequestBatch))
                return false;

            SpiidRequestBatch b = obj as SpiidRequestBatch;

            if (!this.Prefix.Equals(b.Prefix))
                return false;

            if (this.Generation != b.Generation)
                return false;

            if (this.Padding != b.Padding)
                return false;

            if (!this.ParentRecordInstanceId.Equals(b.ParentRecordInstanceId))
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // Hashes the joined text of the same four properties, so batches equal under Equals
            // get equal hashes.
            return (this.Prefix + this.Generation + this.Padding + this.ParentRecordInstanceId).GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Generation: {0}  Prefix: {1}  ParentId: {2}  Padding: {3}", Generation, Prefix, ParentRecordInstanceId, Padding);
        }
    }
}
