/*
 * Defers every FormSD100 element: CreateSlot buffers the parent-built slot and always returns
 * null, and DoPostProcessing adds the buffered elements to the builder in order, then empties the
 * buffer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Sollavo.Etl;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyOH
{
    [ExportMetadata("SessionTargetId", "MEF.OH", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormSD100", IsMultiple = true)]
    [Export(typeof(ISlotFactory))]
    public class OHFormSD100SlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Item1 here is the incoming sequence, not an element group; Item4 is the copy number of
        /// the third source segment.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _nodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            var copy = data.Item2.Slot.Segments.ToArray()[2].Copy;
            _nodes.Add(Tuple.Create(sequence, data.Item2, slot, copy));
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Orders by incoming sequence, breaking ties by the last segment's element group, and
            // keeps the source copy number unchanged on the FormSD100 segment.
            foreach (var node in _nodes.OrderBy(t => t.Item1).ThenBy(i => i.Item2.Slot.LastSegment.ElementGroup))
            {
                var slot = ReplaceCopyOnSegment(node.Item3, "FormSD100", node.Item4);
                builder.Add(new DataElement(slot, node.Item2.Value, node.Item2, node.Item2.Order));
            }
            _nodes.Clear();
        }
    }
}
