/*
 * Keeps net-tax-paid-to-other-state values together in rows by deferring them and renumbering
 * their copies. CreateSlot builds each slot through the parent factory; slots whose destination id
 * contains "NetTaxPaidOtherState" are buffered with their source copy, and null is returned for
 * them. DoPostProcessing emits them ordered by copy and element group with a derived copy number,
 * then clears the buffer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyWI
{
    /// <summary>
    /// WI Corrects issue remapping OtherStates in ColumnFilters,
    /// so that NetTaxPaidOtherStates stay together in rows.
    /// </summary>
    [Export( typeof( ISlotFactory ) )]
    [ExportMetadata( "SessionTargetId", "MEF.WIF", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WIF.NONRES", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WI", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WI.NONRES", IsMultiple = true )]
    [ExportMetadata( "FactoryNameId", "ReturnState/ReturnDataState/SchOS/", IsMultiple = true )]
    public class WISchOSSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Buffered entries: element group, source element, parent-built slot and source copy.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _netTaxNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();
        public override DataSlot CreateSlot( DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null )
        {
            var result = parentFactory.CreateSlot( destSlot, data, sequence );
            var segmentCopy = data.Item2.Slot.Segments.ToArray()[ 2 ].Copy;
            if ( destSlot.Id.Contains( "NetTaxPaidOtherState" ) )
            {
                _netTaxNodes.Add( new Tuple<int, IDataElement, DataSlot, int>( data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, result, segmentCopy ) );
                return null;
            }
            return result;
        }
        public override void DoPostProcessing( DataSlotMappingNodeBuilder builder )
        {
            foreach ( var item in _netTaxNodes.OrderBy( t => t.Item4 ).ThenBy( t => t.Item1 ) )
            {
                // Each source copy takes a block of four row numbers, offset by element group.
                // Copy 1 with groups 1 to 4 gives 1 to 4; copy 2, group 3 gives 4 × 1 + 3 = 7.
                var copy = 4 * ( item.Item4 - 1 ) + item.Item1;
                var slot = ReplaceCopyOnSegment( item.Item3, "NetTaxPaidOtherState", copy );

                builder.Add( new DataElement( slot, item.Item2.Value, item.Item2, item.Item2.Order ) );
            }
            // Cleared so the next batch starts empty.
            _netTaxNodes.Clear();
        }
    }
}
