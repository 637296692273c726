/*
 * Defers slots for the out-of-state losses additional schedule on Schedule 511-B until
 * post-processing. The parent factory builds each matching slot, which is stored in
 * _outOfStateLossesNodes and withheld by returning null; other slots pass straight through.
 * DoPostProcessing then adds the stored slots to the builder and empties the list, so it must
 * follow every CreateSlot call of a run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyOK
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.OK", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.OK.NONRES", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormOK511/Schedule511-B/OutOfStateLossesAdditionalSch/", IsMultiple = true)]
    public class OKOutOfStateLossesSlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _outOfStateLossesNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            DataSlot result = parentFactory.CreateSlot(destSlot, data, sequence);
            int group = data.Item2.Slot.Segments.ToArray()[2].Copy;
            if (destSlot.Id.Contains("OutOfStateLossesAdditionalSch"))
            {
                _outOfStateLossesNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, result, group));
                return null;
            }
            return result;                
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {            
            // Entries are sorted by third-segment copy, then by original element group, so one
            // with copy 1 and group 3 is emitted before one with copy 2 and group 1.
            foreach (var dataElem in _outOfStateLossesNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                DataSlot newSlot = ReplaceCopyOnSegment(dataElem.Item3, "OutOfStateLossesAdditionalSch", 1);
                builder.Add(new DataElement(newSlot, dataElem.Item2.Value, dataElem.Item2, dataElem.Item2.Order));
            }
            // Clearing the list stops entries from this run being emitted again in the next
            // post-processing pass.
            _outOfStateLossesNodes.Clear();
        }
    }
}
