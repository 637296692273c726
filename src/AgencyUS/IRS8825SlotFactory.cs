/*
 * Merges IRS8825 data from several source form names into shared output copies for the MEF.PP and
 * MEF.SS targets. CreateSlot finds the group from the source slot's third segment and sets the
 * IRS8825 copy to that group's number. Rental address and rental income and expense rows are
 * instead held with a rank, then emitted by DoPostProcessing with recomputed row numbers, after
 * which the held lists are cleared. All groups draw their numbers from one shared counter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Core;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.PP", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.SS", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS8825", IsMultiple = true)]
    public class IRS8825SlotFactory : CustomSlotFactoryBase
    {
        private readonly string _xmlSegmentKey;
        /// <summary>
        /// Shared counter behind every group's copy numbers; it is incremented before it is read,
        /// so the first number handed out is 1.
        /// </summary>
        private int _nextCopy;

        /// <summary>
        /// Case-insensitive map from form name to its group; names added together share one
        /// FormGroup.
        /// </summary>
        private readonly Dictionary<string, FormGroup> _lookup = new Dictionary<string, FormGroup>(StringComparer.OrdinalIgnoreCase);
        private List<Tuple<int, IDataElement, DataSlot, int>> _rentalIncomeExpenses = new List<Tuple<int, IDataElement, DataSlot, int>>();
        private List<Tuple<int, IDataElement, DataSlot, int>> _rentalAddresses = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public IRS8825SlotFactory()
            : this("IRS8825")
        {
        }

        public IRS8825SlotFactory(string xmlSegmentKey)
        {
            _xmlSegmentKey = xmlSegmentKey;
            // X8825-1 and X8825-2 share one group without source-copy tracking, so all their
            // elements land on a single IRS8825 copy.
            AddGroup("X8825-1", "X8825-2");
        }

        public void AddGroup(bool useSourceCopyDuringResolution, params string[] formNameArgs)
        {
            var group = new FormGroup(useSourceCopyDuringResolution, () =>
            {
                _nextCopy++;
                return _nextCopy;
            } );

            foreach (var formName in formNameArgs)
            {
                _lookup.Add(formName, group);
            }
        }

        public void AddGroup(params string[] formNameArgs) => AddGroup(false, formNameArgs);

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
                throw new ArgumentNullException(nameof(parentFactory), $"The CustomFormGroupSlotFactory requires a parent slot factory to use by default");

            var newSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            // The third segment of the source slot names the form and carries its copy.
            var segment = data.Item2.Slot.Segments.ToArray()[2];
            FormGroup info;
            if (!_lookup.TryGetValue(segment.Id, out info))
                return newSlot;

            var rankedCopy = segment.Copy;
            // X8825-2 rows rank one above their copy, so X8825-1 copy 1 ranks 1 and X8825-2 copy 1
            // ranks 2.
            if (segment.Id.Contains("X8825-2"))
            {
                rankedCopy++;
            }

            if (destSlot.Id.Contains("RentalIncomeExpensesGrp"))
            {
                // A held row keeps its source original element group, the slot with its group copy
                // already set, and the rank that orders it later.
                _rentalIncomeExpenses.Add(Tuple.Create(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, ReplaceCopyOnSegment(newSlot, _xmlSegmentKey, info.GetCopy(segment.Copy)), rankedCopy));
                return null;
            }
            if (destSlot.Id.Contains("RentalAddressGrp"))
            {
                _rentalAddresses.Add(Tuple.Create(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, ReplaceCopyOnSegment(newSlot, _xmlSegmentKey, info.GetCopy(segment.Copy)),
                    rankedCopy));
                return null;
            }

            return ReplaceCopyOnSegment(newSlot, _xmlSegmentKey, info.GetCopy(segment.Copy));
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var item in _rentalAddresses.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var originalElementGroup = 0;
                // Rank 1 keeps its original element group; higher ranks divide by the rank with
                // integer division and subtract 4, so rank 2 with group 10 gives 10 / 2 - 4 = 1.
                if (item.Item4 == 1)
                {
                    originalElementGroup = item.Item1;
                }
                else
                {
                    originalElementGroup = (item.Item1 / item.Item4) - 4;
                }

                // Each rank above 1 is offset by 4 rows: rank 2 with group 1 gives (2 - 1) * 4 + 1
                // = 5, and rank 1 with group 3 gives 3.
                var newCopy = ((item.Item4 - 1) * 4) + originalElementGroup;

                var destSlot = ReplaceCopyOnSegment(item.Item3, "RentalAddressGrp", newCopy);

                builder.Add(new DataElement(destSlot, item.Item2.Value, item.Item2, item.Item2.Order));
            }

            foreach (var item in _rentalIncomeExpenses.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {                
                var originalElementGroup = 0;
                if (item.Item4 == 1)
                {
                    originalElementGroup = item.Item1;
                }
                else
                {
                    originalElementGroup = (item.Item1 / item.Item4) - 4;
                }

                var newCopy = ((item.Item4 - 1) * 4) + originalElementGroup;

                var destSlot = ReplaceCopyOnSegment(item.Item3, "RentalIncomeExpensesGrp", newCopy);

                builder.Add(new DataElement(destSlot, item.Item2.Value, item.Item2, item.Item2.Order));
            }

            _rentalAddresses.Clear();
            _rentalIncomeExpenses.Clear();
        }

        private class FormGroup
        {
            private readonly Func<int> _getNextCopy;
            private readonly bool _useSourceCopyDuringResolution;
            private int _copy;
            private readonly Dictionary<int, int> _sourceCopyLookup = new Dictionary<int, int>();

            public FormGroup(bool useSourceCopyDuringResolution, Func<int> getNextCopy)
            {
                _getNextCopy = getNextCopy;
                _useSourceCopyDuringResolution = useSourceCopyDuringResolution;
            }

            /// <summary>
            /// With source-copy tracking, each distinct source copy gets its own number from the
            /// shared counter, remembered so that repeats get the same one. Without it, the first
            /// call fixes one number for the whole group, whatever the source copy.
            /// </summary>
            public int GetCopy(int sourceCopy)
            {
                if (_useSourceCopyDuringResolution)
                {
                    int result;
                    if (_sourceCopyLookup.TryGetValue(sourceCopy, out result))
                        return result;
                    result = _getNextCopy();
                    _sourceCopyLookup[sourceCopy] = result;
                    return result;
                }

                // Zero means no number has been assigned yet; the shared counter starts handing
                // out at 1.
                if (_copy == 0)
                    _copy = _getNextCopy();
                return _copy;
            }
        }
    }
}
