/*
 * Holds back SchE elements whose destination id contains Properties and gives them a copy number
 * in blocks of four per source copy; every other element is returned as the parent factory built
 * it. DoPostProcessing sorts the held elements by source copy, then by original element group,
 * writes the renumbered slots to the builder and clears the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyPA
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.PA", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.PAC", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.PAP", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.PAS", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchE/", IsMultiple = true)]
    public class PASchESlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _schEPropertyNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            DataSlot newSlot;
            newSlot = parentFactory.CreateSlot(destSlot, data, sequence);

            // This is the third source segment's copy, so source slots need at least three
            // segments.
            var copy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            // This is a substring match, so any destination id containing Properties is held back.
            if (destSlot.Id.Contains("Properties"))
            {
                _schEPropertyNodes.Add(Tuple.Create(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, newSlot, copy));
                
                return null;
            }
            else
            {
                return newSlot;
            }
            
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var node in _schEPropertyNodes
                .OrderBy(t => t.Item4)
                .ThenBy(t => t.Item1))
            {
                // With four properties per copy, copy 3 and group 2 give 4 * 2 + 2 = 10; numbers
                // stay distinct while groups run from 1 to 4.
                var newPropCopy = ((4 * (node.Item4 - 1)) + node.Item1);
                var newSlot = ReplaceCopyOnSegment(node.Item3, "Properties", newPropCopy);
                builder.Add(new DataElement(newSlot, node.Item2.Value, node.Item2, node.Item2.Order));
            }

            _schEPropertyNodes.Clear();
        }
    }
}
