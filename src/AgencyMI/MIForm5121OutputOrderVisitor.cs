/*
 * Reassigns output order values among the Form5118, Form5119, Form5120 and Form5121 nodes under a
 * visited node so that their output orders ascend when read in form number order. Visit gathers
 * the four form lists. It stops unless Form5121 and at least one of the other forms exist. It then
 * sorts the nodes by form number and then by existing order, and repeatedly swaps orders between
 * neighbours through SwapOutputOrder. Only the OutputOrder values move; the nodes and the set of
 * order values stay the same.
 */
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.AgencyMI
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.MI", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MI.MICR", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MI.MICR7", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/Form5121", IsMultiple = true)]
    public class MIForm5121OutputOrderVisitor : IValueNodeVisitor<MefValueNode>
    {
        private static readonly DataSlot Form5118Lookup = DataSlot.Parse("ReturnState/ReturnDataState/Form5118");
        private static readonly DataSlot Form5119Lookup = DataSlot.Parse("ReturnState/ReturnDataState/Form5119");
        private static readonly DataSlot Form5120Lookup = DataSlot.Parse("ReturnState/ReturnDataState/Form5120");
        private static readonly DataSlot Form5121Lookup = DataSlot.Parse("ReturnState/ReturnDataState/Form5121");

        public string Name
        {
            get
            {
                return "MIForm5121OutputOrderVisitor";
            }
        }

        public void Visit(MefValueNode node)
        {
            var form5121List = ValueNodeResolver.Resolve<MefValueNode>(node, Form5121Lookup).ToList();
            if (!form5121List.Any()) return;

            var form5118List = ValueNodeResolver.Resolve<MefValueNode>(node, Form5118Lookup).ToList();
            var form5119List = ValueNodeResolver.Resolve<MefValueNode>(node, Form5119Lookup).ToList();
            var form5120List = ValueNodeResolver.Resolve<MefValueNode>(node, Form5120Lookup).ToList();

            if (!form5118List.Any() && !form5119List.Any() && !form5120List.Any()) return;

            // The key is form number plus output order, so Dictionary.Add throws if two nodes of
            // one form share an output order.
            var outputOrderDict = new Dictionary<Tuple<int, int>, MefValueNode>();

            foreach (var form in form5118List) outputOrderDict.Add(Tuple.Create(5118, form.OutputOrder), form);
            foreach (var form in form5119List) outputOrderDict.Add(Tuple.Create(5119, form.OutputOrder), form);
            foreach (var form in form5120List) outputOrderDict.Add(Tuple.Create(5120, form.OutputOrder), form);
            foreach (var form in form5121List) outputOrderDict.Add(Tuple.Create(5121, form.OutputOrder), form);

            // The list keeps this order while the passes exchange only OutputOrder values. For
            // example, Form5118 at order 4 and Form5121 at order 2 end as 2 and 4.
            var sortedForms = outputOrderDict.OrderBy(f => f.Key.Item1).ThenBy(f => f.Key.Item2).ToList();
            // Compares neighbouring forms pairwise, one pass per form after the first, so the output
            // orders end ascending in form number order; one entry runs no iterations.
            for (int pass = 1; pass < sortedForms.Count; pass++)
            {
                for (int i = 0; i < sortedForms.Count - 1; i++)
                {
                    SwapOutputOrder(sortedForms[i].Value, sortedForms[i + 1].Value);
                }
            }
        }

        /// <summary>
        /// Swaps only when the earlier node's order is larger; equal orders are left unchanged.
        /// </summary>
        private void SwapOutputOrder(MefValueNode a, MefValueNode b)
        {
            if (a.OutputOrder > b.OutputOrder)
            {
                var newOutputOrder = a.OutputOrder;
                a.OutputOrder = b.OutputOrder;
                b.OutputOrder = newOutputOrder;
            }
        }
    }
}
