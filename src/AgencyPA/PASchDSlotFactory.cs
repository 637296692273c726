/*
 * Collects SchD acquire and sold date elements for MEF.PA and writes them out only in
 * DoPostProcessing, since CreateSlot always returns null. A date holding one of two literal
 * strings is rewritten to a plain word, and its slot is swapped for a sibling element whose name
 * carries the Desc suffix. Each queued entry keeps its slot, value, source element, sequence and
 * third-segment copy. DoPostProcessing sorts by sequence, then source order, sets the Property
 * copy from the sequence and the SchD copy from the saved copy, adds the elements and clears the
 * list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyPA
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.PA", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchD/Property/AcquireDate", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchD/Property/SoldDate", IsMultiple = true)]
    public class PASchDSlotFactory : CustomSlotFactoryBase
    {
        private const string InheritIn = "IN/HE/RIT";
        private const string InheritOut = "INHERIT";
        private const string VariousIn = "VA/RI/OUS";
        private const string VariousOut = "VARIOUS";
        private const string DateElementSuffix = "Desc";
        private const string DateAcquiredElementName = "AcquireDate";
        private const string DateSoldElementName = "SoldDate";

        private const string SchDPropertyElementName = "Property";
        private const string SchDFormName = "SchD";
        private readonly List<Tuple<DataSlot, Object, IDataElement, int, int>> propertyNodes =
            new List<Tuple<DataSlot, Object, IDataElement, int, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
            {
                throw new ArgumentNullException(nameof(parentFactory));
            }

            DataSlot newSlot;

            newSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            // This is the third source segment's copy, kept so it can become the SchD segment's
            // copy later.
            var copy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            var de = data.Item2;

            //If the elements value is 'VA/RI/OUS' or 'IN/HE/RIT' replace with 'VARIOUS' or 'INHERIT' and create 
            //a new element for the date carrying the replaced value

            var replacementDataElementValue = data.Item2.Value;
            var replacementDataElement = data.Item2;

            // The check uses the destination slot's last segment, so only AcquireDate or SoldDate
            // destinations whose value is exactly one of the two literal strings are rewritten;
            // real dates pass through unchanged.
            if (IsLiteralDateElement(new DataElement(destSlot, replacementDataElementValue, replacementDataElement, data.Item2.Order)))
            {
                replacementDataElementValue = ReplaceLiteralDate(replacementDataElementValue.ToString());
                // Builds the "...Desc" element that carries the plain word in place of the date,
                // which is not written.
                replacementDataElement = ProcessForReplacement(new DataElement(destSlot, replacementDataElementValue, data.Item2, sequence));
                // The slot is rebuilt for the Desc element, so it replaces the date's own
                // destination slot in the queue.
                newSlot = parentFactory.CreateSlot(new DataSlot(replacementDataElement.Slot.Segments), Tuple.Create(data.Item1, replacementDataElement), sequence);
            }

            // Every element is queued, literal or not, because output comes only from
            // DoPostProcessing.
            propertyNodes.Add(Tuple.Create(newSlot, replacementDataElementValue, de, sequence, copy));

            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var node in propertyNodes
                .OrderBy(t => t.Item4)
                .ThenBy(t => t.Item3.Order))
            {
                var destSlot = node.Item1;
                var value = node.Item2;
                var de = node.Item3;
                // The sequence serves both as the Property copy and as the new element's order.
                var newPropertyCopy = node.Item4;

                destSlot = ReplaceCopyOnSegment(destSlot, SchDPropertyElementName, newPropertyCopy);
                // The SchD copy is restored from the third source segment saved in CreateSlot.
                destSlot = ReplaceCopyOnSegment(destSlot, SchDFormName, node.Item5);

                builder.Add(new DataElement(destSlot, value, de, newPropertyCopy));
            }

            propertyNodes.Clear();
        }

        private static string ReplaceLiteralDate(string literalDate)
        {
            if (literalDate.Equals(InheritIn)) return InheritOut;

            // Any other string comes back unchanged, but it is only called after
            // IsLiteralDateElement has matched one of the two literals.
            return !literalDate.Equals(VariousIn) ? literalDate : VariousOut;
        }

        private static bool IsLiteralDateElement(IDataElement element)
        {
            var segment = element.Slot.LastSegment;

            return (segment.Id.Equals(DateAcquiredElementName) || segment.Id.Equals(DateSoldElementName)) &&
                (element.Value.Equals(VariousIn) || element.Value.Equals(InheritIn));
        }

        /// <summary>
        /// Builds the Desc element, which has its own slot and keeps the value it is given.
        /// </summary>
        private static IDataElement ProcessForReplacement(IDataElement element)
        {
            //create the slot
            //modify and clone the parent slot. ie. construct a slot from the modified parent slot for addition to the first element

            var replacementSegments = new List<DataSlotSegment>(
                element.Slot.Parent.Segments   //Parent slot
                    .Where(segment => segment.Copy == 0)
                    .Select(segment => new DataSlotSegment(segment.Id, 1, element.Slot.LastSegment.HasMetadata ? element.Slot.LastSegment.Metadata : null)));     //Segment with copy value of 1

            // The segments rebuilt above keep only parent segments whose copy is 0, each now with
            // copy 1 and the last segment's metadata; the Desc segment built here is appended
            // after them, so three copy-0 parent segments give four segments in all.
            var newSegmentData = GetNewSegmentData(element, element.Slot.LastSegment);

            replacementSegments.Add(newSegmentData.Item1);

            return new DataElement(new DataSlot(replacementSegments), newSegmentData.Item2, element, element.Order);
        }

        private static Tuple<DataSlotSegment, string> GetNewSegmentData(IDataElement element, DataSlotSegment lastSegment)
        {
            // The id gains the Desc suffix, so SoldDate becomes SoldDateDesc, and the segment
            // keeps the original copy and metadata; the value is the already replaced word as
            // text.
            return Tuple.Create(new DataSlotSegment(lastSegment.Id + DateElementSuffix, //Data element id plus 'Desc'
                lastSegment.Copy, lastSegment.HasMetadata ? lastSegment.Metadata : null), element.Value.ToString());
        }
    }
}
