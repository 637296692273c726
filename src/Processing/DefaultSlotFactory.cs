using System;
using System.Linq;

namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// The core factory, handed to every custom factory as its parent. It gives the destination
    /// copy 1 on every segment, except that segment 2 takes the copy of the source's segment 2,
    /// the form instance. When the binding marks cardinality junctions on both sides, the
    /// destination junctions take the copies of the source junctions instead.
    /// </summary>
    public class DefaultSlotFactory : CustomSlotFactoryBase
    {
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var source = data.Item2.Slot.Segments.ToArray();
            var segments = destSlot.Segments.Select(s => s.With(s.Id, 1)).ToArray();
            var from = Junctions(data.Item1.Source);
            var to = Junctions(destSlot);
            if (from.Length == 0 || to.Length == 0)
            {
                from = new[] { 2 };
                to = new[] { 2 };
            }
            for (var i = 0; i < Math.Min(from.Length, to.Length); i++)
            {
                if (from[i] < source.Length && to[i] < segments.Length)
                {
                    segments[to[i]] = segments[to[i]].With(segments[to[i]].Id, Math.Max(1, source[from[i]].Copy));
                }
            }
            return new DataSlot(segments);
        }

        private static int[] Junctions(DataSlot slot)
        {
            return slot.Segments.Select((s, i) => s.HasMetadata ? i : -1).Where(i => i >= 0).ToArray();
        }
    }
}
