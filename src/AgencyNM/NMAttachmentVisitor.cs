/*
 * Links New Mexico child care worksheet attachment entries to their PITCG binary attachments in
 * the MeF return tree. Work happens only when the ReturnState node is visited. For each
 * PITCGAttachment entry, the visitor collects the binary attachments whose value starts with
 * "PITCG". It rewrites each of their documentId children as a prefixed attribute. It also sets the
 * entry's referenceDocumentId attribute to the value of the attachment at the entry's position.
 * The pass mutates the tree in place and returns nothing.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;

namespace Sollavo.Etl.AgencyNM
{
    /// <summary>
    /// Registered for the MEF.NM visitor factory, with the same lookup path that ElementLookup
    /// resolves in Visit.
    /// </summary>
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.NM", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/WksChildCare/PITCGAttachment", IsMultiple = true)]
    internal class NMAttachmentVisitor : IValueNodeVisitor<MefValueNode>
    {
        private const string RefDocIdAttrValueName = "ChildList";
        private const string DocIdName = "documentId";
        private const string RefDocIdAttrName = "referenceDocumentId";
        private const string PitcgAttachmentName = "PITCG";

        /// <summary>
        /// Resolved from the ReturnState node, so this path is relative to it.
        /// </summary>
        private static readonly DataSlot LookupAttachment = DataSlot.Parse("ReturnState/BinaryAttachment");
        private static readonly DataSlot ElementLookup = DataSlot.Parse("ReturnState/ReturnDataState/WksChildCare/PITCGAttachment").ToNonInstanceSlot();

        public string Name
        {
            get { return "NMAttachmentVisitor"; }
        }

        public void Visit(MefValueNode node)
        {
            // Visits to any other node leave the tree unchanged; the whole pass runs once, from
            // the return root.
            if (node.Slot.Id != "ReturnState")
            {
                return;
            }

            var entries = node.Resolve<MefValueNode>(ElementLookup);

            // With no worksheet entries, no attachment's documentId is rewritten.
            if (!entries.Any())
            {
                return;
            }

            // Starts at -1 and is incremented first in the loop, so the first entry gets index 0
            // when it is matched against attachment positions.
            var entryIndex = -1;
            foreach (var entry in entries)
            {
                entryIndex++;
                // Re-resolved on every entry pass, so later passes see the documentId children
                // already replaced by earlier ones.
                var attachments = node.Resolve<MefValueNode>(LookupAttachment)
                    .Where(binaryAttachment => binaryAttachment.Element.Value.ToString().StartsWith(PitcgAttachmentName))
                    .ToList();

                foreach (var attachment in attachments)
                {
                    // Passing false only looks the child up; attachments without a documentId are
                    // skipped entirely.
                    var id = attachment.GetChild(DataSlotSegment.Parse(DocIdName), false);
                    if (id != null)
                    {
                        // One attribute info is shared by both sides, so the entry's
                        // referenceDocumentId and the attachment's documentId carry the same fixed
                        // value, e.g. documentId 3 becomes "PITCG3" on both; an id already prefixed
                        // on an earlier entry's pass keeps its value.
                        var refDocAttributeInfo = new AttributeInfo
                        {
                            Name = RefDocIdAttrName,
                            FixedValue = id.Value.ToString().StartsWith(PitcgAttachmentName) ? id.Value.ToString() : PitcgAttachmentName + id.Value.ToString(),
                            Namespace = entry.NodeInfo.Root.Namespace,
                            DefaultValue = string.Empty,
                            FullName = entry.NodeInfo.Root.FullName,
                            IsQualified = entry.NodeInfo.Root.IsQualified,
                            Root = entry.NodeInfo.Root,
                            LineNumber = entry.NodeInfo.Root.LineNumber,
                            LinePosition = entry.NodeInfo.Root.LinePosition
                        };

                        // Entries and PITCG attachments pair up in document order, so the entry
                        // refers to the attachment at its own position, or to the last one when
                        // there are fewer attachments than entries. Passing true creates the
                        // referenceDocumentId child if the entry lacks it.
                        if (attachments.IndexOf(attachment) == Math.Min(entryIndex, attachments.Count - 1))
                        {
                            var refDocIdReplacement = (MefValueNode)entry.GetChild(DataSlotSegment.Parse(RefDocIdAttrName), true);
                            // Swapping in the attribute info makes the node serialize as the
                            // referenceDocumentId attribute with its fixed value.
                            refDocIdReplacement.NodeInfo = refDocAttributeInfo;

                            refDocIdReplacement.IsAttribute = true;
                            refDocIdReplacement.Value = refDocAttributeInfo.FixedValue;
                        }

                        // The old child is removed first so GetChild(true) below creates a fresh
                        // node instead of returning the old one. This happens for every PITCG
                        // attachment on every entry pass, not only the paired one.
                        attachment.RemoveChild(id);

                        var docIdReplacement = (MefValueNode)attachment.GetChild(DataSlotSegment.Parse(DocIdName), true);
                        docIdReplacement.NodeInfo = refDocAttributeInfo;

                        docIdReplacement.IsAttribute = true;
                        docIdReplacement.Value = refDocAttributeInfo.FixedValue;
                    }
                }
            }
        }
    }
}
