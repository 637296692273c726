using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Core.Diagnostics;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;
using System;

namespace Sollavo.Etl.AgencyUS
{
    /// <summary>
    /// Replace driver's expiration date.
    /// </summary>
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.ALL", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/AuthenticationHeader/PrimDrvrLcnsOrStateIssdIdGrp/DrvrLcnsExprDt/ExprDt", IsMultiple = true)]
    public class DriversLicenseExpirDateFixup : IValueNodeVisitor<MefValueNode>
    {
        private static readonly ILog Log = LogFactory.GetCurrentClassLogger();
        private static readonly DataSlot Lookup = DataSlot.Parse("ReturnState/AuthenticationHeader/PrimDrvrLcnsOrStateIssdIdGrp/DrvrLcnsExprDt/ExprDt");

        public string Name { get { return "DriversLicenseExpirDateFixup"; } }

        /// <summary>
        /// Rewrites every driver license expiry date that parses as yyyy-MM-dd; any other value is
        /// left as it is.
        /// </summary>
        public void Visit(MefValueNode node)
        {
            var nodes = ValueNodeResolver.Resolve<MefValueNode>(node, Lookup);
            if (!nodes.Any())
            {
                return;
            }
            // Edit to ilnode and change date format
            foreach (MefValueNode eachNode in nodes)
            {
                DateTime expiryDate;
                // An unparsable or null value is kept. Parsing follows the current culture.
                if (DateTime.TryParse((string)eachNode.Value, out expiryDate))
                {
                    eachNode.Value = expiryDate.ToString("yyyy-MM-dd");
                }
            }


        }
    }
}
