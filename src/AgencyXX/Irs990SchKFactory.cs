using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyXX
{
    /// <summary>
    /// Flattens Schedule K Part IV groups from every source copy into one numbered sequence.
    /// </summary>
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.XX", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS990ScheduleK", IsMultiple = true)]
    public class Irs990SchKFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Tuple fields, in order: the original element group, the source element, the slot built
        /// by the parent factory, and the copy number of the third source segment.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _schKPartIVNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();
        
        /// <summary>
        /// Used to differentiate which data nodes should be aggregated
        /// </summary>
        /// <param name="destSlot">DataSlot created by established schema</param>
        /// <param name="data">Binding and data element</param>
        /// <param name="sequence">Sequence</param>
        /// <param name="parentFactory">ParentFactory that applies the Custom Factory</param>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            // parentFactory is used without a null check, so a call without a parent throws a
            // NullReferenceException.
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            var originalSegmentCopy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            if (destSlot.Id.Contains("Form990ScheduleKPartIV"))
            {
                // Every Part IV element is held, including those from copy 1, so none of them pass
                // through unchanged.
                _schKPartIVNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, originalSegmentCopy));
                return null;//We don't have to return the original nodes if we are going to use the aggregate off of DataSlots from the model
            }
            return slot;//return the original slot if the destSlot is not from this schedule types
        }

        /// <summary>
        /// Sorting by source copy and then by element group gives the output copies in the same
        /// order as the source rows.
        /// </summary>
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            //Aggregate the copy values on to each leaf node
            foreach (var t in _schKPartIVNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                // Each source copy is given a block of four slots. For example, copy 1 with group
                // 3 maps to 3, and copy 2 with group 1 maps to 4 × 1 + 1 = 5. Two entries collide
                // if a group falls outside 1 to 4.
                var aggregateScheduleKCopy = 4 * (t.Item4 - 1) + t.Item1;
                var aggregateShcKPartIvCopySlot = ReplaceCopyOnSegment(t.Item3, "Form990ScheduleKPartIV",
                    aggregateScheduleKCopy);
                builder.Add(new DataElement(aggregateShcKPartIvCopySlot, t.Item2.Value.ToString(), t.Item2,
                    t.Item2.Order));
            }

            // Clearing after writing stops elements from one post-processing pass from being
            // written again on the next.
            _schKPartIVNodes.Clear();
        }
    }
}
