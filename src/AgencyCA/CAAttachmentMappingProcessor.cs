/*
 * Supplies three bindings that copy attachment type, description and location from the ETL system
 * attachment record into the CA return's binary attachment group, and runs them through a state
 * processor. AddBindingsToPool marks the repeating segments and fills LocalStatePool. Process then
 * publishes that pool in the context under a fixed key and appends the state processor's output to
 * the incoming set.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Storage;
using Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyCA
{
	[Export(typeof(IAttachmentMappingProcessor))]
	[ExportMetadata("FactoryNameId", "MEF.CAS", IsMultiple = true)]
	public class CAAttachmentMappingProcessor : AttachmentMappingProcessorBase
	{
		readonly Binding statetypeBinding = new Binding(
			DataSlot.Parse( "ETL/System/Attachment/Type" ),
			DataSlot.Parse( "CA-Return/CA-ReturnData/CA-BinaryAttachment/AttachmentType" ),
			null, null );

		readonly Binding statedescBinding = new Binding(
			DataSlot.Parse( "ETL/System/Attachment/Description" ),
			DataSlot.Parse( "CA-Return/CA-ReturnData/CA-BinaryAttachment/AttachmentDescription" ),
			null, null );

		readonly Binding statelocationBinding = new Binding(
			DataSlot.Parse( "ETL/System/Attachment/Location" ),
			DataSlot.Parse( "CA-Return/CA-ReturnData/CA-BinaryAttachment/AttachmentLocation" ),
			null, null );

		public override void AddBindingsToPool()
		{
			// Metadata is set on source segment 2 (Attachment) and destination segment 2
			// (CA-BinaryAttachment), the repeating segments of the paths parsed above.
			SetupMetadata( statetypeBinding.Source[ 2 ] );
			SetupMetadata( statetypeBinding.Destination[ 2 ] );
			SetupMetadata( statedescBinding.Source[ 2 ] );
			SetupMetadata( statedescBinding.Destination[ 2 ] );
			SetupMetadata( statelocationBinding.Source[ 2 ] );
			SetupMetadata( statelocationBinding.Destination[ 2 ] );

			// Process publishes this pool, so it carries none of these bindings until this method
			// has run.
			LocalStatePool.Add( statetypeBinding );
			LocalStatePool.Add( statedescBinding );
			LocalStatePool.Add( statelocationBinding );
		}

		public override string Name
		{
			get { return "CAAttachmentMappingProcessor"; }
		}

		public override IDataElementSet Process( IDataElementProcessorContext context, IDataElementSet data )
		{
			IItemRepository<string, IBindingPool> bindings = context.Bindings;

			// A pool already registered under this key is left in place rather than replaced.
			if (!bindings.Keys.Contains("$$MeF.state.local$$"))
			{
				bindings.Add("$$MeF.state.local$$", LocalStatePool);
			}

			// Runs against the context's original data set rather than the passed set, and appends
			// each resulting element to data, which is then returned.
			Stateprocessor.Process(context, context.OriginalDataSet).Elements.ForEach( data.Add );
			return data;
		}
	}
}
