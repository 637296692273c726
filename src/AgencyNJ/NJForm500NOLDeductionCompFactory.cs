/*
 * Renumbers Form500 NOLDeductionComp elements into one flat run of copies. CreateSlot builds every
 * slot through the parent factory, and for destination ids containing "NOLDeductionComp" it stores
 * the element, its slot, original element group and third-segment copy, and returns null instead
 * of the slot. DoPostProcessing, which must run after all CreateSlot calls, sorts the stored
 * elements by copy, then by group. It gives each one a new NOLDeductionComp copy built from both
 * numbers, adds it to the builder and clears the list.
 */
using System.ComponentModel.Composition;
using Sollavo.Etl.Processing;
using System.Linq;
using System.Collections.Generic;

namespace Sollavo.Etl.AgencyNJ
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata(nameof(SessionTargetId), "MEF.NSC", IsMultiple = true)]
    [ExportMetadata(nameof(SessionTargetId), "MEF.NSS", IsMultiple = true)]
    [ExportMetadata(nameof(SessionTargetId), "MEF.NJC", IsMultiple = true)]
    [ExportMetadata(nameof(SessionTargetId), "MEF.NJS", IsMultiple = true)]
    [ExportMetadata(nameof(FactoryNameId), "ReturnState/ReturnDataState/Form500/NOLDeductionComp", IsMultiple = true)]
    public class NJForm500NOLDeductionCompFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Item1 is the original element group, Item2 the element, Item3 the parent-built slot and
        /// Item4 the source instance copy.
        /// </summary>
        private readonly List<System.Tuple<int, IDataElement, DataSlot, int>> NOLDeductionNodes = new List<System.Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, System.Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            if (parentFactory == null) throw new System.ArgumentNullException(nameof(parentFactory),
                                            $"The {nameof(NJForm500NOLDeductionCompFactory)} requires a parent slot factory to use by default");

            var returnSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            // Read before the name check, so every element needs at least three slot segments.
            var instanceIndex = data.Item2.Slot.Segments.ToArray()[2].Copy;
            
            if (!destSlot.Id.Contains("NOLDeductionComp"))
                return returnSlot;

            NOLDeductionNodes.Add(new System.Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup,
                data.Item2, returnSlot, instanceIndex));

            // Null tells the caller that this element is held until post-processing.
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Sorting by instance, then group, makes the builder receive copies in rising order.
            foreach (var node in NOLDeductionNodes.OrderBy(t => t.Item4)
                                        .ThenBy(t => t.Item1))
            {
                // Each source instance covers eight copies: instance 1, group 5 gives 8*0+5 = 5,
                // and instance 2, group 3 gives 8*1+3 = 11.
                var copy = 8 * (node.Item4 - 1) + node.Item1;
                var ds = ReplaceCopyOnSegment(node.Item3, "NOLDeductionComp", copy);
                builder.Add(new DataElement(ds, node.Item2.Value, node.Item2, node.Item2.Order));
            }

            // Emptying the list stops elements from one pass being added again in the next.
            NOLDeductionNodes.Clear();
        }
    }
}
