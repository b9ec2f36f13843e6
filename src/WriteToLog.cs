/*
 * Appends timestamped messages to per-day text files in a Documents\Log folder beside the running
 * assembly: one file for backup entries, one for error alerts. Each call rebuilds the path from
 * the current date, so a new file starts when the date changes. Failures go to the console and are
 * not thrown.
 */
using System;
using System.IO;

namespace ObdaRio
{
    class WriteToLog
    {
        string sLogFormat;
        string sErrorTime;
        public WriteToLog()
        {
            // Prefix and date key are fixed once, at construction; the year, month and day are
            // joined with no separators or zero padding.
            sLogFormat = DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " ==> ";
            string sYear = DateTime.Now.Year.ToString();
            string sMonth = DateTime.Now.Month.ToString();
            string sDay = DateTime.Now.Day.ToString();

            sErrorTime = sYear + sMonth + sDay;
        }
        public void ErrorLog(string sErrMsg)
        {
            try
            {
                string docPath;
                string filepath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                docPath = Path.GetDirectoryName(filepath);
                docPath += "\\Documents\\Log\\BackUpLogFile_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                // Dispose closes the handle that File.Create opens, so the append below can open
                // the file.
                if (!File.Exists(docPath))
                {
                    File.Create(docPath).Dispose();
                }
                // Any I/O error here, such as a missing Log folder, is handled by the catch below.
                File.AppendAllText(docPath, DateTime.Now.ToString() + "=>" + sErrMsg + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
        }

        public void ErrorAlertLog(string sErrMsg)
        {
            try
            {
                string docPath;
                string filepath = System.Reflection.Assembly.GetExecutingAssembly().Location;
                docPath = Path.GetDirectoryName(filepath);
                // Same steps as ErrorLog; only the file name prefix differs.
                docPath += "\\Documents\\Log\\ObdaRioErrorAlertLogFile_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                if (!File.Exists(docPath))
                {
                    File.Create(docPath).Dispose();
                }
                File.AppendAllText(docPath, DateTime.Now.ToString() + "=>" + sErrMsg + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message);
            }
        }
    }
}
