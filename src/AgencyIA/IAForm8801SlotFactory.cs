/*
 * Holds back slots whose destination id contains FormIA8801 for the Claimed path and returns every
 * other slot unchanged. Held entries are emitted during DoPostProcessing. They are sorted by the
 * third segment's copy and then by group, and each slot goes through ReplaceCopyOnSegment with
 * "Claimed" and 2. After that the list is cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyIA
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.IA", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormIA1040/Primary/TaxAndNonrefundableCredits/FormIA148PartI/Claimed", IsMultiple = true)]

    public class IAForm8801SlotFactory : CustomSlotFactoryBase
    {
        private readonly List<System.Tuple<int, IDataElement, DataSlot, int>> _formIA8801Nodes = new System.Collections.Generic.List<System.Tuple<int, IDataElement, DataSlot, int>>();
        
        public override DataSlot CreateSlot(DataSlot destSlot, System.Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            // The parent slot is always built, even for entries that end up held back.
            var primitiveSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            var dataElementSequenceID = data.Item2.Slot.Segments.ToArray()[2].Copy; 
            var groupId = data.Item2.Slot.LastSegment.OriginalElementGroup; 

            // This is a case-sensitive substring test on the destination id. Returning null here
            // defers the slot instead of emitting it now.
            if (destSlot.Id.Contains("FormIA8801"))
            {
                _formIA8801Nodes.Add(new Tuple<int, IDataElement, DataSlot, int>(groupId, data.Item2, primitiveSlot, dataElementSequenceID));
                return null;
            }

            return primitiveSlot;
        }
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {            
            // Copy ranks before group: (copy 1, group 0) and (copy 0, group 5) come out with copy
            // 0 first.
            foreach (var nodeTuple in _formIA8801Nodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var newSlot = ReplaceCopyOnSegment(nodeTuple.Item3, "Claimed", 2);
                // The value is passed as it is rather than converted to a string.
                builder.Add(new DataElement(newSlot, nodeTuple.Item2.Value, nodeTuple.Item2, nodeTuple.Item2.Order));
            }

            _formIA8801Nodes.Clear();
        }
    }
}
