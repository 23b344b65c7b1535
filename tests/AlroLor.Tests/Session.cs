using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlroLor.Tests
{
    // Explorer's start on a fresh copy of the sample datasource, as the host example does it:
    // the login, then the module's CustomInitialize; and what a test reads afterwards.
    static class Session
    {
        /// <summary>
        /// The log file is shared by every test. Reading only past this offset hides earlier tests'
        /// lines, and parallel runs are disabled for the same reason.
        /// </summary>
        static long s_lLogLength;

        public static void Start(string sUser)
        {
            // A fresh datasource copy per test keeps one test's changes from reaching another.
            string sDataSource = Path.Combine(Path.GetTempPath(), string.Format("AlroLor.Tests.{0}.db", Guid.NewGuid()));
            File.Copy(Environment.GetEnvironmentVariable("ALROLOR_SAMPLE_DB"), sDataSource);
            Assert.True(AlroLorHost.Explorer.aaApi_Login(0, sDataSource, sUser, string.Empty, string.Empty));
            // Measured before CustomInitialize, so "AlroLors registered." is the first line read.
            s_lLogLength = File.Exists(ELLERAUtilities.LogFilePath) ? new FileInfo(ELLERAUtilities.LogFilePath).Length : 0;
            AlroLor.CustomInitialize(0, IntPtr.Zero);
        }

        // the module's log lines since the start, without their time stamps
        public static string[] LogLines()
        {
            using (FileStream fsLog = new FileStream(ELLERAUtilities.LogFilePath, FileMode.Open, FileAccess.Read))
            {
                fsLog.Seek(s_lLogLength, SeekOrigin.Begin);
                // Substring(20) drops the fixed-width time stamp. A line shorter than 20
                // characters would throw.
                return new StreamReader(fsLog).ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(sLine => sLine.Substring(20)).ToArray();
            }
        }

        // name, file name and description
        public static string[] Document(int iProjectId, int iDocumentId)
        {
            DataRow drDocument = AlroLorHost.Explorer.GetDocument(iProjectId, iDocumentId);
            return new[] { drDocument[0].ToString(), drDocument[1].ToString(), drDocument[2].ToString() };
        }

        public static bool SetAttributes(int iProjectId, int iDocumentId, params string[] assignments)
        {
            string[] columns, values;
            // Splits each "COLUMN=value" into the parallel arrays the call expects.
            AlroLorHost.Explorer.SplitAssignments(assignments, out columns, out values);
            return AlroLorHost.Explorer.pwstub_SetDocumentAttributes(iProjectId, iDocumentId, columns.Length, columns, values);
        }
    }
}
