namespace Sollavo.Etl.AgencyCO
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;

    using Sollavo.Etl.Model;
    using Sollavo.Etl.Model.Values;
    using Sollavo.Etl.Taxes.Efiling;
    using Sollavo.Etl.Taxes.Efiling.MeF.Model;
    using Sollavo.Etl.Taxes.Efiling.MeF.Schema;

    /// <summary>
    /// Moves each IRS-prefixed child out of its WithholdingForms node into a new WithholdingForms
    /// node of its own, numbered after the highest existing copy.
    /// </summary>
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.CO", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.COC", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.COP", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.COS", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/WithholdingForms", IsMultiple = true)]
    public class COWithholdingFixup : IValueNodeVisitor<MefValueNode>
    {
        public string Name
        {
            get
            {
                return "COWithholdingFixup";
            }
        }

        private static readonly DataSlot Lookup;
                                          
        private static readonly DataSlot ElementLookup;
        
        static COWithholdingFixup()
        {
            // Resolved once per type, so every visit uses the same lookup slots.
            Lookup = DataSlot.Parse("ReturnState/ReturnDataState/WithholdingForms");
            ElementLookup = DataSlot.Parse("ReturnState/ReturnDataState/WithholdingForms/WithholdingForm").ToNonInstanceSlot();
        }

        public void Visit(MefValueNode node)
        {
            // Returns without changes when the return holds no WithholdingForms node.
            List<MefValueNode> nodes =
                ValueNodeResolver.Resolve(node, Lookup).
                    ToList();

            if (!nodes.Any())
            {
                return;
            }

            var importedForms = new List<MefValueNode>();

            //  will contain any empty nodes after the STXML data has been extracted and replaced.
            var emptyNodes = new List<MefValueNode>();

            // ToList takes a snapshot first, so children can be removed while the loop runs.
            foreach (MefValueNode localNode in nodes)
            {
                //  Extract any nodes whose names start with "IRS".
                //  This will cause child nodes of type IRSxxx to be removed.
                localNode.Children.Cast<MefValueNode>().Where(
                    c => !c.IsAttribute
                         && c.Segment.Id.StartsWith("IRS")).ToList().ForEach(
                             ce =>
                                 {
                                     localNode.RemoveChild(ce);
                                     importedForms.Add(ce);

                                     // Only a node that loses its last child is queued for
                                     // removal; attributes are never removed, so a node that keeps
                                     // any stays.
                                     if (!localNode.HasChildren)
                                     {
                                         emptyNodes.Add(localNode);
                                     }
                                 });
            }

            // Captured before empty nodes are removed, so the parent and copy are still known even
            // if the last node itself is dropped.
            MefValueNode last = nodes.Last();
            ValueNode lastParent = last.Parent;
            int copy = nodes.Max(n => n.Segment.Copy);
            string segId = last.Segment.Id;

            //  Clean up nodes that are now empty
            if (emptyNodes.Any())
            {
                emptyNodes.ForEach(n => n.Parent.RemoveChild(n));
            }

            // Lookup well-known, common info that we'll use for creating new nodes
            SchemaInfoBase ourRootInfo = node.NodeInfo.Root.GetElement(Lookup.Id);
            SchemaInfoBase nonInstanceInfo = node.NodeInfo.Root.GetElement(ElementLookup.Id);

            //  Actually add the imported forms
            foreach (MefValueNode form in importedForms)
            {
                // New copies continue after the highest existing one; if that copy is 2, three
                // imported forms get copies 3, 4 and 5.
                copy++;
                var withhold =
                    (MefValueNode)
                    lastParent.GetChild(new DataSlotSegment(segId, copy), true);
                
                withhold.NodeInfo = ourRootInfo;

                var withholdingForm =
                    (MefValueNode)withhold.GetChild(new DataSlotSegment("WithholdingForm", 1), true);
                
                // The WithholdingForm element holds the moved form's segment id, for example
                // IRS1099R.
                withholdingForm.DataValue = ConstDataValue.Create(form.Segment.Id, true);
                withholdingForm.NodeInfo = nonInstanceInfo;

                // The form is attached beside the WithholdingForm element inside the new
                // container.
                withhold.AddChild(form);
            }
        }
    }
}
