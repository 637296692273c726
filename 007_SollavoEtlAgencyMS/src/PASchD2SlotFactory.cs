using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyMS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/Form80107/", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.MS", IsMultiple = true)]
    public class PASchD2SlotFactory : CustomSlotFactoryBase
    {
        readonly List<Tuple<int, IDataElement, DataSlot, int>> _form80107Nodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(
            DataSlot destSlot,
            Tuple<Binding, IDataElement> data,
            int sequence,
            ISlotFactory parentFactory = null)
        {
            // parentFactory defaults to null but is dereferenced here, so callers must always pass
            // one.
            DataSlot ds = parentFactory.CreateSlot(destSlot, data, sequence);
            DataSlot destData = data.Item2.Slot;
            DataSlotSegment[] destSegments = destData.Segments.ToArray();
            // Reads the copy from the third segment of the source slot; a slot with fewer than
            // three segments throws.
            DataSlotSegment destDataSegment = destSegments[2];
            var copy = destDataSegment.Copy;
            if (destSlot.Id.Contains("Form80107"))
            {
                _form80107Nodes.Add(new Tuple<int, IDataElement, DataSlot, int>
                    (data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, ds, copy));
                // Null defers this entry; DoPostProcessing adds it later, so nothing is emitted
                // now.
                return null;
            }
            return ds;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Sorting by copy, then by element group, keeps the renumbered sequence ascending in
            // output order.
            foreach (Tuple<int, IDataElement, DataSlot, int> node in _form80107Nodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                int element = node.Item1;
                IDataElement data = node.Item2;
                DataSlot slot = node.Item3;
                int copy = node.Item4;
                // Element group fills one of four slots per copy: copy 1, group 3 gives 3; copy 2,
                // group 1 gives 5. Groups above 4, or zero, would collide with a neighbouring
                // copy's numbers.
                int newCopy = 4 * (copy - 1) + element;
                DataSlot itemDataSlot = ReplaceCopyOnSegment(slot, "Form80107", newCopy);
                itemDataSlot = ReplaceCopyOnSegment(itemDataSlot, "OtherStateIncome", 1);
                builder.Add(new DataElement(itemDataSlot, data.Value, data, data.Order));
            }

            // Clearing stops entries from one run being added again on the next.
            _form80107Nodes.Clear();
        }
    }
}
