/*
 * Adds Florida attachment links to MEF.FLC, MEF.FLS and MEF.FLP returns. Three bindings map the
 * type, description and location from the attachment data to the children of
 * ReturnDataState/BusinessEntity/AttachmentLink, the path AttachmentLinkSlotFactory is exported
 * for. AddBindingsToPool prepares their metadata and places them in LocalStatePool. Process then
 * registers that pool under a fixed key and runs the state processor over the original data set,
 * appending what it yields to the incoming set.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Storage;
using Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing;
using Sollavo.Etl.Taxes;

namespace Sollavo.Etl.AgencyFL
{
    [Export(typeof(IAttachmentMappingProcessor))]
    [ExportMetadata("FactoryNameId", "MEF.FLC", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "MEF.FLS", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "MEF.FLP", IsMultiple = true)]

    public class FloridaBusinessAttachmentProcessor : AttachmentMappingProcessorBase
    {
        /// <summary>
        /// Maps the attachment type to TypeAttachment.
        /// </summary>
        private readonly Binding statetypeBinding = new Binding(
            DataSlot.Parse("ETL/System/Attachment/Type"),
            DataSlot.Parse("ReturnDataState/BusinessEntity/AttachmentLink/TypeAttachment"), null, null);
        
        /// <summary>
        /// Maps the attachment description to Description.
        /// </summary>
        private readonly Binding statedescBinding = new Binding(
            DataSlot.Parse("ETL/System/Attachment/Description"),
            DataSlot.Parse("ReturnDataState/BusinessEntity/AttachmentLink/Description"), null, null);
        
        /// <summary>
        /// Maps the attachment location to LinkToAttachment.
        /// </summary>
        private readonly Binding  statelocationBinding = new Binding(
            DataSlot.Parse("ETL/System/Attachment/Location"),
            DataSlot.Parse("ReturnDataState/BusinessEntity/AttachmentLink/LinkToAttachment"), null, null);

        public override void AddBindingsToPool()
        {
            // Metadata is set up for the source slot at index 2 and the destination slot at index
            // 1 of each binding before it is pooled.
            SetupMetadata(statetypeBinding.Source[2]);
            SetupMetadata(statetypeBinding.Destination[1]);

            SetupMetadata(statedescBinding.Source[2]);
            SetupMetadata(statedescBinding.Destination[1]);

            SetupMetadata(statelocationBinding.Source[2]);
            SetupMetadata(statelocationBinding.Destination[1]);
            
            LocalStatePool.Add(statetypeBinding);
            LocalStatePool.Add(statedescBinding);
            LocalStatePool.Add(statelocationBinding);
        }

        public override string Name
        {
            get
            {
                return "FloridaBusinessAttachmentProcessor";
            }
        }

        public override IDataElementSet Process(IDataElementProcessorContext context, IDataElementSet data)
        {   
            IItemRepository<string, IBindingPool> bindings = context.Bindings;
            // The pool is added only when the key is missing, so repeated calls on one context
            // register it once.
            if (bindings.Keys.Contains("$$MeF.state.local$$")==false)
            {
                bindings.Add("$$MeF.state.local$$", LocalStatePool);
            }                
           
            // The state processor reads context.OriginalDataSet rather than data, and its elements
            // are appended to data, which is then returned as the same set.
            Stateprocessor.Process(context, context.OriginalDataSet).Elements.ForEach(data.Add);

            return data;
        }
    }   
}
