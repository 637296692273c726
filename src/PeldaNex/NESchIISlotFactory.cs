/*
 * Maps data elements to slots through the parent factory, but holds back each slot whose target id
 * contains "SchII" and adds them to the builder later in one ordered pass. All CreateSlot calls
 * must come before DoPostProcessing, which then empties the buffer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Model;

namespace Sollavo.Etl.PeldaNex
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.NE", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchII/", IsMultiple = true)]
    public class NESchIISlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each entry holds the original element group, the source element, the slot built by the
        /// parent factory and the adjusted copy number.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _schIINodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence);
            var source = data.Item2.Slot.Segments.ToArray()[2];
            var copy = source.Copy;
            if (source.ToString() != "NE1040-3")
            {
                // For example, copy 0 on any segment other than "NE1040-3" becomes 1.
                copy = copy + 1;
            }
            if (destSlot.Id.Contains("SchII"))
            {
                _schIINodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, copy));
                // Returning null means nothing is emitted for this element yet.
                return null;
            }
            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Entries are sorted by copy number, then by element group, so elements are added
            // grouped by copy.
            foreach (var tuple in _schIINodes.OrderBy(t => t.Item4).ThenBy(t=>t.Item1))
            {
                var slotToBump = ReplaceCopyOnSegment(tuple.Item3, "SchII", tuple.Item4);
                builder.Add(new DataElement(slotToBump, tuple.Item2.Value, tuple.Item2, tuple.Item2.Order));
            }
            // The buffer is cleared so that a later pass does not add these elements again.
            _schIINodes.Clear();
        }
    }
}
