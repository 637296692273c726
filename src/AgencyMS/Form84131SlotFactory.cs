using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyMS
{
    /// <summary>
    /// Slot factory class to handle form 84131 data state copy on records.
    /// </summary>
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.MSP", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.MSS", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/Form84131/", IsMultiple = true)]
    public class Form84131SlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<DataSlot, Binding, IDataElement>> form84131Nodes = new List<Tuple<DataSlot, Binding, IDataElement>>();

        private const string Ms131Pg2SlotId = "MS131-2";

        private const string OwnerPartnerInfoSegmentId = "OwnerPartnerInformation";

        /// <summary>
        /// Creates a new slot given target, data and sequence data.
        /// </summary>
        /// <param name="destSlot">The target/destination slot id.</param>
        /// <param name="data">The data value.</param>
        /// <param name="sequence">The sequence number for this slot in the mapping.</param>
        /// <param name="parentFactory">The parent factory to use by default.</param>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            // Unlike the other factories, this one fails early with a clear error when no parent
            // factory is given.
            if (parentFactory == null)
            {
                throw new ArgumentNullException(nameof(parentFactory), "The Form84131SlotFactory requires a parent slot factory to use by default");
            }

            DataSlot newSlot = parentFactory.CreateSlot(destSlot, data, sequence);

            // Only elements whose parent's last segment id contains MS131-2 are held back; all
            // others keep the parent factory's slot.
            if (data.Item2.Slot.Parent.LastSegment.Id.Contains(Ms131Pg2SlotId))
            {
                form84131Nodes.Add(new Tuple<DataSlot, Binding, IDataElement>(
                                                            newSlot,
                                                            data.Item1,
                                                            data.Item2));
            }
            else
            {
                return newSlot;
            }

            // Null marks the slot as deferred; it is added to the builder only in
            // DoPostProcessing.
            return null;
        }

        /// <summary>
        /// Does the post processing building the data slot mapping node.
        /// </summary>
        /// <param name="builder">The data slot mapping node builder.</param>
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Nodes are emitted in the order CreateSlot received them, with no sorting.
            foreach (Tuple<DataSlot, Binding, IDataElement> node in form84131Nodes)
            {
                // The OwnerPartnerInformation copy becomes the element group of the source
                // element, so each group lands in its own owner or partner copy.
                var newSlot = ReplaceCopyOnSegment(node.Item1, OwnerPartnerInfoSegmentId, node.Item3.Slot.LastSegment.ElementGroup);

                builder.Add(new DataElement(newSlot, node.Item3.Value, node.Item3, node.Item3.Order));
            }

            // Held nodes are cleared after emission so a later run starts empty.
            form84131Nodes.Clear();
        }
    }
}
