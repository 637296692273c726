using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;

namespace Sollavo.Etl.AgencyCA
{
	/// <summary>
	/// Removes an empty allowable contributions choice node (A or B) of ScheduleR6,
	/// removing the B node when both are empty
	/// </summary>
	[Export(typeof(IValueNodeVisitor<MefValueNode>))]
	[ExportMetadata("VisitorFactoryName", "MEF.CAC", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CAS", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CAP", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CAP.568", IsMultiple = true)]
	[ExportMetadata("NodeLookupXPath", "CA-Return/CA-ReturnData/CAScheduleR/ScheduleR6", IsMultiple = true)]
	public class CASchRChoiceNodeVisitor : IValueNodeVisitor<MefValueNode>
	{
		/// <summary>
		/// Unlike the Schedule D slots, these are not converted to non-instance slots.
		/// </summary>
		private static readonly DataSlot Lookup = DataSlot.Parse("CA-Return/CA-ReturnData/CAScheduleR/ScheduleR6");

		private static readonly DataSlot ChoiceANodeLookup =
			DataSlot.Parse("CA-Return/CA-ReturnData/CAScheduleR/ScheduleR6/AllowableContributionsA");

		private static readonly DataSlot ChoiceBNodeLookup =
			DataSlot.Parse("CA-Return/CA-ReturnData/CAScheduleR/ScheduleR6/AllowableContributionsB");

		public string Name
		{
			get { return "CASchRChoiceNodeVisitor"; }
		}

		public void Visit(MefValueNode node)
		{
			List<MefValueNode> candidateNodes = ValueNodeResolver.Resolve<MefValueNode>(node, Lookup).ToList();

			if (!(candidateNodes.Any()))
			{
				return; // Do nothing
			}

			// Get the parent node
			MefValueNode parentNode = candidateNodes.First();

			// Column A and B allow the filer to indicate individual amounts.
			MefValueNode columnANode =
				ValueNodeResolver.Resolve<MefValueNode>(node, ChoiceANodeLookup).ToList().FirstOrDefault();

			MefValueNode columnBNode =
				ValueNodeResolver.Resolve<MefValueNode>(node, ChoiceBNodeLookup).ToList().FirstOrDefault();

			// Both columns must exist; if either is absent the schedule is already down to one
			// choice and nothing is pruned.
			if ((columnANode == null) || (columnBNode == null))
			{
				return; // Do nothing
			}

			// Only ValueIsEmpty is checked, so a column holding "0" or populated children still
			// counts as filled.
			bool aIsEmpty = columnANode.ValueIsEmpty;
			bool bIsEmpty = columnBNode.ValueIsEmpty;

			// Exactly one column is always kept when both are empty, because the choice still has
			// to appear once in the filing.
			if (aIsEmpty && bIsEmpty)
			{
				// Both are empty: keep A node, remove B node
				parentNode.RemoveChild(columnBNode);
			}
			else if (aIsEmpty)
			{
				// Remove A node
				parentNode.RemoveChild(columnANode);
			}
			else if (bIsEmpty)
			{
				// Remove B node
				parentNode.RemoveChild(columnBNode);
			}
		}
	}
}
