using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyCO
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.CO", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/WithholdingForms", IsMultiple = true)]
    public class COWithholdingFormSlotFactory : CustomSlotFactoryBase
    {
        private const string WithholdingFormsSegmentId = "WithholdingForms";
        private const string Irs1099RSegmentId = "IRS1099R";
        private const string State1099GSegmentId = "State1099G";
        private const string State1099MiscSegmentId = "State1099Misc";

        /// <summary>
        /// Every node is deferred here; this factory always returns null and its slots are built in
        /// DoPostProcessing.
        /// </summary>
        public override DataSlot CreateSlot(DataSlot destSlot, System.Tuple<Binding, IDataElement> tuple, int sequence,
            ISlotFactory parentFactory = null)
        {
            var binding = tuple.Item1;
            var dataElement = tuple.Item2;

            //  Capture the node's  container (parent).
            var container = tuple.Item2.Slot;

            //  Use the container's slot without the copy  as the key. This allows us to group the nodes within
            //  the same container (parent).
            var nodesByContainer = slots.GetOrAdd(container.Parent, () => new List<System.Tuple<Binding, IDataElement, int, DataSlot>>());

            //  Define a temporary destSlot with a cardinality of 1. We will need this to create a proper ST Node
            var destinationTempSlot = _oneCardinalitySlotFactory.CreateSlot(destSlot, tuple, sequence);

            //  Tuple contains the  Binding and data. The ST DestinationTempSlot is replacing the
            //  original slot information. The sequence keeps the original order of the nodes.
            var bindingDataTuple = new System.Tuple<Binding, IDataElement, int, DataSlot>(binding, dataElement, sequence, destinationTempSlot);
            // Nodes that share a parent slot end up in one group, and each group becomes one
            // WithholdingForms copy.
            nodesByContainer.Add(bindingDataTuple);

            //  return nothing because the post processor will add the data to the builder
            return null;

        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            //  If there aren't any subgroups, exit early.
            if (!slots.Any()) return;

            // The numbering starts at the first group's own copy and goes up by one per group, so
            // with a first copy of 4 and three groups, they get 4, 5 and 6.
            int baseCopy = slots.First().Key.LastSegment.Copy;

            foreach (var slotGroup in slots)
            {
                //  Order the tuples by their sequence (pull-order) for target data ordering.
                var ordered = slotGroup.Value.OrderBy(t => t.Item3).ToList();

                // The segment rule is chosen from the first node of the group, so every node in a
                // group is assumed to sit under the same form segment; this requires at least four
                // segments in the slot.
                foreach (var bindingData in ordered)
                {
                    var destinationTempSlot = bindingData.Item4;
                    var sequence = bindingData.Item3;
                    var dataElement = bindingData.Item2;

                    destinationTempSlot = ReplaceCopyOnSegment(destinationTempSlot, WithholdingFormsSegmentId, baseCopy);

                    //In the case of State1099G and State1099Misc, there are two AssociatedItem nodes and they could not have
                    //different copies. They should both have 1 because their values come from different parents
                    if (ordered.First().Item4[3].Id.Equals(State1099GSegmentId)
                        || ordered.First().Item4[3].Id.Equals(State1099MiscSegmentId))
                    {
                        destinationTempSlot = ReplaceCopyOnSegment(destinationTempSlot, ordered.First().Item4[3].Id, 1);
                    }

                    //  For IRS1099R the form segment takes the copy of its container.
                    if (ordered.First().Item4[3].Id.Equals(Irs1099RSegmentId))
                    {
                        // IRS1099R keeps its source container's copy, not the renumbered baseCopy.
                        destinationTempSlot = ReplaceCopyOnSegment(destinationTempSlot, ordered.First().Item4[3].Id, slotGroup.Key.LastSegment.Copy);
                    }

                    //  Add the original node's data to the builder under the destination slot.
                    builder.Add(new DataElement(destinationTempSlot,
                        dataElement.Value,
                        dataElement,
                        sequence));
                }

                // Increased after each group, so groups take copies in dictionary order.
                ++baseCopy;
            }

            //  Clear all the slots and prepare for another run of the adapter.
            slots.Clear();
        }

        /// <summary>
        /// Builds the cardinality-one template slot for each node.
        /// </summary>
        private readonly CustomSlotFactoryBase _oneCardinalitySlotFactory = new OneCardinalitySlotFactory();

        /// <summary>
        /// Per-pass state keyed by parent slot; cleared after post-processing.
        /// </summary>
        private readonly Dictionary<DataSlot, List<System.Tuple<Binding, IDataElement, int, DataSlot>>> slots =
            new Dictionary<DataSlot, List<System.Tuple<Binding, IDataElement, int, DataSlot>>>();
    }
}
