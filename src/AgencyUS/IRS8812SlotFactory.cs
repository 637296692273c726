/*
 * Defers every element bound under QualifiedChildDepdWithITINGrp for the listed MEF.US session
 * targets. CreateSlot lets the parent factory build the destination slot, records it and withholds
 * it. DoPostProcessing later emits each recorded element with the group's copy set to the sequence
 * it arrived with. The list is kept between the two calls, so post-processing must follow the
 * CreateSlot calls of the same pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS1040Schedule8812/QualifiedChildDepdWithITINGrp",
        IsMultiple = true)]
    public class IRS8812SlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>>
            _qualifiedChildNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            var newSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            var originalElementGroup = data.Item2.Slot.LastSegment.OriginalElementGroup;
            _qualifiedChildNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(originalElementGroup, data.Item2,
                newSlot, sequence));
            // Returning null withholds the element here; it reaches the builder only in
            // DoPostProcessing.
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Ordering by sequence adds rows in sequence order, so sequence 2 becomes copy 2 of
            // the group.
            foreach (var qualifiedChildNode in _qualifiedChildNodes.OrderBy(t => t.Item4))
            {
                var destSlot = ReplaceCopyOnSegment(qualifiedChildNode.Item3, "QualifiedChildDepdWithITINGrp",
                    qualifiedChildNode.Item4);
                builder.Add(new DataElement(destSlot, qualifiedChildNode.Item2.Value, qualifiedChildNode.Item2,
                    qualifiedChildNode.Item2.Order));
            }

            // Clearing stops the next pass from emitting these elements again.
            _qualifiedChildNodes.Clear();
        }
    }
}
