/*
 * Holds back Schedule B contributor, noncash property and contribution detail elements whose third
 * slot segment is beyond copy 1, and writes them to the builder after mapping. CreateSlot builds
 * every slot through the parent factory. It then either returns that slot or keeps the element
 * group, element, slot and copy in one of three instance lists and returns null. DoPostProcessing
 * must run after the CreateSlot calls of a pass. It passes each held element's group to
 * ReplaceCopyOnSegment for the matching segment text and adds the result to the builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.Processing.Custom
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.XX", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS990ScheduleB", IsMultiple = true)]
    public class Irs990SchBContributorInfoFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each tuple holds the source ElementGroup, the element, the parent-built slot and the
        /// copy read from the third segment, and stays until DoPostProcessing clears the list.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> contributorInformationGrpType = new List<Tuple<int, IDataElement, DataSlot, int>>();
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> nonCashPropertyContributionGrp = new List<Tuple<int, IDataElement, DataSlot, int>>();
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> charitableContributionsDetailType = new List<Tuple<int, IDataElement, DataSlot, int>>();
       
        private const string ContributorInformationText = "ContributorInformationGrp";
        private const string NonCashPropertyContributionText = "NonCashPropertyContributionGrp";
        private const string CharitableContributionsSegmentText = "CharitableContributionsDetail";

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {

            // The parameter is optional in the signature, but the slot is always built by the
            // parent before any hold decision, so a null parent is rejected.
            if (parentFactory == null)
            {
                throw new Exception("Parent Factory cannot be null!");
            }
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            // Index 2 is the third segment; a source slot with fewer segments throws
            // IndexOutOfRangeException before anything is held.
            var originalSegmentCopy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            // Only copies above 1 are held, so copy 1 passes straight through. The checks run in
            // order, so an id containing more than one text goes to the first matching list.
            if (destSlot.Id.Contains(ContributorInformationText) && originalSegmentCopy > 1)
            {
                contributorInformationGrpType.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.ElementGroup, data.Item2, slot, originalSegmentCopy));

                // Null keeps the element out of the normal output until DoPostProcessing writes
                // it.
                return null;
            }
            if (destSlot.Id.Contains(NonCashPropertyContributionText) && originalSegmentCopy > 1)
            {
                nonCashPropertyContributionGrp.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.ElementGroup, data.Item2, slot, originalSegmentCopy));

                return null;
            }
            if (destSlot.Id.Contains(CharitableContributionsSegmentText) && originalSegmentCopy > 1)
            {
                charitableContributionsDetailType.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.ElementGroup, data.Item2, slot, originalSegmentCopy));

                return null;
            }

            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
          
            // The three lists are cleared at the end, so elements held for this return are not
            // written again on the next post-processing pass.
            if (contributorInformationGrpType.Any())
            {
                // GroupBy keeps keys in first-appearance order, so held groups 2, 1, 2 are written
                // as 2, 2, 1; because the key is Item1 itself, grouping changes only the write
                // order.
                foreach (var elements in contributorInformationGrpType.GroupBy(i => i.Item1))
                {
                    var elementkey = elements.Key;
                    foreach (var e in elements)
                    {

                        var contributorInformationSlot = ReplaceCopyOnSegment(e.Item3, ContributorInformationText, elementkey);

                        builder.Add(new DataElement(contributorInformationSlot, e.Item2.Value.ToString(), e.Item2, e.Item2.Order));
                    }
                }
            }
            if (nonCashPropertyContributionGrp.Any())
            {
                foreach (var elements in nonCashPropertyContributionGrp.GroupBy(i => i.Item1))
                {
                    var elementkey = elements.Key;
                    foreach (var e in elements)
                    {

                        var nonCashPropertyContributionSlot = ReplaceCopyOnSegment(e.Item3, NonCashPropertyContributionText, elementkey);

                        builder.Add(new DataElement(nonCashPropertyContributionSlot, e.Item2.Value.ToString(), e.Item2, e.Item2.Order));
                    }
                }
            }
            if (charitableContributionsDetailType.Any())
            {
                foreach (var elements in charitableContributionsDetailType.GroupBy(i => i.Item1))
                {
                    var elementkey = elements.Key;
                    foreach (var e in elements)
                    {

                        var charitableContributionsDetailSlot = ReplaceCopyOnSegment(e.Item3, CharitableContributionsSegmentText, elementkey);

                        builder.Add(new DataElement(charitableContributionsDetailSlot, e.Item2.Value.ToString(), e.Item2, e.Item2.Order));
                    }
                }
            }

            contributorInformationGrpType.Clear();
            nonCashPropertyContributionGrp.Clear();
            charitableContributionsDetailType.Clear();
        }
    }
}
