using System.Globalization;
using Sollavo.Core.Metadata;

namespace Sollavo.Etl
{
    /// <summary>
    /// One step of a data slot: an id with its instance numbers. Copy is the 1-based instance of
    /// the segment, 0 meaning any instance; ElementGroup is the row the element sits in and
    /// OriginalElementGroup that row as the source numbered it. Metadata marks a segment as a
    /// cardinality junction, whose copy carries over from a source slot to a destination slot.
    /// </summary>
    public class DataSlotSegment : IHasMetadata
    {
        public DataSlotSegment(string id, int copy, object metadata = null)
            : this(id, copy, 0, 0, metadata)
        {
        }

        private DataSlotSegment(string id, int copy, int elementGroup, int originalElementGroup, object metadata)
        {
            Id = id;
            Copy = copy;
            ElementGroup = elementGroup;
            OriginalElementGroup = originalElementGroup;
            Metadata = metadata;
        }

        public string Id { get; private set; }

        public int Copy { get; private set; }

        public int ElementGroup { get; private set; }

        public int OriginalElementGroup { get; private set; }

        public bool HasMetadata
        {
            get { return Metadata != null; }
        }

        public object Metadata { get; set; }

        /// <summary>
        /// Reads "Id", "Id[copy]" or "Id[copy;elementGroup;originalElementGroup]"; the original
        /// element group defaults to the element group.
        /// </summary>
        public static DataSlotSegment Parse(string text)
        {
            var open = text.IndexOf('[');
            if (open < 0)
            {
                return Check(new DataSlotSegment(text, 0), text);
            }
            if (!text.EndsWith("]"))
            {
                throw new EtlException("Malformed slot segment: " + text);
            }
            var numbers = text.Substring(open + 1, text.Length - open - 2).Split(';');
            if (numbers.Length > 3)
            {
                throw new EtlException("Malformed slot segment: " + text);
            }
            var values = new int[3];
            for (var i = 0; i < numbers.Length; i++)
            {
                if (!int.TryParse(numbers[i], NumberStyles.None, CultureInfo.InvariantCulture, out values[i]))
                {
                    throw new EtlException("Malformed slot segment: " + text);
                }
            }
            var originalElementGroup = numbers.Length == 3 ? values[2] : values[1];
            return Check(new DataSlotSegment(text.Substring(0, open), values[0], values[1], originalElementGroup, null), text);
        }

        private static DataSlotSegment Check(DataSlotSegment segment, string text)
        {
            if (segment.Id.Length == 0 || segment.Id.IndexOfAny(new[] { '[', ']', ';', '/' }) >= 0)
            {
                throw new EtlException("Malformed slot segment: " + text);
            }
            return segment;
        }

        /// <summary>
        /// The same segment with another id and copy; its element groups and metadata are kept.
        /// </summary>
        internal DataSlotSegment With(string id, int copy)
        {
            return new DataSlotSegment(id, copy, ElementGroup, OriginalElementGroup, Metadata);
        }

        /// <summary>
        /// The segment in slot text form, with its numbers when it has a copy.
        /// </summary>
        internal string ToText()
        {
            if (Copy == 0 && ElementGroup == 0 && OriginalElementGroup == 0)
            {
                return Id;
            }
            if (ElementGroup == 0 && OriginalElementGroup == 0)
            {
                return Id + "[" + Copy + "]";
            }
            return Id + "[" + Copy + ";" + ElementGroup + ";" + OriginalElementGroup + "]";
        }

        /// <summary>
        /// The bare id, without instance numbers.
        /// </summary>
        public override string ToString()
        {
            return Id;
        }
    }
}
