/*
 * Checks that the protocol buffer messages the add-in exchanges keep every value across an encode
 * and parse. It builds a query with an AND of two comparisons, a directory table with child, leaf
 * and label links, and a field filled with edge values; each message goes through one of the byte
 * string or byte array encodings and is parsed back. It then compares whole messages, hash codes
 * and encoded sizes, followed by the individual values read from the parsed copies.
 */
using Google.ProtocolBuffers;
using m6pb_cs;
using Xunit;

namespace ExcelVEOAddIn.Tests
{
    public class MessageEncodingTests
    {
        /// <summary>
        /// Wraps a fresh System.Guid in the message Guid type, so every call gives a different id.
        /// </summary>
        static Guid NewId() => Guid.Convert(System.Guid.NewGuid());

        /// <summary>
        /// A comparison leaf of a query tree: one field name, a comparison kind and the value to
        /// compare against.
        /// </summary>
        static QueryParticle Leaf(string fieldName, QueryParticle.Types.EvalType eval, Field value) => new QueryParticle.Builder
        {
            Field = value, EvalType = eval, FieldType = new FieldMetadata.Builder { FieldName = fieldName, Index = 3 }.Build(),
        }.Build();

        [Fact]
        public void NestedMessagesRoundTripThroughTheEncoding()
        {
            // UTC kind makes the timestamp conversion independent of the machine's time zone.
            var now = new System.DateTime(2024, 5, 17, 13, 45, 10, System.DateTimeKind.Utc);
            // Every value slot is filled with an edge case: a non-ASCII string, a negative int, a
            // long just above the minimum, the largest uint, and bytes that include 0 and 255.
            var field = new Field.Builder
            {
                ValueStorageType = FieldMetadata.Types.FieldValueStorageType.kTimestamp,
                ValueString = "Größe 5", ValueInt = -42, ValueLong = long.MinValue + 7, ValueFloat = 1.5f,
                ValueDouble = -2.25e300, ValueGuid = NewId(), ValueTimestamp = DateTime.Convert(now),
                ValueUnsignedInt = uint.MaxValue, ValueBytes = ByteString.CopyFrom(new byte[] { 0, 255, 7 }),
            }.Build();

            // Nesting the leaves under an AND particle checks that submessages two levels deep
            // survive the round trip.
            var and = new QueryParticle.Builder
            {
                ParticleType = QueryParticle.Types.ParticleType.BOOLEAN, BooleanOp = QueryParticle.Types.BoolType.AND,
                LeftParticle = Leaf("NAME", QueryParticle.Types.EvalType.EQ, new Field.Builder { ValueString = "Pump" }.Build()),
                RightParticle = Leaf("DATE", QueryParticle.Types.EvalType.GREATER_EQUALS, field),
            }.Build();
            var query = new RecordQuery.Builder { TableId = NewId(), Particle = and }.Build();

            // The ids are kept so the parsed directory's child and parent links can be compared
            // against them.
            Guid root = NewId(), child = NewId(), label = NewId();
            var directory = DirectoryTable.CreateBuilder()
                .AddEntry(new DirectoryTableEntry.Builder { Key = root, Node = new DirNode.Builder { Id = root, Name = "Site" }
                    .AddChild(child).AddLabel(label).Build() })
                .AddEntry(new DirectoryTableEntry.Builder { Key = child, Node = new DirNode.Builder { Id = child, Parent = root, Name = "Level 1" }
                    .AddLeaf(NewId()).AddLeaf(NewId()).Build() })
                .AddLabelEntry(new LabelTableEntry.Builder { LabelId = label, Label = "L-001" }.Build())
                .Build();

            // The three messages use both the ByteString and byte array encodings, so both paths
            // are covered.
            RecordQuery query2 = RecordQuery.ParseFrom(query.ToByteString());
            DirectoryTable directory2 = DirectoryTable.ParseFrom(directory.ToByteArray());
            Field field2 = Field.ParseFrom(field.ToByteArray());

            Assert.Equal(query, query2);
            Assert.Equal(query.GetHashCode(), query2.GetHashCode());
            Assert.Equal(directory, directory2);
            Assert.Equal(field, field2);
            // SerializedSize of the original must equal the byte length of the re-encoded copy, so
            // the encoding is deterministic in size.
            Assert.Equal(query.SerializedSize, query2.ToByteArray().Length);

            Field right = query2.Particle.RightParticle.Field;
            Assert.Equal(now, DateTime.Convert(right.ValueTimestamp));
            Assert.Equal(Guid.Convert(field.ValueGuid), Guid.Convert(right.ValueGuid));
            Assert.Equal(new object[] { "Größe 5", -42, long.MinValue + 7, 1.5f, -2.25e300, uint.MaxValue, (byte)255 },
                new object[] { right.ValueString, right.ValueInt, right.ValueLong, right.ValueFloat, right.ValueDouble, right.ValueUnsignedInt, right.ValueBytes[1] });
            Assert.Equal(QueryParticle.Types.EvalType.GREATER_EQUALS, query2.Particle.RightParticle.EvalType);
            Assert.Equal("Pump", query2.Particle.LeftParticle.Field.ValueString);
            Assert.Equal("NAME", query2.Particle.LeftParticle.FieldType.FieldName);
            Assert.Equal(2, directory2.EntryList[1].Node.LeafList.Count);
            Assert.Equal(child, directory2.EntryList[0].Node.ChildList[0]);
            Assert.Equal("L-001", directory2.LabelEntryList[0].Label);
        }
    }
}
