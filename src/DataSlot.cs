using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Sollavo.Etl
{
    /// <summary>
    /// An immutable path of segments from the root to a data element. Two slots are equal when
    /// their segment ids and instance numbers are.
    /// </summary>
    public class DataSlot : IEquatable<DataSlot>
    {
        private readonly ReadOnlyCollection<DataSlotSegment> _segments;

        public DataSlot(IEnumerable<DataSlotSegment> segments)
        {
            _segments = segments.ToList().AsReadOnly();
        }

        /// <summary>
        /// Reads segments joined by "/"; a trailing "/" is ignored. A path without numbers gives
        /// copy 0 on every segment.
        /// </summary>
        public static DataSlot Parse(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new EtlException("A slot path must not be empty.");
            }
            var text = path.EndsWith("/") ? path.Substring(0, path.Length - 1) : path;
            return new DataSlot(text.Split('/').Select(DataSlotSegment.Parse));
        }

        /// <summary>
        /// The segment ids joined by "/", without copies.
        /// </summary>
        public string Id
        {
            get { return string.Join("/", _segments.Select(s => s.Id)); }
        }

        public IEnumerable<DataSlotSegment> Segments
        {
            get { return _segments; }
        }

        public int SegmentCount
        {
            get { return _segments.Count; }
        }

        public DataSlotSegment this[int index]
        {
            get { return _segments[index]; }
        }

        public DataSlotSegment LastSegment
        {
            get { return _segments[_segments.Count - 1]; }
        }

        /// <summary>
        /// The slot without its last segment, copies kept; null for a one-segment slot.
        /// </summary>
        public DataSlot Parent
        {
            get { return _segments.Count > 1 ? new DataSlot(_segments.Take(_segments.Count - 1)) : null; }
        }

        /// <summary>
        /// For each segment, the slot that ends with it.
        /// </summary>
        public IEnumerable<DataSlot> SegmentSlots
        {
            get { return Enumerable.Range(1, _segments.Count).Select(n => new DataSlot(_segments.Take(n))); }
        }

        /// <summary>
        /// The same path with copy 0 on every segment, so it resolves every instance.
        /// </summary>
        public DataSlot ToNonInstanceSlot()
        {
            return new DataSlot(_segments.Select(s => new DataSlotSegment(s.Id, 0, s.Metadata)));
        }

        /// <summary>
        /// The segments marked as cardinality junctions through their metadata.
        /// </summary>
        public IEnumerable<DataSlotSegment> GetCardinalityJuctionSegments()
        {
            return _segments.Where(s => s.HasMetadata);
        }

        public bool Equals(DataSlot other)
        {
            return other != null && ToString() == other.ToString();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DataSlot);
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        /// <summary>
        /// The slot in text form, each segment with its numbers.
        /// </summary>
        public override string ToString()
        {
            return string.Join("/", _segments.Select(s => s.ToText()));
        }
    }
}
