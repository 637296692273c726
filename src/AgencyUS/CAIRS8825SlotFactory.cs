/*
 * Renumbers slots for CA return IRS 8825 data so that rental groups from several source copies
 * land in one continuous sequence. CreateSlot asks the parent factory for a slot and drops some
 * source copies. It holds back rental address and income/expense elements in two lists and passes
 * the rest through after adjusting the IRS8825 copy. DoPostProcessing then computes each held
 * element's group copy from its source copy and element group, emits it to the builder and clears
 * both lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUS
{
	[Export(typeof(ISlotFactory))]
	[ExportMetadata("SessionTargetId", "MEF.CAP.568", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.CAP", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.CAS", IsMultiple = true)]
	[ExportMetadata("FactoryNameId", "CA-Return/CA-ReturnData/IRS8825", IsMultiple = true)]
	public class CAIRS8825SlotFactory : CustomSlotFactoryBase
	{
		readonly List<Tuple<int, IDataElement, DataSlot, int, int>> _rentalIncomeExpenses = new List<Tuple<int, IDataElement, DataSlot, int, int>>();
		readonly List<Tuple<int, IDataElement, DataSlot, int>> _rentalAddresses = new List<Tuple<int, IDataElement, DataSlot, int>>();

		public override DataSlot CreateSlot( DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null )
		{
			if( parentFactory == null )
			{
				throw new ArgumentNullException( "parentFactory",
					"The CustomFormGroupSlotFactory requires a parent slot factory to use by default" );
			}

			DataSlot returnSlot = parentFactory.CreateSlot( destSlot, data, sequence );

			// The source slot needs at least three segments, since segments 1 and 2 are read by
			// index.
			var sourceSegments = data.Item2.Slot.Segments.ToArray();

			DataSlotSegment ca8825Segment = sourceSegments[1];
			DataSlotSegment segment = sourceSegments[2];

			int copyNum = segment.Copy;
			// Elements from a "-2" source segment are counted one copy higher.
			if( segment.Id.Contains( "CA8825-2" ) ||
			    segment.Id.Contains( "X8825-2" ) )
			{
				copyNum++;
			}

			if( segment.Id.Contains( "X8825-2" ) &&
			    ca8825Segment.Id.Contains( "PP" ) )
			{
				// Returning null drops this element from the output.
				return null;
			}

			if( destSlot.Id.Contains( "RentalIncomeExpensesGrp" ) )
			{
				// Returning null defers these elements; their copy and element group are fixed
				// later in DoPostProcessing.
				_rentalIncomeExpenses.Add(
					Tuple.Create( data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, returnSlot,
					              copyNum, sequence ) );
				return null;
			}

			if( destSlot.Id.Contains( "RentalAddressGrp" ) )
			{
				_rentalAddresses.Add(
					Tuple.Create( data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, returnSlot,
					              copyNum ) );
				return null;
			}

			returnSlot = ReplaceCopyOnSegment( returnSlot, "IRS8825" );

			return returnSlot;
		}

		public override void DoPostProcessing( DataSlotMappingNodeBuilder builder )
		{
			foreach( Tuple<int, IDataElement, DataSlot, int> t in
				_rentalAddresses.OrderBy( t => t.Item4 )
					.ThenBy( t => t.Item1 ) )
			{
				int elementGroup = 0;
				if( t.Item4 == 1 )
				{
					elementGroup = t.Item1;
				}
				else
				{
					elementGroup = t.Item1 - 4;
				}

				// Four groups per copy: copy 1 with group 3 gives 3, while copy 3 with group 6
				// gives elementGroup 2 and a copy of 8 + 2 = 10.
				int copy = ( t.Item4 - 1 ) * 4 + elementGroup;

				DataSlot returnSlot = ReplaceCopyOnSegment( t.Item3, "RentalAddressGrp", copy );
				returnSlot = ReplaceCopyOnSegment( returnSlot, "IRS8825" );

				builder.Add( new DataElement( returnSlot, t.Item2.Value, t.Item2, t.Item2.Order ) );
			}
			foreach( Tuple<int, IDataElement, DataSlot, int, int> t in
				_rentalIncomeExpenses.OrderBy( t => t.Item4 )
					.ThenBy( t => t.Item1 ) )
			{
				int elementGroup = 0;
				if( t.Item4 == 1 )
				{
					elementGroup = t.Item1;
				}
				else
				{
					elementGroup = t.Item1 - 4;
				}

				int copy = ( t.Item4 - 1 ) * 4 + elementGroup;

				DataSlot returnSlot = ReplaceCopyOnSegment( t.Item3, "RentalIncomeExpensesGrp", copy );
				if (t.Item3.Id.Contains("OtherRentalRealEstExpenseGrp"))
				{
					// The nested expense group takes its copy from the sequence recorded in
					// CreateSlot.
					returnSlot = ReplaceCopyOnSegment(returnSlot, "OtherRentalRealEstExpenseGrp", t.Item5);
				}
				returnSlot = ReplaceCopyOnSegment( returnSlot, "IRS8825" );

				builder.Add( new DataElement( returnSlot, t.Item2.Value, t.Item2, t.Item2.Order ) );
			}

			// Clearing both lists keeps held elements from carrying into the next pass.
			_rentalAddresses.Clear();
			_rentalIncomeExpenses.Clear();
		}
	}
}
