/*
 * Checks MEF.WI and its variants on Wisconsin schedules. SchWD2 text dates move to text elements,
 * later SchFCA pages and further SchOS states get new copy numbers, and the columns of one SchCF
 * row build a single table.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyWITests
    {
        /// <summary>
        /// Shared prefix of every target path, joined to each map line and each checked path.
        /// </summary>
        private const string R = "ReturnState/ReturnDataState/";

        [Fact]
        public void SchWD2TextDatesGoToTheirTextElements()
        {
            var xml = Pipeline.Xml("MEF.WIF",
                "map W/1/D/Acq " + R + "SchWD2/Property/DateAcquired",
                "map W/1/D/Sold " + R + "SchWD2/Property/DateSold",
                "W/1/D[1]/Acq = Inherit",
                "W/1/D[1]/Sold = 2024-05-01",
                "W/1/D[2]/Acq = worth/lss");
            // "Inherit" and "worth/lss" come out upper-cased in DateAcquiredText, while a real
            // date stays in DateSold.
            var forms = xml.Descendants("Property").ToList();
            Assert.Equal("INHERITED", forms[0].Element("DateAcquiredText").Value);
            Assert.Equal("2024-05-01", forms[0].Element("DateSold").Value);
            Assert.Equal("WORTHLESS", forms[1].Element("DateAcquiredText").Value);
        }

        [Fact]
        public void SchFCARowsOfTheThirdPageTakeTheNextCopy()
        {
            var root = Pipeline.Tree("MEF.WI",
                "map W/1/WIAFCA-1/P " + R + "SchFCA/QualifyingAcresSchedule/TaxParcelNum",
                "map W/1/WIAFCA-3/P " + R + "SchFCA/QualifyingAcresSchedule/TaxParcelNum",
                "map W/1/X/P " + R + "SchFCA/QualifyingAcresSchedule/TaxParcelNum",
                "W/1/WIAFCA-3[1]/P = P3",
                "W/1/WIAFCA-1[1]/P = P1",
                "W/1/X[2]/P = P9");
            // The WIAFCA-3 row is listed first yet lands in QualifyingAcresSchedule[2], after the
            // WIAFCA-1 row; copy 2 of X gives SchFCA[2].
            Assert.Equal("P1", Pipeline.At(root, R + "SchFCA[1]/QualifyingAcresSchedule[1]/TaxParcelNum"));
            Assert.Equal("P3", Pipeline.At(root, R + "SchFCA[1]/QualifyingAcresSchedule[2]/TaxParcelNum"));
            Assert.Equal("P9", Pipeline.At(root, R + "SchFCA[2]/QualifyingAcresSchedule[1]/TaxParcelNum"));
        }

        [Fact]
        public void SchCFColumnsOfARowShareOneTable()
        {
            var xml = Pipeline.Xml("MEF.WIC",
                "map W/4/C/Y " + R + "SchCF/CFTable/TaxYear",
                "map W/4/C/L " + R + "SchCF/CFTable/Loss",
                "W/4/C[1]/Y[1;1] = 2020",
                "W/4/C[1]/Y[2;2] = 2021",
                "W/4/C[1]/L[1;1] = 100",
                "W/4/C[1]/L[2;2] = 200");
            // Value joins each table's text, so "2020100" shows that year 2020 and loss 100 of row
            // 1 sit in the same CFTable.
            Assert.Equal(new[] { "2020100", "2021200" }, xml.Descendants("CFTable").Select(t => t.Value));
        }

        [Fact]
        public void SchOSStatesTakeFourCopiesPerSourceCopy()
        {
            var root = Pipeline.Tree("MEF.WI",
                "map W/1/O/S " + R + "SchOS/NetTaxPaidOtherState/StateAbbreviation",
                "map W/1/O/T " + R + "SchOS/TotalCredit",
                "W/1/O[1]/S[1;1] = MN",
                "W/1/O[1]/S[2;2] = IA",
                "W/1/O[2]/S[1;1] = IL",
                "W/1/O[1]/T = 9");
            Assert.Equal("MN", Pipeline.At(root, R + "SchOS[1]/NetTaxPaidOtherState[1]/StateAbbreviation"));
            Assert.Equal("IA", Pipeline.At(root, R + "SchOS[1]/NetTaxPaidOtherState[2]/StateAbbreviation"));
            // Four states per source copy: copy 2 starts at 4 + 1 = 5, so IL lands in
            // NetTaxPaidOtherState[5] under SchOS[2]. The total stays on SchOS[1].
            Assert.Equal("IL", Pipeline.At(root, R + "SchOS[2]/NetTaxPaidOtherState[5]/StateAbbreviation"));
            Assert.Equal("9", Pipeline.At(root, R + "SchOS[1]/TotalCredit"));
        }
    }
}
