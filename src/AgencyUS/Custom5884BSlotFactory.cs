/*
 * Defers the 5884B return-data elements during mapping and emits them in post-processing with
 * their copy number rewritten. CreateSlot builds each slot through the parent factory, records it
 * with its element and sequence, and returns null. DoPostProcessing takes copy 1 of page one and
 * every copy of page two, rewrites each slot's copy, and adds the elements to the builder.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Sollavo.Etl.Processing;
using System.ComponentModel.Composition;

namespace Sollavo.Etl.AgencyUS
{
	[Export(typeof(ISlotFactory))]
	[ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.US.1040A", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.US.1040EZ", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true)]
	[ExportMetadata("FactoryNameId", "Return/ReturnData/IRS5884B/", IsMultiple = true)]

	public class Custom5884BSlotFactory : CustomSlotFactoryBase
	{
		private const string x5884BPg1 = "X5884B";
		private const string x5884BPg2 = "X5884B-2";

		private readonly IList<Tuple<DataSlot, IDataElement, int>> items = new List<Tuple<DataSlot, IDataElement, int>>();

		public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
			ISlotFactory parentFactory = null)
		{
			var dataSlot = parentFactory.CreateSlot(destSlot, data, sequence);

			// The recorded list is shared with DoPostProcessing, so every CreateSlot call must
			// come before it.
			items.Add(new Tuple<DataSlot, IDataElement, int>(dataSlot, data.Item2, sequence));

			return null;
		}

		public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
		{
			var numberOfCopies = 0;

			// Ends as the highest parent-segment Copy seen, e.g. copies 1, 3, 2 give 3, or 0 when
			// nothing was recorded.
			foreach (var copy in items.Select(item => item.Item2.Slot.Parent.LastSegment.Copy).Where(copy => copy > numberOfCopies))
			{
				numberOfCopies = copy;
			}

			var elementsGroupedByCopy = new Dictionary<int, List<Tuple<DataSlot, IDataElement, int>>>();

			var firstCopyPg1 =
				items.Where(i => i.Item2.Slot.Parent.LastSegment.Copy == 1 && i.Item2.Slot.Parent.LastSegment.Id.Equals(x5884BPg1))
					.ToList();
			// Key 0 holds only copy 1 of page one, so other page-one copies are not emitted.
			elementsGroupedByCopy.Add(0, firstCopyPg1);

			for (var j = 1; j <= numberOfCopies; j++)
			{
				// The lambda captures j1, a per-iteration copy of the loop variable.
				var j1 = j;

				var copyPage2 = items.Where(i => i.Item2.Slot.Parent.LastSegment.Id.Equals(x5884BPg2) && i.Item2.Slot.Parent.LastSegment.Copy == j1).ToList();

				elementsGroupedByCopy.Add(j, copyPage2);
			}

			foreach (var elementsGroupedCopy in elementsGroupedByCopy)
			{
				var copyElements = elementsGroupedCopy.Value;

				foreach (var elem in copyElements)
				{
					var dataSlot = elem.Item1;
					var element = elem.Item2;
					var sequence = elem.Item3;

					// The copy number written into the slot comes from the element's ElementGroup.
					var newDataSlot = GetNewResultSlot(dataSlot, element.Slot.LastSegment.ElementGroup);

					builder.Add(new DataElement(newDataSlot, element.Value, element, sequence));
				}
			}
			// Clearing lets the same instance gather a fresh batch.
			items.Clear();
			elementsGroupedByCopy.Clear();
			firstCopyPg1.Clear();
		}

		DataSlot GetNewResultSlot(DataSlot slot, int copy)
		{
			return ReplaceCopyOnSegment(slot, "NewHireRtntnCrForRtnWorkerGrp", copy);
		}
	}
}
