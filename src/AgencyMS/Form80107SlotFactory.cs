using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;
using static System.String;

namespace Sollavo.Etl.AgencyMS
{
    /// <summary>
    /// Form 80107 slot factory implementation
    /// </summary>
    [Export(typeof (ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.MS", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.MS.NONRES", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/Form80107/", IsMultiple = true)]
    public class Form80107SlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each entry holds the original element group, the source element, the slot built by the
        /// parent factory and the record copy taken from the third source segment.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _form80107Nodes =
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

            if (destSlot.Id.Contains("Form80107"))
            {
                _form80107Nodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, newSlot, recordId));
            }
            else
            {
                return newSlot;
            }
            // Null tells the caller the slot is held back and emitted later in post processing.
            return null;
        }

        /// <summary>
        /// Performs post processing of nodes
        /// </summary>
        /// <param name="builder">The data slot mapping node builder.</param>
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Sorting by record then element group adds elements in the same order as their
            // renumbered copies.
            foreach (Tuple<int, IDataElement, DataSlot, int> node in _form80107Nodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                // Four element groups per record: record 2, group 3 gives 4 * (2 - 1) + 3 = 7, so
                // record copies never overlap if groups stay within 1 to 4.
                var copy = 4 * (node.Item4 - 1) + node.Item1;
                var newSlot = ReplaceCopyOnSegment(node.Item3, "Form80107", copy);

                // Every held Form80107 slot is placed under the first OtherStateIncome copy,
                // whatever copy it came from.
                newSlot = ReplaceCopyOnSegment(newSlot, "OtherStateIncome", 1);

                builder.Add(new DataElement(newSlot, node.Item2.Value, node.Item2, node.Item2.Order));
            }

            // Clearing keeps held nodes from one run being emitted again in the next.
            _form80107Nodes.Clear();
        }
    }
}
