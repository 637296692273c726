/*
 * Tests the slot factories on their own, building one binding and element at a time and asking a
 * factory for the destination slot. The tests cover the protected helpers that replace a segment's
 * copy or name, the default placement of the form copy, and form groups that share one copy
 * counter. Form pairs and the one-cardinality factory are covered as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Etl.Processing;
using Xunit;

namespace Sollavo.Etl.Tests.Core
{
    public class SlotFactoryTests
    {
        /// <summary>
        /// Exposes the protected segment helpers and declares two groups: A-1 together with a-2,
        /// and B-1 alone with the flag set to true.
        /// </summary>
        private class GroupFactory : CustomFormGroupSlotFactory
        {
            public GroupFactory() : base("Form")
            {
                AddGroup("A-1", "a-2");
                AddGroup(true, "B-1");
            }

            public DataSlot Copy(DataSlot slot, string id, int copy) { return ReplaceCopyOnSegment(slot, id, copy); }

            public DataSlot Rename(DataSlot slot, string id, string newId) { return ReplaceNameOnSegment(slot, id, newId); }
        }

        /// <summary>
        /// The binding's source is the instance-free form of the source slot and its destination is
        /// given as is; the element carries the value "v".
        /// </summary>
        internal static Tuple<Binding, IDataElement> Data(string source, string destination)
        {
            var binding = new Binding(DataSlot.Parse(source).ToNonInstanceSlot(), DataSlot.Parse(destination), null, null);
            return Tuple.Create(binding, (IDataElement)new DataElement(DataSlot.Parse(source), "v", null, 1));
        }

        /// <summary>
        /// A null parent gives the factory no parent factory, which makes a form-group factory
        /// throw ArgumentNullException.
        /// </summary>
        private static string Slot(ISlotFactory factory, string source, string parent = "default")
        {
            var data = Data(source, "R/D/Form/Line");
            return factory.CreateSlot(data.Item1.Destination, data, 1, parent == null ? null : new DefaultSlotFactory()).ToString();
        }

        [Fact]
        public void ReplaceCopyAndNameMatchExactIdsAndLeaveTheInputAlone()
        {
            var factory = new GroupFactory();
            var slot = DataSlot.Parse("R/Items[1]/Item[2;4]/Items[1]");

            // Only segments named exactly Items change. ToString writes the copy, the element
            // group and the original group, and the original group defaults to the group, so
            // Item[2;4] prints as [2;4;4].
            Assert.Equal("R/Items[5]/Item[2;4;4]/Items[5]", factory.Copy(slot, "Items", 5).ToString());
            // The input is untouched, so the helper returns a new slot.
            Assert.Equal("R/Items[1]/Item[2;4;4]/Items[1]", slot.ToString());
            // A partial name such as Ite matches nothing, and the result equals the input.
            Assert.Equal(slot, factory.Copy(slot, "Ite", 5));
            Assert.Null(factory.Copy(null, "Items", 5));
            Assert.Equal("R/Items[1]/Row[2;4;4]/Items[1]", factory.Rename(slot, "Item", "Row").ToString());
        }

        [Fact]
        public void DefaultFactoryCopiesTheFormInstanceOntoSegmentTwo()
        {
            // Copy 3 of F-1 becomes the copy of Form, the segment at index two, while the line's
            // own copy and group are not carried over.
            Assert.Equal("R[1]/D[1]/Form[3]/Line[1]", Slot(new DefaultSlotFactory(), "S/T/F-1[3]/Line[2;5]"));
            // With no segment at index two in the source, the form gets copy 1.
            Assert.Equal("R[1]/D[1]/Form[1]/Line[1]", Slot(new DefaultSlotFactory(), "S/T"));
        }

        [Fact]
        public void FormGroupsShareOneCounterIgnoringCase()
        {
            var factory = new GroupFactory();

            // Every number comes from one counter. B-1 gets 1 for copy 7, 3 for copy 8, and 1
            // again when copy 7 returns. A-2[4] and a-1[9], which are in one group and matched
            // ignoring case, both get 2. C-1 belongs to no group and keeps its copy 6.
            Assert.Equal("R[1]/D[1]/Form[1]/Line[1]", Slot(factory, "S/T/B-1[7]/Line"));
            Assert.Equal("R[1]/D[1]/Form[2]/Line[1]", Slot(factory, "S/T/A-2[4]/Line"));
            Assert.Equal("R[1]/D[1]/Form[2]/Line[1]", Slot(factory, "S/T/a-1[9]/Line"));
            Assert.Equal("R[1]/D[1]/Form[3]/Line[1]", Slot(factory, "S/T/B-1[8]/Line"));
            Assert.Equal("R[1]/D[1]/Form[1]/Line[1]", Slot(factory, "S/T/B-1[7]/Line"));
            Assert.Equal("R[1]/D[1]/Form[6]/Line[1]", Slot(factory, "S/T/C-1[6]/Line"));
            // A-2 already belongs to a group, so adding it again throws.
            Assert.Throws<ArgumentException>(() => factory.AddGroup("A-2"));
            Assert.Throws<ArgumentNullException>(() => Slot(factory, "S/T/A-1/Line", null));
        }

        [Fact]
        public void FormPairPutsTheSecondFormOnCopyTwo()
        {
            var factory = new CustomFormPairSlotFactory("Form", "X-H", "X-W");

            // x-w matches X-W ignoring case and goes to copy 2, X-H goes to copy 1 whatever its
            // own copy, and X-Z, which is in neither, keeps its copy 4.
            Assert.Equal("R[1]/D[1]/Form[2]/Line[1]", Slot(factory, "S/T/x-w[1]/Line"));
            Assert.Equal("R[1]/D[1]/Form[1]/Line[1]", Slot(factory, "S/T/X-H[2]/Line"));
            Assert.Equal("R[1]/D[1]/Form[4]/Line[1]", Slot(factory, "S/T/X-Z[4]/Line"));
        }

        [Fact]
        public void OneCardinalityPutsTheElementGroupOnTheRow()
        {
            var factory = new OneCardinalitySlotFactory();

            // Without an element group the form gets copy 1; with Line[1;4], group 4 becomes the
            // form's copy.
            Assert.Equal("R[1]/D[1]/Form[1]/Line[1]", Slot(factory, "S/T/F[3]/Line", null));
            Assert.Equal("R[1]/D[1]/Form[4]/Line[1]", Slot(factory, "S/T/F[3]/Line[1;4]", null));
        }
    }
}
