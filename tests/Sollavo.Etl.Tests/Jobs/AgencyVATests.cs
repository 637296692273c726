/*
 * Checks how MEF.VA fills the referenceDocumentId of Cred lines: an attachment whose description
 * names the matching CREDLINE replaces the line's own reference.
 */
using System.Linq;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyVATests
    {
        [Fact]
        public void CredLinesWithAReferenceTakeTheCredLineAttachmentIds()
        {
            var xml = Pipeline.Xml("MEF.VA",
                "map V/7/O/Code ReturnState/ReturnDataState/SchOSC/OSCInfo/Cred/Code",
                "map V/7/O/Ref ReturnState/ReturnDataState/SchOSC/OSCInfo/Cred/referenceDocumentId",
                "map V/A/A/Desc ReturnState/BinaryAttachment/Desc",
                "map V/A/A/Doc ReturnState/BinaryAttachment/documentId",
                "V/7/O[1]/Code = 101",
                "V/7/O[2]/Ref = X",
                "V/7/O[3]/Ref = Y",
                "V/A/A/Desc = CREDLINE 2",
                "V/A/A/Doc = DOC1");
            var creds = xml.Descendants("Cred").ToList();
            Assert.Null(creds[0].Element("referenceDocumentId"));
            Assert.Equal("DOC1", creds[1].Element("referenceDocumentId").Value);
            Assert.Equal("Y", creds[2].Element("referenceDocumentId").Value);
        }
    }
}
