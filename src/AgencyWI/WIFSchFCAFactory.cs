/*
 * Renumbers the copies of listed forms onto a target segment, "QualifyingAcresSchedule" by
 * default, so output copies follow the form group rather than each form's own numbering. Form
 * names map case-insensitively to FormGroup objects that draw numbers from one counter shared by
 * the whole factory. Slots whose destination id contains "QualifyingAcresSchedule" are buffered
 * with an adjusted source copy and emitted in DoPostProcessing, sorted by copy then element group.
 * Other grouped slots get their group's copy at once, and forms in no group pass through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyWI
{
    /// <summary>
    /// WI: Remaps Copies
    /// </summary>
    [Export( typeof( ISlotFactory ) )]
    [ExportMetadata( "SessionTargetId", "MEF.WIF", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WIF.NONRES", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WI", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WI.NONRES", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WIC", IsMultiple = true )]
    [ExportMetadata( "SessionTargetId", "MEF.WIC.NONRES", IsMultiple = true )]
    [ExportMetadata( "FactoryNameId", "ReturnState/ReturnDataState/SchFCA/QualifyingAcresSchedule", IsMultiple = true )]
    public class WIFSchFCAFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Id of the segment whose copy number gets rewritten.
        /// </summary>
        private readonly string _xmlSegmentKey;

        /// <summary>
        /// Initializes a new instance of the <see cref="WIFSchFCAFactory"/> class with qualifying acres segment key.
        /// </summary>
        public WIFSchFCAFactory()
            : this( "QualifyingAcresSchedule" )
        {
        }

        /// <summary>
        /// Hands out output copy numbers for the forms that share it, drawing new numbers from the
        /// factory's shared counter.
        /// </summary>
        private class FormGroup
        {
            private readonly Func<int> _getNextCopy;
            private readonly bool _useSourceCopyDuringResolution;

            private int _copy;
            private readonly Dictionary<int, int> _sourceCopyLookup = new Dictionary<int, int>();

            public FormGroup( bool useSourceCopyDuringResolution, Func<int> getNextCopy )
            {
                _getNextCopy = getNextCopy;
                _useSourceCopyDuringResolution = useSourceCopyDuringResolution;
            }

            public int GetCopy( int sourceCopy )
            {
                // With source tracking, each distinct source copy gets its own number, which is
                // reused later. For example, source copies 1, 2, 1 on a fresh factory give 1, 2,
                // 1.
                if (_useSourceCopyDuringResolution)
                {
                    int result;
                    if (_sourceCopyLookup.TryGetValue(sourceCopy, out result))
                    {
                        return result;
                    }

                    result = _getNextCopy();
                    _sourceCopyLookup[sourceCopy] = result;
                    return result;
                }

                // The counter pre-increments, so its first value is 1; 0 therefore means no number
                // is reserved yet. The first call reserves one number, and every later call
                // returns it whatever the source copy.
                if ( _copy == 0)
                {
                    _copy = _getNextCopy();
                }
                return _copy;
            }
        }

        /// <summary>
        /// Case-insensitive, so "wiafca-1" finds the same group as "WIAFCA-1". Adding a name twice,
        /// even in another case, throws.
        /// </summary>
        private readonly Dictionary<string, FormGroup> _lookup = new Dictionary<string, FormGroup>( StringComparer.OrdinalIgnoreCase );
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _taxParcelNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        /// <summary>
        /// Shared by all groups through the closure in AddGroup. Two groups used in turn get 1 and
        /// 2, never the same number.
        /// </summary>
        private int _nextCopy;
        /// <summary>
        /// Initializes a new instance of the <see cref="WIFSchFCAFactory"/> class with a custom segment key.
        /// </summary>
        /// <param name="xmlSegmentKey">Segment Key to use when creating slot.</param>
        public WIFSchFCAFactory( string xmlSegmentKey )
        {
            _xmlSegmentKey = xmlSegmentKey;
            // The seven names share a single group without source tracking, so all of them land on
            // one output copy.
            AddGroup("WIAFCA-1", "WIAFCA-2", "WIAFCA-3", "WI-SFCA2", "WI-SFCA3", "WICFCA-2", "WICFCA-3");
        }

        public void AddGroup(bool useSourceCopyDuringResolution, params string[] formNameArgs)
        {
            // The lambda captures the factory, so every group advances the same _nextCopy.
            var group = new FormGroup(useSourceCopyDuringResolution, () => { ++_nextCopy; return _nextCopy; });
            formNameArgs.ForEach(fn => _lookup.Add(fn, group));
        }

        public void AddGroup(params string[] formNameArgs)
        {
            AddGroup(false, formNameArgs);
        }

        public override DataSlot CreateSlot( DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null )
        {
            if ( parentFactory == null )
            {
                throw new ArgumentNullException( "parentFactory", "The CustomFormGroupSlotFactory requires a parent slot factory to use by default" );
            }

            var result = parentFactory.CreateSlot( destSlot, data, sequence );
            // The third segment identifies the source form: its Id is the form name and its Copy
            // the source copy.
            var formSegment = data.Item2.Slot.Segments.ToArray()[ 2 ];
            var itemFormName = formSegment.Id;

            FormGroup group;
            if ( !_lookup.TryGetValue( itemFormName, out group ) )
            {
                return result;
            }

            var copyNumber = formSegment.Copy;
            // The three forms ending in "-3" are shifted up by one copy, so source copy 1 of
            // WIAFCA-3 becomes 2. Other forms keep their source copy.
            if (itemFormName == "WIAFCA-3")
            {
                copyNumber++;
            }
            if (itemFormName == "WI-SFCA3")
            {
                copyNumber++;
            }
            if (itemFormName == "WICFCA-3")
            {
                copyNumber++;
            }

            // Buffered slots use the adjusted source copy, not the group copy, and the key tested
            // here is the literal name, not _xmlSegmentKey.
            if ( destSlot.Id.Contains( "QualifyingAcresSchedule" ) )
            {
                _taxParcelNodes.Add( Tuple.Create( data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, ReplaceCopyOnSegment( result, _xmlSegmentKey, copyNumber ), copyNumber ) );
                return null;
            }

            // Non-buffered grouped slots take the group copy, passing the unadjusted source copy.
            return ReplaceCopyOnSegment( result, _xmlSegmentKey, group.GetCopy( formSegment.Copy ) );
        }

        public override void DoPostProcessing( DataSlotMappingNodeBuilder builder )
        {
            // Sorting by copy then element group fixes output order regardless of arrival order.
            foreach ( var item in _taxParcelNodes.OrderBy( t => t.Item4 ).ThenBy( t => t.Item1 ) )
            {
                builder.Add( new DataElement( item.Item3, item.Item2.Value, item.Item2, item.Item2.Order ) );
            }
            // Emptied so a later batch does not re-emit these values.
            _taxParcelNodes.Clear();
        }
    }
}
