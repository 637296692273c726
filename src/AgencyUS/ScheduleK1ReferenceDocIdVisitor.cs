using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

/*
 * Schedule K-1 is a special case scenario in MeF Schema that requires all the
 * InformationBlockReferenceDocumentId element is show in a space delimited type
 * format in a single attribute called referenceDocumentId. ETL first retrieve,
 * the K1 node name for Form 1065 and 1120S and retrieve the empty
 * referenceDocumentId node and split the value on empty space and retrieve
 * each of the Reference Document Ids sequentially.
 */
namespace Sollavo.Etl.AgencyUS
{
	[Export(typeof(IValueNodeVisitor<MefValueNode>))]
	[ExportMetadata("VisitorFactoryName", "MEF.SS", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.PP", IsMultiple = true)]
	[ExportMetadata("NodeLookupXPath", "Return/ReturnData/IRS1065ScheduleK1", IsMultiple = true)]
	[ExportMetadata("NodeLookupXPath", "Return/ReturnData/IRS1120SScheduleK1", IsMultiple = true)]
	public class ScheduleK1ReferenceDocIdVisitor : IValueNodeVisitor<MefValueNode>
	{
		private static readonly DataSlot partnershipLookup = DataSlot.Parse("Return/ReturnData/IRS1065ScheduleK1");
		private static readonly DataSlot scorpLookup = DataSlot.Parse("Return/ReturnData/IRS1120SScheduleK1");
		private static readonly DataSlot binaryAttachmentLookup = DataSlot.Parse("Return/ReturnData/BinaryAttachment/documentId");
		private const string RefDocIdAttrName = "referenceDocumentId";


		#region Implementation of IVisitor<MefValueNode>

		public string Name => "ScheduleK1ReferenceDocIdVisitor";

		/// <summary>
		/// Partnership K-1s are used when present; otherwise S-corporation K-1s are tried.
		/// </summary>
		public void Visit(MefValueNode node)
		{
			var k1Nodes = node.Resolve(partnershipLookup);
			if (!k1Nodes.Any())
				k1Nodes = node.Resolve(scorpLookup);
			if (!k1Nodes.Any())
				return;
			var binaryAttachmentNodes = node.Resolve(binaryAttachmentLookup);

			// Binary attachment ids are taken out of every K-1 reference list first, so only
			// schedule document ids stay. For example "D1 D2 A1" with attachment A1 becomes "D1
			// D2".
			if (binaryAttachmentNodes.Count() > 0)
			{
				for (int i = 0; i < k1Nodes.Count(); i++)
				{
					var referenceDocumentIdAttr = k1Nodes.ElementAt(i).GetChild(DataSlotSegment.Parse(RefDocIdAttrName));
					if (referenceDocumentIdAttr != null)
					{
						var refAttrValueArr = referenceDocumentIdAttr.Value.ToString().Split(' ').ToList();
						foreach (var attachmentNode in binaryAttachmentNodes)
						{
							var attachmentDocId = attachmentNode.Value.ToString();
							if (refAttrValueArr.Contains(attachmentDocId))
								refAttrValueArr.Remove(attachmentDocId);
						}
						referenceDocumentIdAttr.Value = string.Join(" ", refAttrValueArr);
					}
				}
			}

			// The first K-1 holds the combined space-separated list; with "D1 D2" and two K-1
			// nodes, the first gets D1 and the second D2.
			var refDocIdAttr = k1Nodes.First().GetChild(DataSlotSegment.Parse(RefDocIdAttrName));
			if (refDocIdAttr == null)
				return;

			var refDocIds = refDocIdAttr.Value.ToString().Split(' ').ToList();

			// When the number of ids does not match the number of K-1 nodes, every attribute is
			// left unchanged after attachment removal.
			if (k1Nodes.Count() != refDocIds.Count())
				return;


			for (int i = 0; i < k1Nodes.Count(); i++)
			{
				var attr = k1Nodes.ElementAt(i).GetChild(DataSlotSegment.Parse(RefDocIdAttrName));
				if (attr != null && refDocIds[i] != null)
					attr.Value = refDocIds[i];
			}
		}

		#endregion
	}
}
