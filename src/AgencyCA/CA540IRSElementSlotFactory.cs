/*
 * Collects CA return elements whose slots come from the parent factory, holds them back from
 * normal output, and emits them later with an "irs:" prefix stripped from the slot's last segment.
 * CreateSlot groups each element by the parent of its source slot and records its sequence and
 * computed slot. DoPostProcessing must run afterwards to add the elements to the builder in
 * sequence order within each group. It then empties the shared dictionary so the next pass starts
 * fresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyCA
{
	[Export(typeof(ISlotFactory))]
	[ExportMetadata("SessionTargetId", "MEF.CA", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.CA.NONRES", IsMultiple = true)]
	[ExportMetadata("FactoryNameId", "CA-Return", IsMultiple = true)]
	public class CA540IRSElementSlotFactory : CustomSlotFactoryBase
	{
		/// <summary>
		/// Keyed by the source slot's parent; each entry holds the binding, the source element, the
		/// sequence and the slot returned by the parent factory.
		/// </summary>
		readonly Dictionary<DataSlot, List<Tuple<Binding, IDataElement, int, DataSlot>>> slots =
			new Dictionary<DataSlot, List<Tuple<Binding, IDataElement, int, DataSlot>>>();

		const string irsNsPrefix = "irs:";

		public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
		{
			if (parentFactory == null)
			{
				throw new EtlException("ParentFactory must not be null");
			}

			var returnSlot = parentFactory.CreateSlot(destSlot, data, sequence);
			var binding = data.Item1;
			var element = data.Item2;
			var slot = data.Item2.Slot.Parent;
			var lookup = slots.GetOrAdd(slot,
				() => new List<Tuple<Binding, IDataElement, int, DataSlot>>());
			var tuple = Tuple.Create(binding, element, sequence, returnSlot);
			lookup.Add(tuple);
			// Returning null defers output, so the element reaches the builder only through
			// DoPostProcessing.
			return null;
		}

		public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
		{
			if (slots.Count == 0)
			{
				return;
			}

			foreach (var parentGroup in slots)
			{
				var elements = parentGroup.Value;

				// OrderBy is stable, so entries with equal sequence keep the order in which
				// CreateSlot recorded them.
				var sorted = elements.OrderBy(t => t.Item3).ToList();
				if (sorted.Count == 0)
				{
					continue;
				}

				foreach (var pair in sorted)
				{
					var returnSlot = pair.Item4;
					var sequence = pair.Item3;
					var element = pair.Item2;

					string lastSegment = returnSlot.LastSegment.Id;
					if (lastSegment.ContainsIgnoreCase(irsNsPrefix))
					{
						// Drops the first four characters, so an id such as "irs:Amount" becomes
						// "Amount".
						lastSegment = lastSegment.Remove(0, irsNsPrefix.Length);
					}

					returnSlot = ReplaceNameOnSegment(returnSlot, returnSlot.LastSegment.Id, lastSegment);

					builder.Add(new DataElement(returnSlot, element.Value, element, sequence));
				}
			}

			slots.Clear();
		}
	}
}
