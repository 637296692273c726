/*
 * Tests Michigan rules that join rows from all copies under one form and that order supplemental
 * forms. Flow-through entities and shareholder officers continue their numbering across copies
 * under copy 1. Totals keep their own copy, and Form5121 is written after Form5118 and Form5119.
 */
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyMITests
    {
        private const string R = "ReturnState/ReturnDataState/";

        [Fact]
        public void FlowThroughEntitiesOfAllCopiesRunOnUnderOneForm4898()
        {
            var root = Pipeline.Tree("MEF.MIC.MI4891",
                "map M/I/F4898/Name " + R + "Form4898/FlowThroughEntity/Name",
                "M/I/F4898[1]/Name[1;1] = A",
                "M/I/F4898[2]/Name[1;3] = B");
            // Row 1 of copy 1 stays at FlowThroughEntity 1.
            Assert.Equal("A", Pipeline.At(root, R + "Form4898[1]/FlowThroughEntity[1]/Name"));
            // Row [1;3] of copy 2 lands at 38, so the second copy's rows are offset by 35.
            Assert.Equal("B", Pipeline.At(root, R + "Form4898[1]/FlowThroughEntity[38]/Name"));
        }

        [Fact]
        public void ShareholderOfficersOfAllCopiesRunOnUnderOneForm4894()
        {
            var root = Pipeline.Tree("MEF.MIC.MI4892",
                "map M/I/F4894/Name " + R + "Form4894/ShareholderOfficer/Name",
                "map M/I/F4894/Total " + R + "Form4894/Total",
                "M/I/F4894[3]/Name[1;5] = C",
                "M/I/F4894[1]/Total = 5",
                "M/I/F4894[2]/Total = 9");
            // Row [1;5] of copy 3 lands at 69, an offset of 64 for the third copy, which is 32 per
            // earlier copy.
            Assert.Equal("C", Pipeline.At(root, R + "Form4894[1]/ShareholderOfficer[69]/Name"));
            Assert.Equal("5", Pipeline.At(root, R + "Form4894[1]/Total"));
            // Totals are not merged: each stays on Form4894 of its own copy.
            Assert.Equal("9", Pipeline.At(root, R + "Form4894[2]/Total"));
        }

        [Fact]
        public void Form5121IsWrittenAfterTheOtherSupplementalForms()
        {
            var xml = Pipeline.Xml("MEF.MI",
                "map M/F/F5121/A " + R + "Form5121/A",
                "map M/F/F5119/A " + R + "Form5119/A",
                "map M/F/F5118/A " + R + "Form5118/A",
                "M/F/F5121/A = 1",
                "M/F/F5119/A = 2",
                "M/F/F5118/A = 3");
            // Expected order is 5118, 5119, 5121, the reverse of the input order.
            Assert.Equal(new[] { "Form5118", "Form5119", "Form5121" }, xml.Element("ReturnDataState").Elements().Select(e => e.Name.LocalName));
        }
    }
}
