namespace Sollavo.Etl.AgencyUS
{
    using System;
    using Sollavo.Core;
    using Sollavo.Etl.Processing;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Collections.Generic;

    [Export(typeof(ISlotFactory)),
    ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.FF.DEFAULT", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/IRS8995/QualifiedBusinessIncomeDedGrp", IsMultiple = true)
    ]
    public class IRS8995SlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _qualifiedBusIncNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            var source = data.Item2.Slot;

            var repIdx = source.Segments.ElementAt(2);

            int copy = repIdx.Copy;

            // The element group is the row as the source numbered it within its repeat index copy
            var elementGroup = source.LastSegment.OriginalElementGroup;

            // Workaround for QBID repeat index collection
            if (repIdx.Id == "X8995-W")
            {
                // For X8995-W only, the sort key and numbering block move one up, while the
                // element group stays as it is. Copy 1 with group 2 yields 102 instead of 2.
                copy++;
            }

            _qualifiedBusIncNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(elementGroup, data.Item2, slot, copy));
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Entries are ordered by the adjusted copy, then by element group.
            foreach (var item in _qualifiedBusIncNodes.OrderBy(ss => { return ss.Item4; }).ThenBy(s => { return s.Item1; }))
            {
                // Same 100-per-copy scheme: adjusted copy 3 with group 1 gives 201. Groups of 100
                // or more collide with the next block.
                int newCopy = (item.Item4 - 1) * 100 + item.Item1;
                var copySlot = ReplaceCopyOnSegment(item.Item3, "QualifiedBusinessIncomeDedGrp", newCopy);
                builder.Add(new DataElement(copySlot, item.Item2.Value, item.Item2, item.Item2.Order));
            }

            // Cleared so a later run does not emit these entries again.
            _qualifiedBusIncNodes.Clear();
        }
    }
}
