/*
 * Defers date-acquired and date-sold values so they can be written in a fixed order and, when they
 * hold words rather than dates, under a separate text field. CreateSlot builds every slot through
 * the parent factory, buffers the date ones and returns null for them. DoPostProcessing later
 * emits the buffer sorted by source copy, then element group, and empties it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyWI
{
    /// <summary>
    /// WI Arranges date element occurences in each copy
    /// </summary>
    [Export( typeof( ISlotFactory ) )]
    [ExportMetadata( "SessionTargetId", "MEF.WIF", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WIF.NONRES", IsMultiple = true )]
    [ExportMetadata( "FactoryNameId", "ReturnState/ReturnDataState/SchWD2/", IsMultiple = true )]
    public class WIFSchDFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Buffered date values: element group, source element, slot built by the parent factory,
        /// and source copy read from the third slot segment.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _dateNodes = new List<Tuple<int,IDataElement, DataSlot,int>>();
        public override DataSlot CreateSlot( DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null )
        {
            var result = parentFactory.CreateSlot( destSlot, data, sequence );
            // The third segment of the source slot carries the copy number that later decides emit
            // order.
            var copy = data.Item2.Slot.Segments.ToArray()[2].Copy;
            if ( destSlot.Id.Contains( "DateAcquired" ) || destSlot.Id.Contains( "DateSold" ) )
            {
                _dateNodes.Add( new Tuple<int, IDataElement, DataSlot, int>( data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, result, copy ) );
                // Returning null keeps the value out of normal output; DoPostProcessing adds it
                // instead.
                return null;
            }
            return result;
        }

        public override void DoPostProcessing( DataSlotMappingNodeBuilder builder )
        {
            foreach ( var item in _dateNodes.OrderBy( t => t.Item4 ).ThenBy( t => t.Item1 ) )
            {
                var stringItem = item.Item2.Value.ToString();
                var slot = item.Item3;
                // Any letter marks the value as text. For example "Worthlss" goes to the field
                // whose id gains a "Text" suffix, as "WORTHLESS", and "N/A" becomes "NA". A value
                // of only digits and slashes keeps its slashes and its original slot.
                if ( stringItem.Any( c => Char.IsLetter( c ) ) )
                {
                    slot = ReplaceNameOnSegment( slot, slot.LastSegment.Id, slot.LastSegment.Id + "Text" );
                    stringItem = stringItem.Replace( "/", "" );
                    stringItem = stringItem.ToUpper();
                    if (stringItem == "WORTHLSS")
                        stringItem = "WORTHLESS";
                    if (stringItem == "INHERIT")
                        stringItem = "INHERITED";
                }

                builder.Add( new DataElement( slot, stringItem, item.Item2, item.Item2.Order ) );
            }
            // Clearing lets the same instance start the next batch with an empty buffer.
            _dateNodes.Clear();
        }
    }
}
