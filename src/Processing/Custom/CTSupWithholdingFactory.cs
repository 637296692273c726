/*
 * Renumbers supplemental withholding rows for the FormCT1040NRPY targets MEF.CT.NONRES and
 * MEF.CT.PART so that rows from several source copies form one continuous list. CreateSlot lets
 * the parent factory build the slot. It holds back each element whose destination slot id contains
 * SupplementalWithholdings, together with its group and copy number, and returns null for it.
 * DoPostProcessing later rewrites the SupplementalWithholding copy index of each held slot and
 * adds the element to the builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl;


namespace Sollavo.Etl.Processing.Custom
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.CT.NONRES", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.CT.PART", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", @"ReturnState/ReturnDataState/FormCT1040NRPY/TaxWithheld/SupplementalWithholdings", IsMultiple = true)]
    public class CTSupWithholdingFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _supWithHoldingNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();
               
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            DataSlot slot;
            slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            var copySegment = data.Item2.Slot.Segments.ToArray()[2];
            if (destSlot.Id.Contains("SupplementalWithholdings"))
            {
                _supWithHoldingNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, copySegment.Copy));
                return null;
            }
            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Sorting by copy and then by group adds the elements in row order, copy 1 first.
            foreach (var node in _supWithHoldingNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                int copy = node.Item4;
                // The row is the group itself. Example: group 3 in copy 2 gives index 3.
                int index = node.Item1;
                // Copy 1 starts at 1, copy 2 at 8, and so on; with index 3 in copy 2 the row is 7
                // + 3 = 10.
                int copyIndex = 7 * (copy - 1) + index;
                var baseSlot = ReplaceCopyOnSegment(node.Item3, "SupplementalWithholding", copyIndex);
                builder.Add(new DataElement(baseSlot, node.Item2.Value.ToString(), node.Item2, node.Item2.Order));
            }
            // The list is emptied after writing so the held elements are not added again on a
            // later run.
            _supWithHoldingNodes.Clear();
        }
    }
}
