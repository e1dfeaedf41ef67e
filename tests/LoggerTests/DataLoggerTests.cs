/*
 * Drives the logger dialog through its controls and button handlers, with commands answered by
 * IOAPI from the wired modules, then checks the list view, the log and config files, the ports and
 * the host-event subscriptions. Most tests add commands, schedule Stop or another step on a delay,
 * then click Start, and assert once that click returns, so the scheduled steps must already have
 * run. Rows reads each list row as cell texts; Without drops column 4, which no assertion
 * compares; PortOpen and Closed confirm that a run leaves no port open and no file held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IO;
using LANNOTRA;
using Xunit;

namespace LoggerTests
{
    public class DataLoggerTests : DialogTests
    {
        /// <summary>The log file of that name under log_report, with this hour's month_day_hour stamp.</summary>
        static string LogFile(string name)
        {
            // Month, day and hour are appended without zero padding, so the name depends on when
            // the test runs; a run that crosses an hour boundary writes a file of a different
            // name.
            return FileUtil.GetAppPath() + "log_report/" + name + DateTime.Now.Month + "_" + DateTime.Now.Day + "_" + DateTime.Now.Hour + ".csv";
        }

        /// <summary>Starts logging and clicks Stop once it has run for the given time.</summary>
        void Run(int milliseconds)
        {
            // Stop is scheduled before the click because the assertions after Run read results
            // that exist only once the run has ended.
            Ui.After(milliseconds, () => Ui.Click(dialog, "btnStop_Click"));
            Ui.Click(dialog, "btnStart_Click");
        }

        string[][] Rows()
        {
            // Column order as the asserts use it: COM, command, response, compared text, an
            // unchecked column, result, send count, compare-error count, timeout count.
            return Control<ListView>("LV").Items.Cast<ListViewItem>()
                .Select(row => row.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(cell => cell.Text).ToArray()).ToArray();
        }

        static string[] Without(string[] row, int column)
        {
            return row.Where((cell, i) => i != column).ToArray();
        }

        /// <summary>Whether the module at address 1 on the port hears a command: the port is open.</summary>
        static bool PortOpen(short port)
        {
            short length = 0, checksum = 0;
            string reply = "";
            // Answering gives IOTimeout, a nonzero code, when the port is not in openPorts, so
            // this is false once the port is closed; it is true only if a checksum-off module at
            // address 1 also matches the port's baud rate.
            return IOAPI.doDCONCmd(new CIO { usePort = port }, new CmdDebug(""), ref length, "$01M", ref reply, ref checksum) == 0;
        }

        /// <summary>Whether nothing holds the file open: it opens unshared.</summary>
        static bool Closed(string file)
        {
            try
            {
                // FileShare.None fails while any other handle is open; a missing file also raises
                // an IOException (FileNotFoundException), so it counts as not closed.
                File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        [Fact]
        public void StartSendsEachCommandInTurnAndCountsByCompareMode()
        {
            Control<ComboBox>("cboTimeout").SelectedIndex = 0;
            Control<ComboBox>("cboSpan").SelectedIndex = 0;
            // The first two commands differ only in the compared text: the second never matches,
            // so its compare-error count equals its send count.
            AddCommand("COM2", "$01M", "!017060");
            AddCommand("COM2", "$01M", "!019999");
            Control<ComboBox>("cboCmpMode").SelectedIndex = 2;
            // Under the mode chosen at index 2, a compared text that is only part of the reply
            // ("7060" inside "!017060") still passes.
            AddCommand("COM2", "$01M", "7060");
            Control<ComboBox>("cboBaudrate").SelectedIndex = 4;
            Control<ComboBox>("cboChecksum").SelectedIndex = 1;
            Control<ComboBox>("cboCmpMode").SelectedIndex = 1;
            // Baud and checksum set here carry over to the $02M commands, which reach the second
            // module; if they differed from that module's wiring, those rows would time out.
            AddCommand("COM2", "$02M", "7");
            AddCommand("COM2", "$02M", "Input Data Length");
            Control<ComboBox>("cboCmpMode").SelectedIndex = 3;
            // No module answers at address 5, so the response shows "Timeout Error" and only the
            // timeout count grows.
            AddCommand("COM2", "$05M", "");
            Control<ComboBox>("cboSpan").SelectedIndex = 12;
            // The span chosen at index 12 is long enough that this command goes out once in the
            // one-second run, while each other row goes out on every cycle and ends with the same
            // count.
            AddCommand("COM2", "$02M", "");

            Run(1000);

            string[][] rows = Rows();
            string sent = rows[0][6];
            Assert.True(int.Parse(sent) >= 2);
            Assert.Equal(new[] { "COM2", "$01M", "!017060", "!017060", "True", sent, "0", "0" }, Without(rows[0], 4));
            Assert.Equal(new[] { "COM2", "$01M", "!017060", "!019999", "False", sent, sent, "0" }, Without(rows[1], 4));
            Assert.Equal(new[] { "COM2", "$01M", "!017060", "7060", "True", sent, "0", "0" }, Without(rows[2], 4));
            Assert.Equal(new[] { "COM2", "$02M", "!027017", "7", "True", sent, "0", "0" }, Without(rows[3], 4));
            Assert.Equal(new[] { "COM2", "$02M", "!027017", "Input Data Length", "False", sent, sent, "0" }, Without(rows[4], 4));
            Assert.Equal(new[] { "COM2", "$05M", "Timeout Error", "", "False", sent, "0", sent }, Without(rows[5], 4));
            Assert.Equal(new[] { "COM2", "$02M", "!027017", "", "True", "1", "0", "0" }, Without(rows[6], 4));
        }

        [Fact]
        public void LogToFileWritesALinePerSendUnderTheDefaultNameAndOverwrites()
        {
            AddCommand("COM2", "$01M", "!017060");
            Run(500);
            Run(500);

            string[] lines = File.ReadAllLines(LogFile("Logger"));
            // Only the second run's lines remain, header plus one per send, which shows that the
            // default mode overwrites and that Start resets the counts.
            Assert.Equal(int.Parse(Rows()[0][6]) + 1, lines.Length);
            Assert.Equal("Time,Command Index,COM,Command,Response Data,Compared Data,Response Time,Compare Mode,Result,Send Count,Compared Error Count,Timeout Count", lines[0]);
            string[] first = lines[1].Split(',');
            Assert.Equal(new[] { "0", "COM2", "$01M", "!017060", "!017060" }, first.Skip(1).Take(5));
            // The row ends with a comma, so the split gives an empty last field.
            Assert.Equal(new[] { "Full Match", "True", "1", "0", "0", "" }, first.Skip(7));
        }

        [Fact]
        public void LogToFileAppendsToATypedNameAndCanKeepErrorsOnly()
        {
            // A unique name means no earlier run has left lines in this appended file.
            string name = "typed" + Guid.NewGuid().ToString("N");
            Control<CheckBox>("ckFileName").CheckState = CheckState.Unchecked;
            Control<TextBox>("txtFileName").Text = name;
            Control<ComboBox>("cboFileMode").SelectedIndex = 1;
            AddCommand("COM2", "$01M", "!017060");
            AddCommand("COM2", "$05M", "!057060");
            Run(600);
            int firstRun = File.ReadAllLines(LogFile(name)).Length;
            Control<CheckBox>("ckErrorOnly").Checked = true;
            Run(600);

            string[] lines = File.ReadAllLines(LogFile(name));
            File.Delete(LogFile(name));
            // Each cycle logs both commands, so N sends give 1 + 2N lines; for example, 3 sends
            // give 7 lines.
            Assert.Equal(1 + 2 * int.Parse(lines[firstRun - 1].Split(',')[9]), firstRun);
            // The second run appends a new header, then, with errors only, just the $05M timeout
            // lines: one per send in row 1's count.
            Assert.Equal(firstRun + 1 + int.Parse(Rows()[1][6]), lines.Length);
            Assert.All(lines.Skip(firstRun + 1), line => Assert.Contains(",$05M,Timeout Error,", line));
            // The saved settings line also ends with a comma after the interval.
            Assert.Equal(new[] { "UseDefaultName,FileName,SaveMode,SaveInterval(hr)", "False," + name + ",Append,1," },
                File.ReadAllLines(folder + "cfg_FileConfig.csv"));
        }

        [Fact]
        public void PauseHoldsTheSendsAndTheCounts()
        {
            AddCommand("COM2", "$01M", "!017060");
            string atPause = null, later = null;
            Ui.After(500, () =>
            {
                Control<CheckBox>("ckPause").Checked = true;
                // If Pause still let commands go out, the count read 500 ms later would differ
                // from this one.
                atPause = Rows()[0][6];
                Ui.After(500, () =>
                {
                    later = Rows()[0][6];
                    Ui.Click(dialog, "btnStop_Click");
                });
            });
            Ui.Click(dialog, "btnStart_Click");

            Assert.NotNull(atPause);
            Assert.Equal(atPause, later);
        }

        [Fact]
        public void StopEndsTheRunClosesThePortsAndListsTheLogFile()
        {
            AddCommand("COM2", "$01M", "!017060");

            Run(500);

            Assert.False(PortOpen(2));
            Assert.True(Control<Button>("btnStart").Enabled);
            Assert.False(Control<Button>("btnStop").Enabled);
            Assert.Equal(Path.GetFileName(LogFile("Logger")), Control<ComboBox>("cboReportList").Text);
            Assert.True(Closed(LogFile("Logger")));
        }

        [Fact]
        public void ViewShowsTheChosenLogFile()
        {
            AddCommand("COM2", "$01M", "!017060");
            Run(500);
            int sent = int.Parse(Rows()[0][6]);

            Ui.Click(dialog, "btnView_Click");

            string[][] rows = Rows();
            Assert.Equal(sent, rows.Length);
            Assert.Equal(new[] { "COM2", "$01M", "!017060", "!017060", "True", "2", "0", "0" }, Without(rows[1], 4));
        }

        [Fact]
        public void StartOnAPortTheControllerLacksShowsTheErrorAndClosesEveryPort()
        {
            AddCommand("COM2", "$01M", "!017060");
            AddCommand("COM9", "$01M", "!017060");

            // Opening COM2 succeeds and COM9 throws in uart_Open, so the message shows IOAPI's
            // text and COM2 must be closed again.
            List<string> shown = Ui.Answer(() => Ui.Click(dialog, "btnStart_Click"));

            Assert.Equal(new[] { "Error: Open COM Port error code =0 ;COM9 does not exist" }, shown);
            Assert.False(PortOpen(2));
            Assert.False(Control<Button>("btnStop").Enabled);
            Assert.Empty(Rows());
        }

        [Fact]
        public void ModbusCommandsRunAsBytesAndTextThatIsNotBytesRaisesAFormatError()
        {
            File.WriteAllLines(folder + "modbus.csv", new[]
            {
                "COM,Protocol,Baudrate,DataFormat,Checksum,Address,Slot,Timeout(ms),Timespan(ms),SendCmd,ComparedStr,ComparedMode",
                "COM2,RTU,115200,N81,0,1,-1,100,100,01 03 00 00 00 02,01 03 04 00 00 00 00,Full Match,",
                "COM2,RTU,115200,N81,0,1,-1,100,100,01 03 zz,,Full Match,"
            });
            // Ui.Answer is given the CSV path for the load step.
            Ui.Answer(() => Ui.Click(dialog, "btnLoad_Click"), folder + "modbus.csv");
            Assert.Equal("RTU", Control<ComboBox>("cboProtocol").Text);

            List<string> shown = Ui.Answer(() => Ui.Click(dialog, "btnStart_Click"));

            // Reading 2 registers (bytes 00 02, so 0*256+2) gives a 7-byte reply: address,
            // function 3, byte count 4, four zero bytes. Its count of 1 shows the run ended at the
            // next row.
            Assert.Equal(new[] { "COM2", "01 03 00 00 00 02", "01 03 04 00 00 00 00", "01 03 04 00 00 00 00", "True", "1", "0", "0" },
                Without(Rows()[0], 4));
            // "zz" passes the two-character check, but Convert.ToByte rejects it as hex, and the
            // FormatException is shown once.
            Assert.EndsWith(": Command String Format Error", Assert.Single(shown));

            shown = Ui.Answer(() =>
            {
                Ui.Click(dialog, "btnStop_Click");
                Ui.Click(dialog, "btnStart_Click");
            });

            // A new Start fails again on the same row: nothing about the run carries over after
            // Stop.
            Assert.EndsWith(": Command String Format Error", Assert.Single(shown));
        }

        [Fact]
        public void UseDefaultNameLocksOverwriteAndTheNameBox()
        {
            CheckBox useDefault = Control<CheckBox>("ckFileName");
            ComboBox mode = Control<ComboBox>("cboFileMode");
            TextBox name = Control<TextBox>("txtFileName");

            useDefault.CheckState = CheckState.Unchecked;
            Assert.True(mode.Enabled);
            Assert.True(name.Enabled);

            mode.SelectedIndex = 1;
            useDefault.CheckState = CheckState.Checked;
            Assert.Equal(0, mode.SelectedIndex);
            Assert.False(mode.Enabled);
            Assert.False(name.Enabled);
        }

        [Fact]
        public void HostEventsShowTheirMessageAndConfigLostEndsTheRunAndTheDialog()
        {
            // Only the class that declares an event can invoke it, so the handler list is read
            // from its private field to raise the config event as the host would.
            EventCenter.ConfigEventHandler raise = (EventCenter.ConfigEventHandler)typeof(EventCenter)
                .GetField("doConfigEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            List<string> shown = Ui.Answer(() =>
            {
                raise((int)EventCenter.ConfigGrade.ConfigLostWarn, "warn title", "warn message");
                raise((int)EventCenter.ConfigGrade.NeedModifyLocateZipCode, "zip title", "zip message");
                EventCenter.Raise("7060Load Form Failed", "failure");
            });
            // The two config grades each pair a different part (message, then title) with a fixed
            // text, while the exception event shows the message before its source.
            Assert.Equal(new[] { "warn message: " + Var.communicationConfigError, "zip title: " + Var.possibleInitConfigInfo,
                "failure: 7060Load Form Failed" }, shown);

            AddCommand("COM2", "$01M", "!017060");
            shown = Ui.Answer(() =>
            {
                Ui.After(300, () => raise((int)EventCenter.ConfigGrade.ConfigLost, "lost title", "lost message"));
                Ui.Click(dialog, "btnStart_Click");
            });

            // A ConfigLost during a run shows one message, and the dialog is disposed, so Start
            // returns without Stop.
            Assert.Equal(new[] { "lost message: " + Var.communicationConfigInfo }, shown);
            Assert.True(dialog.IsDisposed);
        }

        [Fact]
        public void ClosingClosesTheLogFileAndThePortsAndUnsubscribes()
        {
            AddCommand("COM2", "$01M", "!017060");

            bool closedByClosing = false;
            Ui.After(300, () =>
            {
                dialog.Close();
                // Read inside the callback, while the run is being torn down, so Closed reflects
                // what closing the dialog did, not what Stop does later.
                closedByClosing = Closed(LogFile("Logger"));
            });
            Ui.Click(dialog, "btnStart_Click");

            Assert.True(closedByClosing);
            Assert.False(PortOpen(2));
            foreach (string name in new[] { "doConfigEvent", "ExceptionEvent", "SearchingEvent", "FindIOEvent" })
            {
                Delegate handlers = (Delegate)typeof(EventCenter).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                // A handler whose target is still the disposed dialog would be called on later
                // host events.
                Assert.DoesNotContain(dialog, handlers == null ? new object[0] : handlers.GetInvocationList().Select(h => h.Target));
            }
        }
    }
}
