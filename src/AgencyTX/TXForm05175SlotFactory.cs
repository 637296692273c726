using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.AgencyTX
{
    /// <summary>
    /// Exported under the factory name for the Form05-175 subgraph for each of three session
    /// targets. It holds back repeating entries in CreateSlot and re-emits them with recomputed
    /// copy ordinals in DoPostProcessing.
    /// </summary>
    [Export(typeof(ISlotFactory))]
    [ExportMetadata(nameof(SlotFactoryMetadata.SessionTargetId), "MEF.TXC", IsMultiple = true)]
    [ExportMetadata(nameof(SlotFactoryMetadata.SessionTargetId), "MEF.TXS", IsMultiple = true)]
    [ExportMetadata(nameof(SlotFactoryMetadata.SessionTargetId), "MEF.TXP", IsMultiple = true)]
    // This factory is used while building the slot path for each element in our mapping subgraph
    [ExportMetadata(nameof(SlotFactoryMetadata.FactoryNameId), "ReturnState/ReturnDataState/Form05-175", IsMultiple = true)]
    public class TXForm05175SlotFactory : CustomSlotFactoryBase
    {
        public TXForm05175SlotFactory()
        {

        }
        /// <summary>
        /// This method is invoked for each element in our orginal data slot path.  We are hooking in here to detect
        /// the location of each repeating element and stash it away for later use.  The common slot factory implementation
        /// will take care of creating a data slot path, so we don't have to worry about that situation here.
        /// </summary>
        /// <param name="destSlot"></param>
        /// <param name="data"></param>
        /// <param name="sequence"></param>
        /// <param name="parentFactory"></param>
        /// <returns></returns>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            //Create the base slot
            var slot = parentFactory.CreateSlot(destSlot, data, sequence); 
            // The third segment of the source slot path supplies the nesting level, so that path
            // must have at least three segments.
            int aggregationLevel = data.Item2.Slot.Segments.ToArray()[2].Copy;

            // This is a substring match, so any slot id containing "Form05-175" is held back, not
            // just an exact id.
            if (destSlot.Id.Contains("Form05-175"))
            {
                // If the element is part of our alternate group we want to stash it for later.  Store some metadata about
                // of the element so that we can calculate the correct slot path in our post processing method.  For this
                // card we want the data element reference, the slot, the copy ordinal and the group ordinal.
                _Form05175Nodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, aggregationLevel));
                // Entries held back here exist only in _Form05175Nodes until DoPostProcessing adds
                // them to the builder.
                return null; //By returning null for the slot, we prevent the factory from creating the mapping node.  We will need
                             //to create it later on in our post processing method.
            }


            //If this isn't our alternate form, use the base slot
            return slot;
        }
        /// <summary>
        /// Using the items we stashed away in the CreateSlot() method, we can determine where the elements should go
        /// in our slot path after the base slot factory has finished doing its work.  We can make additional segment
        /// copies and modify the start ordinal and copy ordinal if required.
        /// </summary>
        /// <param name="builder"></param>
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            //First thing we should notice is that I'm ordering by the aggregation level of each slot and the group.  This ensures that I should be
            //getting the right mathing data elements from above and additionally allows us to somewhat sort of ignore processing for values that don't
            //exist.
            //The next thing I'm doing is setting the copies of any slots in the slot path that need it.

            foreach (var dataElement in _Form05175Nodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))//Width of the alternate form
            {
                // The group is the row within its level.
                int group = dataElement.Item1;
                // Each level gets a block of three copies starting at 3 * (level - 1), and the
                // group offsets within it. For example, group 3 at level 2 gives 3 * 1 + 3 = 6,
                // and group 2 at level 1 gives 0 + 2 = 2.
                int modifiedCopy = 3 * (dataElement.Item4 - 1) + group;
                // Only the copy on the Form05-175 segment of the stashed slot is replaced.
                var newSlot = base.ReplaceCopyOnSegment(dataElement.Item3, "Form05-175", modifiedCopy);
                builder.Add(new DataElement(newSlot, dataElement.Item2.Value, dataElement.Item2, dataElement.Item2.Order));
            }
            // Clearing keeps entries from one run from being emitted again if the same instance is
            // post-processed later.
            _Form05175Nodes.Clear();
        }


        /// <summary>
        /// Ordinal, Data Element, Slot, LevelOrder
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _Form05175Nodes = new List<Tuple<int, IDataElement, DataSlot, int>>();
    }
}
