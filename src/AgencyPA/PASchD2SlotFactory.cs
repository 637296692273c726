/*
 * Holds back SchD2 elements whose destination slot id contains D2Property and renumbers that
 * segment's copy so each source copy gets its own block of five. Other elements are returned
 * straight from the parent factory. DoPostProcessing orders the held elements by source copy, then
 * by original element group, writes them to the builder and clears the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyPA
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.PAP", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.PAS", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchD2/", IsMultiple = true)]
    public class PASchD2SlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _schDPropertyNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            DataSlot newSlot;
            newSlot = parentFactory.CreateSlot(destSlot, data, sequence);

            // This is the copy of the third source segment, so the source slot needs at least
            // three segments.
            var copy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            if (destSlot.Id.Contains("D2Property"))
            {
                _schDPropertyNodes.Add(Tuple.Create(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, newSlot, copy));
                
                return null;
            }
            else
            {
                return newSlot;
            }
            
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var node in _schDPropertyNodes
                .OrderBy(t => t.Item4)
                .ThenBy(t => t.Item1))
            {
                // Copy 2 with group 3 gives 5 * 1 + 3 = 8; numbers stay distinct while groups run
                // from 1 to 5.
                var newPropCopy = ((5 * (node.Item4 - 1)) + node.Item1);
                var newSlot = ReplaceCopyOnSegment(node.Item3, "D2Property", newPropCopy);
                builder.Add(new DataElement(newSlot, node.Item2.Value, node.Item2, node.Item2.Order));
            }
            _schDPropertyNodes.Clear();
        }
    }
}
