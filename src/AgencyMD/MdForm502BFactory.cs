/*
 * Assigns output copy numbers to Form502B slots produced by a parent slot factory, keyed on the
 * third segment of each source slot. Form names registered through AddGroup share a FormGroup, and
 * every FormGroup draws numbers from one counter owned by the factory, starting at 1. Slots whose
 * destination is a dependent are held back in a list during CreateSlot and emitted only in
 * DoPostProcessing. DoPostProcessing must therefore run after all CreateSlot calls, and it empties
 * the list so the next batch starts clean.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyMD
{
    [Export(typeof (ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.MD", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.MD.EXT", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", @"ReturnState/ReturnDataState/Form502B", IsMultiple = true)]
    public class MDForm502BFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Maps source copy numbers of the forms in one group to output copy numbers. In per-source
        /// mode each distinct source copy gets its own number; otherwise the first number drawn is
        /// reused for every call.
        /// </summary>
        class FormGroup
        {
            private readonly Func<int> _getNextCopy;
            private readonly bool _useSourceCopyDuringResolution;
            /// <summary>
            /// Stays 0 until the first call in shared mode, and 0 means "not drawn yet", because
            /// the factory counter increments before returning and so starts at 1.
            /// </summary>
            private int _copy;
            private readonly Dictionary<int, int> _sourceCopyLookup = new Dictionary<int, int>();

            public FormGroup(bool useSourceCopyDuringResolution, Func<int> getNextCopy)
            {
                _getNextCopy = getNextCopy;
                _useSourceCopyDuringResolution = useSourceCopyDuringResolution;
            }

            public int GetCopy(int sourceCopy)
            {
                if (_useSourceCopyDuringResolution)
                {
                    int copy;
                    
                    if (_sourceCopyLookup.TryGetValue(sourceCopy, out copy)) return copy;
                   
                    // On the first sight of a source copy, a new number is drawn and remembered.
                    // If the counter stood at 2, source copies 1, 1, 2 map to 3, 3, 4.
                    copy = _getNextCopy();
                    
                    _sourceCopyLookup[sourceCopy] = copy;
                    
                    return copy;
                }
                
                if (_copy == 0)
                    _copy = _getNextCopy();

                return _copy;
            }

        }

        private readonly string _xmlSegmentKey;

        public MDForm502BFactory() : this(@"Form502B")
        {
        }

        public MDForm502BFactory(string xmlSegmentKey)
        {
            _xmlSegmentKey = xmlSegmentKey;
            // Field initializers run before this body, so _lookup already exists here. MDB-1 and
            // MDB-2 share one group in shared mode, so all their non-dependent slots get the same
            // copy number.
            AddGroup("MDB-1", "MDB-2");
        }

        private int _nextCopy;
        private readonly Dictionary<string, FormGroup> _lookup = 
            new Dictionary<string, FormGroup>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Names are compared case-insensitively, and Dictionary.Add throws on a name that is
        /// already registered.
        /// </summary>
        public void AddGroup(bool useSourceCopyDuringResolution, params string[] formNameArgs)
        {
            var group = new FormGroup(useSourceCopyDuringResolution, () => {
                _nextCopy++;
                return _nextCopy;
            });

            formNameArgs.ForEach(fn => _lookup.Add(fn, group));
        }

        public void AddGroup(params string[] formNameArgs)
        {
            AddGroup(false, formNameArgs);
        }

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
            {
                throw new ArgumentNullException(@"parentFactory", 
                    @"The CustomFormGroupSlotFactory requires a parent slot factory to use by default");
            }

            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            // The third segment identifies the form, so a source slot with fewer than three
            // segments throws here.
            var leafSegment = data.Item2.Slot.Segments.ToArray()[2];
            FormGroup group;

            // Forms not registered through AddGroup pass through with the parent factory's slot
            // unchanged.
            if (!_lookup.TryGetValue(leafSegment.Id, out group)) return slot;
            
            var copyNumber = leafSegment.Copy;

            // ReSharper disable once InvertIf
            // Note: This excepts the first form 502B to always be the received 502B
            if (leafSegment.Id == "MDB-2") // Received 502
                ++copyNumber;

            // Dependent slots are not returned now. They are stored with their source element
            // group and adjusted copy, then emitted in DoPostProcessing.
            if (destSlot.Id.Contains("Dependent"))
            {
                _dependentNodes.Add(Tuple.Create(data.Item2.Slot.LastSegment.OriginalElementGroup
                    , data.Item2, ReplaceCopyOnSegment(slot, _xmlSegmentKey, copyNumber), copyNumber));
                return null;
            }

            // Non-dependent slots are numbered from the group using the unadjusted leaf copy, not
            // copyNumber.
            return ReplaceCopyOnSegment(slot, _xmlSegmentKey, group.GetCopy(leafSegment.Copy));
        }

        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _dependentNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Sorting by adjusted copy and then by element group fixes the order in which
            // builder.Add receives the dependents.
            foreach (var item in _dependentNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                //This is not ideal.  Each dependent needs to have a copy incrementing in line with the 
                //parent 502.  So each 502 gets 6 copies by definition.
                //Each 502 gets a potential max of 6 copies (in the case where all 6 are dependents).
                var copyID = 0;

                // Copies 1 and 2 use the element group directly. From copy 3 on, integer math
                // applies: copy 3, group 12 gives sequence = 12/2 - 5 = 1 and copyID = 2*6 + 1 - 1
                // = 12, while group 14 gives 13.
                if (item.Item4 <= 2)
                    copyID = item.Item1;
                else
                {
                    // Determine sequence number within copy
                    var sequence = (item.Item1 / (item.Item4 - 1)) - 5;
                    // Determine copy number
                    copyID = (item.Item4 - 1) * 6 + sequence - 1;
                }
                // The form copy stored in CreateSlot is overwritten with 1, and the dependent's
                // position is carried by the Dependent segment copy instead.
                var newSlot = ReplaceCopyOnSegment(item.Item3, _xmlSegmentKey, 1);
                newSlot = ReplaceCopyOnSegment(newSlot, "Dependent", copyID);
                builder.Add(new DataElement(newSlot, item.Item2.Value, item.Item2, item.Item2.Order));
            }
            // Clearing lets the same factory instance handle the next batch without re-emitting
            // these dependents.
            _dependentNodes.Clear();
        }
    }
}
