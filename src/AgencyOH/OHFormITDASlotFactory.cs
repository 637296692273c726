/*
 * Builds form detail slots through the parent factory, returning most at once but holding back
 * those whose destination id contains OutOfStateDomiciled or OutOfStateAbode. Held entries are
 * renumbered and added to the builder in DoPostProcessing, which then empties both buffers.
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
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormITDA/FormDetail/", IsMultiple = true)]
    [Export(typeof(ISlotFactory))]
    public class OHFormITDASlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Entries hold the original element group, the source element, the parent-built slot and
        /// the copy number from the third source segment.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _domiciledNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _abodeNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            // Needs at least three source segments; the third one's Copy drives later ordering and
            // numbering.
            var copy = data.Item2.Slot.Segments.ToArray()[2].Copy;
            if (destSlot.Id.Contains("OutOfStateDomiciled"))
            {
                _domiciledNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, copy));
                // Null defers output until DoPostProcessing.
                return null;
            }
            if (destSlot.Id.Contains("OutOfStateAbode"))
            {
                _abodeNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, copy));
                return null;
            }
            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var node in _domiciledNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                // Pairs numbers per copy: copy 2, group 1 gives 2*(2-1)+1 = 3; copy 1, group 2
                // gives 2.
                var sequence = (2 * (node.Item4 - 1)) + node.Item1;
                var slot = ReplaceCopyOnSegment(node.Item3, "OutOfStateDomiciled", sequence);
                builder.Add(new DataElement(slot, node.Item2.Value, node.Item2, node.Item2.Order));
            }
            foreach (var node in _abodeNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var sequence = (2 * (node.Item4 - 1)) + node.Item1;
                var slot = ReplaceCopyOnSegment(node.Item3, "OutOfStateAbode", sequence);
                builder.Add(new DataElement(slot, node.Item2.Value, node.Item2, node.Item2.Order));
            }

            // Clearing stops these entries being added again on a later pass.
            _domiciledNodes.Clear();
            _abodeNodes.Clear();
        }
    }
}
