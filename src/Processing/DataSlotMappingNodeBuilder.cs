using System.Collections.Generic;
using System.Linq;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;

namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// Collects the mapped elements of a target, in the order they are added, and builds the value
    /// node tree from them.
    /// </summary>
    public class DataSlotMappingNodeBuilder : IDataElementSet
    {
        private readonly List<IDataElement> _elements = new List<IDataElement>();

        public DataSlotMappingNodeBuilder(IDataElementProcessorContext context)
        {
            Context = context;
        }

        public IDataElementProcessorContext Context { get; private set; }

        public IEnumerable<IDataElement> Elements
        {
            get { return _elements; }
        }

        public void Add(IDataElement element)
        {
            _elements.Add(element);
        }

        /// <summary>
        /// Builds one node per slot instance, with each element's value on its last node. A node
        /// takes its Element, OutputOrder and NodeInfo from the element that first reaches it, and
        /// is an attribute where the schema declares one; a later element at the same slot
        /// replaces the value and Element. Null when no element was added.
        /// </summary>
        public MefValueNode Build(SchemaInfo schema)
        {
            schema = schema ?? new SchemaInfo();
            MefValueNode root = null;
            foreach (var element in _elements)
            {
                var segments = element.Slot.Segments.ToArray();
                if (root == null)
                {
                    root = new MefValueNode(segments[0].Copy == 0 ? segments[0].With(segments[0].Id, 1) : segments[0]);
                    Describe(root, element, schema);
                }
                else if (root.Segment.Id != segments[0].Id)
                {
                    throw new EtlException("The slot " + element.Slot + " is not under the root " + root.Segment.Id + ".");
                }
                var node = root;
                foreach (var segment in segments.Skip(1))
                {
                    var child = (MefValueNode)node.GetChild(segment);
                    if (child == null)
                    {
                        child = (MefValueNode)node.GetChild(segment, true);
                        Describe(child, element, schema);
                    }
                    node = child;
                }
                node.Value = element.Value;
                node.Element = element;
            }
            return root;
        }

        private static void Describe(MefValueNode node, IDataElement element, SchemaInfo schema)
        {
            node.Element = element;
            node.OutputOrder = element.Order;
            node.NodeInfo = schema.GetElement(node.Slot.Id);
            node.IsAttribute = node.NodeInfo is AttributeInfo;
        }
    }
}
