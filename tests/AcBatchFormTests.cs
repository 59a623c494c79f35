using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The tests share the registry and the windowing system, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoFieldBatchUpdate.Tests
{
    public class AcBatchFormTests : IDisposable
    {
        const string DataKey = @"HKEY_CURRENT_USER\SOFTWARE\Quamelor\AutoField";
        const string DataValue = "UpdateExcelFieldsData";
        const string Header = "7CF97702-8CFC-49C3-8F4F-DE38AE7CE4E0";

        // Test files stay beside the tests and out of the temp folder, whose path marks the
        // console's log file in its output.
        readonly string _work = Path.Combine(AppContext.BaseDirectory, "batch");
        AcBatchForm _form;

        public AcBatchFormTests()
        {
            // As under a debugger: a control touched from another thread than its own throws.
            Control.CheckForIllegalCrossThreadCalls = true;
            // Passing false keeps a missing key from throwing, so every test starts with no engine
            // registered under HKLM.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Quamelor", false);
            // Files left by an earlier test would change what the list files resolve to and
            // whether they count as deleted.
            if (Directory.Exists(_work)) Directory.Delete(_work, true);
            Directory.CreateDirectory(Path.Combine(_work, "drawings"));
        }

        public void Dispose()
        {
            // The field stays null in a test that never opens the window.
            if (_form != null) _form.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Quamelor", false);
        }

        // Opens the window as Program does and returns the message box's text.
        string Open(params string[] args)
        {
            _form = new AcBatchForm(args);
            _form.Show();
            // The condition never holds, so this always pumps the full 200 ms and lets the
            // window's startup handlers write their messages.
            PumpUntil(() => false, 200);
            return Named("txt_Message").Text;
        }

        Control Named(string name)
        {
            return _form.Controls[name];
        }

        /// <summary>
        /// Returns on success or at the timeout without throwing, so callers assert afterwards.
        /// </summary>
        static void PumpUntil(Func<bool> done, int milliseconds = 30000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        static void Register(string version, string acadLocation)
        {
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Quamelor", "AutoField", version);
            if (acadLocation != null)
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Quamelor\" + version + @"\AutoField", "AcadLocation", acadLocation);
        }

        // Registers, as the console, a script that prints nothing and runs for the given seconds.
        void RegisterSilentConsole(int seconds)
        {
            // The console is a shell script named like the engine, so this test needs a Unix host.
            string console = WriteFile("accoreconsole.exe", "#!/bin/sh", "exec sleep " + seconds);
            // Waiting for chmod makes sure the script is executable before the batch starts it.
            Process.Start("chmod", "+x " + console).WaitForExit();
            Register("Test", _work);
        }

        string WriteFile(string name, params string[] lines)
        {
            string path = Path.Combine(_work, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void FewerThanThreeArgumentsOpenAnEmptyWindowAndRemoveTheDataValue()
        {
            Registry.SetValue(DataKey, DataValue, "left over");

            Assert.Equal("", Open("one", "two"));
            Assert.True(_form.Visible);
            Assert.Null(Registry.GetValue(DataKey, DataValue, null));
        }

        [Fact]
        public void AnEmptyArgumentIsReported()
        {
            // Each argument is echoed on its own line, the empty one as a blank line, before the
            // error.
            Assert.Equal("list\r\n\r\nbook\r\nThe parameters are incorrect.\r\n", Open("list", "", "book"));
        }

        [Fact]
        public void CloseButtonClosesTheWindow()
        {
            Open();
            ((Button)Named("btn_Close")).PerformClick();
            PumpUntil(() => _form.IsDisposed, 2000);
            Assert.True(_form.IsDisposed);
        }

        [Fact]
        public void BatchRunUpdatesEachDrawingOnce()
        {
            Register("Test", AppContext.BaseDirectory);
            string book = WriteFile("book.xlsx");
            string relative = WriteFile(Path.Combine("drawings", "a.dwg"));
            string absolute = WriteFile("b.dwg");
            string list = WriteFile("list.txt", Header, "utility.xlam",
                "A1*" + Path.Combine("drawings", "a.dwg") + "|B1",
                "A2*" + absolute + "|B2",
                "A3*" + Path.Combine("drawings", "a.dwg") + "|B3",
                "A4*missing.dwg|B4",
                "E87ED72C-B974-4368-9D1C-FD4623ED7843",
                "A5*ignored.dwg|B5");

            // The list names "utility.xlam" in lower case, so the add-in name is compared without
            // regard to case.
            Open(list, "UTILITY.xlam", book);
            // The data value is removed only after progress reaches 100%, so the wait covers both.
            PumpUntil(() => Named("lb_Drawing").Text == "100% Complete" && Registry.GetValue(DataKey, DataValue, null) == null);

            string output = Named("txt_Message").Text;
            Assert.Equal("100% Complete", Named("lb_Drawing").Text);
            foreach (string drawing in new[] { relative, absolute })
            {
                string console = "Opening drawing: " + drawing + "\r\nCommand: UPDATEFIELD\r\nCommand: ALL\r\nCommand: \r\n" +
                                 "Command: QSAVE\r\nFields data file: " + list + "\r\n";
                // A split count of 2 means the block appears exactly once, although a.dwg is
                // listed twice.
                Assert.Equal(2, output.Split(new[] { console }, StringSplitOptions.None).Length);
            }
            // Relative drawing paths resolve against the list file's folder.
            Assert.Contains("Cannot find " + Path.Combine(_work, "missing.dwg"), output);
            Assert.DoesNotContain("ignored.dwg", output);
            ProgressBar progress = (ProgressBar)Named("progressBar1");
            // Three distinct drawings come before the marker line (a, b and missing), and
            // duplicates and later entries are not counted.
            Assert.Equal(3, progress.Maximum);
            Assert.Equal(progress.Maximum, progress.Value);
            Assert.False(File.Exists(list));
            Assert.Null(Registry.GetValue(DataKey, DataValue, null));
            // The log path is read from "Log file (...)." in the output, and that file must be
            // gone after the run.
            int logStart = output.IndexOf("Log file (") + "Log file (".Length;
            Assert.False(File.Exists(output.Substring(logStart, output.IndexOf(").", logStart) - logStart)));
        }

        [Fact]
        public void AConsoleThatHangsIsStoppedAtTheTimeoutAndTheBatchGoesOn()
        {
            // It runs past the one minute that each drawing gets.
            RegisterSilentConsole(100);
            string list = WriteFile("list.txt", Header, "utility.xlam", "A1*" + WriteFile("a.dwg") + "|B1", "A2*missing.dwg|B2");

            Open(list, "utility.xlam", WriteFile("book.xlsx"));
            PumpUntil(() => Named("lb_Drawing").Text == "100% Complete" && Registry.GetValue(DataKey, DataValue, null) == null, 90000);

            Assert.Equal("100% Complete", Named("lb_Drawing").Text);
            Assert.EndsWith("Cannot find " + Path.Combine(_work, "missing.dwg") + "\n", Named("txt_Message").Text);
        }

        [Fact]
        public void ClosingTheWindowDuringABatchStillRemovesTheListFileAndItsValue()
        {
            // Two seconds keeps the batch running when Close is clicked.
            RegisterSilentConsole(2);
            string list = WriteFile("list.txt", Header, "utility.xlam", "A1*" + WriteFile("a.dwg") + "|B1", "A2*" + WriteFile("b.dwg") + "|B2");

            Open(list, "utility.xlam", WriteFile("book.xlsx"));
            ((Button)Named("btn_Close")).PerformClick();
            PumpUntil(() => !File.Exists(list) && Registry.GetValue(DataKey, DataValue, null) == null, 10000);

            Assert.False(File.Exists(list));
            Assert.Null(Registry.GetValue(DataKey, DataValue, null));
        }

        [Theory]
        [InlineData(0, @"SOFTWARE\Quamelor are not found.")]
        [InlineData(1, @"AutoCAD version in SOFTWARE\Quamelor are not found.")]
        [InlineData(2, @"SOFTWARE\Quamelor\Test\AutoField not found.")]
        [InlineData(3, "AcadLocation not found.")]
        [InlineData(4, "AutoCAD location is empty.")]
        [InlineData(5, "Location of accoreconsole.exe not found. {0}")]
        public void EngineLookupReportsWhatIsMissing(int stepsRegistered, string message)
        {
            if (stepsRegistered >= 1) Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Quamelor").Close();
            if (stepsRegistered >= 2) Register("Test", null);
            if (stepsRegistered >= 3) Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Quamelor\Test\AutoField").Close();
            // With four steps a blank location must be reported as empty, and with five the folder
            // has no console, which fills {0}.
            if (stepsRegistered >= 4) Register("Test", stepsRegistered == 4 ? " " : _work);

            string output = Open(WriteFile("list.txt", Header, "utility.xlam"), "utility.xlam", "book.xlsx");
            Assert.EndsWith(string.Format(message, Path.Combine(_work, "accoreconsole.exe")), output);
        }

        [Theory]
        [InlineData("E87ED72C-B974-4368-9D1C-FD4623ED7843", "utility.xlam", "Invalid data file: 0.\r\n")]
        [InlineData(Header, "other.xlam", "Invalid data file: 1.\r\n")]
        public void ListFileHeaderIsChecked(string firstLine, string secondLine, string message)
        {
            Register("Test", AppContext.BaseDirectory);
            string list = WriteFile("list.txt", firstLine, secondLine, "A1*" + WriteFile("a.dwg") + "|B1");

            string output = Open(list, "utility.xlam", "book.xlsx");
            Assert.EndsWith(message, output);
            // An invalid header stops the batch before any console starts, and the list file is
            // kept.
            Assert.DoesNotContain("Starting accoreconsole.exe", output);
            Assert.True(File.Exists(list));
        }
    }
}
