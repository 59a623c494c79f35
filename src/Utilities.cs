/*
 * Drives accoreconsole.exe over drawings with a script file. The batch overload starts a worker
 * thread that stores the list file path in a current-user registry value, runs the single-drawing
 * overload for each drawing in turn, and at the end deletes the list file and that value. The
 * single-drawing overload kills processes with the same name, starts a new one with redirected
 * Unicode output, waits up to a timeout, copies the output into the text box and deletes a
 * temp-folder path named in it. A separate launcher runs the console in its own window, and two
 * helpers write and read a log file beside the executable.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using System.Collections.Generic;

namespace AutoFieldBatchUpdate
{
    public class Utilities
    {
        #region Constants
        public const string FIELDS_DATAFILE_VALUE = @"SOFTWARE\Quamelor\AutoField\UpdateExcelFieldsData";
        #endregion

        #region Get App Full Path
        /// <summary>
        /// Folder of the running executable, where the form looks for AutoFieldUpdate.scr and the
        /// log helpers keep LastRun.log.
        /// </summary>
        internal static string AppPath
        {
            get
            {
                return Path.GetDirectoryName(Application.ExecutablePath);
            }
        }
        #endregion

        #region Open Autocad drawings and update fields
        /// <summary>
        /// Blocks the calling thread until the process exits or is killed, so the batch overload
        /// calls it from its worker thread. Control updates therefore go through Invoke.
        /// </summary>
        internal static void RunAccoreconsoleAppSync(string ApplicationPath, string drawingFilePath, string scriptFilePath, int maxWaitInMilliSeconds, TextBox msgTextBox)
        {
            if (!File.Exists(ApplicationPath))
            {
                msgTextBox.Invoke((MethodInvoker)delegate { msgTextBox.Text += "Location of accoreconsole.exe not found !"; });
                return;
            }
            if (!File.Exists(scriptFilePath))
            {
                msgTextBox.Invoke((MethodInvoker)delegate { msgTextBox.Text += string.Format("{0} not found !", scriptFilePath); });
                return;
            }

            // kill accoreconsole.exe that are running
            foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ApplicationPath)))
            {
                // Each process whose name matches the executable's file name without extension is
                // killed first, so only the one started below runs.
                process.Kill();
            }

            // prepare arguments
            string sArg = String.Format("/i \"{0}\" /s \"{1}\" /l en-US", drawingFilePath, scriptFilePath);

            // Use ProcessStartInfo class
            Process p1 = new Process();
            p1.StartInfo.FileName = ApplicationPath;
            p1.StartInfo.Arguments = sArg;
            // Shell execute must be off for output redirection, and the output is decoded as
            // UTF-16 (Encoding.Unicode).
            p1.StartInfo.UseShellExecute = false;
            p1.StartInfo.CreateNoWindow = true;
            p1.StartInfo.RedirectStandardOutput = true;
            p1.StartInfo.StandardOutputEncoding = Encoding.Unicode;
            p1.Start();

            // Output is read while the process runs, so a full pipe does not block it. If it is
            // still running when the timeout ends, it is killed, and reading ends with it.
            var output = p1.StandardOutput.ReadToEndAsync();
            if (!p1.WaitForExit(maxWaitInMilliSeconds)) p1.Kill();
            // Result waits for the read to finish, which happens once the process has exited or
            // been killed.
            string msg = output.Result;
            p1.Dispose();
            msgTextBox.Invoke((MethodInvoker)delegate
            {
                msgTextBox.AppendText(msg);
                msgTextBox.ScrollToCaret();
            });

            // remove log file
            int index = msg.IndexOf(Path.GetTempPath(), StringComparison.InvariantCultureIgnoreCase);
            // For example, with temp path C:\T\ (length 5) and output "see C:\T\a.log).", index is
            // 4 and index1 is 14. The gap of 10 is more than 5, so "C:\T\a.log" is deleted.
            int index1 = index < 0 ? -1 : msg.IndexOf(").", index + Path.GetTempPath().Length);
            // Only a match longer than the bare temp folder path is deleted, so a missing temp
            // path or ")." (index1 = -1) deletes nothing.
            if (index1 - index > Path.GetTempPath().Length)
            {
                Utilities.DeleteFileIfExists(msg.Substring(index, index1 - index));
            }
        }

        /// <summary>
        /// Returns right after starting the thread and gives the caller nothing to wait on.
        /// </summary>
        internal static void RunAccoreconsoleAppSync(string ApplicationPath, 
                string sDrawingListFile,
                string sActiveWorkbookFullName,
                List<string> drawingsList,
            string scriptFilePath, int maxWaitInMilliSeconds, 
            TextBox msgTextBox,
            Label msgLabel,
            ProgressBar progressbar)
        {
            // Controls are updated through Invoke, on the thread that made them. This worker
            // thread runs the drawings one at a time in list order.
            Thread thread = new Thread(delegate ()
            {
                try
                {
                    // Counts drawings handled, found or not, so the bar reaches Maximum (the list
                    // count) after the last one, and an empty list leaves both at 0. It changes
                    // only inside Invoke delegates, which run one at a time on the UI thread.
                    int nStep = 0;
                    progressbar.Invoke((MethodInvoker)delegate
                    {
                        progressbar.Minimum = 0;
                        progressbar.Maximum = drawingsList.Count;
                    });

                    // save the datafile to registry
                    try
                    {
                        // Records the list file path in the same current-user value that the form
                        // clears on load and that the finally block removes. A failure to write is
                        // ignored.
                        using (RegistryKey rkData = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Quamelor\AutoField", true))
                            rkData.SetValue("UpdateExcelFieldsData", sDrawingListFile, RegistryValueKind.String);
                    }
                    catch { }

                    // process each drawing
                    foreach (var drawingFile in drawingsList)
                    {
                        string fullPath = drawingFile;
                        if (!Path.IsPathRooted(drawingFile))
                        {
                            // A relative name is resolved against the workbook's folder, so
                            // workbook C:\W\Book.xlsx with drawing ..\D\a.dwg gives C:\D\a.dwg.
                            fullPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sActiveWorkbookFullName), drawingFile));
                        }

                        if (! File.Exists(fullPath))
                        {
                            msgTextBox.Invoke((MethodInvoker)delegate
                            {
                                msgTextBox.AppendText(string.Format("Cannot find {0}\n", fullPath));
                                progressbar.Value = ++nStep;
                            });
                            continue;
                        }

                        // process current drawing
                        msgTextBox.Invoke((MethodInvoker)delegate
                        {
                            msgTextBox.AppendText(string.Format("-----------------------------------------------------------------------------------------------------------------------------------------\r\n{0}\r\n", fullPath));
                            msgLabel.Text = string.Format("Opening {0}", fullPath);
                        });
                        // Runs on this worker thread and blocks until that drawing's process ends
                        // or times out, so drawings never overlap.
                        Utilities.RunAccoreconsoleAppSync(ApplicationPath, fullPath, scriptFilePath, maxWaitInMilliSeconds, msgTextBox);

                        // end current step
                        progressbar.Invoke((MethodInvoker)delegate { progressbar.Value = ++nStep; });
                    }

                    msgLabel.Invoke((MethodInvoker)delegate { msgLabel.Text = "100% Complete"; });

                    // delete datadile
                    try
                    {
                        // The list file is deleted here and again in finally, so it is also
                        // removed when an exception ends the loop early.
                        File.Delete(sDrawingListFile);
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    // A window closed during the run has no handle left to show the error in.
                    if (msgTextBox.IsHandleCreated)
                        msgTextBox.Invoke((MethodInvoker)delegate { msgTextBox.AppendText(ex.Message + "\r\n"); });
                }
                finally
                {
                    Utilities.DeleteFileIfExists(sDrawingListFile);

                    // remove the datafile value from registry
                    try
                    {
                        Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Quamelor\AutoField", true).DeleteValue("UpdateExcelFieldsData");
                    }
                    catch { }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Unlike the other overloads, the console shows in its own window, output is not captured
        /// and no temp file is removed. The returned thread ends when the process exits or the wait
        /// times out, so a caller can Join it.
        /// </summary>
        internal static Thread RunAccoreconsoleAppAsync(string ApplicationPath, string drawingFilePath, string scriptFilePath, int maxWaitInMilliSeconds, TextBox msgTextBox)
        {
            Thread thread = new Thread(delegate () {
                if (!File.Exists(ApplicationPath))
                {
                    msgTextBox.Text += "Location of accoreconsole.exe not found !";
                    return;
                }

                // kill accoreconsole.exe that are running
                foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ApplicationPath)))
                {
                    process.Kill();
                }

                // prepare arguments
                string sArg = String.Format("/i \"{0}\" /s \"{1}\" /l en-US", drawingFilePath, scriptFilePath);

                // Use ProcessStartInfo class
                Process p1 = new Process();
                p1.StartInfo.FileName = ApplicationPath;
                p1.StartInfo.Arguments = sArg;
                p1.StartInfo.UseShellExecute = true;
                p1.StartInfo.CreateNoWindow = false;
                p1.Start();
                p1.WaitForExit(maxWaitInMilliSeconds);

                return;
            });

            thread.Start();

            return thread;
        }
        #endregion

        #region Actions
        /// <summary>
        /// Returns false only when the check or delete throws, and a missing file counts as
        /// success.
        /// </summary>
        internal static bool DeleteFileIfExists(string filePath)
        {
            try
            {
                if (File.Exists(filePath)) File.Delete(filePath);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces LastRun.log in the executable's folder with the given text, creating the folder
        /// first if needed.
        /// </summary>
        internal static void LogOutput(string sContent)
        {
            string sPath = Path.Combine(AppPath, "LastRun.log");
            string sDir = Path.GetDirectoryName(sPath);
            if (!Directory.Exists(sDir)) Directory.CreateDirectory(sDir);
            DeleteFileIfExists(sPath);
            StreamWriter stw = new StreamWriter(sPath);
            stw.Write(sContent);
            stw.Flush();
            stw.Close();
        }

        internal static string GetLogText()
        {
            string ret = string.Empty;
            string sPath = Path.Combine(AppPath, "LastRun.log");
            if (File.Exists(sPath))
            {
                StreamReader stReader = new StreamReader(sPath);
                ret = stReader.ReadToEnd();
                // Backspace characters are removed from the text. If no log exists, the result is
                // an empty string.
                ret = ret.Replace("\b", "");
                stReader.Close();
                return ret;
            }

            return ret;
        }
        #endregion
    }
}
