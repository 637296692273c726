/*
 * Holds back slots whose destination id contains "SchK120EX" and emits them later in sorted order.
 * CreateSlot builds every slot through the parent factory, but for those slots it records the
 * element group, source element, new slot and copy index, and returns null. DoPostProcessing then
 * adds the recorded slots to the builder, ordered by copy then group, and empties the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyKS
{
    [Export( typeof( ISlotFactory ) )]
    [ExportMetadata( "SessionTargetId", "MEF.KSC", IsMultiple = true )]
    [ExportMetadata( "FactoryNameId", "ReturnState/ReturnDataState/SchK120EX/", IsMultiple = true )]
    public class KSSchK120EXSlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _schK120EXNodes
            = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot( DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null )
        {
            var newSlot = parentFactory.CreateSlot( destSlot, data, sequence );
            // The source slot must have at least three segments, because the copy index is read
            // from its third one.
            var copy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            if( destSlot.Id.Contains( "SchK120EX" ) )
            {
                _schK120EXNodes.Add( Tuple.Create( data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, newSlot, copy ) );
                return null;
            }
            return newSlot;
        }

        public override void DoPostProcessing( DataSlotMappingNodeBuilder builder )
        {
            // Entries with copy/group values (2,1), (1,3) and (1,2) are emitted as (1,2), (1,3),
            // (2,1).
            foreach( var data in _schK120EXNodes
                .OrderBy( t => t.Item4 ).ThenBy( t => t.Item1 ) )
            {
                var slot = data.Item3;
                // For an ExpensingAsset slot, the stored element group is passed to
                // ReplaceCopyOnSegment.
                if (slot.Id.Contains("ExpensingAsset"))
                    slot = ReplaceCopyOnSegment(slot, "ExpensingAsset", data.Item1);

                slot = ReplaceCopyOnSegment( slot, "SchK120EX", 1 );
                builder.Add( new DataElement( slot, data.Item2.Value, data.Item2, data.Item2.Order ) );
            }
            // Clearing the list keeps entries from carrying over into the next post-processing
            // run.
            _schK120EXNodes.Clear();
        }
    }
}
