/*
 * Removes blank entries from the Claimed containers under FormIA148PartI and FormIA148PartII of
 * FormIA1040, for both the Primary and Spouse branches. The class is exported through
 * System.ComponentModel.Composition as an IValueNodeVisitor<MefValueNode> under the factory name
 * MEF.IA. Its four NodeLookupXPath values are exactly the four Claimed containers whose children
 * the path constants name. Visit first resolves all 28 child paths against node. It then walks
 * each resolved sequence from its last index down to zero and detaches every node whose Value is
 * non-null and whose text is empty. Nodes with a null Value, and nodes outside these 28 paths, are
 * left in place.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyIA
{
    /// <summary>
    /// Visitor for Handling blank Tags
    /// </summary>
    [Export( typeof( IValueNodeVisitor<MefValueNode> ) )]
    [ExportMetadata( "VisitorFactoryName", "MEF.IA", IsMultiple = true )]
    [ExportMetadata( "NodeLookupXPath", "ReturnState/ReturnDataState/FormIA1040/Spouse/TaxAndNonrefundableCredits/FormIA148PartI/Claimed", IsMultiple = true )]
    [ExportMetadata( "NodeLookupXPath", "ReturnState/ReturnDataState/FormIA1040/Primary/TaxAndNonrefundableCredits/FormIA148PartI/Claimed", IsMultiple = true )]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/FormIA1040/Spouse/RefundableCredits/FormIA148PartII/Claimed", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/FormIA1040/Primary/RefundableCredits/FormIA148PartII/Claimed", IsMultiple = true)]
    public class IAClaimedVisitor : IValueNodeVisitor<MefValueNode>
    {
        private const string spouseClaimedFormIA133Path = "ReturnState/ReturnDataState/FormIA1040/Spouse/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA133";
        private const string spouseClaimedFormIA134Path = "ReturnState/ReturnDataState/FormIA1040/Spouse/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA134";
        private const string spouseClaimedFormIA140Path = "ReturnState/ReturnDataState/FormIA1040/Spouse/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA140";
        private const string spouseClaimedFormIA147Path = "ReturnState/ReturnDataState/FormIA1040/Spouse/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA147";
        private const string spouseClaimedFormIA8801Path = "ReturnState/ReturnDataState/FormIA1040/Spouse/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA8801";
        private const string spouseClaimedSchIA8827Path = "ReturnState/ReturnDataState/FormIA1040/Spouse/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/SchIA8827";
        private const string spouseClaimedFormIA8827Path = "ReturnState/ReturnDataState/FormIA1040/Spouse/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA8827";

        /// <summary>
        /// The primary group repeats the spouse group's seven child names with Primary in place of
        /// Spouse. Each constant is resolved and cleaned on its own, so a child name added to one
        /// filer's group and not the other is checked for that filer only.
        /// </summary>
        private const string primaryClaimedFormIA133Path = "ReturnState/ReturnDataState/FormIA1040/Primary/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA133";
        private const string primaryClaimedFormIA134Path = "ReturnState/ReturnDataState/FormIA1040/Primary/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA134";
        private const string primaryClaimedFormIA140Path = "ReturnState/ReturnDataState/FormIA1040/Primary/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA140";
        private const string primaryClaimedFormIA147Path = "ReturnState/ReturnDataState/FormIA1040/Primary/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA147";
        private const string primaryClaimedFormIA8801Path = "ReturnState/ReturnDataState/FormIA1040/Primary/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA8801";
        private const string primaryClaimedSchIA8827Path = "ReturnState/ReturnDataState/FormIA1040/Primary/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/SchIA8827";
        private const string primaryClaimedFormIA8827Path = "ReturnState/ReturnDataState/FormIA1040/Primary/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/FormIA8827";

        /// <summary>
        /// Part II paths run through RefundableCredits/FormIA148PartII/Claimed instead of
        /// TaxAndNonrefundableCredits/FormIA148PartI/Claimed. FormIA128 and FormIA128S are listed
        /// as two paths, so blanks under each are found by a separate resolve and a separate loop.
        /// </summary>
        private const string spouseClaimedFormIA128PathPartII = "ReturnState/ReturnDataState/FormIA1040/Spouse/RefundableCredits/FormIA148PartII/Claimed/FormIA128";
        private const string spouseClaimedFormIA128SPathPartII = "ReturnState/ReturnDataState/FormIA1040/Spouse/RefundableCredits/FormIA148PartII/Claimed/FormIA128S";
        private const string spouseClaimedFormIA135PathPartII = "ReturnState/ReturnDataState/FormIA1040/Spouse/RefundableCredits/FormIA148PartII/Claimed/FormIA135";
        private const string spouseClaimedFormIA137PathPartII = "ReturnState/ReturnDataState/FormIA1040/Spouse/RefundableCredits/FormIA148PartII/Claimed/FormIA137";
        private const string spouseClaimedFormIA138PathPartII = "ReturnState/ReturnDataState/FormIA1040/Spouse/RefundableCredits/FormIA148PartII/Claimed/FormIA138";
        private const string spouseClaimedFormIA8864PathPartII = "ReturnState/ReturnDataState/FormIA1040/Spouse/RefundableCredits/FormIA148PartII/Claimed/FormIA8864";
        private const string spouseClaimedFormIA177PathPartII = "ReturnState/ReturnDataState/FormIA1040/Spouse/RefundableCredits/FormIA148PartII/Claimed/FormIA177";

        /// <summary>
        /// Primary Part II holds the same seven child names as the spouse Part II group. That gives
        /// 28 constants in all: seven names, times two filers, times two parts.
        /// </summary>
        private const string primaryClaimedFormIA128PathPartII = "ReturnState/ReturnDataState/FormIA1040/Primary/RefundableCredits/FormIA148PartII/Claimed/FormIA128";
        private const string primaryClaimedFormIA128SPathPartII = "ReturnState/ReturnDataState/FormIA1040/Primary/RefundableCredits/FormIA148PartII/Claimed/FormIA128S";
        private const string primaryClaimedFormIA135PathPartII = "ReturnState/ReturnDataState/FormIA1040/Primary/RefundableCredits/FormIA148PartII/Claimed/FormIA135";
        private const string primaryClaimedFormIA137PathPartII = "ReturnState/ReturnDataState/FormIA1040/Primary/RefundableCredits/FormIA148PartII/Claimed/FormIA137";
        private const string primaryClaimedFormIA138PathPartII = "ReturnState/ReturnDataState/FormIA1040/Primary/RefundableCredits/FormIA148PartII/Claimed/FormIA138";
        private const string primaryClaimedFormIA8864PathPartII = "ReturnState/ReturnDataState/FormIA1040/Primary/RefundableCredits/FormIA148PartII/Claimed/FormIA8864";
        private const string primaryClaimedFormIA177PathPartII = "ReturnState/ReturnDataState/FormIA1040/Primary/RefundableCredits/FormIA148PartII/Claimed/FormIA177";

        /// <summary>
        /// Returns a string literal equal to the class name, so renaming the class leaves this
        /// value unchanged.
        /// </summary>
        public string Name
		{
			get { return "IAClaimedVisitor"; }
		}

        /// <summary>
        /// Returns nothing; the whole effect is the detaching of blank nodes from their parents.
        /// The method does not check which of the four lookup paths matched node, and it does the
        /// same 28 resolves and 28 cleanup loops on every call.
        /// </summary>
        public void Visit( MefValueNode node )
        {
            // Every resolve happens before the first removal, and each result is used only through
            // Count() and ElementAt(i). A path with no match must come back as an empty sequence
            // for its loop to be skipped: a count of 0 starts i at -1, so the loop condition fails
            // at once.
            var spouseClaimedFormIA133 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA133Path));
            var spouseClaimedFormIA134 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA134Path));
            var spouseClaimedFormIA140 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA140Path));
            var spouseClaimedFormIA147 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA147Path));
            var spouseClaimedFormIA8801 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA8801Path));
            var spouseClaimedSchIA8827 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedSchIA8827Path));
            var spouseClaimedFormIA8827 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA8827Path));

            // The primary paths differ from the spouse paths at the Primary/Spouse step, so the
            // spouse loops below act on different elements than the ones these sequences point to.
            var primaryClaimedFormIA133 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA133Path));
            var primaryClaimedFormIA134 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA134Path));
            var primaryClaimedFormIA140 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA140Path));
            var primaryClaimedFormIA147 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA147Path));
            var primaryClaimedFormIA8801 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA8801Path));
            var primaryClaimedSchIA8827 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedSchIA8827Path));
            var primaryClaimedFormIA8827 = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA8827Path));

            // The fourteen Part II resolves use the same pattern. A new credit needs a constant, a
            // resolve here and its own loop below; without all three it is never checked.
            var spouseClaimedFormIA128PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA128PathPartII));
            var spouseClaimedFormIA128SPartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA128SPathPartII));
            var spouseClaimedFormIA135PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA135PathPartII));
            var spouseClaimedFormIA137PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA137PathPartII));
            var spouseClaimedFormIA138PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA138PathPartII));
            var spouseClaimedFormIA8864PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA8864PathPartII));
            var spouseClaimedFormIA177PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseClaimedFormIA177PathPartII));

            var primaryClaimedFormIA128PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA128PathPartII));
            var primaryClaimedFormIA128SPartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA128SPathPartII));
            var primaryClaimedFormIA135PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA135PathPartII));
            var primaryClaimedFormIA137PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA137PathPartII));
            var primaryClaimedFormIA138PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA138PathPartII));
            var primaryClaimedFormIA8864PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA8864PathPartII));
            var primaryClaimedFormIA177PartII = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryClaimedFormIA177PathPartII));

        // Counting down from Count() - 1 to 0 means a removal at index i only touches positions at
        // or above i. The lower indices still to be visited therefore keep pointing at the same
        // entries, even if the sequence shrinks as nodes are detached. Example with values "",
        // "5", "": i = 2 is removed, i = 1 is kept, i = 0 is removed, which leaves the single "5"
        // entry.
        for (int i = spouseClaimedFormIA133.Count() - 1; i >= 0; i--)
            {
                // The null check comes first, so ToString is only called on a present value; a
                // null Value fails the test and the node stays. Only text exactly equal to ""
                // counts as blank, so a value of " " or "0" is kept.
                if (spouseClaimedFormIA133.ElementAt(i).Value != null && spouseClaimedFormIA133.ElementAt(i).Value.ToString() == "")
                {
                    // The entry is removed from its own Claimed container, whichever copy that
                    // is, so a container without this entry does not shift the others.
                    spouseClaimedFormIA133.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA133.ElementAt(i));
                }
            }

            // Each child name gets its own loop over its own resolved sequence, and the test for
            // an entry reads only that entry's own Value. A blank FormIA133 entry and a blank
            // FormIA134 entry are therefore removed in separate passes.
            for (int i = spouseClaimedFormIA134.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA134.ElementAt(i).Value != null && spouseClaimedFormIA134.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedFormIA134.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA134.ElementAt(i));
                }
            }
            for (int i = spouseClaimedFormIA140.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA140.ElementAt(i).Value != null &&  spouseClaimedFormIA140.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedFormIA140.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA140.ElementAt(i));
                }
            }
            // With a single blank FormIA147 entry, Count() is 1, the loop runs once with i = 0,
            // and that entry is detached. With a single entry holding a null Value, the loop also
            // runs once but removes nothing.
            for (int i = spouseClaimedFormIA147.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA147.ElementAt(i).Value != null && spouseClaimedFormIA147.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedFormIA147.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA147.ElementAt(i));
                }
            }

            // Removal does not stop at the first match. Every entry in the sequence is visited, so
            // two empty FormIA8801 entries under the same Claimed element are both detached.
            for (int i = spouseClaimedFormIA8801.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA8801.ElementAt(i).Value != null && spouseClaimedFormIA8801.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedFormIA8801.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA8801.ElementAt(i));
                }
            }
            // The method keeps no count or list of what it removes, so the caller cannot tell from
            // the return whether anything was detached.
            for (int i = spouseClaimedSchIA8827.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedSchIA8827.ElementAt(i).Value != null && spouseClaimedSchIA8827.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedSchIA8827.ElementAt(i).Parent.RemoveChild(spouseClaimedSchIA8827.ElementAt(i));
                }
            }
            for (int i = spouseClaimedFormIA8827.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA8827.ElementAt(i).Value != null && spouseClaimedFormIA8827.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedFormIA8827.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA8827.ElementAt(i));
                }
            }

            // A Primary entry and a Spouse entry with the same child name are judged separately. A
            // blank on one side never removes a filled entry on the other.
            for (int i = primaryClaimedFormIA133.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA133.ElementAt(i).Value != null && primaryClaimedFormIA133.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA133.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA133.ElementAt(i));
                }
            }

            for (int i = primaryClaimedFormIA134.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA134.ElementAt(i).Value != null && primaryClaimedFormIA134.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA134.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA134.ElementAt(i));
                }
            }

            // For three FormIA140 entries with values "7", null and "", the loop checks i = 2
            // (empty, removed), then i = 1 (null, kept), then i = 0 (kept).
            for (int i = primaryClaimedFormIA140.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA140.ElementAt(i).Value != null && primaryClaimedFormIA140.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA140.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA140.ElementAt(i));
                }
            }

            for (int i = primaryClaimedFormIA147.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA147.ElementAt(i).Value != null && primaryClaimedFormIA147.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA147.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA147.ElementAt(i));
                }
            }

            for (int i = primaryClaimedFormIA8801.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA8801.ElementAt(i).Value != null && primaryClaimedFormIA8801.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA8801.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA8801.ElementAt(i));
                }
            }

            for (int i = primaryClaimedSchIA8827.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedSchIA8827.ElementAt(i).Value != null && primaryClaimedSchIA8827.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedSchIA8827.ElementAt(i).Parent.RemoveChild(primaryClaimedSchIA8827.ElementAt(i));
                }
            }

            for (int i = primaryClaimedFormIA8827.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA8827.ElementAt(i).Value != null && primaryClaimedFormIA8827.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA8827.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA8827.ElementAt(i));
                }
            }

            // From here the refundable credits in FormIA148PartII are handled. The variable names
            // follow the constant names, and each constant ends in the element shown in its own
            // string.
            for (int i = spouseClaimedFormIA128PartII.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA128PartII.ElementAt(i).Value != null && spouseClaimedFormIA128PartII.ElementAt(i).Value.ToString() == "")
                {
                    // Part II entries, too, are removed from their own Claimed container.
                    spouseClaimedFormIA128PartII.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA128PartII.ElementAt(i));
                }
            }

            // FormIA128S gets its own loop even though its name starts with FormIA128. The
            // FormIA128 loop above only walks the sequence resolved from the FormIA128 path.
            for (int i = spouseClaimedFormIA128SPartII.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA128SPartII.ElementAt(i).Value != null && spouseClaimedFormIA128SPartII.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedFormIA128SPartII.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA128SPartII.ElementAt(i));
                }
            }

            for (int i = spouseClaimedFormIA135PartII.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA135PartII.ElementAt(i).Value != null && spouseClaimedFormIA135PartII.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedFormIA135PartII.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA135PartII.ElementAt(i));
                }
            }

            for (int i = spouseClaimedFormIA137PartII.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA137PartII.ElementAt(i).Value != null && spouseClaimedFormIA137PartII.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedFormIA137PartII.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA137PartII.ElementAt(i));
                }
            }

            for (int i = spouseClaimedFormIA138PartII.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA138PartII.ElementAt(i).Value != null && spouseClaimedFormIA138PartII.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedFormIA138PartII.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA138PartII.ElementAt(i));
                }
            }

            // An entry removed in these Spouse Part II loops is detached from under the
            // RefundableCredits Claimed element only. The same filer's Part I Claimed element is
            // handled by its own loops above.
            for (int i = spouseClaimedFormIA8864PartII.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA8864PartII.ElementAt(i).Value != null && spouseClaimedFormIA8864PartII.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedFormIA8864PartII.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA8864PartII.ElementAt(i));
                }
            }

            for (int i = spouseClaimedFormIA177PartII.Count() - 1; i >= 0; i--)
            {
                if (spouseClaimedFormIA177PartII.ElementAt(i).Value != null && spouseClaimedFormIA177PartII.ElementAt(i).Value.ToString() == "")
                {
                    spouseClaimedFormIA177PartII.ElementAt(i).Parent.RemoveChild(spouseClaimedFormIA177PartII.ElementAt(i));
                }
            }

            // The primary filer's Part II entries are removed in the same way.
            for (int i = primaryClaimedFormIA128PartII.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA128PartII.ElementAt(i).Value != null && primaryClaimedFormIA128PartII.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA128PartII.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA128PartII.ElementAt(i));
                }
            }

            for (int i = primaryClaimedFormIA128SPartII.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA128SPartII.ElementAt(i).Value != null && primaryClaimedFormIA128SPartII.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA128SPartII.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA128SPartII.ElementAt(i));
                }
            }

            for (int i = primaryClaimedFormIA135PartII.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA135PartII.ElementAt(i).Value != null && primaryClaimedFormIA135PartII.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA135PartII.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA135PartII.ElementAt(i));
                }
            }

            for (int i = primaryClaimedFormIA137PartII.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA137PartII.ElementAt(i).Value != null && primaryClaimedFormIA137PartII.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA137PartII.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA137PartII.ElementAt(i));
                }
            }

            for (int i = primaryClaimedFormIA138PartII.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA138PartII.ElementAt(i).Value != null && primaryClaimedFormIA138PartII.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA138PartII.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA138PartII.ElementAt(i));
                }
            }

            // With two FormIA8864 entries, "" at index 0 and "0" at index 1, the loop first
            // reaches i = 1 and keeps the "0" entry, then reaches i = 0 and detaches the empty
            // one.
            for (int i = primaryClaimedFormIA8864PartII.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA8864PartII.ElementAt(i).Value != null && primaryClaimedFormIA8864PartII.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA8864PartII.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA8864PartII.ElementAt(i));
                }
            }

            // After this final loop the method returns, having walked each of the 28 resolved
            // sequences exactly once, from its last index to its first.
            for (int i = primaryClaimedFormIA177PartII.Count() - 1; i >= 0; i--)
            {
                if (primaryClaimedFormIA177PartII.ElementAt(i).Value != null && primaryClaimedFormIA177PartII.ElementAt(i).Value.ToString() == "")
                {
                    primaryClaimedFormIA177PartII.ElementAt(i).Parent.RemoveChild(primaryClaimedFormIA177PartII.ElementAt(i));
                }
            }

        }
    }
}
