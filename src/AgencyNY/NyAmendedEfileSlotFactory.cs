using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyNY
{
    /// <summary>
    /// Collects the IT201X and IT203X form copies for amended sessions so that only one copy of the
    /// amended form reaches the output.
    /// </summary>
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.NY.AMEND", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.NY.NRAMEND", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/processBO/composition/forms/IT201X", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/processBO/composition/forms/IT203X", IsMultiple = true)]
    public class NYAmendedEfileSlotFactory : CustomSlotFactoryBase
    {
        // ReSharper disable once InconsistentNaming
        private const string NY_RESIDENT_AMENDED_FORM_ID = "IT201X";
        // ReSharper disable once InconsistentNaming
        private const string NY_NONRESIDENT_AMENDED_FORM_ID = "IT203X";
        /// <summary>
        /// Position of the segment in the source slot whose Copy number tells one form copy from
        /// another.
        /// </summary>
        private const int FormCopyIdentifierIndex = 2;
        /// <summary>
        /// Holds the copy number, target slot and source element of each held form until
        /// post-processing. It is cleared after every post-processing pass.
        /// </summary>
        private readonly List<Tuple<int, DataSlot, IDataElement>> _forms = new List<Tuple<int, DataSlot, IDataElement>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            // A parent factory is required because every slot, including the held ones, is first
            // built by it.
            if (parentFactory == null)
            {
                throw new ArgumentNullException("parentFactory",
                    "The NYAmendedEfileSlotFactory requires a parent slot factory to use by default");
            }

            var slot = parentFactory.CreateSlot(destSlot, data, sequence);

            var segments = data.Item2.Slot.Segments.ToList();
            if (destSlot.Id.Contains(NY_RESIDENT_AMENDED_FORM_ID) || destSlot.Id.Contains(NY_NONRESIDENT_AMENDED_FORM_ID))
            {
                // Requires the source slot to have at least three segments; with fewer, ElementAt
                // throws.
                var copyNumber = segments.ElementAt(FormCopyIdentifierIndex).Copy;
                _forms.Add(new Tuple<int, DataSlot, IDataElement>(copyNumber, slot, data.Item2));

                // When returning null, we're telling the Mapper to ignore slot processing
                // and leave the child nodes contained within for post-processing.
                // It's going to hold off on finishing the processing job of these mapping
                // nodes until post-processing.
                // The post-processing will flatten the structure of releated form types,
                // they should be at the same level to be recognized by the rest of the
                // mapping process.  Imagine a flat list of schemas, that the returns need
                // to be ordered to fit within, needing all repeating forms together.
                return null;
            }

            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Complete the processing of the stored nodes: only the nodes of the
            // form copy with the highest copy number are added, in element order.
            var sortedForms = _forms.OrderByDescending(f => f.Item1);
            // Keeps only the copy with the highest copy number. For example, with held copies 1, 2
            // and 2, only the elements of copy 2 are added, sorted by element Order. Nothing is
            // added when the list is empty.
            foreach (var form in sortedForms.Where(f => f.Item1 == sortedForms.FirstOrDefault().Item1).OrderBy(o => o.Item3.Order))
            {
                var slot = form.Item2;
                var value = form.Item3.Value;
                var element = form.Item3;
                var elementOrder = form.Item3.Order;

                builder.Add(new DataElement(slot, value, element, elementOrder));
            }

            // Clearing the list stops held forms from one pass leaking into the next.
            _forms.Clear();
        }
    }
}
