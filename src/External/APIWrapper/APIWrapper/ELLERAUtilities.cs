/*
 * Appends timestamped lines to AlroLor.log in the temp folder; the format overload builds the
 * message with string.Format first.
 */
using System;
using System.IO;

public class ELLERAUtilities
{
    public static readonly string LogFilePath = Path.Combine(Path.GetTempPath(), "AlroLor.log");

    public static void WriteLog(string sMessage)
    {
        File.AppendAllText(LogFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss} {1}{2}", DateTime.Now, sMessage, Environment.NewLine));
    }

    public static void WriteLog(string sFormat, params object[] args)
    {
        WriteLog(string.Format(sFormat, args));
    }
}
