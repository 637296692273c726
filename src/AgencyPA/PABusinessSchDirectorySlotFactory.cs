/*
 * Holds back elements whose source parent segment matches the schedule directory id and re-emits
 * them later with a renumbered member slot; it is exported for four PA session targets. CreateSlot
 * always has the parent factory build the slot, then either returns it or queues it with the
 * source element and sequence and returns null. DoPostProcessing groups the queue by the parent
 * segment's copy, rewrites each slot, adds it to the builder and empties the queue, so it has to
 * run after all CreateSlot calls of a batch.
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
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchDirectory/", IsMultiple = true)]
    public class PABusinessSchDirectorySlotFactory : CustomSlotFactoryBase
    {
        private const string PASchDirectorySlotId = "PA20SDIR";

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            // Callers must pass a parent factory, because it is dereferenced here without a check.
            var newSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            if (data.Item2.Slot.Parent.LastSegment.Id.Equals(PASchDirectorySlotId))
            {
                items.Add(new Tuple<DataSlot, IDataElement, int>(newSlot, data.Item2, sequence));
            }
            else
            {
                return newSlot;
            }

            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            if (items.Count == 0)
            {
                return;
            }

            //Get maximum copy

            var numberOfCopies = 0;

            // Finds the highest copy: copies 1, 3 and 2 give 3, and numberOfCopies stays 0 when no
            // copy exceeds 0.
            foreach (var maxCopy in items.Select(item => item.Item2.Slot.Parent.LastSegment.Copy).Where(copy => copy > numberOfCopies))
            {
                numberOfCopies = maxCopy;
            }

            var lookup = new Dictionary<int, List<Tuple<DataSlot, IDataElement, int>>>();
            // Entries whose copy is 0 or below fall into no group, so they are never added to the
            // builder yet are still cleared below.
            for (var i = 1; i <= numberOfCopies; i++)
            {
                var grouped = items.Where(item => item.Item2.Slot.Parent.LastSegment.Copy == i).ToList();
                lookup.Add(i, grouped);
            }

            foreach (var kvp in lookup)
            {
                foreach (var entry in kvp.Value)
                {
                    var destinationSlot = entry.Item1;
                    var de = entry.Item2;
                    var sequence = entry.Item3;
                    // The source element group becomes the copy of the PartMembShr segment, so
                    // element group 2 yields PartMembShr copy 2.
                    var slot = GetNewResultSlot(destinationSlot, de.Slot.LastSegment.ElementGroup);
                    builder.Add(new DataElement(slot, de.Value, de, sequence));
                }
            }

            items.Clear();
            lookup.Clear();
        }

        private DataSlot GetNewResultSlot(DataSlot slot, int memberId)
        {
            return ReplaceCopyOnSegment(slot, "PartMembShr", memberId);
        }

        private readonly IList<Tuple<DataSlot, IDataElement, int>> items = new List<Tuple<DataSlot, IDataElement, int>>();
    }
}
