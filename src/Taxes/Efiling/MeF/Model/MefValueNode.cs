using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Model.Values;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;

namespace Sollavo.Etl.Taxes.Efiling.MeF.Model
{
    /// <summary>
    /// A value node of an e-file return, with the schema facts it is written by.
    /// </summary>
    public class MefValueNode : ValueNode
    {
        public MefValueNode(DataSlotSegment segment) : base(segment)
        {
        }

        /// <summary>
        /// How the node is written: an element or attribute info of the schema.
        /// </summary>
        public SchemaInfoBase NodeInfo { get; set; }

        public ElementInfo ElementInfo
        {
            get { return NodeInfo as ElementInfo; }
        }

        /// <summary>
        /// The mapped data element the node came from; null for nodes that visitors create.
        /// </summary>
        public IDataElement Element { get; set; }

        /// <summary>
        /// Sets the node's value from a data value.
        /// </summary>
        public ConstDataValue DataValue
        {
            set { Value = value == null ? null : value.Value; }
        }

        /// <summary>
        /// True when the schema asks for at least one occurrence under the node's parent.
        /// </summary>
        public bool IsRequired
        {
            get { return ElementInfo != null && ElementInfo.MinOccurs > 0; }
        }

        /// <summary>
        /// True when the node is required and so is every ancestor, so no valid return lacks it.
        /// </summary>
        public bool MustExist
        {
            get
            {
                var parent = Parent as MefValueNode;
                return IsRequired && (parent == null || parent.MustExist);
            }
        }

        /// <summary>
        /// True when no child holds a value of its own.
        /// </summary>
        public bool ChildrenAreEmpty
        {
            get { return Children.All(c => c.ValueIsEmpty); }
        }

        /// <summary>
        /// True when a node two or more levels below holds a value.
        /// </summary>
        public bool HasAnyNonEmptyGrandchildren
        {
            get { return Children.SelectMany(c => c.Children).Any(HoldsValue); }
        }

        private static bool HoldsValue(ValueNode node)
        {
            return !node.ValueIsEmpty || node.Children.Any(HoldsValue);
        }

        protected override ValueNode CreateChild(DataSlotSegment segment)
        {
            return new MefValueNode(segment);
        }
    }
}
