/*
 * Collects the slots a parent factory builds and holds them back, then emits them as data elements
 * once all bindings are seen. Because the short-form choice depends on every recorded binding, all
 * CreateSlot calls must come before DoPostProcessing. Header slots always pass, while other slots
 * are kept or dropped by whether they hold short-form data.
 */
using System.Collections.Generic;
using Sollavo.Etl.Processing;
using System;
using System.ComponentModel.Composition;
using Sollavo.Etl.Model;

namespace Sollavo.Etl.AgencyBB
{
    [ExportMetadata( "SessionTargetId", "MEF.BB", IsMultiple = true )]
    [ExportMetadata( "FactoryNameId", "Filing", IsMultiple = true )]
    [Export( typeof( ISlotFactory ) )]
    public class Custom5500SlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Holds each created slot with its source element and sequence, in creation order, until
        /// post-processing.
        /// </summary>
        readonly IList<Tuple<DataSlot, IDataElement, int>> items = new List<Tuple<DataSlot, IDataElement, int>>();
        /// <summary>
        /// Becomes true once any binding comes from a 5500SF-1 source, and stays true for this
        /// instance.
        /// </summary>
        bool _isShortForm = false;

        public override DataSlot CreateSlot( DataSlot destSlot, Tuple<Binding, IDataElement> tuple, int sequence, ISlotFactory parentFactory = null )
        {
            DataSlot result;
            if ( parentFactory == null )
                throw new ArgumentNullException( "parentFactory", "The Custom5500SlotFactory requires a parent slot factory to use by default" );
            
            result =  parentFactory.CreateSlot( destSlot, tuple, sequence );

         
            if ( tuple.Item1.Source.Id.Contains( "5500SF-1" ) )
                    _isShortForm = true;

            var element = tuple.Item2;
            items.Add( new Tuple<DataSlot, IDataElement, int>( result, element, sequence ) );

            // Returning null keeps the parent's slot out of the normal result, since it is emitted
            // later from items.
            return null;
        }

        public override void DoPostProcessing( DataSlotMappingNodeBuilder builder )
        {
            foreach ( var item in items )
            {
                if ( item.Item1.Id.Contains( "FilingHeader" ) )
                    builder.Add( new DataElement( item.Item1, item.Item2.Value, item.Item2, item.Item3 ) );
                else
                {
                    // With the flag set, a ShortFormData slot is added and every other non-header
                    // slot is dropped; without the flag, the reverse holds.
                    if ( _isShortForm )
                    {
                        if ( item.Item1.Id.Contains( "ShortFormData" ) )
                            builder.Add( new DataElement( item.Item1, item.Item2.Value, item.Item2, item.Item3 ) );
                    }
                    else
                    {
                        if ( !item.Item1.Id.Contains( "ShortFormData" ) )
                            builder.Add( new DataElement( item.Item1, item.Item2.Value, item.Item2, item.Item3 ) );
                    }

                
                }
            }
        }
    }
}
