/*
 * Sets document attributes through Session.SetAttributes and checks the name, file name and
 * description the update post-hook leaves on the document.
 */
using System.Linq;
using Xunit;

namespace AlroLor.Tests
{
    // HookCallback.UpdateLinkDataPostHook renames a document when its attributes are set in Explorer
    public class NamingHookTests
    {
        [Fact]
        public void FillingInTheAttributesRenamesTheDocument()
        {
            Session.Start("admin");
            Assert.True(Session.SetAttributes(2, 1, "O_SUGGESTED_DOC_NAME=ALP-REP-001", "O_DOC_DESCRIPTION=Annual report"));

            // The file name is the new name plus the document's existing .docx extension.
            Assert.Equal(new[] { "ALP-REP-001", "ALP-REP-001.docx", "Annual report" }, Session.Document(2, 1));
        }

        [Fact]
        public void EditingTheAttributesRenamesTheDocumentFromItsRecord()
        {
            Session.Start("admin");
            Assert.True(Session.SetAttributes(2, 2, "O_SUGGESTED_DOC_NAME=ALP-SPEC-002"));

            Assert.Contains("Update Link Data Posthook", Session.LogLines());
            Assert.Equal(new[] { "ALP-SPEC-002", "ALP-SPEC-002.pdf", "Specification" }, Session.Document(2, 2));
        }

        /// <summary>
        /// Row one: a description alone leaves the document as it was. Row two: a name already
        /// ending in the extension, in any case, gets none added. Row three: slashes become
        /// underscores in the file name only.
        /// </summary>
        [Theory]
        [InlineData("O_DOC_DESCRIPTION=Annual report", "Report", "Report.docx", "Quarterly report")]
        [InlineData("O_SUGGESTED_DOC_NAME=ALP-REP-001.DOCX", "ALP-REP-001.DOCX", "ALP-REP-001.DOCX", "Quarterly report")]
        [InlineData("O_SUGGESTED_DOC_NAME=ALP/REP/001", "ALP/REP/001", "ALP_REP_001.docx", "Quarterly report")]
        public void TheNameRules(string sAssignment, string sName, string sFileName, string sDescription)
        {
            Session.Start("admin");
            Assert.True(Session.SetAttributes(2, 1, sAssignment));

            Assert.Equal(new[] { sName, sFileName, sDescription }, Session.Document(2, 1));
        }

        [Fact]
        public void ANameThatAnotherDocumentOfTheFolderHasIsRefusedAndLogged()
        {
            Session.Start("admin");
            Assert.True(Session.SetAttributes(3, 4, "O_SUGGESTED_DOC_NAME=Plan B"));

            // Document 3:4 keeps "Plan A"; the refusal is logged with error 3, and SetAttributes
            // still returns true.
            Assert.Contains("Error updating name to 'Plan B' Error: 3", Session.LogLines());
            Assert.Equal(new[] { "Plan A", "Plan B.dwg", "Ground floor" }, Session.Document(3, 4));
        }
    }
}
