/*
 * Two visitors adjust CA return value trees before output. The first lowers every documentCnt
 * attribute under the return data by the number of documentId attributes found on the return
 * header. The second removes an empty Disaster node under the header's special-processing group,
 * and also removes its explanation when that is empty too. Each resolves its target nodes from the
 * visited node by path and returns early when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyCA
{
	[Export(typeof(IValueNodeVisitor<MefValueNode>))]
	[ExportMetadata("VisitorFactoryName", "MEF.CA", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CA.NONRES", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CAC", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CAP", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CAP.568", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CAS", IsMultiple = true)]
	[ExportMetadata("NodeLookupXPath", "CA-Return/CA-ReturnHeader", IsMultiple = true)]
	public class CADocumentCountFixupVisitor : IValueNodeVisitor<MefValueNode>
	{
		private const string CAReturnHeader = "CA-Return/CA-ReturnHeader";

		private const string CAReturnData = "CA-Return/CA-ReturnData";

		public string Name
		{
			get
			{
				return "CADocumentCountFixupVisitor";
			}
		}

		public void Visit(MefValueNode node)
		{
			IEnumerable<MefValueNode> headerNodes = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(CAReturnHeader));
			if(!headerNodes.Any())
			{
				return;
			}

			// Counts documentId attributes across all header nodes; the Aggregate adds one per
			// attribute, so two such attributes give 2.
			int headerDocIdCount = headerNodes
			.Where( form => form.Children.Where( c => c.IsAttribute && c.Slot.LastSegment.Id.Equals( "documentId" ) ) != null )
				.SelectMany( form => form.Children.Where( c => c.IsAttribute && c.Slot.LastSegment.Id.Equals( "documentId" ) ) )
					.Aggregate( 0, ( current, _ ) => ++current );

			IEnumerable<MefValueNode> returnDataNodes = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(CAReturnData));
			IEnumerable<ValueNode> childIdCnt = returnDataNodes
				.Where( form => form.Children.Where( c => c.IsAttribute && c.Slot.LastSegment.Id.Equals( "documentCnt" ) ) != null )
					.SelectMany( form => form.Children.Where( c => c.IsAttribute && c.Slot.LastSegment.Id.Equals( "documentCnt" ) ) );

			// The filter compares each count with itself minus the header count, so it keeps
			// children only when headerDocIdCount is non-zero; with zero, no value changes.
			// Convert.ToInt32 throws FormatException on a non-numeric value.
			ValueNode[] childWithoutOrigional = childIdCnt
				.Select((child) => new { child, caReturnDataDocumentCount = Convert.ToInt32(child.Value) })
					.Where((c) => !(c.caReturnDataDocumentCount == Convert.ToInt32(c.child.Value) - headerDocIdCount))
						.Select((c) => c.child)
							.ToArray();

			foreach( ValueNode child in childWithoutOrigional )
			{
				// Example: a documentCnt of "5" with two header documentId attributes becomes 3.
				child.Value = Convert.ToInt32(child.Value) - headerDocIdCount;
			}
		}
	}

	[Export(typeof(IValueNodeVisitor<MefValueNode>))]
	[ExportMetadata("VisitorFactoryName", "MEF.CA", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CA.NONRES", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CAC", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CAP", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CAP.568", IsMultiple = true)]
	[ExportMetadata("VisitorFactoryName", "MEF.CAS", IsMultiple = true)]
	[ExportMetadata("NodeLookupXPath", "CA-Return/CA-ReturnHeader/SpecialProcessing", IsMultiple = true)]
	public class CAReturnHeaderSpecialProcessingVisitor : IValueNodeVisitor<MefValueNode>
	{
		private const string CAReturnHeaderDisaster = "CA-Return/CA-ReturnHeader/SpecialProcessing/Disaster";
		private const string CAReturnHeaderDisasterExpl = "CA-Return/CA-ReturnHeader/SpecialProcessing/DisasterExplanation";

		public string Name
		{
			get
			{
				return "CAReturnHeaderSpecialProcessingVisitor";
			}
		}

		public void Visit(MefValueNode node)
		{
			IEnumerable<MefValueNode> disasterExplanation =
				ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(CAReturnHeaderDisasterExpl));
			// Materialises the resolved sequence so that Any and FirstOrDefault do not enumerate
			// it twice.
			IList<MefValueNode> explNodes = disasterExplanation as IList<MefValueNode> ?? disasterExplanation.ToList();
			if(!explNodes.Any())
			{
				return;
			}

			IEnumerable<MefValueNode> disaster = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(CAReturnHeaderDisaster));
			IList<MefValueNode> disasterNodes = disaster as IList<MefValueNode> ?? disaster.ToList();
			if(!disasterNodes.Any())
			{
				return;
			}
			MefValueNode disasterNode = disasterNodes.FirstOrDefault();
			// Only an empty Disaster node is removed; one that has a value leaves both nodes
			// untouched.
			if(disasterNode == null || !disasterNode.ValueIsEmpty)
			{
				return;
			}
			
			disasterNode.Parent.RemoveChild(disasterNode);
			MefValueNode explanationNode = explNodes.FirstOrDefault();
			// The explanation is removed only when it is also empty, and only after the Disaster
			// node has gone.
			if(explanationNode != null && explanationNode.ValueIsEmpty)
			{
				explanationNode.Parent.RemoveChild(explanationNode);
			}
		}
	}
}
