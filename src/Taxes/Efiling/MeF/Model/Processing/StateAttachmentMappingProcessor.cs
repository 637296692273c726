using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing
{
    /// <summary>
    /// Maps the system attachment elements ETL/System/Attachment[n]/{Type,Description,Location}
    /// onto the state return's binary attachments, one ReturnState/BinaryAttachment[n] each.
    /// </summary>
    public class StateAttachmentMappingProcessor : AttachmentMappingProcessorBase
    {
        private const string LocalStatePoolKey = "$$MeF.state.local$$";

        private readonly Binding[] _bindings =
        {
            new Binding(DataSlot.Parse("ETL/System/Attachment/Type"), DataSlot.Parse("ReturnState/BinaryAttachment/DocumentType"), null, null),
            new Binding(DataSlot.Parse("ETL/System/Attachment/Description"), DataSlot.Parse("ReturnState/BinaryAttachment/Desc"), null, null),
            new Binding(DataSlot.Parse("ETL/System/Attachment/Location"), DataSlot.Parse("ReturnState/BinaryAttachment/documentId"), null, null)
        };

        public override string Name
        {
            get { return "StateAttachmentMappingProcessor"; }
        }

        /// <summary>
        /// The attachment (source segment 2) and the binary attachment (destination segment 1)
        /// are the junctions, so each source attachment becomes a binary attachment of its own.
        /// </summary>
        public override void AddBindingsToPool()
        {
            foreach (var binding in _bindings)
            {
                SetupMetadata(binding.Source[2]);
                SetupMetadata(binding.Destination[1]);
                LocalStatePool.Add(binding);
            }
        }

        /// <summary>
        /// Maps the context's original data set through the pool registered under
        /// "$$MeF.state.local$$", registering this processor's own pool there when none is, by the
        /// core mapping and so through the target's slot factories. The mapped elements are added
        /// to data and also returned as a set of their own, which holds no source element.
        /// </summary>
        public override IDataElementSet Process(IDataElementProcessorContext context, IDataElementSet data)
        {
            if (!context.Bindings.Keys.Contains(LocalStatePoolKey))
            {
                context.Bindings.Add(LocalStatePoolKey, LocalStatePool);
            }
            var mapped = new DataSlotMappingNodeBuilder(context);
            DataSlotMapper.Map(context, context.Bindings[LocalStatePoolKey], mapped);
            foreach (var element in mapped.Elements)
            {
                data.Add(element);
            }
            return mapped;
        }
    }
}
