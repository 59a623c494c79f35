/*
 * Runs a batch field update when the form loads. It checks three command-line arguments, finds
 * accoreconsole.exe through two local-machine registry lookups, reads drawing names out of the
 * list file and hands them to Utilities.RunAccoreconsoleAppSync, which works on its own thread and
 * reports into this form's text box, label and progress bar. An early failure writes one message
 * to the text box and leaves the form open for the user to close.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace AutoFieldBatchUpdate
{
    public partial class AcBatchForm : Form
    {
        /// <summary>
        /// Holds the arguments in this order: list file path, the text the list file's second line
        /// must match, and the active workbook's full path, whose folder resolves relative drawing
        /// names. Stays null with the parameterless constructor, so Load then stops right after the
        /// registry cleanup.
        /// </summary>
        private string[] _args;
        public AcBatchForm()
        {
            InitializeComponent();
        }

        public AcBatchForm(string[] args)
        {
            InitializeComponent();
            _args = args;
        }

        private void btn_Close_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void AcBatchForm_Load(object sender, EventArgs e)
        {
            try
            {
                // Clears a current-user value left from an earlier run, since the batch run sets
                // it again and removes it when finished. A missing key or value throws, and that
                // is ignored.
                Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Quamelor\AutoField", true).DeleteValue("UpdateExcelFieldsData");
            }
            catch
            {
            }

            if (_args == null || _args.Length < 3) return;

            txt_Message.AppendText(_args[0] + "\r\n" + _args[1] + "\r\n" + _args[2] + "\r\n");

            string sListfile = _args[0];
            if (sListfile == null || sListfile.Length <= 0 ||
                _args[1] == null || _args[1].Length <= 0 ||
                _args[2] == null || _args[2].Length <= 0)
            {
                txt_Message.Text += "The parameters are incorrect.\r\n";
                return;
            }
            string sUtilityFile = _args[1];
            string sActiveWorkbookFullName = _args[2];

            RegistryKey rkSoft = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Quamelor", RegistryRights.QueryValues);
            if (rkSoft == null)
            {
                txt_Message.AppendText("SOFTWARE\\Quamelor are not found.");
                return;
            }

            if (rkSoft.GetValue("AutoField") == null)
            {
                txt_Message.AppendText("AutoCAD version in SOFTWARE\\Quamelor are not found.");
                rkSoft.Close();
                return;
            }
            string sAutoCADVersion = rkSoft.GetValue("AutoField").ToString();
            rkSoft.Close();

            // The version string read above names the subkey that holds the install folder, so a
            // version value of V leads to SOFTWARE\...\V\AutoField.
            rkSoft = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Quamelor\" + sAutoCADVersion + "\\AutoField", RegistryRights.QueryValues);
            if (rkSoft == null)
            {
                txt_Message.AppendText("SOFTWARE\\Quamelor\\" + sAutoCADVersion + "\\AutoField not found.");
                return;
            }

            if (rkSoft.GetValue("AcadLocation") == null)
            {
                txt_Message.AppendText("AcadLocation not found.");
                rkSoft.Close();
                return;
            }

            string sAcadLocation = rkSoft.GetValue("AcadLocation").ToString().Trim();
            rkSoft.Close();
            if (sAcadLocation.Length <= 0)
            {
                txt_Message.AppendText("AutoCAD location is empty.");
                return;
            }

            sAcadLocation = Path.Combine(sAcadLocation, "accoreconsole.exe");
            if (!File.Exists(sAcadLocation))
            {
                txt_Message.AppendText(string.Format("Location of accoreconsole.exe not found. {0}", sAcadLocation));
                return;
            }

            System.IO.StreamReader strItem = new System.IO.StreamReader(sListfile);
            List<string> drawings = new List<string>();
            int index = 0;
            string line = null;
            do
            {
                line = strItem.ReadLine();
                if (index == 0)
                {
                    // GUId
                    if (string.Compare(line, "7CF97702-8CFC-49C3-8F4F-DE38AE7CE4E0", true) != 0)
                    {
                        txt_Message.AppendText("Invalid data file: 0.\r\n");
                        strItem.Close();
                        return;
                    }
                }
                else if (index == 1)
                {
                    if (string.Compare(line, sUtilityFile, true) != 0)
                    {
                        txt_Message.AppendText("Invalid data file: 1.\r\n");
                        strItem.Close();
                        return;
                    }
                }
                else
                {
                    if (line == null || string.Compare(line, "E87ED72C-B974-4368-9D1C-FD4623ED7843", true) == 0) break;
                    // For example, "x*Sub\A.dwg|y" gives nStart 1 and nEnd 11, so the drawing is
                    // "Sub\A.dwg". A '*' at position 0, or no '|' after it, adds nothing, and a
                    // repeated name (compared with case) is kept once.
                    int nStart = line.IndexOf('*');
                    if (nStart > 0)
                    {
                        int nEnd = line.IndexOf('|', nStart + 1);
                        if (nEnd > 0)
                        {
                            string drawing = line.Substring(nStart + 1, nEnd - nStart - 1);
                            if (drawings.IndexOf(drawing) < 0)
                                drawings.Add(drawing);
                        }
                    }
                }
                index++;
            } while (line != null);
            strItem.Close();

            txt_Message.AppendText("\nStarting accoreconsole.exe....\n");
            // Returns as soon as the worker thread starts, so Load completes and the form shows
            // while drawings are processed. Each drawing gets at most 60 * 1000 = 60000 ms before
            // its process is killed.
            Utilities.RunAccoreconsoleAppSync(sAcadLocation,
                                                sListfile,
                                                sActiveWorkbookFullName,
                                                drawings,
                                                Path.Combine(Utilities.AppPath, "AutoFieldUpdate.scr"),
                                                60 * 1000,
                                                txt_Message,
                                                lb_Drawing,
                                                progressBar1);
        }
    }
}
