using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyMS
{
    /// <summary>
    /// Slot factory to handle the custom logic in form 84132S
    /// </summary>
    [Export(typeof (ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.MSS", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/Form84132S/", IsMultiple = true)]
    public class Form84132SSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each entry holds the original element group, the source element, the parent factory's
        /// slot and the record copy from the third source segment.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _form84132SNodes =
            new List<Tuple<int, IDataElement, DataSlot, int>>();

        /// <summary>
        /// Creates a new slot given target, data and sequence data.
        /// </summary>
        /// <param name="destSlot">The target/destination slot id.</param>
        /// <param name="data">The data value.</param>
        /// <param name="sequence">The sequence number for this slot in the mapping.</param>
        /// <param name="parentFactory">The parent factory to use by default.</param>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            DataSlot newSlot = parentFactory.CreateSlot(destSlot, data, sequence);

            // The source path needs at least three segments, or indexing throws.
            int recordId = data.Item2.Slot.Segments.ToArray()[2].Copy;

            if (destSlot.Id.Contains("Form84132S"))
            {
                _form84132SNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, newSlot, recordId));
            }
            else
            {
                return newSlot;
            }
            // Null means the slot is held back until post processing.
            return null;
        }

        /// <summary>
        /// Performs post processing of nodes
        /// </summary>
        /// <param name="builder">The data slot mapping node builder.</param>
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Sorting by record then element group fixes the order in which elements reach the
            // builder.
            foreach (var node in _form84132SNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                // The Form84132S copy is the record number alone, so all element groups of one
                // record share a copy.
                var newSlot = ReplaceCopyOnSegment(node.Item3, "Form84132S", node.Item4);

                    builder.Add(new DataElement(newSlot, node.Item2.Value, node.Item2, node.Item2.Order));
            }

            // Clearing stops held nodes from being emitted again in a later run.
            _form84132SNodes.Clear();
        }
    }
}
