/*
 * Appends text to per-day files in the current working directory. WriteLog adds a timestamped,
 * tab-separated line to Log_yyyyMMdd.txt, and WriteErrLog adds the raw text to Err_yyyyMMdd.txt.
 */
using System;
using System.IO;
using System.Linq;

namespace LANNONIX
{
    class Logger
    {
        public static void WriteLog(string strLog)
        {
            string FilePath = string.Format("{0}\\Log_{1}.txt", Environment.CurrentDirectory, DateTime.Now.ToString("yyyyMMdd"));
            
            // FileMode.Append creates the file if it is absent, and FileShare.ReadWrite lets other
            // handles read or write it while it is open here.
            FileStream fs = new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            StreamWriter sw = new StreamWriter(fs);

            try
            {
                sw.Write(DateTime.Now.ToString("[MM-dd HH:mm:ss]") + "\t" + strLog + "\r\n");
            }
            finally
            {
                // Disposing the writer flushes it and also closes fs, so the line is written out
                // before the call returns.
                if (sw != null)
                    sw.Dispose();
            }
        }

        public static void WriteErrLog(string strErr)
        {
            string FilePath = string.Format("{0}\\Err_{1}.txt", Environment.CurrentDirectory, DateTime.Now.ToString("yyyyMMdd"));
            
            FileStream fs = new FileStream(FilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            StreamWriter sw = new StreamWriter(fs);

            try
            {
                // No timestamp is added here, unlike in WriteLog.
                sw.Write(strErr + "\r\n");
            }
            finally
            {
                if (sw != null)
                    sw.Dispose();
            }
        }
    }
}
