/*
 * Renumbers Schedule O supplemental-information entries that come from page SCHO-2 of a 990EZ.
 * CreateSlot first asks the parent factory for the normal slot. It returns that slot unchanged for
 * other pages and returns null for SCHO-2 elements. Qualifying SCHO-2 text and reference entries
 * are queued in the shared list instead. DoPostProcessing later adds them to the builder with
 * sequential SupplementalInformationDetail copy numbers and then empties the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyXX
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.US.990EZ", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS990ScheduleO/SupplementalInformationDetail", IsMultiple = true)]
    public class IRS990SchOSupplementalInfoDetailFactory : CustomSlotFactoryBase
    {
        private const string SchOPg2 = "SCHO-2";
        private const string SupplInfoDetailSegmentId = "SupplementalInformationDetail";
        private const string xTextEntryId = "X-TEXT";
        private const string refTextEntryId = "REF";
        private readonly List<Tuple<int, IDataElement, DataSlot>> nodes = new List<Tuple<int, IDataElement, DataSlot>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
            {
                throw new Exception("Parent Factory cannot be null!");
            }
            //Get the original DataSlot from the parent factory first
            var slot = parentFactory.CreateSlot(destSlot, data, sequence);
            // The third segment of the source slot names the page, so a source slot with fewer
            // than three segments throws here.
            var segment = data.Item2.Slot.Segments.ToArray()[2];
            if (!segment.Id.Equals(SchOPg2))
            {
                return slot;
            }
            var copy = segment.Copy;
            if (destSlot.Id.Contains(SupplInfoDetailSegmentId) &&
                (data.Item2.Slot.LastSegment.Id.Contains(xTextEntryId) ||
                data.Item2.Slot.LastSegment.Id.Contains(refTextEntryId)))
            {
                nodes.Add(new Tuple<int, IDataElement, DataSlot>(copy, data.Item2, slot));
            }
            // Every SCHO-2 element gets null, whether or not it was queued, so nothing from that
            // page is placed through the parent's slot.
            return null;
        }
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // The counter starts at 7 and is not reset between page copies. For example,
            // first-copy entries ending in 1 and 3 get copies 7 and 8, and the next copy starts at
            // 9.
            int suppInfoCopy = 7;
            var grp = nodes.GroupBy(g => g.Item1);
            foreach (var nodegroup in grp)
            {
                for (int i = 1; i <= 6; i++)
                {
                    var gp = nodegroup.Where(n => n.Item2.Slot.LastSegment.Id.EndsWith(i.ToString()));
                    // A suffix with no entries is skipped without using a copy number.
                    if (gp.Any())
                    {
                        foreach (var entry in gp)
                        {
                            var newSlot = this.ReplaceCopyOnSegment(copyOn: entry.Item3, copyAt: SupplInfoDetailSegmentId, copyOnWith: suppInfoCopy);
                            builder.Add(new DataElement(newSlot, entry.Item2.Value.ToString(), entry.Item2, entry.Item2.Order));
                        }
                        suppInfoCopy++;
                    }

                }
            }
            // Clearing the list stops the same entries from being added again on a later pass.
            nodes.Clear();
        }
    }
}
