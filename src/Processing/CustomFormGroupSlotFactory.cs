using System;
using System.Collections.Generic;
using System.Linq;

namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// Numbers the copies of one destination segment by groups of source forms: the forms named
    /// in one AddGroup call share copies, and all groups draw from one factory-wide counter.
    /// Source forms are read from segment 2 of the source slot, ignoring case.
    /// </summary>
    public class CustomFormGroupSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// The forms registered together by one AddGroup call.
        /// </summary>
        private class FormGroup
        {
            private readonly Func<int> _getNextCopy;
            private readonly bool _useSourceCopyDuringResolution;
            private readonly Dictionary<int, int> _sourceCopyLookup = new Dictionary<int, int>();
            private int _copy;

            public FormGroup(bool useSourceCopyDuringResolution, Func<int> getNextCopy)
            {
                _useSourceCopyDuringResolution = useSourceCopyDuringResolution;
                _getNextCopy = getNextCopy;
            }

            /// <summary>
            /// With source-copy resolution on, each distinct source copy gets the next number and
            /// keeps it; otherwise the whole group takes one number on its first call.
            /// </summary>
            public int GetCopy(int sourceCopy)
            {
                if (_useSourceCopyDuringResolution)
                {
                    int copy;
                    if (!_sourceCopyLookup.TryGetValue(sourceCopy, out copy))
                    {
                        copy = _getNextCopy();
                        _sourceCopyLookup[sourceCopy] = copy;
                    }
                    return copy;
                }
                if (_copy == 0)
                {
                    _copy = _getNextCopy();
                }
                return _copy;
            }
        }

        private readonly string _xmlSegmentKey;
        private readonly Dictionary<string, FormGroup> _lookup = new Dictionary<string, FormGroup>(StringComparer.OrdinalIgnoreCase);
        private int _nextCopy;

        public CustomFormGroupSlotFactory(string xmlSegmentKey)
        {
            _xmlSegmentKey = xmlSegmentKey;
        }

        /// <summary>
        /// Registers forms as one group; a form registered before, in any case, throws.
        /// </summary>
        public void AddGroup(bool useSourceCopyDuringResolution, params string[] formNameArgs)
        {
            var group = new FormGroup(useSourceCopyDuringResolution, () => ++_nextCopy);
            foreach (var formName in formNameArgs)
            {
                _lookup.Add(formName, group);
            }
        }

        public void AddGroup(params string[] formNameArgs)
        {
            AddGroup(false, formNameArgs);
        }

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
            {
                throw new ArgumentNullException("parentFactory", "The CustomFormGroupSlotFactory requires a parent slot factory to use by default");
            }
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            var form = data.Item2.Slot.Segments.ElementAt(2);
            FormGroup group;
            return _lookup.TryGetValue(form.Id, out group)
                ? ReplaceCopyOnSegment(slot, _xmlSegmentKey, group.GetCopy(form.Copy))
                : slot;
        }
    }
}
