/*
 * Checks federal and shared-header rules of the MEF.US, PP, CC, SS and ZZ targets. These cover how
 * form pages and copies merge or split into form elements, how row groups are numbered in blocks,
 * which literals and dates are rewritten, and how document ids and empty indicators are cleaned
 * up. V reads element text from the output XML, and Copies reads copy numbers from the value tree.
 */
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyUSTests
    {
        /// <summary>
        /// Path prefix shared by every target path under the federal return.
        /// </summary>
        private const string R = "Return/ReturnData/";

        // The text of each element of that name, in document order.
        private static string[] V(XElement xml, string name)
        {
            return xml.Descendants(name).Select(e => e.Value).ToArray();
        }

        // For each node at the path: the copy of its ancestor segment id, then its value.
        private static string[] Copies(string target, string path, string id, params string[] lines)
        {
            // Each resolved node's slot carries its whole path, so the copy is taken from the
            // segment whose id matches the group or form name.
            return Pipeline.Tree(target, lines).Resolve(DataSlot.Parse(R + path))
                .Select(n => n.Slot.Segments.First(s => s.Id == id).Copy + ":" + n.Value).ToArray();
        }

        [Fact]
        public void Custom3800GivesEachParentFormAndElementGroupItsCreditGroup()
        {
            // Copy 1 row 1 has both an amount and a code, so its credit group reads "10A". Row 2
            // and copy 2's row each get a group of their own.
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/X/A " + R + "IRS3800/GenBusCrOrEligSmllBusCrGrp/CrGrp/Amt",
                "map U/F/X/C " + R + "IRS3800/GenBusCrOrEligSmllBusCrGrp/CrGrp/Cd",
                "U/F/X[1]/A[1;1] = 10", "U/F/X[1]/C[1;1] = A", "U/F/X[1]/A[2;2] = 20", "U/F/X[2]/A[1;1] = 30");
            Assert.Equal(new[] { "10A", "20", "30" }, V(xml, "CrGrp"));
        }

        [Fact]
        public void Custom4562PutsTheSummaryAfterEveryDetailCopy()
        {
            // Each detail copy makes its own IRS4562 (a, then b), and the summary total comes
            // after them as a third.
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/X4562-1/N " + R + "IRS4562/BusinessName",
                "map U/F/X4562/T " + R + "IRS4562/TotalAmt",
                "U/F/X4562-1[1]/N = a", "U/F/X4562-1[2]/N = b", "U/F/X4562[1]/T = 100");
            Assert.Equal(new[] { "a", "b", "100" }, V(xml, "IRS4562"));
        }

        [Fact]
        public void Custom5884BKeepsPageOneOfCopyOneAndEveryPageTwo()
        {
            // Page one of copy 1 gives "AnnBob" in one IRS5884B. Page one of copy 2 ("Dropped") is
            // not written, and copy 2's page two gives "Di".
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/X5884B/N " + R + "IRS5884B/NewHireRtntnCrForRtnWorkerGrp/PersonNm",
                "map U/F/X5884B-2/N " + R + "IRS5884B/NewHireRtntnCrForRtnWorkerGrp/PersonNm",
                "U/F/X5884B[1]/N[1;1] = Ann", "U/F/X5884B[1]/N[2;2] = Bob",
                "U/F/X5884B[2]/N[1;1] = Dropped", "U/F/X5884B-2[2]/N[1;1] = Di");
            Assert.Equal(new[] { "Ann", "Bob", "Di" }, V(xml, "PersonNm"));
            Assert.Equal(new[] { "AnnBob", "Di" }, V(xml, "IRS5884B"));
        }

        [Fact]
        public void Custom8832JoinsTheLinePiecesOnly()
        {
            const string t = R + "IRS8832/LateFiledEntyClsElectnExplnTxt";
            // Only the LINE pieces join, with no separator: Late, empty, filing gives
            // "Latefiling". NOTE is left out even though it maps to the same element.
            var xml = Pipeline.Xml("MEF.PP",
                "map U/F/X/LINE-1 " + t, "map U/F/X/LINE-2 " + t, "map U/F/X/LINE-3 " + t, "map U/F/X/NOTE " + t,
                "U/F/X/LINE-1 = Late", "U/F/X/LINE-2 =", "U/F/X/NOTE = x", "U/F/X/LINE-3 = filing");
            Assert.Equal(new[] { "Latefiling" }, V(xml, "LateFiledEntyClsElectnExplnTxt"));
        }

        [Fact]
        public void Custom8919PairsTheFormsAndNumbersTheFirms()
        {
            const string f = R + "IRS8919/UncollectedSocSecMedTaxPerFirm/FirmName";
            // The W form gives one IRS8919 with C, and both H copies join into one with A and B.
            // Three firm groups are written in all.
            var xml = Pipeline.Xml("MEF.US", "map U/F/X8919-H/N " + f, "map U/F/X8919-W/N " + f,
                "U/F/X8919-W[1]/N[1;1] = C", "U/F/X8919-H[1]/N[1;1] = A", "U/F/X8919-H[2]/N[1;1] = B");
            Assert.Equal(new[] { "C", "AB" }, V(xml, "IRS8919"));
            Assert.Equal(3, xml.Descendants("UncollectedSocSecMedTaxPerFirm").Count());
        }

        [Fact]
        public void OtherIncomeLiteralsGoToTheCode()
        {
            // "Med msa" is written as OtherIncomeLitCd. "Prize" and the empty value stay as
            // OtherIncomeCodeTxt.
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/OI/D " + R + "OtherIncomeTypeStatement/OtherIncomeTypeStmt/OtherIncomeCodeTxt",
                "U/F/OI[1]/D = Med msa", "U/F/OI[2]/D = Prize", "U/F/OI[3]/D =");
            Assert.Equal(new[] { "Med msa" }, V(xml, "OtherIncomeLitCd"));
            Assert.Equal(new[] { "Prize", "" }, V(xml, "OtherIncomeCodeTxt"));
        }

        [Fact]
        public void DriversLicenseExpiryDatesAreWrittenAsIsoDatesAndOtherValuesKept()
        {
            // The slash date 2027/3/5 is written as 2027-03-05 with padded month and day. "soon"
            // is not a date and is kept as is.
            var xml = Pipeline.Xml("MEF.ZZ",
                "map S/H/DL/E ReturnState/AuthenticationHeader/PrimDrvrLcnsOrStateIssdIdGrp/DrvrLcnsExprDt/ExprDt",
                "S/H/DL[1]/E = 2027/3/5", "S/H/DL[2]/E = soon");
            Assert.Equal(new[] { "2027-03-05", "soon" }, V(xml, "ExprDt"));
        }

        [Fact]
        public void Form1125ARefersToTheSection263AStatementAfterItsOwnIds()
        {
            // With no reference of its own, the amount gets referenceDocumentId IS263A-1 from the
            // itemized schedule's documentId.
            var xml = Pipeline.XmlWithSchema("MEF.CC", "us-1125a.xsd",
                "map B/F/A/ADD " + R + "IRS1125A/AdditionalSection263ACostsAmt",
                "map B/F/S/DOC " + R + "ItemizedSection263ACostsSch/documentId",
                "B/F/A/ADD = 300", "B/F/S[1]/DOC = IS263A-1");
            var amt = xml.Descendants().Single(e => e.Name.LocalName == "AdditionalSection263ACostsAmt");
            Assert.Equal("300", amt.Value);
            Assert.Equal("IS263A-1", amt.Attribute("referenceDocumentId").Value);
            // Here the amount already maps "X1 IS263A-1". The attribute stays exactly that, so the
            // statement id is not added a second time.
            xml = Pipeline.Xml("MEF.CC", "map B/F/A/ADD " + R + "IRS1125A/AdditionalSection263ACostsAmt",
                "map B/F/A/REF " + R + "IRS1125A/AdditionalSection263ACostsAmt/referenceDocumentId",
                "map B/F/S/DOC " + R + "ItemizedSection263ACostsSch/documentId",
                "B/F/A/ADD = 300", "B/F/A/REF = X1 IS263A-1", "B/F/S[1]/DOC = IS263A-1");
            Assert.Equal("X1 IS263A-1", xml.Descendants("AdditionalSection263ACostsAmt").Single().Attribute("referenceDocumentId").Value);
        }

        [Fact]
        public void ScheduleB2HoldsOneShareholderGroup()
        {
            // Maps from B2 and B2A fill one shareholder group, giving "Acme12".
            var xml = Pipeline.Xml("MEF.PP",
                "map B/F/B2/N " + R + "IRS1065ScheduleB2/SCorpShareholderListGrp/CorporationName",
                "map B/F/B2A/E " + R + "IRS1065ScheduleB2/SCorpShareholderListGrp/EIN",
                "B/F/B2[1]/N = Acme", "B/F/B2A[1]/E = 12");
            Assert.Equal(new[] { "Acme12" }, V(xml, "SCorpShareholderListGrp"));
        }

        [Fact]
        public void Form1116PagesShareTheCopyOfTheirSourceCopy()
        {
            // Pages 1 and 2 of the same source copy share an IRS1116 (PAS10, GEN20), and page 3
            // copy 1 makes a third.
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/X1116-1/C " + R + "IRS1116/ForeignIncomeCategoryCd",
                "map U/F/X1116-2/T " + R + "IRS1116/ForeignTaxPaidAmt",
                "map U/F/X1116-3/C " + R + "IRS1116/ForeignIncomeCategoryCd",
                "U/F/X1116-1[1]/C = PAS", "U/F/X1116-2[1]/T = 10", "U/F/X1116-1[2]/C = GEN",
                "U/F/X1116-2[2]/T = 20", "U/F/X1116-3[1]/C = LSI");
            Assert.Equal(new[] { "PAS10", "GEN20", "LSI" }, V(xml, "IRS1116"));
        }

        [Fact]
        public void K1OtherInfoCodesLoseTheirReferenceDocumentId()
        {
            const string c = R + "IRS1120SScheduleK1/IRS1120SSchK1OtherInfoGrp/IRS1120SSchK1OtherInfoCd";
            // Copy 1's reference id is dropped, and both codes A and B remain.
            var xml = Pipeline.Xml("MEF.SS", "map S/F/K1/C " + c, "map S/F/K1/R " + c + "/referenceDocumentId",
                "S/F/K1[1]/C = A", "S/F/K1[1]/R = D1", "S/F/K1[2]/C = B");
            Assert.Equal(new[] { "A", "B" }, V(xml, "IRS1120SSchK1OtherInfoCd"));
            Assert.Empty(V(xml, "referenceDocumentId"));
        }

        [Fact]
        public void Form4137TakesTheTaxpayerThenTheSpouse()
        {
            const string a = "IRS4137/TipsAmt";
            // The H page takes copy 1 and the W page copy 2, whatever their line order. The
            // unrelated Z source keeps its copy 3.
            Assert.Equal(new[] { "2:w", "1:h", "3:z" }, Copies("MEF.US", a, "IRS4137",
                "map U/F/X4137-H/T " + R + a, "map U/F/X4137-W/T " + R + a, "map U/F/Z/T " + R + a,
                "U/F/X4137-W[1]/T = w", "U/F/X4137-H[1]/T = h", "U/F/Z[3]/T = z"));
        }

        [Fact]
        public void Form4684MergesPagesOneAndTwoAndKeepsCopiesOfA()
        {
            // Page 1 copy 3 and page 2 copy 2 merge into "three2", and page 1 copy 1's "one" is
            // not written. Each 4684-A copy stays its own IRS4684.
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/X4684-1/D " + R + "IRS4684/Desc", "map U/F/X4684-2/A " + R + "IRS4684/Amt",
                "map U/F/X4684-A/D " + R + "IRS4684/Desc",
                "U/F/X4684-1[1]/D = one", "U/F/X4684-2[2]/A = 2", "U/F/X4684-A[1]/D = a1",
                "U/F/X4684-A[2]/D = a2", "U/F/X4684-1[3]/D = three");
            Assert.Equal(new[] { "three2", "a1", "a2" }, V(xml, "IRS4684"));
        }

        [Fact]
        public void Form5329GroupsTheTaxpayerAndTheSpousePages()
        {
            // H1 copy 1 and H2 copy 2 join into "h1h2". The W1 page forms its own IRS5329.
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/X5329H1/A " + R + "IRS5329/A", "map U/F/X5329H2/B " + R + "IRS5329/B",
                "map U/F/X5329W1/A " + R + "IRS5329/A",
                "U/F/X5329H1[1]/A = h1", "U/F/X5329W1[1]/A = w1", "U/F/X5329H2[2]/B = h2");
            Assert.Equal(new[] { "h1h2", "w1" }, V(xml, "IRS5329"));
        }

        [Fact]
        public void Form5472MonthlyAveragesAreRemoved()
        {
            // Both monthly averages are removed. Copy 2, which had only a loaned average, is left
            // as an empty IRS5472.
            var xml = Pipeline.Xml("MEF.CC",
                "map C/F/X/L " + R + "IRS5472/LoanedMonthlyAverageAmt",
                "map C/F/X/B " + R + "IRS5472/BorrowedMonthlyAverageAmt",
                "map C/F/X/N " + R + "IRS5472/ReportingCorpName",
                "C/F/X[1]/L = 1", "C/F/X[1]/B = 2", "C/F/X[1]/N = Co", "C/F/X[2]/L = 3");
            Assert.Equal(new[] { "Co", "" }, V(xml, "IRS5472"));
            Assert.Empty(xml.Descendants("LoanedMonthlyAverageAmt"));
        }

        [Fact]
        public void Form8606GroupsTheTaxpayerAndTheSpousePages()
        {
            // The S page gives its own IRS8606, and H with H2 copy 2 join into "hh2".
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/X8606H/A " + R + "IRS8606/A", "map U/F/X8606H2/B " + R + "IRS8606/B",
                "map U/F/X8606S/A " + R + "IRS8606/A",
                "U/F/X8606S[1]/A = s", "U/F/X8606H[1]/A = h", "U/F/X8606H2[2]/B = h2");
            Assert.Equal(new[] { "s", "hh2" }, V(xml, "IRS8606"));
        }

        [Fact]
        public void Schedule8812ChildrenFollowTheSequence()
        {
            const string g = R + "IRS1040Schedule8812/QualifiedChildDepdWithITINGrp/";
            // Name and SSN of the same row pair up: row 1 gives Kid1 and row 2 gives Tot2.
            var xml = Pipeline.Xml("MEF.US", "map U/F/X/N " + g + "PersonNm", "map U/F/X/S " + g + "SSN",
                "U/F/X[1]/N[1;1] = Kid", "U/F/X[1]/N[2;2] = Tot", "U/F/X[1]/S[1;1] = 1", "U/F/X[1]/S[2;2] = 2");
            Assert.Equal(new[] { "Kid1", "Tot2" }, V(xml, "QualifiedChildDepdWithITINGrp"));
        }

        [Fact]
        public void Form8825RowsOfTheSecondPageFollowFourPerCopy()
        {
            const string a = "IRS8825/RentalAddressGrp/AddressLine1Txt";
            // Page 1 rows 1 and 2 keep copies 1 and 2. The page-2 row with original number 10
            // becomes RentalAddressGrp copy 5.
            Assert.Equal(new[] { "1:One", "2:Two", "5:Five" }, Copies("MEF.PP", a, "RentalAddressGrp",
                "map P/F/X8825-1/A " + R + a, "map P/F/X8825-2/A " + R + a,
                "P/F/X8825-1[1]/A[1;1] = One", "P/F/X8825-1[1]/A[2;2] = Two", "P/F/X8825-2[1]/A[1;10] = Five"));
        }

        [Fact]
        public void Form8995AQbiGroupsTakeBlocksOfAHundredPerCopy()
        {
            const string n = "IRS8995A/QBIDeductionInformationGrp/TradeOrBusinessNm";
            // Copy = 100 × (form copy − 1) + row: copy 2 row 1 gives 101.
            Assert.Equal(new[] { "1:B1", "2:B2", "101:B3" }, Copies("MEF.US", n, "QBIDeductionInformationGrp",
                "map U/F/X/N " + R + n, "U/F/X[1]/N[1;1] = B1", "U/F/X[1]/N[2;2] = B2", "U/F/X[2]/N[1;1] = B3"));
        }

        [Fact]
        public void Form8938MergesEveryCopyIntoOneForm()
        {
            // All copies and pages end up in one IRS8938, and each account row stays its own
            // group.
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/X8938-1/A " + R + "IRS8938/ForeignFinclAccountGrp/AccountNum",
                "map U/F/X8938-3/A " + R + "IRS8938/OtherForeignAssetGrp/AssetDesc",
                "U/F/X8938-1[1]/A[1;1] = A1", "U/F/X8938-1[1]/A[2;2] = A2", "U/F/X8938-1[2]/A[1;1] = A3",
                "U/F/X8938-3[1]/A[1;1] = Gold");
            Assert.Equal(new[] { "A1A2A3Gold" }, V(xml, "IRS8938"));
            Assert.Equal(new[] { "A1", "A2", "A3" }, V(xml, "ForeignFinclAccountGrp"));
        }

        [Fact]
        public void Form8949AssetsOfTheFormCopiesGoToTheirGroupsWithTextDates()
        {
            const string s = R + "IRS8949/ShortTermCapitalGainAndLossGrp*/CapitalGainAndLossAssetGrp/";
            const string l = R + "IRS8949/LongTermCapitalGainAndLossGrp*/CapitalGainAndLossAssetGrp/";
            // The short-term and long-term maps use junctions. Slash literals become
            // DateAcquiredTxt, as "Various" and "INHERITED", while the real date 2020-01-02 is
            // kept. Both short-term copies share one ShortTerm group.
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/X8949-1*/D " + s + "PropertyDesc", "map U/F/X8949-1*/A " + s + "AcquiredDt",
                "map U/F/X8949-4*/D " + l + "PropertyDesc", "map U/F/X8949-4*/A " + l + "AcquiredDt",
                "U/F/X8949-1[1]/D = A", "U/F/X8949-1[1]/A = VA/RI/OUS", "U/F/X8949-1[2]/D = B",
                "U/F/X8949-1[2]/A = 2020-01-02", "U/F/X8949-4[1]/D = L", "U/F/X8949-4[1]/A = IN/HE/RIT");
            Assert.Equal(new[] { "AVarious", "B2020-01-02", "LINHERITED" }, V(xml, "CapitalGainAndLossAssetGrp"));
            Assert.Equal(new[] { "AVariousB2020-01-02" }, V(xml, "ShortTermCapitalGainAndLossGrp"));
            Assert.Equal(new[] { "Various", "INHERITED" }, V(xml, "DateAcquiredTxt"));
        }

        [Fact]
        public void Form8995AScheduleCLossesTakeBlocksOfAHundredPerCopy()
        {
            const string n = "IRS8995AScheduleC/LossNettingCarryforwardGrp/TradeOrBusinessNm";
            // Copy 2 row 1 takes the next block of a hundred: 101.
            Assert.Equal(new[] { "1:L1", "101:L2" }, Copies("MEF.US", n, "LossNettingCarryforwardGrp",
                "map U/F/X/N " + R + n, "U/F/X[1]/N[1;1] = L1", "U/F/X[2]/N[1;1] = L2"));
        }

        [Fact]
        public void Form8995SpouseRowsTakeTheNextBlock()
        {
            const string n = "IRS8995/QualifiedBusinessIncomeDedGrp/TradeOrBusinessNm";
            // Taxpayer rows take 1 and 2. Spouse copies 1 and 2 take the next blocks, 101 and 201.
            Assert.Equal(new[] { "1:H1", "2:H2", "101:W1", "201:W2" }, Copies("MEF.US", n, "QualifiedBusinessIncomeDedGrp",
                "map U/F/X8995/N " + R + n, "map U/F/X8995-W/N " + R + n, "U/F/X8995[1]/N[1;1] = H1",
                "U/F/X8995[1]/N[2;2] = H2", "U/F/X8995-W[1]/N[1;1] = W1", "U/F/X8995-W[2]/N[1;1] = W2"));
        }

        [Fact]
        public void ItemizedSchedulesAreMergedIntoOneCopy()
        {
            // Source copies 2 and 3 merge into one income schedule "Royalty70". The empty costs
            // description still yields one empty group.
            var xml = Pipeline.Xml("MEF.CC",
                "map B/F/S/D " + R + "ItemizedOtherIncomeSchedule/ItemizedOtherIncomeGrp/Desc",
                "map B/F/T/A " + R + "ItemizedOtherIncomeSchedule/ItemizedOtherIncomeGrp/Amt",
                "map B/F/C/D " + R + "ItemizedOtherCostsSchedule/ItemizedOtherCostsGrp/Desc",
                "B/F/S[2]/D = Royalty", "B/F/T[3]/A = 70", "B/F/C[2]/D =");
            Assert.Equal(new[] { "Royalty70" }, V(xml, "ItemizedOtherIncomeSchedule"));
            Assert.Equal(new[] { "" }, V(xml, "ItemizedOtherCostsGrp"));
        }

        [Fact]
        public void ScheduleEPagesBecomePropertiesWithTheirStatementExpenses()
        {
            const string p = R + "IRS1040ScheduleE/PropertyRealEstAndRoyaltyGroup/";
            // Columns A and B give two properties. Statement rows with TYPE and AMOUNT-A attach to
            // property A, and row 3 "Roof", with no amount, yields no OtherExpenseDetail.
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/SCH-E-1/X-TYPE-A " + p + "RealEstAndRoyaltyPropertyTypeCd",
                "map U/F/SCH-E-1/X-TYPE-B " + p + "RealEstAndRoyaltyPropertyTypeCd",
                "map U/F/0STM-E2/TYPE " + p + "OtherExpenseDetail/Desc",
                "map U/F/0STM-E2/AMOUNT-A " + p + "OtherExpenseDetail/Amt",
                "U/F/SCH-E-1[1]/X-TYPE-A = 1", "U/F/SCH-E-1[1]/X-TYPE-B = 2",
                "U/F/0STM-E2[1]/TYPE[1] = Pest", "U/F/0STM-E2[1]/AMOUNT-A[1] = 30",
                "U/F/0STM-E2[1]/TYPE[2] = Pool", "U/F/0STM-E2[1]/AMOUNT-A[2] = 40", "U/F/0STM-E2[1]/TYPE[3] = Roof");
            Assert.Equal(new[] { "1Pest30Pool40", "2" }, V(xml, "PropertyRealEstAndRoyaltyGroup"));
            Assert.Equal(new[] { "Pest30", "Pool40" }, V(xml, "OtherExpenseDetail"));
        }

        [Fact]
        public void ScheduleEWritesEveryFormCopyTypedOrNot()
        {
            const string p = R + "IRS1040ScheduleE/PropertyRealEstAndRoyaltyGroup/";
            // Copy 2 has no type code and still gets a group with its rent of 200. Copy 3 has no
            // data and is not written.
            var xml = Pipeline.Xml("MEF.US",
                "map U/F/SCH-E-1/X-TYPE-A " + p + "RealEstAndRoyaltyPropertyTypeCd",
                "map U/F/SCH-E-1/X-3A " + p + "RentsReceivedAmt",
                "U/F/SCH-E-1[1]/X-TYPE-A = 1", "U/F/SCH-E-1[2]/X-3A = 200", "U/F/SCH-E-1[4]/X-TYPE-A = 4");
            Assert.Equal(new[] { "1", "200", "4" }, V(xml, "PropertyRealEstAndRoyaltyGroup"));
            // With no type code mapped at all, the rent of 500 is still written.
            xml = Pipeline.Xml("MEF.US", "map U/F/SCH-E-1/X-3A " + p + "RentsReceivedAmt", "U/F/SCH-E-1[1]/X-3A = 500");
            Assert.Equal(new[] { "500" }, V(xml, "RentsReceivedAmt"));
        }

        [Fact]
        public void K1ReferenceDocumentIdsAreSpreadOverTheK1sLessAttachments()
        {
            // A1 matches a BinaryAttachment documentId and is removed from the K1 list, leaving D1
            // and D2. Copy 2's "x" does not appear.
            var xml = Pipeline.Xml("MEF.PP",
                "map P/F/K1/R " + R + "IRS1065ScheduleK1/referenceDocumentId",
                "map P/F/A/D " + R + "BinaryAttachment/documentId",
                "P/F/K1[1]/R = D1 A1 D2", "P/F/K1[2]/R = x", "P/F/A[1]/D = A1");
            Assert.Equal(new[] { "D1", "D2" }, V(xml, "referenceDocumentId"));
        }

        [Fact]
        public void EmptyListedBusinessDetailIndicatorsAreRemoved()
        {
            const string b = "ReturnState/AuthenticationHeader/BusinessDetail/";
            // The empty ClaimingSalWagesInd and ClaimCompOfficerInd are removed. The empty
            // OtherInd and an empty Partnership element are kept.
            var xml = Pipeline.Xml("MEF.ZZ",
                "map S/H/B/C " + b + "Corporate/ClaimingSalWagesInd", "map S/H/B/N " + b + "Corporate/NumEmployeeW2Issued",
                "map S/H/B/O " + b + "Corporate/OtherInd", "map S/H/B/P " + b + "Partnership/ClaimCompOfficerInd",
                "S/H/B/C =", "S/H/B/N = 5", "S/H/B/O =", "S/H/B/P =");
            var detail = xml.Descendants("BusinessDetail").Single();
            Assert.Equal(new[] { "NumEmployeeW2Issued", "OtherInd" }, detail.Element("Corporate").Elements().Select(e => e.Name.LocalName));
            Assert.Empty(detail.Element("Partnership").Elements());
        }

        [Fact]
        public void K1ForeignTransactionCodesAndAmountsMoveToTheNextGroup()
        {
            const string g = R + "IRS1065ScheduleK1/SchK1ForeignTransactionsGrp/";
            // The country code stays in the first group, and the transaction code and amount move
            // to a second group ("A9").
            var xml = Pipeline.Xml("MEF.PP", "map P/F/K/C " + g + "ForeignCountryCd",
                "map P/F/K/D " + g + "SchK1ForeignTransactionsCd", "map P/F/K/A " + g + "Amt",
                "P/F/K[1]/C = FR", "P/F/K[1]/D = A", "P/F/K[1]/A = 9");
            Assert.Equal(new[] { "FR", "A9" }, V(xml, "SchK1ForeignTransactionsGrp"));
        }

        [Fact]
        public void FederalVendorControlNumbersAreShiftedAndEmptyOnesKept()
        {
            // The asserted value keeps the first six and last digits and shows the six in between
            // as ABCDEF. Copy 2's empty value stays empty.
            var xml = Pipeline.Xml("MEF.US",
                "map U/H/F/V Return/ReturnHeader/FilingSecurityInformation/VendorControlNum",
                "U/H/F[1]/V = 1234560123456", "U/H/F[2]/V =");
            Assert.Equal(new[] { "123456ABCDEF6", "" }, V(xml, "VendorControlNum"));
        }
    }
}
