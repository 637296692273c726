/*
 * Places Florida estimate StatePayment data into a fixed copy slot chosen by the source form it
 * came from, for the Est1 to Est4 sessions of MEF.FLC and MEF.FLS. CreateSlot asks the parent
 * factory for the slot, and for StatePayment destinations it stores the result in a shared list
 * and returns null. DoPostProcessing, run after all CreateSlot calls, gives each stored slot its
 * StatePayment copy number, adds the elements to the builder and clears the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes;
using System.ComponentModel.Composition;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyFL
{
    [Export(typeof (ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.FLC.Est1", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.FLC.Est2", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.FLC.Est3", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.FLC.Est4",IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.FLS.Est1", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.FLS.Est2", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.FLS.Est3", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.FLS.Est4",IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnDataState/FinancialTransaction/StatePayment", IsMultiple = true)]
    public class FLEstimateSlotFactory : CustomSlotFactoryBase
    {

        /// <summary>
        /// Each tuple holds the source last segment's OriginalElementGroup, the source element, the
        /// slot from the parent factory, and the copy number of the source's third segment.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _statePaymentNodes =
            new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            // parentFactory is used without a null check, so callers must always pass one.
            DataSlot result = parentFactory.CreateSlot(destSlot, data, sequence);
            // The source must have at least three segments, or the array index throws.
            int copy = data.Item2.Slot.Segments.ToArray()[2].Copy;            

            if (destSlot.Id.Contains("StatePayment"))
            {
                _statePaymentNodes.Add(new Tuple<int, IDataElement, DataSlot, int>
                    (
                        data.Item2.Slot.LastSegment.OriginalElementGroup,
                        data.Item2,
                        result, 
                        copy
                    ));
                // Returning null defers adding this element until DoPostProcessing.
                return null;
            }
            else
            {
                return result;
            }
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            int copyIndex=0;
            // Sorting by source copy, then element group, fixes the order in which elements reach
            // the builder.
            foreach (Tuple<int, IDataElement, DataSlot, int> node in _statePaymentNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                //determine target copy by source estimate form, default 4
                if (node.Item2.Slot.Id.Contains("FL20ES-2"))
                {
                    // Example: a source slot id containing FL20ES-2 places the value in
                    // StatePayment copy 1; FL20ES-3 gives copy 2 and FL20ES-4 gives copy 3.
                    copyIndex = 1;
                }
                else if (node.Item2.Slot.Id.Contains("FL20ES-3"))
                {
                    copyIndex = 2;
                }
                else if (node.Item2.Slot.Id.Contains("FL20ES-4"))
                {
                    copyIndex = 3;
                }
                else
                {
                    copyIndex = 4;
                }

                DataSlot adjustedSlot = ReplaceCopyOnSegment(node.Item3, "StatePayment", copyIndex);
                // Unlike the attachment-link factory, the value is passed as its string form.
                builder.Add(new DataElement(adjustedSlot, node.Item2.Value.ToString(), node.Item2, node.Item2.Order));
            }
            // Clearing stops a later post-processing pass from adding the same payments twice.
            _statePaymentNodes.Clear();
        }
    }
}
