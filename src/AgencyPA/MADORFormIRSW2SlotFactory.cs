using System;
using System.Linq;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Model;

namespace Sollavo.Etl.AgencyPA
{
    /// <summary>
    /// Factory for the Employee Wage Statement to mid file. Nodes are added back ordered by copy, then by element group
    /// </summary>
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.MA", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.MA.NONRES", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/MADORFormIRSW2/", IsMultiple = true)]
    public class MADORFormIRSW2SlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Held-back entries as (element group, source element, slot, copy); filled by CreateSlot
        /// and emptied only by DoPostProcessing.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _heldBackEntries = new List<Tuple<int, IDataElement, DataSlot, int>>();
        /// <summary>
        /// Create data slots and hold back employee name, employer name and employer id mappings for post processing
        /// </summary>
        /// <param name="destSlot"></param>
        /// <param name="data"></param>
        /// <param name="sequence"></param>
        /// <param name="parentFactory"></param>
        /// <returns></returns>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence);
            // Copy comes from the third segment of the source slot path, so that path must have at
            // least three segments or this throws.
            var copy = data.Item2.Slot.Segments.ToArray()[2].Copy;
            if (destSlot.Id.Contains("EmployeeName") ||
                destSlot.Id.Contains("EmployerNameControl") ||
                destSlot.Id.Contains("EmployersStateIdNumber"))
            {
                // Returning null keeps these entries out of the normal output; they are added
                // later by DoPostProcessing.
                _heldBackEntries.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, copy));
                return null;
            }
            return slot;
        }
        /// <summary>
        /// Post processing to add the held back nodes with their copy set on the MADORFormIRSW2 segment
        /// </summary>
        /// <param name="builder"></param>
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Orders by copy first, then by original element group, so all entries of one copy are
            // added before the next copy.
            foreach(var heldBackEntry in _heldBackEntries.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var newSlot = ReplaceCopyOnSegment(heldBackEntry.Item3, "MADORFormIRSW2", heldBackEntry.Item4);
                builder.Add(new DataElement(newSlot, heldBackEntry.Item2.Value, heldBackEntry.Item2, heldBackEntry.Item2.Order));
            }
            // Clearing stops entries from being added twice if post processing runs again on this
            // factory instance.
            _heldBackEntries.Clear();
        }
    }
}
