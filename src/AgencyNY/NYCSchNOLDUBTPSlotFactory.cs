/*
 * Collects the SchNOLDUBTP elements of this return target instead of placing them at once, and
 * re-emits them after all are seen. CreateSlot gets the slot from the parent factory, stores it
 * with the sequence, the element and the copy number from the third source segment, and returns
 * null to defer the node. DoPostProcessing, run afterwards, folds each copy into a single
 * SchNOLDUBTP copy by offsetting element groups. It then empties the list.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System;
using System.Collections.Generic;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Model;

namespace Sollavo.Etl.AgencyNY
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.NYP.NYC", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormNYCNOLDUBTP/SchNOLDUBTP/", IsMultiple = true)]
    public class NYCSchNOLDUBTPSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each tuple holds the sequence, the source element, the slot from the parent factory and
        /// the copy number of source segment index 2.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _SchNOLDUBTPItems = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence);

            var segments = data.Item2.Slot.Segments.ToArray();
            var itemCopy = segments[2].Copy;

            _SchNOLDUBTPItems.Add(new Tuple<int, IDataElement, DataSlot, int>(sequence, data.Item2, slot, itemCopy));

            // A null slot keeps the mapper from finishing this node, and it is finished only in
            // DoPostProcessing.
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            var orderedSchNolDubtpChildren = _SchNOLDUBTPItems.OrderBy(t => t.Item1).ThenBy(i => i.Item2.Slot.LastSegment.ElementGroup);
            foreach (var item in orderedSchNolDubtpChildren)
            {
                const string schNolDubtPRoot = "SchNOLDUBTP";
                var element = item.Item2;
                var slot = item.Item3;

                // Copy 2 with group 4 becomes 5*(2-1)+4 = 9. When groups run 1 to 5, each copy
                // fills its own block of five.
                var updatedElementGroup = (5 * (item.Item4 - 1)) + element.Slot.LastSegment.ElementGroup;
                // The computed group is written as the copy of the SchNOLDUBTP segment in the
                // parent-built slot.
                var updatedSlot = ReplaceCopyOnSegment(slot, schNolDubtPRoot, updatedElementGroup);

                builder.Add(new DataElement(updatedSlot, element.Value, element, element.Order));
            }

            // Clearing keeps elements from one post-processing pass out of the next.
            _SchNOLDUBTPItems.Clear();
        }
    }
}
