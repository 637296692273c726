/*
 * Copies the documentId of each BinaryAttachment whose Desc starts with "CREDLINE" into the
 * referenceDocumentId of the SchOSC/OSCInfo/Cred entries. The visitor acts only on the ReturnState
 * node. It gathers both node sets, stops early if either is empty, and pairs ids with Cred entries
 * by position.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyVA
{
    [Export(typeof (IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.VA", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.VA.PART", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.VA.NONRES", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/SchOSC/OSCInfo", IsMultiple = true)]
    public class SchOSCAttachmentVisitor : IValueNodeVisitor<MefValueNode>
    {
        private static readonly DataSlot LookupAttachment = DataSlot.Parse("ReturnState/BinaryAttachment");
        private static readonly DataSlot ElementLookup = DataSlot.Parse("ReturnState/ReturnDataState/SchOSC/OSCInfo/Cred").ToNonInstanceSlot();
        private const string CredLineAttachmentName = "CREDLINE";
        private const string BinaryAttachmentDescElementName = "Desc";
        private const string DocIdName = "documentId";
        private const string RefDocIdAttrName = "referenceDocumentId";

        public string Name { get { return "SchOSCAttachmentVisitor"; } }

        public void Visit(MefValueNode node) {
            // Both lookup paths are rooted at ReturnState, so other nodes are ignored.
            if (node.Slot.Id != "ReturnState") {
                return;
            }

            var attachmentNodes = ValueNodeResolver.Resolve(node, LookupAttachment);
            var attachmentMefValueNodes = attachmentNodes as MefValueNode[] ?? attachmentNodes.ToArray();
            if (!attachmentMefValueNodes.Any()) {
                return;
            }

            var crNodes = ValueNodeResolver.Resolve(node, ElementLookup);
            var crMefValueNodes = crNodes as MefValueNode[] ?? crNodes.ToArray();
            if (!crMefValueNodes.Any()) {
                return;
            }

            // Ids keep the attachments' order, and attachments with no Desc or no documentId are
            // dropped. The StartsWith check is case-sensitive.
            var attachmentDocIdentifiers = attachmentMefValueNodes
                .Select(attNode => new {attNode, descNode = attNode.GetChild(DataSlotSegment.Parse(BinaryAttachmentDescElementName))})
                .Where(v => v.descNode != null)
                .Where(v => v.descNode.Value.ToString().StartsWith(CredLineAttachmentName))
                .Select(v => v.attNode.GetChild(DataSlotSegment.Parse(DocIdName)))
                .Where(docIdAttr => docIdAttr != null)
                .Select(docIdAttr => docIdAttr.Value.ToString())
                .ToList();

            var i = 0;
            // Cred entries with no referenceDocumentId child are skipped and take no id. Example:
            // three Cred references and two ids fill the first two, and the third keeps its old
            // value; extra ids stay unused.
            foreach (var refDocIdNode in crMefValueNodes.Select(cn => cn.GetChild(DataSlotSegment.Parse(RefDocIdAttrName))).Where(refDocIdNode => refDocIdNode != null)) {
                if (i >= attachmentDocIdentifiers.Count) {
                    break;
                }
                // This overwrites any value the reference already had.
                refDocIdNode.Value = attachmentDocIdentifiers[i];
                i++;
            }
        }
    }
}
