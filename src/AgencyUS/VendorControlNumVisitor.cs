/*
 * Rewrites vendor number values in a MeF value tree in place. The class is exported to MEF as a
 * value node visitor for MEF.ALL, with lookup paths that match the three slots it parses. Visit
 * resolves the nodes at the federal, state and CA paths under the given node and gathers them in
 * that order. For each node it adds 17 to bytes six through eleven of the value's UTF-8 form and
 * stores the result back as a string.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Sollavo.Core.Diagnostics;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using IValueNodeVisitor = Sollavo.Etl.Model.IValueNodeVisitor<Sollavo.Etl.Taxes.Efiling.MeF.Model.MefValueNode>;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(IValueNodeVisitor))]
    [ExportMetadata("VisitorFactoryName", "MEF.ALL", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnHeader/FilingSecurityInformation/VendorControlNum", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/AuthenticationHeader/VendorCustomerNum", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "CA-Return/CA-ReturnHeader/AuthenticationHeader/VendorCustomerNum", IsMultiple = true)]
    public class VendorControlNumVisitor : IValueNodeVisitor
    {
        #region "Fields"

        private static readonly ILog Log = LogFactory.GetCurrentClassLogger();

        /// <summary>
        /// These are parsed once, when the class is first used, and every Visit call shares them.
        /// Each path repeats one of the NodeLookupXPath entries above.
        /// </summary>
        private static readonly DataSlot FedLookup = DataSlot.Parse("Return/ReturnHeader/FilingSecurityInformation/VendorControlNum");
        private static readonly DataSlot StateLookup = DataSlot.Parse("ReturnState/AuthenticationHeader/VendorCustomerNum");
        private static readonly DataSlot CaLookup = DataSlot.Parse("CA-Return/CA-ReturnHeader/AuthenticationHeader/VendorCustomerNum");

        #endregion

        #region "IValueNodeVisitor members"

        public string Name
        {
            get { return "VendorControlNumVisitor"; }
        }
                
        public void Visit(MefValueNode node)
        {
            var vendorNumNodes = new List<MefValueNode>();
            var fedNodes = ValueNodeResolver.Resolve(node, FedLookup).ToList();
            var stateNodes = ValueNodeResolver.Resolve(node, StateLookup).ToList();
            var caNodes = ValueNodeResolver.Resolve(node, CaLookup).ToList();
            vendorNumNodes.AddRange(fedNodes);
            vendorNumNodes.AddRange(stateNodes);
            vendorNumNodes.AddRange(caNodes);

            foreach (var entityNode in vendorNumNodes)
            {
                int i = 0;
                char[] chars = entityNode.Value.ToString().ToCharArray();
                var shiftedBytes = new byte[chars.Length];
                byte[] utf8bytes = Encoding.UTF8.GetBytes(chars);
                foreach (var utf8Byte in utf8bytes)
                {
                    // Only zero-based indexes 6 to 11 change, so a value of six bytes or fewer
                    // comes back unchanged. For example, ABCDEF123456 becomes ABCDEFBCDEFG,
                    // because '1' (49) plus 17 is 'B' (66).
                    shiftedBytes[i] = (i >= 6 && i <= 11) ? (byte)(utf8Byte + 17) : utf8Byte;
                    i++;
                }

                #region " Write the newly encrypted string"

                var sb = new StringBuilder();
                foreach (var shiftedChar in Encoding.UTF8.GetChars(shiftedBytes))
                {
                    sb.Append(shiftedChar);
                }

                // Assigning Value changes the node in the tree itself, so running the visitor
                // twice on the same tree shifts those bytes again.
                entityNode.Value = sb.ToString();
                #endregion
            }
        }

        #endregion
    }
}
