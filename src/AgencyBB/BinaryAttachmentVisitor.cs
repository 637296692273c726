/*
 * Removes every child with an empty value from each attachment node in a filing, covering both the
 * short-form and long-form attachment paths. Composition attributes export the visitor under two
 * factory names and tie it to both attachment lookup paths. When visited, it resolves both paths
 * from the given node and prunes each resolved attachment in turn.
 */
namespace Sollavo.Etl.AgencyBB
{
	using System.Linq;
	using Sollavo.Etl.Model;
	using Sollavo.Etl.Taxes.Efiling.MeF.Model;

	[System.ComponentModel.Composition.Export(typeof(IValueNodeVisitor<MefValueNode>))]
	[System.ComponentModel.Composition.ExportMetadata("VisitorFactoryName", "MEF.BB", IsMultiple = true)]
	[System.ComponentModel.Composition.ExportMetadata("VisitorFactoryName", "MEF.BB.AX", IsMultiple = true)]
	[System.ComponentModel.Composition.ExportMetadata("NodeLookupXPath", "Filing/ShortFormData/Attachments/Attachment/", IsMultiple = true)]
	[System.ComponentModel.Composition.ExportMetadata("NodeLookupXPath", "Filing/FilingData/Attachments/Attachment/", IsMultiple = true)]
	/// <summary>
	/// Implement callback for node found
	/// </summary>
	public class BinaryAttachmentVisitor : IValueNodeVisitor<MefValueNode>
	{
		#region Public Properties
		/// <summary>
		/// For logging: class name.
		/// </summary>
		public string Name { get { return "BinaryAttachmentVisitor"; } }

		#endregion Public Properties

		#region Private Fields
		private const string shortFormAttachment = "Filing/ShortFormData/Attachments/Attachment";
		private const string longFormAttachment = "Filing/FilingData/Attachments/Attachment";

		#endregion Private Fields

		#region Public Methods
		/// <summary>
		/// Callback on Node.
		/// </summary>
		/// <param name="node">node to work on</param>
		public void Visit(MefValueNode node)
		{
			// Both paths are resolved relative to the visited node, and either set may be empty.
			var shortformattachment = node.Resolve<MefValueNode>(DataSlot.Parse(shortFormAttachment));
			var longformattachment = node.Resolve<MefValueNode>(DataSlot.Parse(longFormAttachment));

			// With neither form present there is nothing to prune.
			if (!shortformattachment.Any() && !longformattachment.Any())
			{
				return;
			}

			foreach (var shortattachment in shortformattachment)
			{
				// ToList snapshots the empty children before removal, so RemoveChild never alters
				// Children mid-enumeration; an attachment with three children, one empty, keeps
				// two.
				shortattachment.Children.Cast<MefValueNode>().Where(c => c.ValueIsEmpty).ToList().ForEach(ce => shortattachment.RemoveChild(ce));
			}

			foreach (var longattachment in longformattachment)
			{
				longattachment.Children.Cast<MefValueNode>().Where(c => c.ValueIsEmpty).ToList().ForEach(ce => longattachment.RemoveChild(ce));
			}

			return;
		}
		#endregion Public Methods
	}
}
