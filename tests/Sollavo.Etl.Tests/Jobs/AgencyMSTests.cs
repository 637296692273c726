/*
 * Checks how the MEF.MS.NONRES, MEF.MSP and MEF.MSS targets number form copies and row groups.
 * Each test builds a value tree from map and value lines through Pipeline.Tree and reads single
 * values by full path.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyMSTests
    {
        /// <summary>
        /// Path prefix shared by every target path in the map lines and asserts.
        /// </summary>
        private const string R = "ReturnState/ReturnDataState/";

        [Fact]
        public void Form80107RowsBecomeFormCopiesFourPerRecord()
        {
            var root = Pipeline.Tree("MEF.MS.NONRES",
                "map M/S/F80107/Amt " + R + "Form80107/OtherStateIncome/Amount",
                "M/S/F80107[1]/Amt[1;2] = a",
                "M/S/F80107[2]/Amt[1;3] = b");
            // Both asserts fit copy = 4 × (source copy − 1) + original row. F80107[1] row 2 gives
            // 4 × 0 + 2 = 2, and F80107[2] row 3 gives 4 × 1 + 3 = 7.
            Assert.Equal("a", Pipeline.At(root, R + "Form80107[2]/OtherStateIncome[1]/Amount"));
            Assert.Equal("b", Pipeline.At(root, R + "Form80107[7]/OtherStateIncome[1]/Amount"));
        }

        [Fact]
        public void OwnersOfPageTwoTakeTheirElementGroup()
        {
            // Page-two owner rows 1 and 2 become OwnerPartnerInformation 1 and 2 of Form84131[1].
            // The page-one Preparer row [1;2] still lands on Preparer[1] of that same form copy.
            var root = Pipeline.Tree("MEF.MSP",
                "map M/S/MS131-2/Name " + R + "Form84131/OwnerPartnerInformation/Name",
                "map M/S/MS131-1/Name " + R + "Form84131/Preparer/Name",
                "M/S/MS131-2[1]/Name[1;1] = Ann",
                "M/S/MS131-2[1]/Name[2;2] = Bob",
                "M/S/MS131-1[1]/Name[1;2] = Cy");
            Assert.Equal("Ann", Pipeline.At(root, R + "Form84131[1]/OwnerPartnerInformation[1]/Name"));
            Assert.Equal("Bob", Pipeline.At(root, R + "Form84131[1]/OwnerPartnerInformation[2]/Name"));
            Assert.Equal("Cy", Pipeline.At(root, R + "Form84131[1]/Preparer[1]/Name"));
        }

        [Fact]
        public void Form84132SFieldsOfARecordShareItsCopy()
        {
            // A plain field and a row field of source copy 2 both land on Form84132S[2]. The row
            // with original number 3 becomes Row[1].
            var root = Pipeline.Tree("MEF.MSS",
                "map M/S/F132S/Name " + R + "Form84132S/Name",
                "map M/S/F132S/Row " + R + "Form84132S/Row/Amount",
                "M/S/F132S[2]/Name = X",
                "M/S/F132S[2]/Row[1;3] = 4");
            Assert.Equal("X", Pipeline.At(root, R + "Form84132S[2]/Name"));
            Assert.Equal("4", Pipeline.At(root, R + "Form84132S[2]/Row[1]/Amount"));
        }
    }
}
