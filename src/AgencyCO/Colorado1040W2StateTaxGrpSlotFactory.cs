using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyCO
{
    /// <summary>
    /// Same grouping scheme as the W-2G factory, applied to the IRSW2 segment under
    /// WithholdingForms.
    /// </summary>
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.CO", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/WithholdingForms/IRSW2", IsMultiple = true)]
    public class Colorado1040W2StateTaxGrpSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// The container segment whose copy is overwritten for every collected node.
        /// </summary>
        private const string WithholdingFormsSegmentId = "WithholdingForms";
        /// <summary>
        /// The inner W-2 segment; it is given the container's copy so both segments carry one
        /// number.
        /// </summary>
        private const string IrsW2SegmentId = "IRSW2";

        /// <summary>
        /// Returns a slot at once for ungrouped nodes; grouped nodes are deferred and null is
        /// returned for them.
        /// </summary>
        public override DataSlot CreateSlot(DataSlot destSlot, System.Tuple<Binding, IDataElement> tuple, int sequence,
            ISlotFactory parentFactory = null)
        {
            var binding = tuple.Item1;
            var dataElement = tuple.Item2;

            //  return a one cardinality slot if the node is not inside a group.
            if (binding.Source.GetCardinalityJuctionSegments().Count() == 0)
            {
                return _oneCardinalitySlotFactory.CreateSlot(destSlot, tuple, sequence);
            }

            //  Capture the node's hosting (parent) XML segment. This is considered its container.
            var container = tuple.Item2.Slot.Parent;

            //  Define a temporary destSlot with a cardinality of 1. We will need this to create a proper ST Node
            //  Since lots of grouped nodes will share a parent, we need to differentiate the slots from one another
            var replacementSlot = _oneCardinalitySlotFactory.CreateSlot(destSlot, tuple, sequence);

            //  Use the container's slot as the key. This allows us to group the nodes within the same container (parent).
            var nodesByContainer = slots.GetOrAdd(container, () => new List<System.Tuple<Binding, IDataElement, int, DataSlot>>());

            //  Tuple containing the Binding and data belonging to the original node. The new ST Node slot (destSlot) is replacing the
            //  original node data. The sequence keeps the original order of the nodes.
            var bindingDataTuple = new System.Tuple<Binding, IDataElement, int, DataSlot>(binding, dataElement, sequence, replacementSlot);

            // add the node to the container group
            nodesByContainer.Add(bindingDataTuple);

            //  return nothing because the post processor will add the data from the original nodes (nodesByContainer) to the builder
            return null;
        }

        /// <summary>
        /// Every node under a container takes that container's last-segment copy, for example copy
        /// 2 gives WithholdingForms[2]/IRSW2[2].
        /// </summary>
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            //  If there aren't any groups, exit early.
            if (slots.Count == 0)
                return;

            //  For each container, add the collected nodes to the builder
            foreach (var container in slots)
            {
                //  Sort the nodes by their sequence to ensure that they are added to the target
                //  in the same sequence that the source nodes were processed.
                var nodesByContainer = container.Value.OrderBy(t => t.Item3).ToList();

                //  If there are no nodes, skip to the next container
                if (!nodesByContainer.Any())
                    continue;

                //  Use the container's last copy as the baseline for all the ST nodes in this container.
                var baseCopy = container.Key.LastSegment.Copy;

                // Nodes are emitted in ascending sequence order within each container.
                foreach (var bindingData in nodesByContainer)
                {
                    //  Replace the destination slot's copy values on the relevant segments.
                    //  This ensures that the data is mapped with the correct sequence.
                    //  Some hard coding here unfortunately. The WithholdingForms is the container with mult copy.
                    //  The IRSW2 is the XML Segment(Tag)Id where the cardinality is > 1
                    var destinationSlot = bindingData.Item4;
                    destinationSlot = ReplaceCopyOnSegment(destinationSlot, WithholdingFormsSegmentId, baseCopy);
                    destinationSlot = ReplaceCopyOnSegment(destinationSlot, IrsW2SegmentId, baseCopy);

                    //  Add the original node's data to the builder under the destination slot.
                    builder.Add(new DataElement(destinationSlot,
                                bindingData.Item2.Value,
                                bindingData.Item2,
                                bindingData.Item3));
                }
            }

            //  Clear all the slots and prepare for another run of the adapter.
            slots.Clear();
        }

        /// <summary>
        /// Produces the cardinality-one template slot whose copies are replaced later.
        /// </summary>
        private readonly CustomSlotFactoryBase _oneCardinalitySlotFactory = new OneCardinalitySlotFactory();

        /// <summary>
        /// Per-pass state; cleared at the end of DoPostProcessing so the next run starts empty.
        /// </summary>
        private readonly Dictionary<DataSlot, List<System.Tuple<Binding, IDataElement, int, DataSlot>>> slots =
            new Dictionary<DataSlot, List<System.Tuple<Binding, IDataElement, int, DataSlot>>>();
    }
}
