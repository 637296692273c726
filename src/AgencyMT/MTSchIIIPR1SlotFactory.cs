/*
 * Holds back partner or shareholder elements while slots are created, then adds them to the
 * builder in a fixed order. CreateSlot builds each slot through the parent factory and stores it
 * in partnerNodes. DoPostProcessing must run after every CreateSlot call: it sorts the stored
 * entries, renames the copy segment and clears the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyMT
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.MTP", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.MTS", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchIIIPR1/Partners",
        IsMultiple = true)] //MTS = Shareholders. In schema component it's Partners
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchIIICLT4S/Shareholders",
        IsMultiple = true)] //MTS = Shareholders. In schema component it's Partners
    public class MTSchIIIPR1SlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each entry holds the last segment's original element group, the source element, the
        /// parent-built slot and the third segment's copy.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> partnerNodes =
            new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot,
            Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence);
            var segments = data.Item2.Slot.Segments.ToArray();
            // This copy is the secondary sort key, so the slot needs at least three segments.
            var seq = segments[2].Copy;
            partnerNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup,
                data.Item2, slot, seq));

            // The slot stays only in partnerNodes until post-processing.
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            var orderedNodes =
                partnerNodes.OrderBy(t => t.Item1).ThenBy(t => t.Item4); //first ordered by elementGroups and then by seq
            // With no stored entries, nothing is added.
            if (!orderedNodes.Any()) return;
            var newSegId = "Partners";
            // Only the first ordered entry is checked. An MTS segment there sets the name for
            // every entry.
            if (orderedNodes.First().Item2.Slot.Segments
                .Any(segment => segment.Id.EqualsIgnoreCase("MTS")))
            {
                newSegId = "Shareholders"; //in case we handle MTS
            }

            foreach (var node in orderedNodes)
            {
                // Each entry's element group is passed along with the segment name.
                var changedSlot = ReplaceCopyOnSegment(node.Item3, newSegId, node.Item1); //replace copy on Partners/Shareholders node
                builder.Add(new DataElement(changedSlot, node.Item2.Value, node.Item2, node.Item2.Order));
            }

            // Clearing the list keeps entries from one run out of the next.
            partnerNodes.Clear();
        }
    }
}
