/*
 * Holds back each LossNettingCarryforwardGrp element built by the parent factory. On post
 * processing it sorts them by repeat index copy and element group, and adds them to the builder
 * under one combined copy number. All CreateSlot calls must come before DoPostProcessing, which
 * empties the shared list.
 */
namespace Sollavo.Etl.AgencyUS
{
    using System;
    using Sollavo.Core;
    using Sollavo.Etl.Processing;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Collections.Generic;

    /// <summary>
    /// Renumbers LossNettingCarryforwardGrp elements by their repeat index copy and element group.
    /// </summary>
    [Export(typeof(ISlotFactory)),
    ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.FF.DEFAULT", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/IRS8995AScheduleC/LossNettingCarryforwardGrp", IsMultiple = true)
    ]
    public class IRS8995AScheduleCSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each entry holds the original element group, the source element, the built slot and the
        /// third source segment's copy.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _lossNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        /// <summary>
        /// The element group is the row as the source numbered it within its repeat index copy.
        /// </summary>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            var source = data.Item2.Slot;

            var repIdx = source.Segments.ElementAt(2);
            var elementGroup = source.LastSegment.OriginalElementGroup;
            _lossNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(elementGroup, data.Item2, slot, repIdx.Copy));
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var item in _lossNodes.OrderBy(ss => { return ss.Item4; }).ThenBy(s => { return s.Item1; }))
            {
                // Each repeat index copy gets a block of 100, so copy 2, group 3 gives 103.
                // Numbers stay distinct while groups stay within 0 to 99, and all elements of one
                // row share a number.
                int newCopy = (item.Item4 - 1) * 100 + item.Item1;
                var copySlot = ReplaceCopyOnSegment(item.Item3, "LossNettingCarryforwardGrp", newCopy);
                builder.Add(new DataElement(copySlot, item.Item2.Value, item.Item2, item.Item2.Order));
            }

            _lossNodes.Clear();
        }
    }
}
