/*
 * Tests the slot model and the value tree. It covers how DataSlot.Parse reads copies, element
 * groups and parents, how Resolve finds nodes by path within a subtree, and how GetChild and
 * RemoveChild create, find and detach children.
 */
using System.Linq;
using Sollavo.Etl;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Core
{
    public class ValueModelTests
    {
        [Fact]
        public void ParseReadsNumbersAndIgnoresTrailingSlash()
        {
            // Segments without brackets get copy 0, Form[2] gets copy 2, and Row[1;3;6] gets copy
            // 1 with group 3 and original group 6; the trailing slash adds no segment.
            var slot = DataSlot.Parse("R/Data/Form[2]/Row[1;3;6]/");

            Assert.Equal("R/Data/Form/Row", slot.Id);
            Assert.Equal(4, slot.SegmentCount);
            Assert.Equal(new[] { 0, 0, 2, 1 }, slot.Segments.Select(s => s.Copy));
            Assert.Equal(3, slot.LastSegment.ElementGroup);
            Assert.Equal(6, slot.LastSegment.OriginalElementGroup);
            // With no third number, the original group equals the group.
            Assert.Equal(3, DataSlot.Parse("A/B[1;3]").LastSegment.OriginalElementGroup);
            Assert.Equal(DataSlot.Parse("R/Data/Form[2]"), slot.Parent);
            // Slots that differ only in element group are not equal.
            Assert.NotEqual(DataSlot.Parse("R/Form[1;1]"), DataSlot.Parse("R/Form[1;2]"));
            Assert.Throws<EtlException>(() => DataSlot.Parse("R/Form[x]"));
        }

        /// <summary>
        /// Inserts Form copy 2 before copy 1. Each form has an OutputOrder equal to its copy and
        /// one Line holding "v" plus that copy.
        /// </summary>
        private static MefValueNode Tree()
        {
            var root = new MefValueNode(DataSlotSegment.Parse("R"));
            foreach (var copy in new[] { 2, 1 })
            {
                var form = root.GetChild(new DataSlotSegment("Form", copy), true);
                form.OutputOrder = copy;
                form.GetChild(new DataSlotSegment("Line", 1), true).Value = "v" + copy;
            }
            return root;
        }

        [Fact]
        public void ResolveMatchesCopiesInDocumentOrderWithinTheSubtree()
        {
            var root = Tree();

            // Form[1]'s value comes back first even though Form[2] was inserted first.
            Assert.Equal(new[] { "v1", "v2" }, root.Resolve(DataSlot.Parse("R/Form/Line")).Select(n => n.Value));
            Assert.Equal(new[] { "v2" }, root.Resolve(DataSlot.Parse("R/Form[2]/Line")).Select(n => n.Value));
            var second = root.Resolve(DataSlot.Parse("R/Form[2]")).Single();
            // Resolving from a subtree node looks only below that node, while the path is still
            // written from the root.
            Assert.Equal(new[] { "v2" }, ValueNodeResolver.Resolve(second, DataSlot.Parse("R/Form/Line")).Select(n => n.Value));
            // A path that ends at the node's own segment returns that node.
            Assert.Same(second, second.Resolve(DataSlot.Parse("R/Form")).Single());
            Assert.Empty(root.Resolve(DataSlot.Parse("R/Other/Line")));
            // Form[1] lies outside the subtree of Form[2], so nothing matches.
            Assert.Empty(second.Resolve(DataSlot.Parse("R/Form[1]/Line")));
        }

        [Fact]
        public void GetChildReadsOrCreatesAndRemoveChildReportsStrangers()
        {
            var root = Tree();
            var form = (MefValueNode)root.GetChild(DataSlotSegment.Parse("Form"));

            Assert.Null(form.GetChild(DataSlotSegment.Parse("documentId")));
            // With the flag set, a missing child is created as a MefValueNode with copy 1, and
            // asking again returns that same node.
            var created = form.GetChild(DataSlotSegment.Parse("documentId"), insertRepeatingNodeIfNotFound: true);
            Assert.IsType<MefValueNode>(created);
            Assert.Equal("R/Form/documentId", created.Slot.Id);
            Assert.Equal(1, created.Segment.Copy);
            Assert.Same(created, form.GetChild(DataSlotSegment.Parse("documentId"), true));

            // RemoveChild gives false for a node that is not its direct child, and true when it
            // detaches one, which also clears the node's Parent.
            Assert.False(root.RemoveChild(created));
            Assert.True(form.RemoveChild(created));
            Assert.Null(created.Parent);
            Assert.Null(form.GetChild(DataSlotSegment.Parse("documentId")));
        }
    }
}
