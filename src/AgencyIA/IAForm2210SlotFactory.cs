/*
 * Collects the installment slots mapped for this IA 2210 path and emits them later, sorted by
 * element group. CreateSlot has the parent factory build each slot, stores it with its source
 * element and returns null, so nothing is emitted during mapping. DoPostProcessing then adds one
 * DataElement per stored entry to the builder and empties the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyIA
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.IA", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormIA1040/Primary/FormIA2210/Installment", IsMultiple = true)]
    public class IAForm2210SlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> installmentNodes  = new List<Tuple<int, IDataElement, DataSlot, int>>();   
       
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            // parentFactory is dereferenced without a check, so callers must supply it despite the
            // null default.
            var primitiveSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            // Requires the source slot to have at least three segments.
            var dataElementSequenceID = data.Item2.Slot.Segments.ToArray()[2].Copy;
            var groupId = data.Item2.Slot.LastSegment.OriginalElementGroup;
            
            installmentNodes.Add(Tuple.Create(groupId, data.Item2, primitiveSlot, dataElementSequenceID));
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // OrderBy is stable, so entries with equal groups keep their add order: groups 2, 1, 2
            // come out as 1, then both 2s in the order they arrived.
            foreach (var nodeTuple in installmentNodes.OrderBy(t => t.Item1))
            {
                builder.Add(new DataElement(nodeTuple.Item3, nodeTuple.Item2.Value.ToString(), nodeTuple.Item2, nodeTuple.Item2.Order));
            }

            // Emptying the shared list keeps the next pass from emitting these entries again.
            installmentNodes.Clear();
        }
    }
}
