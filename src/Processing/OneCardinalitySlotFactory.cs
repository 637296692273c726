using System;
using System.Linq;

namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// Builds the destination with copy 1 on every segment, needing no parent factory. An element
    /// that sits in a repeating group of the source puts the copy GetCopyWithElementGroup gives
    /// on the segment that holds the destination's last one, its row.
    /// </summary>
    public class OneCardinalitySlotFactory : CustomSlotFactoryBase
    {
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var segments = destSlot.Segments.Select(s => s.With(s.Id, 1)).ToArray();
            var source = data.Item2.Slot;
            if (source.LastSegment.ElementGroup > 0 && segments.Length > 1)
            {
                var row = segments[segments.Length - 2];
                segments[segments.Length - 2] = row.With(row.Id, GetCopyWithElementGroup(sequence, source));
            }
            return new DataSlot(segments);
        }

        /// <summary>
        /// The row copy of a source element: its element group.
        /// </summary>
        protected virtual int GetCopyWithElementGroup(int sequence, DataSlot slot)
        {
            return slot.LastSegment.ElementGroup;
        }
    }
}
