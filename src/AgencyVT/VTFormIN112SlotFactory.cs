/*
 * Holds back slots whose destination id contains "Sch112VtCredits" and adds them to the builder
 * later, ordered by adjusted copy and then by original element group. CreateSlot stores these in a
 * shared list and returns null for them, while other slots pass through unchanged.
 * DoPostProcessing must run afterwards to emit the stored slots and empty the list.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyVT
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.VT", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormIN112/Sch112VtCredits/", IsMultiple = true)]
    public class VTFormIN112SlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each entry holds the original element group, the source element, the created slot and
        /// the adjusted copy.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _formIN112Nodes =
            new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence);
            // Needs at least three segments in the source slot path.
            var iterationSegment = data.Item2.Slot.Segments.ToArray()[2];
            int copy = iterationSegment.Copy;
            // These two segments move up one copy, so copy 2 becomes 3.
            if (iterationSegment.ToString() == "VT112-3" || iterationSegment.ToString() == "VT112-4")
                copy++;

            if (destSlot.Id.Contains("Sch112VtCredits"))
            {
                _formIN112Nodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, copy));
                return null;
            }
            return slot;
        }
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var node in _formIN112Nodes.OrderBy(t=>t.Item4).ThenBy(t=>t.Item1))
            {
              // Sets the Sch112VtCredits segment's copy to the stored adjusted copy.
              var slot = ReplaceCopyOnSegment(node.Item3, "Sch112VtCredits", node.Item4);

              builder.Add(new DataElement(slot, node.Item2.Value, node.Item2, node.Item2.Order));
            }

            // Emptying the list keeps entries from being added to the builder a second time.
            _formIN112Nodes.Clear();
        }
    }
}
