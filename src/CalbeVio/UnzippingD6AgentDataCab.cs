/*
 * Extracts every entry of a zip archive, read with DotNetZip, into a target folder, and logs
 * failures instead of throwing them. UnzipFiles checks that the archive exists, creates the folder
 * if it is missing, opens the archive for shared reading and passes the ZipFile to ExtractFiles.
 * ExtractFiles hands each entry to ExtractOneFile, which retries failed extractions.
 */
using System;
using System.Reflection;
using System.IO;
using Ionic.Zip;
using CalbeVio.Log;
using System.Threading;

using System.Diagnostics.CodeAnalysis;

namespace CalbeVio
{
    public class UnzippingD6AgentDataCab
    {
        /// <summary>
        /// In a field initializer GetCurrentMethod is this class's constructor, so DeclaringType is
        /// this class and log prefixes carry its full name.
        /// </summary>
        Logger mLogger = Logger.GetInstance(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Holds the archive length, set each time UnzipFiles opens the archive.
        /// </summary>
        private long cabSize;

        public void UnzipFiles(String CabLocation, String TargetFolder)
        {
            try
            {
                try
                {
                    // A missing archive returns without any log entry; if the check itself throws,
                    // the error is logged and the method goes on.
                    if (!File.Exists(CabLocation))
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    mLogger.Error(ex.ToString());
                }

                try
                {
                    // If creating the folder fails, the error is logged and extraction is still
                    // tried, so the entries then fail and are logged one by one.
                    if (!Directory.Exists(TargetFolder))
                    {
                        Directory.CreateDirectory(TargetFolder);
                    }
                }
                catch (Exception ex)
                {
                    mLogger.Error(ex.ToString());
                }

                try
                {
                    // FileShare.Read lets other readers open the archive at the same time; the
                    // using block disposes the ZipFile and the finally closes the stream, so the
                    // handle is released even when reading fails.
                    FileStream fs = File.Open(CabLocation, FileMode.Open, FileAccess.Read, FileShare.Read);
                    cabSize = fs.Length;
                    try
                    {
                        using (ZipFile zip = ZipFile.Read(fs))
                        {
                            ExtractFiles(zip, TargetFolder);
                        }
                    }
                    catch (Exception ex)
                    {
                        mLogger.Error(ex.ToString());
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    mLogger.Error(ex.ToString());
                }
            }
            catch (Exception ex)
            {
                mLogger.Error(ex.ToString());
            }
        }

        private void ExtractFiles(ZipFile zip, string TargetFolder)
        {
            // ExtractOneFile catches ordinary exceptions itself, so one bad entry doesn't stop the
            // others.
            foreach (ZipEntry FileInZip in zip.Entries)
            {
                ExtractOneFile(FileInZip, TargetFolder);
            }
        }

        private void ExtractOneFile(ZipEntry file, string TargetFolder)
        {
            // Tries an entry up to tryTimes times, logging every failure, and then passes over
            // it. OverwriteSilently replaces files left by an earlier run.
            int tryTimes = 10;
            int j = 0;
            while (true)
            {
                try
                {
                    file.Extract(TargetFolder, ExtractExistingFileAction.OverwriteSilently);
                }
                catch (ThreadAbortException ex)
                {
                    // ThreadAbortException is not retried; the runtime raises it again when this
                    // catch block ends, so UnzipFiles' handlers log it as well.
                    mLogger.Error(ex.ToString());
                }
                catch (Exception ex)
                {
                    mLogger.Error(ex.ToString());
                    // j counts failures: failures 1 to 9 retry, and the tenth breaks out, which
                    // makes ten attempts in all before the entry is left behind.
                    if (++j < tryTimes)
                    {
                        continue;
                    }
                }
                break;
            }
        }
    }
}
