/*
 * Checks MEF.PA family row numbering: directory members by element group, and SchD2, SchD4 and
 * SchE properties in fixed blocks per form instance. It also checks that slash-separated literal
 * dates in SchD turn into Desc elements while real dates keep their date elements.
 */
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyPATests
    {
        /// <summary>
        /// Path prefix shared by every target path in these tests.
        /// </summary>
        private const string R = "ReturnState/ReturnDataState/";

        /// <summary>
        /// Builds a tree with value a at copy 1 row 1 and value b at row 3 of the given form copy,
        /// all mapped to schedule/row/Desc.
        /// </summary>
        private static MefValueNode Rows(string target, string schedule, string row, string form)
        {
            return Pipeline.Tree(target,
                "map P/1/F/Desc " + R + schedule + "/" + row + "/Desc",
                "P/1/F[1]/Desc[1;1] = a",
                "P/1/F[" + form + "]/Desc[1;3] = b");
        }

        [Fact]
        public void DirectoryMembersTakeTheirElementGroupAsPartnerRow()
        {
            // The line without a form copy is not placed: only Bob and Cy resolve, hence the count
            // of 2. Cy, from copy 2 row [1;3], becomes PartMembShr[3].
            var root = Pipeline.Tree("MEF.PAS",
                "map P/20S/PA20SDIR/Name " + R + "SchDirectory/PartMembShr/Name",
                "P/20S/PA20SDIR[1]/Name[2;2] = Bob",
                "P/20S/PA20SDIR[2]/Name[1;3] = Cy",
                "P/20S/PA20SDIR/Name[1;4] = NoCopy");
            Assert.Equal("Bob", Pipeline.At(root, R + "SchDirectory[1]/PartMembShr[2]/Name"));
            Assert.Equal("Cy", Pipeline.At(root, R + "SchDirectory[2]/PartMembShr[3]/Name"));
            Assert.Equal(2, root.Resolve(DataSlot.Parse(R + "SchDirectory/PartMembShr/Name")).Count());
        }

        [Fact]
        public void SchD2PropertiesTakeFiveRowsPerInstance()
        {
            // Five rows per instance: copy 2 row 3 gives 5 × 1 + 3 = 8.
            var root = Rows("MEF.PAP", "SchD2", "D2Property", "2");
            Assert.Equal("a", Pipeline.At(root, R + "SchD2[1]/D2Property[1]/Desc"));
            Assert.Equal("b", Pipeline.At(root, R + "SchD2[2]/D2Property[8]/Desc"));
        }

        [Fact]
        public void SchD4PropertiesTakeFiveRowsPerInstance()
        {
            // Copy 3 row 3 gives 5 × 2 + 3 = 13.
            Assert.Equal("b", Pipeline.At(Rows("MEF.PAS", "SchD4", "D4Property", "3"), R + "SchD4[3]/D4Property[13]/Desc"));
        }

        [Fact]
        public void SchEPropertiesTakeFourRowsPerInstance()
        {
            // Four rows per instance: copy 2 row 3 gives 4 × 1 + 3 = 7.
            Assert.Equal("b", Pipeline.At(Rows("MEF.PA", "SchE", "Properties", "2"), R + "SchE[2]/Properties[7]/Desc"));
        }

        [Fact]
        public void SpacedLiteralDatesBecomeADescWordAndRowsFollowTheSequence()
        {
            // Row 1 holds real dates and keeps AcquireDate and SoldDate. Row 2 holds
            // slash-separated words, which come out without slashes as AcquireDateDesc and
            // SoldDateDesc.
            var rows = Pipeline.Xml("MEF.PA",
                "map P/40/D/Acq " + R + "SchD/Property/AcquireDate",
                "map P/40/D/Sold " + R + "SchD/Property/SoldDate",
                "P/40/D[1]/Acq[1;1] = 2020-01-01",
                "P/40/D[1]/Sold[1;1] = 2021-02-02",
                "P/40/D[1]/Acq[2;2] = VA/RI/OUS",
                "P/40/D[1]/Sold[2;2] = IN/HE/RIT").Descendants("Property").ToList();
            Assert.Equal(new[] { "AcquireDate", "SoldDate" }, rows[0].Elements().Select(e => e.Name.LocalName));
            Assert.Equal("VARIOUS", rows[1].Element("AcquireDateDesc").Value);
            Assert.Equal("INHERIT", rows[1].Element("SoldDateDesc").Value);
        }
    }
}
