using System.Collections.Generic;
using System.Linq;

namespace Sollavo.Etl.Model
{
    /// <summary>
    /// A node of the value tree: one instance of a slot segment, with its value and children.
    /// </summary>
    public class ValueNode
    {
        private readonly List<ValueNode> _children = new List<ValueNode>();

        public ValueNode(DataSlotSegment segment)
        {
            Segment = segment;
        }

        public DataSlotSegment Segment { get; private set; }

        public object Value { get; set; }

        /// <summary>
        /// True when the node's own value is null or empty text; children are not considered.
        /// </summary>
        public bool ValueIsEmpty
        {
            get { return Value == null || Value.ToString().Length == 0; }
        }

        /// <summary>
        /// The key by which the writer orders siblings.
        /// </summary>
        public int OutputOrder { get; set; }

        public bool IsAttribute { get; set; }

        public ValueNode Parent { get; private set; }

        public ValueNode Root
        {
            get { return Parent == null ? this : Parent.Root; }
        }

        /// <summary>
        /// The live list of children, attributes included.
        /// </summary>
        public IEnumerable<ValueNode> Children
        {
            get { return _children; }
        }

        public bool HasChildren
        {
            get { return _children.Count > 0; }
        }

        /// <summary>
        /// The absolute slot of the node, from the root down.
        /// </summary>
        public DataSlot Slot
        {
            get
            {
                var segments = new List<DataSlotSegment>();
                for (var node = this; node != null; node = node.Parent)
                {
                    segments.Insert(0, node.Segment);
                }
                return new DataSlot(segments);
            }
        }

        /// <summary>
        /// Returns the child with the segment's id and copy (copy 0 matching any), or null. When
        /// asked to, a missing child is created and attached, at copy 1 for a copy-0 segment, and
        /// sorts after its existing siblings.
        /// </summary>
        public ValueNode GetChild(DataSlotSegment segment, bool insertRepeatingNodeIfNotFound = false)
        {
            var child = _children.FirstOrDefault(c => c.Segment.Id == segment.Id && (segment.Copy == 0 || c.Segment.Copy == segment.Copy));
            if (child != null || !insertRepeatingNodeIfNotFound)
            {
                return child;
            }
            child = CreateChild(segment.Copy == 0 ? segment.With(segment.Id, 1) : segment);
            var sameId = _children.LastOrDefault(c => c.Segment.Id == segment.Id);
            child.OutputOrder = sameId != null ? sameId.OutputOrder : _children.Select(c => c.OutputOrder).DefaultIfEmpty().Max();
            AddChild(child);
            return child;
        }

        /// <summary>
        /// Detaches a direct child; false when the node is not one.
        /// </summary>
        public bool RemoveChild(ValueNode child)
        {
            if (!_children.Remove(child))
            {
                return false;
            }
            child.Parent = null;
            return true;
        }

        /// <summary>
        /// Attaches the node as the last child, detaching it from any other parent first.
        /// </summary>
        public void AddChild(ValueNode child)
        {
            if (child.Parent != null)
            {
                child.Parent.RemoveChild(child);
            }
            child.Parent = this;
            _children.Add(child);
        }

        /// <summary>
        /// Makes a child of this node's own kind.
        /// </summary>
        protected virtual ValueNode CreateChild(DataSlotSegment segment)
        {
            return new ValueNode(segment);
        }
    }
}
