using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyCO
{
     [Export(typeof (ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.COS", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.COP", IsMultiple = true )]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormCO106PartIII/" , IsMultiple = true )]
    public class COShareholderPartnerDataSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// parentFactory is dereferenced without a check, so a caller must always supply it here.
        /// </summary>
        public override DataSlot CreateSlot(DataSlot destSlot, System.Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            /*Stage 1: Create the original slot using the parent slotfactory
            Stage 2: Capture some vital information: the original element group and the third segment copy
            Stage 3: Add the captured information to the list of shareholder/partner nodes.
            The latter will be used as a source for creating the destination slots at stage 4.
            Stage 4: At post processing time, we create the destination slots. */

            var originalSlot = parentFactory.CreateSlot(destSlot, data, sequence);

            // Requires at least three segments in the source slot; the third segment's copy is
            // kept as the outer index used to number the rows.
            var segments = data.Item2.Slot.Segments.ToArray();
            var outerCopy = segments[2].Copy;

            // Only ShareholderPartnerData targets are deferred; every other slot is returned as
            // the parent factory built it.
            if (destSlot.Id.Contains("ShareholderPartnerData"))
            {
                _shareholderPartnerDataNodes.Add(new System.Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, originalSlot, outerCopy));
                return null;
            }

            return originalSlot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            //sort the shareholder nodes properly
            var sortedNodes = _shareholderPartnerDataNodes.OrderBy(t => t.Item4).ThenBy(t=>t.Item1);

            // Ordered by the third-segment copy, then by element group, so rows come out grouped
            // by outer copy.
            foreach (var node in sortedNodes)
            {
                var originalElementGroup = node.Item1;
                var outerCopy = node.Item4;

                // With outer copy 2 and element group 3 the new copy is (2-1)*5+3 = 8, which gives
                // five slots per outer copy.
                var newCopy = ((outerCopy - 1)*5) + originalElementGroup;

                var destinationSlot = node.Item3;
                destinationSlot = ReplaceCopyOnSegment(destinationSlot, "ShareholderPartnerData", newCopy);

                builder.Add(new DataElement(destinationSlot,
                    node.Item2.Value,
                    node.Item2,
                    node.Item2.Order));
            }

            // Cleared so rows do not carry over into the next adapter run.
            _shareholderPartnerDataNodes.Clear();
        }

        private readonly List<System.Tuple<int, IDataElement, DataSlot, int>> _shareholderPartnerDataNodes = new List<System.Tuple<int, IDataElement, DataSlot, int>>();
    }
}
