/*
 * Drives document creation, copying and check-in through Explorer's pwstub calls, then checks what
 * the post-hooks wrote to the module log or to Trace. Session.Start first logs in on a new
 * datasource copy and runs CustomInitialize, so each log read sees only this test's lines.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AlroLorHost;
using Xunit;

namespace AlroLor.Tests
{
    // HookCallback's create-document and check-in post-hooks, as CustomInitialize registers them
    public class DocumentHookTests
    {
        [Fact]
        public void CreatingADocumentLogsItAndItsAttributeRecord()
        {
            Session.Start("admin");
            int iDocumentId = Explorer.pwstub_CreateDocument(2, "Memo.txt", "Memo", "A memo", "/tmp/Memo.txt", "text/plain", 2,
                new[] { "O_SUGGESTED_DOC_NAME", "O_DOC_DESCRIPTION" }, new[] { "ALP-MEMO-1", "Memo to site" });

            // Skip(1) drops the first line logged after the start, "AlroLors registered." as
            // ModuleTests shows; the two attribute values then appear as Name and Desc lines after
            // the ProjId line.
            Assert.Equal(new[] { "Create Document Posthook", "SourceFileName: /tmp/Memo.txt", "FileName: Memo.txt", "Name: Memo", "Desc: A memo",
                string.Format("ProjId: 2, DocId: {0}, AttrId: 2", iDocumentId), "Name: ALP-MEMO-1", "Desc: Memo to site", "MimeType: text/plain" }, Session.LogLines().Skip(1));
        }

        [Fact]
        public void CreatingADocumentWithoutAttributesLogsThatItHasNone()
        {
            Session.Start("admin");
            Assert.True(Explorer.pwstub_CreateDocument(4, "Memo.txt", "Memo", "A memo", "/tmp/Memo.txt", "text/plain", 0, new string[0], new string[0]) > 0);

            // Skip(7) passes the registration line and the six lines up to ProjId; with a count of
            // zero and empty arrays, one "No attributes yet." line stands where the attribute
            // lines were.
            Assert.Equal(new[] { "No attributes yet.", "MimeType: text/plain" }, Session.LogLines().Skip(7));
        }

        [Fact]
        public void CopyingADocumentLogsTheCopy()
        {
            Session.Start("admin");
            Assert.True(Explorer.pwstub_CopyDocument(2, 1, 4) > 0);

            Assert.Equal(new[] { "Create Document Posthook", "FileName: Report.docx", "Name: Report", "Desc: Quarterly report" }, Session.LogLines().Skip(1));
        }

        class LineListener : TraceListener
        {
            public List<string> Lines = new List<string>();
            public override void Write(string sMessage) { }
            public override void WriteLine(string sMessage) { Lines.Add(sMessage); }
        }

        [Fact]
        public void CheckingInDocumentsWritesADebugLineForEach()
        {
            Session.Start("admin");
            LineListener listener = new LineListener();
            Trace.Listeners.Add(listener);
            try
            {
                Assert.True(Explorer.pwstub_CheckInDocuments(2, new[] { 2, 3 }, new[] { 1, 4 }));
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // Each line pairs the loop index with the entries at that index of both id arrays:
            // index 0 gives 2 and 1, index 1 gives 3 and 4.
            Assert.Equal(new[] { "0: 2,1", "1: 3,4" }, listener.Lines);
        }
    }
}
