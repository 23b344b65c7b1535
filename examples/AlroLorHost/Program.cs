/*
 * Runs one command-line action against the document store after logging in. It returns 2 for bad
 * usage, 1 for a failed login or action, and 0 otherwise. Main logs in, notes how long the module
 * log already is, initializes the AlroLor module, and hands the action and its remaining arguments
 * to Run. It then prints only the log lines written during this run. Run resolves the folder path
 * and dispatches the action; PrintDocument shows the affected document's fields, and Failed
 * reports the last native error id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AlroLorHost
{
    // Does Explorer's part for the AlroLor module on the ProjectWise stand-in: logs in, loads the
    // module (CustomInitialize), carries out one action and prints what a user would see.
    class Program
    {
        /// <summary>
        /// Shown when fewer than three arguments are given or when the action is unknown; both
        /// cases return 2.
        /// </summary>
        const string USAGE = @"Usage: AlroLorHost <datasource file> <user> <action> [arguments]
Actions:
  attributes <folder path> <document name> COLUMN=value...   fill in or edit the document's attributes
  create <folder path> <source file> <name> <description> <mime type> [COLUMN=value...]
  copy <folder path> <document name> <target folder path>
  checkin <folder path> <document name>...
  project <folder path>        the module's project command
  generic                      the module's generic command
  menu                         the module's menu state for the user
  folders <name pattern>       PWSearch.GetListOfProjectsFromName
  savedsearch <search name>    PWSearch.SearchForDocumentsByQueryNameMinMemory";

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine(USAGE);
                return 2;
            }
            // The datasource type is 0 and the password and schema are empty. On failure the
            // module is never loaded and the native error id is printed.
            if (!Explorer.aaApi_Login(0, args[0], args[1], string.Empty, string.Empty))
            {
                Console.WriteLine(string.Format("Login to '{0}' as '{1}' failed, error {2}", args[0], args[1], PWWrapper.aaApi_GetLastErrorId()));
                return 1;
            }
            // The length is recorded before the module loads, so the later seek skips every line
            // that earlier runs left in the shared temp log. It is 0 when no log exists yet, so
            // then the whole file is printed.
            long lLogLength = File.Exists(ELLERAUtilities.LogFilePath) ? new FileInfo(ELLERAUtilities.LogFilePath).Length : 0;
            // The console listener makes any Trace output written during the run appear on the
            // console alongside the action's output.
            Trace.Listeners.Add(new ConsoleTraceListener());

            // The module is loaded before Run, so any hooks it registers are in place when the
            // actions below are carried out.
            AlroLor.AlroLor.CustomInitialize(0, IntPtr.Zero);
            // args.Skip(3) passes only the action's own arguments, so inside Run args[0] is the
            // first argument after the action name.
            int iResult = Run(args[2], args.Skip(3).ToArray());

            Console.WriteLine(string.Format("Module log ({0}):", ELLERAUtilities.LogFilePath));
            using (FileStream fsLog = new FileStream(ELLERAUtilities.LogFilePath, FileMode.Open, FileAccess.Read))
            {
                // Seeking to the length noted before the run leaves just this run's lines, and the
                // reader reads to the end from there.
                fsLog.Seek(lLogLength, SeekOrigin.Begin);
                Console.Write(new StreamReader(fsLog).ReadToEnd());
            }
            return iResult;
        }

        static int Run(string sAction, string[] args)
        {
            string[] columns, values;
            // args[0] is resolved as a folder path whenever there are arguments; folders and
            // savedsearch read args[0] directly instead. With no arguments the id stays 0.
            int iProjectId = args.Length > 0 ? PWWrapper.aaApi_GetProjectIdByNamePath(args[0]) : 0;
            switch (sAction)
            {
                case "attributes":
                    // The document is looked up by name in that folder, and the arguments after
                    // the name are COLUMN=value pairs.
                    int iDocumentId = Explorer.GetDocumentId(iProjectId, args[1]);
                    Explorer.SplitAssignments(args.Skip(2).ToArray(), out columns, out values);
                    if (!Explorer.pwstub_SetDocumentAttributes(iProjectId, iDocumentId, columns.Length, columns, values))
                        return Failed("Setting the attributes");
                    return PrintDocument(iProjectId, iDocumentId);
                case "create":
                    // The attribute pairs start after the five fixed arguments.
                    Explorer.SplitAssignments(args.Skip(5).ToArray(), out columns, out values);
                    // The stored file name is the last part of the source path, and the source is
                    // made absolute against the current directory. So in\a.dwg, run from C:\work,
                    // gives file name a.dwg and source C:\work\in\a.dwg. A positive id means
                    // success.
                    int iNewDocumentId = Explorer.pwstub_CreateDocument(iProjectId, Path.GetFileName(args[1]), args[2], args[3], Path.GetFullPath(args[1]), args[4], columns.Length, columns, values);
                    return iNewDocumentId > 0 ? PrintDocument(iProjectId, iNewDocumentId) : Failed("Creating the document");
                case "copy":
                    int iTargetProjectId = PWWrapper.aaApi_GetProjectIdByNamePath(args[2]);
                    // The copy lives in the target folder, so it is printed with the target's
                    // project id.
                    int iCopyId = Explorer.pwstub_CopyDocument(iProjectId, Explorer.GetDocumentId(iProjectId, args[1]), iTargetProjectId);
                    return iCopyId > 0 ? PrintDocument(iTargetProjectId, iCopyId) : Failed("Copying the document");
                case "checkin":
                    // Every name is looked up in the one folder, and projectIds repeats that
                    // folder's id once per document. For example, two names give projectIds {p, p}
                    // alongside their two document ids.
                    int[] documentIds = args.Skip(1).Select(sName => Explorer.GetDocumentId(iProjectId, sName)).ToArray();
                    int[] projectIds = documentIds.Select(iId => iProjectId).ToArray();
                    if (!Explorer.pwstub_CheckInDocuments(documentIds.Length, projectIds, documentIds))
                        return Failed("Checking in");
                    Console.WriteLine(string.Format("Checked in {0} document(s)", documentIds.Length));
                    return 0;
                case "project":
                    // Runs the module's project command on the resolved folder, then prints what
                    // pwstub_GetDocumentWindowUpdates reports afterwards.
                    Console.WriteLine(string.Format("ProjectCommand returned {0}", AlroLor.AlroLor.ProjectCommand(iProjectId)));
                    Console.WriteLine(string.Format("Document windows updated: {0}", Explorer.pwstub_GetDocumentWindowUpdates()));
                    return 0;
                case "generic":
                    Console.WriteLine(string.Format("GenericCommand returned {0}", AlroLor.AlroLor.GenericCommand()));
                    return 0;
                case "menu":
                    Console.WriteLine(string.Format("MenuStateFunction: {0}", AlroLor.AlroLor.MenuStateFunction(0, 0)));
                    return 0;
                case "folders":
                    foreach (KeyValuePair<int, string> kvp in PWSearch.GetListOfProjectsFromName(args[0], true))
                        Console.WriteLine(string.Format("{0}: {1}", kvp.Key, kvp.Value));
                    return 0;
                case "savedsearch":
                    // Each result row supplies ProjectPath, ProjectId and DocumentId. The document
                    // name comes from column 0 of GetDocument, giving lines such as
                    // Site\A\plan.dwg.
                    foreach (DataRow drDocument in PWSearch.SearchForDocumentsByQueryNameMinMemory(args[0], true).Rows)
                        Console.WriteLine(string.Format("{0}\\{1}", drDocument["ProjectPath"], Explorer.GetDocument((int)drDocument["ProjectId"], (int)drDocument["DocumentId"])[0]));
                    return 0;
            }
            // Any action not matched above falls through to the usage text.
            Console.WriteLine(USAGE);
            return 2;
        }

        static int PrintDocument(int iProjectId, int iDocumentId)
        {
            // Fields are read by position in GetDocument's select list: name, file name,
            // description.
            DataRow drDocument = Explorer.GetDocument(iProjectId, iDocumentId);
            Console.WriteLine(string.Format("Name: {0}", drDocument[0]));
            Console.WriteLine(string.Format("File name: {0}", drDocument[1]));
            Console.WriteLine(string.Format("Description: {0}", drDocument[2]));
            return 0;
        }

        static int Failed(string sWhat)
        {
            // Reports the native last error id for the step named in sWhat; the 1 becomes the
            // process exit code through Main.
            Console.WriteLine(string.Format("{0} failed, error {1}", sWhat, PWWrapper.aaApi_GetLastErrorId()));
            return 1;
        }
    }
}
