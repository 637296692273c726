/*
 * Prunes the SchA120 TaxableWVOnly choice element of a West Virginia MeF return. The visitor
 * resolves TaxableWVOnly and then checks its Yes branch and its No branch in turn. In each branch,
 * children that hold empty or zero values are removed. If any child was removed, the whole branch
 * is also detached from TaxableWVOnly. Both passes share two scratch lists, which are cleared
 * between them.
 */
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.AgencyWV
{
    /// <summary>
    /// The composition exports register this visitor for the TaxableWVOnly path under several WV
    /// factory names, so the same pruning runs for each of them.
    /// </summary>
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/SchA120/TaxableWVOnly", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.WV", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.WV.NONRES", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.WVC", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.WVP", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.WVS", IsMultiple = true)]
    public class WVCorpTaxableWVOnlyChoiceNodeFixup : IValueNodeVisitor<MefValueNode>
    {
        private static readonly DataSlot Lookup = DataSlot.Parse("ReturnState/ReturnDataState/SchA120/TaxableWVOnly");
        private static readonly DataSlot YesChoiceNodeLookup = DataSlot.Parse("ReturnState/ReturnDataState/SchA120/TaxableWVOnly/Yes");
        private static readonly DataSlot NoChoiceNodeLookup = DataSlot.Parse("ReturnState/ReturnDataState/SchA120/TaxableWVOnly/No");

        public string Name => nameof(WVCorpTaxableWVOnlyChoiceNodeFixup);

        public void Visit(MefValueNode node) {
          // When no TaxableWVOnly node resolves, the return is left unchanged.
          var taxableWvOnlyNodes = ValueNodeResolver.Resolve<MefValueNode>(node, Lookup);
          if (!taxableWvOnlyNodes.Any()) {
            return;
          }
          var taxableWvOnlyElement = taxableWvOnlyNodes.First();
          ValueNode valueNode;
          // The dictionary is keyed by each child's last slot segment id; ToDictionary throws if
          // two non-attribute children share an id.
          Dictionary<string, ValueNode> taxableWvChildren =
              taxableWvOnlyElement.Children.Where(c => c.IsAttribute == false ).ToDictionary(c => c.Slot.LastSegment.Id, c => c);

          List<ValueNode> childrenToBeRemoved = new List<ValueNode>();
          List<ValueNode> valueNodesToBeRemoved = new List<ValueNode>();
          var choice = ValueNodeResolver.Resolve<MefValueNode>(node, YesChoiceNodeLookup);
          if (choice.Any()) {
            MefValueNode yesChoiceRootElement = choice.First();
            Dictionary <string, ValueNode> yesChoiceChlidren =
              yesChoiceRootElement.Children.Where(c => c.IsAttribute == false).ToDictionary(c => c.Slot.LastSegment.Id, c => c);
            // An empty TaxableCapital is the only trigger here, and it removes the entire Yes
            // element, even if the Yes element has other children.
            if (yesChoiceChlidren.TryGetValue("TaxableCapital", out valueNode)
              && valueNode.ValueIsEmpty) {
              valueNodesToBeRemoved.Add(valueNode);
            }

            if (valueNodesToBeRemoved.Count() > 0) {
              valueNodesToBeRemoved.ForEach(trn => yesChoiceRootElement.RemoveChild(trn));
              if (taxableWvChildren.TryGetValue("Yes", out valueNode)) {
                childrenToBeRemoved.Add(valueNode);
              }
              childrenToBeRemoved.ForEach(trn => taxableWvOnlyElement.RemoveChild(trn));
            }
          }
          // Clearing the lists lets the No pass reuse them without removing Yes nodes a second
          // time.
          valueNodesToBeRemoved.Clear();
          childrenToBeRemoved.Clear();

        var choiceNo = ValueNodeResolver.Resolve<MefValueNode>(node, NoChoiceNodeLookup);
          if (!choiceNo.Any()) {
            return;
          }
          MefValueNode noChoiceRootElement = choiceNo.First();
          Dictionary<string, ValueNode> noChoiceChlidren =
            noChoiceRootElement.Children.Where(c => c.IsAttribute == false).ToDictionary(c => c.Slot.LastSegment.Id, c => c);
          if (noChoiceChlidren.TryGetValue("TaxableCapital", out valueNode)
            && valueNode.ValueIsEmpty) {
            valueNodesToBeRemoved.Add(valueNode);
          }
          if (noChoiceChlidren.TryGetValue("ApportionmentFactor", out valueNode)
            && valueNode.Value.Equals("0.000000")) {
            valueNodesToBeRemoved.Add(valueNode);
          }

          // If neither condition held, the No branch is kept as it is.
          if (valueNodesToBeRemoved.Count() <= 0) {
            return;
          }
          valueNodesToBeRemoved.ForEach(trn => noChoiceRootElement.RemoveChild(trn));
          // taxableWvChildren was built before the Yes pass, so it still finds No even after Yes
          // has been removed.
          if (taxableWvChildren.TryGetValue("No", out valueNode)) {
            childrenToBeRemoved.Add(valueNode);
          }
          childrenToBeRemoved.ForEach(trn => taxableWvOnlyElement.RemoveChild(trn));
        }
    }
}
