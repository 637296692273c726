/*
 * Defers flow-through entity values in the Form4898 area and re-emits them numbered across form
 * copies. CreateSlot lets the parent factory build each slot and holds back those whose
 * destination id contains FlowThroughEntity. DoPostProcessing runs after the CreateSlot calls,
 * adds the held slots to the builder and empties the store.
 */
using Sollavo.Etl.Processing;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.AgencyMI
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.MIC.MI4891", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.MIC.MI4892", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/Form4898/", IsMultiple = true)]
    public class MIForm4898SlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _flowThroughEntityNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            // Copy number of the source slot's third segment; a slot with fewer than three
            // segments throws here.
            var formCopy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            if (destSlot.Id.Contains("FlowThroughEntity"))
            {
                _flowThroughEntityNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, formCopy));
                // Returning null keeps this slot out of the normal output until DoPostProcessing
                // adds it.
                return null;
            }
            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var node in _flowThroughEntityNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var builtSlot = ReplaceCopyOnSegment(node.Item3, "Form4898", 1);
                // Entries are sorted by copy, then group, with 35 indexes per copy, so copy 2,
                // group 3 gives 38.
                var index = 35 * (node.Item4 - 1) + node.Item1;
                builtSlot = ReplaceCopyOnSegment(builtSlot, "FlowThroughEntity", index);
                builder.Add(new DataElement(builtSlot, node.Item2.Value, node.Item2, node.Item2.Order));
            }
            _flowThroughEntityNodes.Clear();
        }
    }
}
