/*
 * Defers every element under IRS8995A QBIDeductionInformationGrp and renumbers its rows so that
 * rows from different copies of the source's third segment don't collide. CreateSlot records each
 * element with its source original element group and that segment's copy, and returns null.
 * DoPostProcessing orders the elements by copy and then by group, gives each copy a block of 100
 * rows, and clears the list for the next pass.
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
    [ExportMetadata("SessionTargetId", "MEF.FF.DEFAULT", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS8995A/QBIDeductionInformationGrp",
        IsMultiple = true)]
    public class IRS8895AQBIDedGrpSlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>>
            _qbiDeductionNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            var newSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            var source = data.Item2.Slot;
            // The copy of the third source segment becomes the block index used in
            // post-processing.
            var repIdx = source.Segments.ElementAt(2);
            // The row as the source numbered it within its copy of the third segment.
            var originalElementGroup = source.LastSegment.OriginalElementGroup;
            _qbiDeductionNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(originalElementGroup, data.Item2,
                newSlot, repIdx.Copy));
            // Null keeps the element out of the output until DoPostProcessing adds it.
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var qbiDeductionNode in _qbiDeductionNodes.OrderBy(ss => ss.Item4).ThenBy(s => s.Item1))
            {
                // Copy 3 with group 4 gives (3 - 1) * 100 + 4 = 204.
                var newCopy = ((qbiDeductionNode.Item4 - 1) * 100) + qbiDeductionNode.Item1;
                var destSlot = ReplaceCopyOnSegment(qbiDeductionNode.Item3, "QBIDeductionInformationGrp",
                    newCopy);
                builder.Add(new DataElement(destSlot, qbiDeductionNode.Item2.Value, qbiDeductionNode.Item2,
                    qbiDeductionNode.Item2.Order));
            }

            _qbiDeductionNodes.Clear();
        }
    }
}
