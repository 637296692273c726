/*
 * Holds back every EducationExpenses slot made by the parent factory and renumbers its copies
 * later. CreateSlot stores each such entry with its source copy and original element group and
 * returns null, so nothing is written yet. DoPostProcessing gives each distinct (source copy,
 * group) pair its own copy number, starting at 1. It then adds the elements to the builder and
 * empties the buffer, so all CreateSlot calls must come before it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyMN
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.MN", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchM1ED/EducationExpenses", IsMultiple = true)]
    public class MNM1SlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Tuple fields are the original element group, the source element, the slot from the
        /// parent factory, and the source copy.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _educationNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
           ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            // The third segment of the source path (index 2) supplies the source copy; a path with
            // fewer than three segments throws.
            var source = data.Item2.Slot.Segments.ToArray()[2];

            if (destSlot.Id.Contains("EducationExpenses"))
            {
                _educationNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, source.Copy));
                return null;
            }
            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Example: entries (copy 1, group 1), (1, 1), (1, 2), (2, 1) give rows [(1,1), (1,2),
            // (2,1)], so the pairs get copies 1, 2 and 3.
            var rows = _educationNodes.Select(t => Tuple.Create(t.Item4, t.Item1)).Distinct().OrderBy(r => r.Item1).ThenBy(r => r.Item2).ToList();
            // Linq query to order MN-ED nodes 1, 1, 1, 2, 2, 2, 3, 3, 3
            foreach (var node in _educationNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                // Copy is the place of the entry's (source copy, group) pair in rows, so each entry
                // of each source copy gets its own copy and an entry's fields share it.
                var copy = rows.IndexOf(Tuple.Create(node.Item4, node.Item1)) + 1;
                var slot = ReplaceCopyOnSegment(node.Item3, "EducationExpenses", copy);
                builder.Add(new DataElement(slot, node.Item2.Value, node.Item2, node.Item2.Order));
            }
            // Clearing stops these entries from being added again on a later pass.
            _educationNodes.Clear();
        }
    }
}
