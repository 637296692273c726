/*
 * Holds back every element routed to this factory and writes them out only in post-processing,
 * with the element group renumbered by copy. CreateSlot has the parent factory build the slot. It
 * records the sequence, the source element, that slot and the copy number of the source slot's
 * third segment, then returns null so the mapper defers the node. DoPostProcessing runs after the
 * CreateSlot calls. It emits the stored elements under a rewritten SchNOLDUBTI copy, then clears
 * the list so a later run starts empty.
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
    [ExportMetadata("SessionTargetId", "MEF.NY.NYC", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormNYCNOLDUBTI/SchNOLDUBTI/", IsMultiple = true)]
    public class NYCSchNOLDUBTISlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each tuple holds the mapping sequence, the source element, the parent-built slot and the
        /// source copy number, in that order.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _childItems = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence);

            var segments = data.Item2.Slot.Segments.ToArray();
            // Segment index 2 is the third segment of the source slot, and its copy number picks
            // the block of groups the element moves into.
            var itemCopy = segments[2].Copy;

            _childItems.Add(new Tuple<int, IDataElement, DataSlot, int>(sequence, data.Item2, slot, itemCopy));
            // Null tells the mapper to skip this node for now, and DoPostProcessing adds it later.
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Sorting by sequence, then by the source element group, fixes the order in which the
            // builder receives the elements.
            var orderedSchNolDubtChildren = _childItems.OrderBy(t => t.Item1).ThenBy(i => i.Item2.Slot.LastSegment.ElementGroup);
            foreach (var item in orderedSchNolDubtChildren)
            {
                const string schNolDubtTRoot = "SchNOLDUBTI";
                var element = item.Item2;
                var slot = item.Item3;
                // Each copy shifts the group by five. Copy 1, group 3 stays 3, while copy 3, group
                // 2 becomes 5*(3-1)+2 = 12.
                var updatedElementGroup = (5 *(item.Item4 - 1)) + element.Slot.LastSegment.ElementGroup;
                var updatedSlot = ReplaceCopyOnSegment(slot, schNolDubtTRoot, updatedElementGroup);

                builder.Add(new DataElement(updatedSlot, element.Value, element, element.Order));
            }

            _childItems.Clear();
        }
    }
}
