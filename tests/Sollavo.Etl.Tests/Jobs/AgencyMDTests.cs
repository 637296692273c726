/*
 * Tests Maryland copy and row placement. Pages MDB-1 and MDB-2 of Form502B share one copy, and
 * their dependent rows continue in one list. Any other source keeps its own copy number. ScheduleB
 * members from several pages and kinds all go to one schedule.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyMDTests
    {
        private const string R = "ReturnState/ReturnDataState/";

        [Fact]
        public void Form502BPagesShareOneCopyAndDependentsRunOnUnderCopyOne()
        {
            var root = Pipeline.Tree("MEF.MD",
                "map M/D/MDB-1/Dep " + R + "Form502B/Dependent/Name",
                "map M/D/MDB-2/Dep " + R + "Form502B/Dependent/Name",
                "map M/D/MDB-1/Cnt " + R + "Form502B/Count",
                "map M/D/MDB-2/Tot " + R + "Form502B/Total",
                "map M/D/X/Tot " + R + "Form502B/Total",
                "M/D/MDB-1[1]/Dep[1;1] = A",
                "M/D/MDB-2[1]/Dep[2;2] = B",
                "M/D/MDB-1[1]/Cnt = 2",
                "M/D/MDB-2[1]/Tot = 3",
                "M/D/X[2]/Tot = 9");
            // Both pages' copy 1 map to Form502B[1], and dependent rows 1 and 2 keep their row
            // numbers.
            Assert.Equal("A", Pipeline.At(root, R + "Form502B[1]/Dependent[1]/Name"));
            Assert.Equal("B", Pipeline.At(root, R + "Form502B[1]/Dependent[2]/Name"));
            Assert.Equal("2", Pipeline.At(root, R + "Form502B[1]/Count"));
            Assert.Equal("3", Pipeline.At(root, R + "Form502B[1]/Total"));
            // Total from X copy 2 goes to Form502B[2], separate from the MDB-2 total in copy 1.
            Assert.Equal("9", Pipeline.At(root, R + "Form502B[2]/Total"));
        }

        [Fact]
        public void ScheduleBMembersOfEveryPageAndKindJoinOneSchedule()
        {
            var root = Pipeline.Tree("MEF.MDS",
                "map M/D/F/MD510-4A/Name " + R + "Form510/ScheduleB/Member/Name",
                "map M/D/F/MD510-4D/Name " + R + "Form510/ScheduleB/Member/CorpName",
                "M/D/F/MD510-4A[1]/Name[2;2] = B",
                "M/D/F/MD510-4A[2]/Name[1;17] = C",
                "M/D/F/MD510-4D[1]/Name[1;3] = D");
            // Member numbers follow the second index, so [1;17] from page copy 2 is Member 17 with
            // no offset per copy.
            Assert.Equal("B", Pipeline.At(root, R + "Form510/ScheduleB[1]/Member[2]/Name"));
            Assert.Equal("C", Pipeline.At(root, R + "Form510/ScheduleB[1]/Member[17]/Name"));
            // The 4D kind's row [1;3] becomes Member 3's CorpName in that same ScheduleB[1].
            Assert.Equal("D", Pipeline.At(root, R + "Form510/ScheduleB[1]/Member[3]/CorpName"));
        }
    }
}
