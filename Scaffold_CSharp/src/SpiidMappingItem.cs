/*
 * Holds three public values, all set by the constructor: a record metadata id, the FieldMetadata
 * of the Spiid field and a Spiid Label.
 */
using System;
using m6pb_cs;
using Guid = System.Guid;

namespace Scaffold_CSharp
{
    public class SpiidMappingItem
    {
        public Guid RmdId;
        public FieldMetadata FmdOfSpiidField;
        public Label Spiid;

        public SpiidMappingItem(Guid rmdId, FieldMetadata fmd, Label spiid)
        {
            this.RmdId = rmdId;
            this.FmdOfSpiidField = fmd;
            this.Spiid = spiid;
        }
    }
}
