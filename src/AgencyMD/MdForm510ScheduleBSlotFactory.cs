/*
 * Collects Form510 Schedule B member entries from four member categories during CreateSlot,
 * withholds them from normal output, and emits them in DoPostProcessing with renumbered slots.
 * Each category's items are split by the copy of their parent member segment. Within each copy
 * they are taken by element group, inside a window sized from the member limit plus any total tax
 * and total credit rows. Every emitted slot is rewritten to ScheduleB copy 1, with its Member copy
 * set to its element group number. DoPostProcessing must follow all CreateSlot calls.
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
    [ExportMetadata("SessionTargetId", "MEF.MDP", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.MDP.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.MDS", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.MDS.EXT", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", @"ReturnState/ReturnDataState/Form510/ScheduleB", IsMultiple = true)]
    public class MDForm510ScheduleBSlotFactory : CustomSlotFactoryBase
    {
        public MDForm510ScheduleBSlotFactory() { }

        /// <summary>
        /// The four ids are matched against the last segment of each source element's parent slot,
        /// and they also key the schedules dictionary.
        /// </summary>
        private string IndividualMembersSlotId = "MD510-4A";
        private string FiduciaryMembersSlotId = "MD510-4B";
        private const string PassThroughMembersSlotId = "MD510-4C";
        private const string CorpMembersSlotId = "MD510-4D";

        private readonly List<Tuple<DataSlot, Binding, IDataElement, int>> _individualItems = new List<Tuple<DataSlot, Binding, IDataElement, int>>();
        private readonly List<Tuple<DataSlot, Binding, IDataElement, int>> _fiduciaryItems = new List<Tuple<DataSlot, Binding, IDataElement, int>>();
        private readonly List<Tuple<DataSlot, Binding, IDataElement, int>> _passThroughItems = new List<Tuple<DataSlot, Binding, IDataElement, int>>();
        private readonly List<Tuple<DataSlot, Binding, IDataElement, int>> _corpItems = new List<Tuple<DataSlot, Binding, IDataElement, int>>();

        private const string TotalTaxEntryName = "TOTTAX";
        private const string TotalCreditEntry = "TOTCRED";
        /// <summary>
        /// Base number of member element groups taken per schedule copy. Each tax or credit total
        /// that is present widens the window by one.
        /// </summary>
        private const int MaxFormMemberCount = 16;
        
        /// <summary>
        /// Filled only during DoPostProcessing, from the non-empty category lists; its values are
        /// those same list instances.
        /// </summary>
        private readonly IDictionary<string, List<Tuple<DataSlot, Binding, IDataElement, int>>> _schedules = 
            new Dictionary<string, List<Tuple<DataSlot, Binding, IDataElement, int>>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
            {
                throw new ArgumentNullException(@"parentFactory",
                    @"The MDForm510ScheduleBSlotFactory requires a parent slot factory to use by default");
            }

            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);

            // string.Equals is ordinal and case-sensitive here. An element in none of the four
            // categories keeps the parent factory's slot.
            if (data.Item2.Slot.Parent.LastSegment.Id.Equals(IndividualMembersSlotId))
            {
                _individualItems.Add(new Tuple<DataSlot, Binding, IDataElement, int>(slot, data.Item1, data.Item2, sequence));
            }
            else if (data.Item2.Slot.Parent.LastSegment.Id.Equals(FiduciaryMembersSlotId))
            {
                _fiduciaryItems.Add(new Tuple<DataSlot, Binding, IDataElement, int>(slot, data.Item1, data.Item2, sequence));
            }
            else if (data.Item2.Slot.Parent.LastSegment.Id.Equals(PassThroughMembersSlotId))
            {
                _passThroughItems.Add(new Tuple<DataSlot, Binding, IDataElement, int>(slot, data.Item1, data.Item2, sequence));
            }
            else if (data.Item2.Slot.Parent.LastSegment.Id.Equals(CorpMembersSlotId))
            {
                _corpItems.Add(new Tuple<DataSlot, Binding, IDataElement, int>(slot, data.Item1, data.Item2, sequence));
            }
            else
            {
                return slot;
            }

            // Captured elements yield null here and reach the builder only through
            // DoPostProcessing.
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // BuildScheduleDictionary uses Add, so _schedules must be empty on entry. The Clear
            // calls below keep it that way for the next batch.
            BuildScheduleDictionary();
            if (_schedules.Count == 0)
                return;

            foreach (KeyValuePair<string, List<Tuple<DataSlot, Binding, IDataElement, int>>> pair in _schedules)
            {
                ProcessSchedule(pair.Value, builder);
            }

            _schedules.Clear();
            _individualItems.Clear();
            _fiduciaryItems.Clear();
            _passThroughItems.Clear();
            _corpItems.Clear();
        }

        /// <summary>
        /// Empty categories are left out, so ProcessSchedule never receives an empty list from
        /// here.
        /// </summary>
        private void BuildScheduleDictionary()
        {
            if (_individualItems.Any())
            {
                _schedules.Add(IndividualMembersSlotId, _individualItems);
            }
            if (_fiduciaryItems.Any())
            {
                _schedules.Add(FiduciaryMembersSlotId, _fiduciaryItems);
            }
            if (_passThroughItems.Any())
            {
                _schedules.Add(PassThroughMembersSlotId, _passThroughItems);
            }
            if (_corpItems.Any())
            {
                _schedules.Add(CorpMembersSlotId, _corpItems);
            }
        }

        private void ProcessSchedule(IEnumerable<Tuple<DataSlot, Binding, IDataElement, int>> schedule, DataSlotMappingNodeBuilder builder)
        {
            var items = schedule as IList<Tuple<DataSlot, Binding, IDataElement, int>> ?? schedule.ToList();
            // -1 is appended so Max succeeds on an empty sequence, and the copy loop then runs
            // zero times.
            var maxCopy = items.Select(itm => itm.Item3.Slot.Parent.LastSegment.Copy).Concat(new[] { -1 }).Max();
            // start carries across copies: each copy's window begins where the previous one ended
            // unless a tax or credit row moves it.
            var start = 0;
            var scheduleList = new Dictionary<int, Dictionary<int, Dictionary<int, List<Tuple<DataSlot, Binding, IDataElement, int>>>>>();

            // Divide by Copy
            // Divide by Member (16 per Copy unless there are taxes or credits)
            // Iterate Element Groups
            // Build
            for (var schedCopy = 1; schedCopy <= maxCopy; schedCopy++)
            {
                var copyItems = items.Where(i => i.Item3.Slot.Parent.LastSegment.Copy == schedCopy).ToList();
                if (!copyItems.Any()) continue;

                var copyList = new Dictionary<int, Dictionary<int, List<Tuple<DataSlot, Binding, IDataElement, int>>>>();

                // Find the tax and credit elements and determine their count for the current schedule, we will iterate within these parameters
                var member = MaxFormMemberCount;
                var tax = copyItems.Where(i => i.Item3.Slot.LastSegment.Id.Equals(TotalTaxEntryName)).ToList();
                if (tax.Any())
                {
                    // A tax row makes the window start at its element group and adds one slot for
                    // that row.
                    start = tax.First().Item3.Slot.LastSegment.ElementGroup;
                    member++;
                }

                var credit = copyItems.Where(i => i.Item3.Slot.LastSegment.Id.Equals(TotalCreditEntry)).ToList();
                if (credit.Any())
                {
                    // Start from the credit element only if it comes before the current start
                    if (start > credit.First().Item3.Slot.LastSegment.ElementGroup)
                    {
                        start = credit.First().Item3.Slot.LastSegment.ElementGroup;
                    }
                    member++;
                }
                // With no totals, the first copy covers groups 0 through 16 inclusive and the next
                // covers 16 through 32, so boundary group 16 lies in both windows. Items whose
                // element group falls outside their copy's window are not emitted.
                var end = start + member;

                for (var group = start; group <= end; group++)
                {
                    var sibs = copyItems.Where(i => i.Item3.Slot.LastSegment.ElementGroup == group).ToList();
                    if (!sibs.Any()) continue;

                    // The group number is the key at both levels. The emission loops below read
                    // the outer key as the new Member copy.
                    var sibList = new Dictionary<int, List<Tuple<DataSlot, Binding, IDataElement, int>>> { { group, sibs } };
                    copyList.Add(group, sibList);
                }

                scheduleList.Add(schedCopy, copyList);
                start = end;
            }

            // Each item kept in a window is emitted once, with its original sequence passed as the
            // element order.
            foreach (KeyValuePair<int, Dictionary<int, Dictionary<int, List<Tuple<DataSlot, Binding, IDataElement, int>>>>> copies in scheduleList)
            {
                foreach (KeyValuePair<int, Dictionary<int, List<Tuple<DataSlot, Binding, IDataElement, int>>>> sibGroup in copies.Value)
                {
                    var newCopy = sibGroup.Key;
                    foreach (KeyValuePair<int, List<Tuple<DataSlot, Binding, IDataElement, int>>> siblingDict in sibGroup.Value)
                    {
                        foreach (Tuple<DataSlot, Binding, IDataElement, int> itm in siblingDict.Value)
                        {
                            var newSlot = GetNewResultSlot(itm.Item1, newCopy);
                            builder.Add(new DataElement(newSlot, itm.Item3.Value, itm.Item3, itm.Item4));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Member copy is the element group chosen in ProcessSchedule: an item in element group
        /// 5 becomes Member copy 5 under ScheduleB copy 1.
        /// </summary>
        private DataSlot GetNewResultSlot(DataSlot slot, int memberCopy)
        {
            // Rebuild Slot, since we already have copies, we will leave the ScheduleB = 1, and reorder the Member
            var newSlot = ReplaceCopyOnSegment(slot, "ScheduleB", 1);
            return ReplaceCopyOnSegment(newSlot, "Member", memberCopy);
        }
    }
}
