/*
 * Defers every column-filter table value so rows are built from element groups, not source copies.
 * CreateSlot builds each slot through the parent factory and, when the destination id contains
 * "CFTable", buffers it with its source copy and returns null. DoPostProcessing emits the buffer
 * ordered by source copy, then element group, and clears it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyWI
{
    /// <summary>
    /// WI Corrects issue remapping CFTableX copies in ColumnFilters,
    /// so that columns stay together in rows.
    /// </summary>
    [Export( typeof( ISlotFactory ) )]
    [ExportMetadata( "SessionTargetId", "MEF.WIC", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WIF", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WI", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WI.NONRES", IsMultiple = true )]
    [ExportMetadata( "FactoryNameId", "ReturnState/ReturnDataState/SchCF/CFTable/", IsMultiple = true )]
    public class WISchCFTableSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Buffered entries: element group, source element, parent-built slot and source copy.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _cfTableNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot( DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null )
        {
            var result = parentFactory.CreateSlot( destSlot, data, sequence );
            var segmentCopy = data.Item2.Slot.Segments.ToArray()[ 2 ].Copy;
            if ( destSlot.Id.Contains( "CFTable" ) )
            {
                _cfTableNodes.Add( new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, result, segmentCopy ) );
                return null;
            }
            return result;
        }

        public override void DoPostProcessing( DataSlotMappingNodeBuilder builder )
        {
            foreach ( var item in _cfTableNodes.OrderBy( t => t.Item4 ).ThenBy( t => t.Item1 ) )
            {
                // The CFTable copy becomes the element group, so all columns of group 3 share row
                // 3 whatever copy they came from.
                var slot = ReplaceCopyOnSegment( item.Item3, "CFTable", item.Item1 );
                builder.Add( new DataElement( slot, item.Item2.Value, item.Item2, item.Item2.Order ) );
            }
            // Cleared so the next batch starts empty.
            _cfTableNodes.Clear();
        }
    }
}
