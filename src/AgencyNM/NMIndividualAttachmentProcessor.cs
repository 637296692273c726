/*
 * Maps system attachments for the MEF.NM return by delegating to StateAttachmentMappingProcessor.
 * Process copies every element whose slot id starts with "ETL/System/Attachment" out of the
 * original data set. It groups them by the copy number of their parent slot into
 * Type/Description/Location triples, then flattens the triples back into a new set. The nested
 * processor runs over a context built on that set, against the data passed in. Process returns the
 * same data instance it received.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing;

namespace Sollavo.Etl.AgencyNM
{
    /// <summary>
    /// Attachment processor that maps the existing system attachments
    /// </summary>
    [Export(typeof(IAttachmentMappingProcessor))]
    [ExportMetadata("FactoryNameId", "MEF.NM", IsMultiple = true)]
    public class NMIndividualAttachmentProcessor : AttachmentMappingProcessorBase
    {
        /// <summary>
        /// Adds the bindings to pool.
        /// </summary>
        public override void AddBindingsToPool()
        {
        }

        public override string Name
        {
            get { return "NMIndividualAttachmentProcessor"; }
        }

        /// <summary>
        /// Override the main processor method to map the existing attachments
        /// </summary>
        public override IDataElementSet Process(IDataElementProcessorContext context, IDataElementSet data)
        {
            IDataElementSet systemAttachmentSet = new DictionaryDataElementSet();

            // A prefix match on the slot id, so every field under each attachment instance is
            // included.
            foreach (var item in context.OriginalDataSet.Elements
                .Where(e => e.Slot.Id.StartsWith("ETL/System/Attachment")))
            {
                systemAttachmentSet.Add(item);
            }

            var existingAttachments = AttachmentsToList(systemAttachmentSet);

            // When no attachments exist, the nested processor never runs and data is returned as
            // received.
            if (existingAttachments.Count > 0)
            {
                IDataElementSet existingAttachmentsSet = AttachmentsToDataElementSet(existingAttachments);

                // Keeps the target name, session and serialization options. The original data set
                // is replaced by the rebuilt attachment set, so the nested processor only sees
                // attachment fields.
                var attachmentContext = new DataElementProcessorContext(context.TargetName, context.Session,
                    existingAttachmentsSet, context.SerializationOptions);

                var attachmentUrlProcessor = new StateAttachmentMappingProcessor();
                // Bindings are pooled before Process, the order the nested processor's mapping
                // relies on.
                attachmentUrlProcessor.AddBindingsToPool();

                // The return value is discarded; the caller only gets back the data reference
                // passed in.
                attachmentUrlProcessor.Process(attachmentContext, data);
            }

            return data;
        }

        /// <summary>
        /// Each item adds its elements in Type, Description, Location order.
        /// </summary>
        private static IDataElementSet AttachmentsToDataElementSet(IEnumerable<AttachmentDataItem> attachments)
        {
            var dictionarySet = new DictionaryDataElementSet();
            foreach (AttachmentDataItem attachment in attachments)
            {
                dictionarySet.Add(attachment.Type);
                dictionarySet.Add(attachment.Description);
                dictionarySet.Add(attachment.Location);
            }
            return dictionarySet;
        }
        private static List<AttachmentDataItem> AttachmentsToList(IDataElementSet dataElementSet)
        {
            var allElements = new Dictionary<int, System.Tuple<IDataElement, IDataElement, IDataElement>>();

            // Elements whose parent slot's last segment has copy 2 fall into one group keyed 2.
            // Keys are unique, so the dictionary Add below cannot collide.
            foreach (IGrouping<int, IDataElement> group in dataElementSet.Elements.GroupBy(e => e.Slot.Parent.LastSegment.Copy, e => e))
            {
                int key = group.Key;
                System.Collections.Generic.List<IDataElement> eList = group.ToList();

                // Takes the first three elements of a group by position. A group with fewer than
                // three elements throws ArgumentOutOfRangeException, and extra elements are
                // ignored. If the elements are not ordered Type, Description, Location, the
                // constructor throws.
                var typeElement = eList[0];
                var descriptionElement = eList[1];
                var locationElement = eList[2];

                allElements.Add(key, System.Tuple.Create(typeElement, descriptionElement, locationElement));
            }

            return allElements.Select(attachment => new AttachmentDataItem(attachment.Value.Item1,
                attachment.Value.Item2, attachment.Value.Item3)).ToList();
        }

        /// <summary>
        /// Nested class to store located attachment information
        /// </summary>
        internal class AttachmentDataItem
        {
            /// <summary>
            /// Checks the last segment id of each element's RootOriginal slot. It throws a plain
            /// Exception naming the first field that does not match.
            /// </summary>
            internal AttachmentDataItem(IDataElement typeElement, IDataElement descriptionElement,
                IDataElement locationElement)
            {
                if (!typeElement.RootOriginal.Slot.LastSegment.Id.Equals("Type"))
                {
                    throw new Exception("Invalid Type DataElement.");
                }
                if (!descriptionElement.RootOriginal.Slot.LastSegment.Id.Equals("Description"))
                {
                    throw new Exception("Invalid Description DataElement.");
                }
                if (!locationElement.RootOriginal.Slot.LastSegment.Id.Equals("Location"))
                {
                    throw new Exception("Invalid Location DataElement.");
                }

                Type = typeElement;
                Description = descriptionElement;
                Location = locationElement;
            }

            internal IDataElement Type { get; set; }
            internal IDataElement Description { get; set; }
            internal IDataElement Location { get; set; }
        }
    }
}
