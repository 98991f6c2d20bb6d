/*
 * Holds two records as a read-only pair exposed as A and B; the class gives no meaning to which
 * record is which.
 */
using M6Geometry.ObjectProperties;

namespace Scaffold_CSharp
{
    public class RecordPair
    {
        private Record recordA;
        private Record recordB;

        public RecordPair(Record recordA, Record recordB)
        {
            this.recordA = recordA;
            this.recordB = recordB;
        }

        public Record A
        {
            get { return recordA; }
        }

        public Record B
        {
            get { return recordB; }
        }
    }
}
