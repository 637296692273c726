using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.AgencyCA
{
	/// <summary>
	/// Registered for two visitor factories and four lookup paths; the same instance prunes every
	/// listed schedule node, so a new path needs both an export entry and a lookup slot.
	/// </summary>
	[Export(typeof(IValueNodeVisitor<MefValueNode>))]
	[ExportMetadata("VisitorFactoryName", "MEF.CA", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CA.NONRES", IsMultiple = true)]
	[ExportMetadata("NodeLookupXPath", "CA-Return/CA-ReturnData/CAScheduleD-1/CAOrdinaryGainLossAdj/OrdinaryGainLossAdjustment", IsMultiple = true)]
	[ExportMetadata("NodeLookupXPath", "CA-Return/CA-ReturnData/CAForm540NRScheduleD/CapitalAsset", IsMultiple = true)]
	[ExportMetadata("NodeLookupXPath", "CA-Return/CA-ReturnData/CAForm540ScheduleD/CapitalAsset", IsMultiple = true)]
	[ExportMetadata("NodeLookupXPath", "CA-Return/CA-ReturnData/CAForm540NRScheduleD/CapitalGainLossDifference", IsMultiple = true)]
	public class CASchDChoiceNodeVisitor : IValueNodeVisitor<MefValueNode>
	{
		private static readonly DataSlot CAOrdinaryGainLossAdjLookup = DataSlot
			.Parse("CA-Return/CA-ReturnData/CAScheduleD-1/CAOrdinaryGainLossAdj/OrdinaryGainLossAdjustment")
			.ToNonInstanceSlot();

		private static readonly DataSlot CAForm540SchDCapAssetLookup = DataSlot
			.Parse("CA-Return/CA-ReturnData/CAForm540ScheduleD/CapitalAsset")
			.ToNonInstanceSlot();

		private static readonly DataSlot CAForm540NRSchDCapAssetLookup = DataSlot
			.Parse("CA-Return/CA-ReturnData/CAForm540NRScheduleD/CapitalAsset")
			.ToNonInstanceSlot();

		private static readonly DataSlot CAForm540NRSchDCapGainLossDiffLookup = DataSlot
			.Parse("CA-Return/CA-ReturnData/CAForm540NRScheduleD/CapitalGainLossDifference")
			.ToNonInstanceSlot();

		public string Name { get { return "CASchDChoiceNodeVisitor"; } }

		public void Visit(MefValueNode node)
		{
			List<MefValueNode> nodesToConsider =
				new List<MefValueNode>();
			// All four lookups are gathered into one list before any removal, so pruning one
			// schedule cannot change what the other lookups return.
			nodesToConsider.AddRange(ValueNodeResolver.Resolve<MefValueNode>(node, CAForm540SchDCapAssetLookup).ToList());
			nodesToConsider.AddRange(ValueNodeResolver.Resolve<MefValueNode>(node, CAOrdinaryGainLossAdjLookup).ToList());
			nodesToConsider.AddRange(ValueNodeResolver.Resolve<MefValueNode>(node, CAForm540NRSchDCapAssetLookup).ToList());
			nodesToConsider.AddRange(ValueNodeResolver.Resolve<MefValueNode>(node, CAForm540NRSchDCapGainLossDiffLookup).ToList());

			if (!(nodesToConsider.Any()))
			{
				return; // Do nothing
			}

			List<MefValueNode> nodesToRemove = new List<MefValueNode>();

			foreach (var n in nodesToConsider)
			{
				// Only children whose schema marks them as choice elements are grouped, keyed by
				// choice id; ordinary children are never removal candidates here.
				var choices = n.Children.OfType<MefValueNode>()
					.Where(c => c.ElementInfo != null && c.ElementInfo.IsChoiceElement)
					.GroupBy(c => c.ElementInfo.ChoiceInfo.Id)
					.Select(g => new
						{
							ChoiceGroupId = g.Key,
							Cases = g
						}
					);

				if (choices.Any())
				{
					// The choice definition comes from the schema root of the owning node, so each
					// group's MinOccurs is read from the schema rather than the data.
					SchemaInfo rootInfo = n.ElementInfo.Root;

					nodesToRemove.AddRange(choices
						.Select(choiceGroup => new
						{
							choiceGroup,
							choice = rootInfo.GetChoice(choiceGroup.ChoiceGroupId)
						})
						.Select(c => c.choiceGroup.Cases.Where(choiceNode => CanRemove(c.choice, choiceNode)))
						.SelectMany(i => i) // This flattens a double collection into a single collection
						.ToList()
					);
				}
			}

			if (nodesToRemove.Count == 0)
			{
				return;
			}

			// Removal runs only after every node has been judged; removing while enumerating would
			// change the children being grouped.
			nodesToRemove.ForEach(de =>
			{
				de.Parent.RemoveChild(de);
			});
		}

		private static bool NodeValueIsDefaultValue(ValueNode node)
		{
			// Concatenating with an empty string turns a null value into text without throwing.
			string value = node.Value + "";

			// A false flag or a zero amount counts as empty, so a case holding only "0" or "False"
			// can be pruned.
			return value.Equals("False") || value.Equals("0");
		}

		private static bool NodeValueIsEmpty(MefValueNode node)
		{
			return node.ValueIsEmpty || NodeValueIsDefaultValue(node);
		}

		// An empty node is only one that is:
		// - Not required
		// - Has no value
		// - Has no children nodes
		// - Has no grandchildren nodes
		private static bool NodeIsNotRequiredAndEmpty(MefValueNode node, bool grandChildrenAreEmpty)
		{
			return !(node.IsRequired) && NodeValueIsEmpty(node) && node.ChildrenAreEmpty && grandChildrenAreEmpty;
		}

		// An empty choice group is one that is:
		// - Not required
		// - Owning node has no value
		// - Owning node has no children
		// - Owning node has no grandchildren
		private static bool ChoiceIsNotRequiredAndNodeEmpty(ChoiceInfo choice, MefValueNode node, bool grandChildrenAreEmpty)
		{
			// MinOccurs of 0 means the schema lets the whole choice be absent, even when the node
			// itself is required.
			return choice.MinOccurs == 0 && NodeValueIsEmpty(node) && node.ChildrenAreEmpty && grandChildrenAreEmpty;
		}

		private static bool HasValueOrChildrenHaveValue(MefValueNode node)
		{
			return !NodeValueIsEmpty(node) || !node.ChildrenAreEmpty;
		}

		// A non-empty node because:
		// - Current node is empty
		// - Current node has no children
		// - Current node has no grandchildren
		// - There IS a non-empty case for the owning choice
		private static bool NodeIsEmptyAndChoiceHasNonEmptyNode(MefValueNode node, bool hasNonEmptyCases, bool grandChildrenAreEmpty)
		{
			return NodeValueIsEmpty(node) && node.ChildrenAreEmpty && grandChildrenAreEmpty && hasNonEmptyCases;
		}

		/// <summary>
		/// Despite the name, no position check is made: with no populated cases, any choice element
		/// whose raw value is null or zero-length is removable, while "0" or "False" values are
		/// kept.
		/// </summary>
		private static bool AllNodesAreEmptyAndNodeIsNotFirstChoiceOption(MefValueNode node, bool hasNonEmptyCases)
		{
			if (hasNonEmptyCases)
			{
				return false;
			}

			if (!node.ElementInfo.IsChoiceElement)
			{
				return false;
			}

			object value = node.Value;
			return value == null || value.ToString().Length == 0;
		}

		private static bool CanRemove(ChoiceInfo choiceInfo, MefValueNode node)
		{
			// Flag if all grandchildren (the ones underneath node) are empty
			bool grandChildrenAreEmpty = !(node.HasAnyNonEmptyGrandchildren);

			bool nodeIsNotRequiredAndEmpty = NodeIsNotRequiredAndEmpty(node, grandChildrenAreEmpty);

			bool emptyChoice = ChoiceIsNotRequiredAndNodeEmpty(choiceInfo, node, grandChildrenAreEmpty);

			// Gain, loss and Fed-versus-CA difference cases are judged only on their own
			// emptiness; they skip the populated-sibling rules below.
			if (node.ElementInfo.FullName.EndsWith("FedMoreThanCA") ||
					node.ElementInfo.FullName.EndsWith("FedLessThanCA") ||
					node.ElementInfo.FullName.EndsWith("Loss") ||
					node.ElementInfo.FullName.EndsWith("Gain"))
			{
				return
					nodeIsNotRequiredAndEmpty
						||     // Current node is NOT required and node is empty
						emptyChoice
						||     // Current choice is NOT required and entire node is empty
						!(node.MustExist) && node.ValueIsEmpty;
			}

			// Computed from this node's own children and grandchildren, not from the sibling cases
			// in the same choice group.
			bool hasNonEmptyCases = node.Children.OfType<MefValueNode>().Where(HasValueOrChildrenHaveValue).Any()
				 || !(grandChildrenAreEmpty);

			return
					nodeIsNotRequiredAndEmpty
						||  // Current node is NOT required and node is empty
						emptyChoice
						||  // Current choice is NOT required and entire node is empty
				NodeIsEmptyAndChoiceHasNonEmptyNode(node, hasNonEmptyCases, grandChildrenAreEmpty)
						|| // This is the special case where we have an empty node and choice has another populated node
				AllNodesAreEmptyAndNodeIsNotFirstChoiceOption(node, hasNonEmptyCases);
			// This is the special case where all nodes using the choice are empty
			// but we don't want to mistake an empty first node for that
		}
	}
}
