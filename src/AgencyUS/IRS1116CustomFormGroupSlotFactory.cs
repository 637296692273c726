/*
 * Exports, through MEF, a form-group slot factory for the IRS1116 return-data path under seven
 * session targets. The parameterless constructor supplies the segment key "IRS1116", and the
 * constructor adds two form groups in order.
 */
using System.ComponentModel.Composition;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;


namespace Sollavo.Etl.AgencyUS
{
	/// <summary>
	/// Each SessionTargetId entry is multi-valued metadata, so this one export is registered under
	/// every listed target.
	/// </summary>
	[Export(typeof(ISlotFactory))]
	[ExportMetadata("SessionTargetId", "MEF.FF", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true)]
	[ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true)]
	[ExportMetadata("FactoryNameId", "Return/ReturnData/IRS1116/", IsMultiple = true)]
	public class IRS1116CustomFormGroupSlotFactory : CustomFormGroupSlotFactory
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public IRS1116CustomFormGroupSlotFactory() : this("IRS1116") { }

		/// <summary>
		/// Constructor
		/// </summary>
		public IRS1116CustomFormGroupSlotFactory(string xmlSegmentKey) : base(xmlSegmentKey)
		{
			// Both groups are added with true: X1116-1 paired with X1116-2 first, then X1116-3
			// paired with X1116-4.
			AddGroup(true, "X1116-1", "X1116-2");
			AddGroup(true, "X1116-3", "X1116-4");
		}
	}
}
