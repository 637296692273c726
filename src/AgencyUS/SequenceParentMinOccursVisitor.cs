/*
 * Removes empty optional children from Corporate and Partnership nodes under the authentication
 * header's BusinessDetail. Visit returns early when BusinessDetail is absent. Otherwise it
 * collects both kinds of business node, picks each child whose value is empty and whose element
 * name is in the four-name list, and detaches it from its parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.ALL", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/AuthenticationHeader", IsMultiple = true)]
    public class SequenceParentMinOccursVisitor : IValueNodeVisitor<MefValueNode>
    {
        private static readonly DataSlot BusinessDetailLookup = DataSlot.Parse("ReturnState/AuthenticationHeader/BusinessDetail");
        private static readonly DataSlot CorporateLookup = DataSlot.Parse("ReturnState/AuthenticationHeader/BusinessDetail/Corporate");
        private static readonly DataSlot PartnershipLookup = DataSlot.Parse("ReturnState/AuthenticationHeader/BusinessDetail/Partnership");

        /// <summary>
        /// Names are compared with case-sensitive string Equals, so only exact matches are removed.
        /// </summary>
        private readonly List<string> _nonRequiredElements = new List<string>() { "ClaimingSalWagesInd", "NumEmployeeW2Issued", "ClaimCompOfficerInd", "NumOfficerCompPaid" };

        public string Name => "SequenceParentMinOccursVisitor";

        public void Visit(MefValueNode node)
        {
            var resolvedValues = node.Resolve(BusinessDetailLookup);
            if (!resolvedValues.Any())
                return;

            // Corporate nodes come first, then Partnership nodes; if neither resolves, the loop
            // below runs zero times.
            var businessNodes = new List<MefValueNode>(node.Resolve(CorporateLookup));
            businessNodes.AddRange(new List<MefValueNode>(node.Resolve(PartnershipLookup)));

            // The outer ToList materializes every match before any RemoveChild call, so Children
            // is not modified while it is being enumerated.
            foreach (var emptyNode in (from n in businessNodes
                                 from enc in n.Children.Where(c => c.ValueIsEmpty).ToList().Cast<MefValueNode>()
                                 select new { n, enc })
                                .SelectMany(c => _nonRequiredElements, (c, nre) => new { c, nre })
                                .Where(c => c.c.enc.ElementInfo.Name.Equals(c.nre))
                                .Select(c => c.c.enc).ToList())
            {
                emptyNode.Parent.RemoveChild(emptyNode);
            }
        }
    }
}
