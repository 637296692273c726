using System.Collections.Generic;
using System.Linq;

namespace Sollavo.Etl.Model
{
    public static class ValueNodeResolver
    {
        /// <summary>
        /// Returns, in document order, every node of the subtree of node, node included, whose
        /// absolute slot has the lookup's ids and its copies wherever those are not 0. Never
        /// null.
        /// </summary>
        public static IEnumerable<T> Resolve<T>(this T node, DataSlot slot) where T : ValueNode
        {
            var found = new List<T>();
            var lookup = slot.Segments.ToArray();
            var path = node.Slot.Segments.ToArray();
            if (path.Length <= lookup.Length && path.Select((s, i) => Matches(s, lookup[i])).All(m => m))
            {
                Collect(node, path.Length - 1, lookup, found);
            }
            return found;
        }

        private static void Collect<T>(ValueNode node, int index, DataSlotSegment[] lookup, List<T> found) where T : ValueNode
        {
            if (index == lookup.Length - 1)
            {
                if (node is T)
                {
                    found.Add((T)node);
                }
                return;
            }
            foreach (var child in node.Children.OrderBy(c => c.OutputOrder).Where(c => Matches(c.Segment, lookup[index + 1])))
            {
                Collect(child, index + 1, lookup, found);
            }
        }

        private static bool Matches(DataSlotSegment segment, DataSlotSegment lookup)
        {
            return segment.Id == lookup.Id && (lookup.Copy == 0 || segment.Copy == lookup.Copy);
        }
    }
}
