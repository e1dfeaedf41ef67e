/*
 * Drives the logger dialog's Edit Command tab through its private handlers and checks how the
 * field choices become LogPattern entries and how entries come back into the fields. Each test
 * starts from the base class's shown dialog on the four example modules, with a temp folder as the
 * current config path. Commands are added with btnAdd_Click and listed in lstCmd. Saving, loading
 * and modifying go through CSV files, with the file dialog answered by a path. Search and
 * found-module tests pick the port through cboClientPort and IOAPI.InterfaceContainer.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IO;
using LANNOTRA;
using Xunit;

namespace LoggerTests
{
    public class EditCommandTests : DialogTests
    {
        [Fact]
        public void CompareModeSetsOrLocksComparedResponse()
        {
            ComboBox mode = Control<ComboBox>("cboCmpMode");
            TextBox compared = Control<TextBox>("txtCmpResponse");

            // Mode index 3 empties the compared response and disables it, and indexes 1 and 2 put
            // a prompt in it and enable it again.
            mode.SelectedIndex = 3;
            Assert.Equal("", compared.Text);
            Assert.False(compared.Enabled);

            mode.SelectedIndex = 1;
            Assert.Equal("Input Data Length", compared.Text);
            Assert.True(compared.Enabled);

            mode.SelectedIndex = 2;
            Assert.Equal("Input Compared Data", compared.Text);
        }

        [Fact]
        public void AddTurnsTheFieldsIntoACommandOnASlotOrAnAddress()
        {
            // On COM1 the slot list holds backplane slots, so index 2 becomes slotLocate 3 with
            // netAddress 0. Baud index 4 becomes useBaudrate 6, which the CSV tests pair with
            // 9600.
            Control<ComboBox>("cboComport").Text = "COM1";
            Control<ComboBox>("cboSlotList").SelectedIndex = 2;
            Control<ComboBox>("cboBaudrate").SelectedIndex = 4;
            Control<ComboBox>("cboChecksum").SelectedIndex = 1;
            Control<ComboBox>("cboFormat").SelectedIndex = 2;
            // Timeout index 4 and span index 2 both come out as 1000 ms, in useTimeout and in
            // nextCmdTicks.
            Control<ComboBox>("cboTimeout").SelectedIndex = 4;
            Control<ComboBox>("cboSpan").SelectedIndex = 2;
            Control<ComboBox>("cboCmpMode").SelectedIndex = 2;
            Control<TextBox>("txtSendCmd").Text = "$00M";
            Control<TextBox>("txtCmpResponse").Text = "87017";
            Ui.Click(dialog, "btnAdd_Click");

            LogPattern slot = Commands[0];
            // Format index 2 gives 8 data bits, parity 2 and one stop bit, and checksum index 1 is
            // stored as 1.
            Assert.Equal(new short[] { 1, 6, 1, 8, 2, 1, 3, 0, 1000 }, new[] { slot.io.usePort, slot.io.useBaudrate, slot.io.useChecksum,
                slot.io.useDataBit, slot.io.useParity, slot.io.useStopBit, slot.io.slotLocate, slot.io.netAddress, slot.io.useTimeout });
            Assert.Equal(1000, slot.nextCmdTicks);
            // After the add, the span box is expected on index 4, not on the index 2 it was given.
            Assert.Equal(4, Control<ComboBox>("cboSpan").SelectedIndex);
            Assert.Equal("$00M", slot.cmdPtn.originalCmd);
            Assert.Equal("87017", slot.comparedStr);
            // Mode index 2 is stored as compareMode 2, the same value Load reads for Partial
            // Match.
            Assert.Equal(2, slot.compareMode);

            Control<ComboBox>("cboComport").Text = "COM2";
            // With COM2 as client port the same list holds addresses, so index 26 becomes
            // netAddress 26 with slotLocate -1.
            Control<ComboBox>("cboClientPort").SelectedIndex = 1;
            Control<ComboBox>("cboSlotList").SelectedIndex = 26;
            AddCommand("COM2", "$1AM", "!1A7060");

            Assert.Equal(new short[] { 2, -1, 26 }, new[] { Commands[1].io.usePort, Commands[1].io.slotLocate, Commands[1].io.netAddress });
            // Each list row reads [index]command==>compared.
            Assert.Equal(new[] { "[0]$00M==>87017", "[1]$1AM==>!1A7060" }, Control<ListBox>("lstCmd").Items.Cast<string>());
        }

        [Fact]
        public void RemoveDropsTheChosenCommandAndNumbersTheListAgain()
        {
            AddCommand("COM2", "$01M", "!017060");
            AddCommand("COM2", "$02M", "!027017");
            AddCommand("COM2", "$022", "!02000640");

            // Removing the middle one of three rows moves the last one to index 1 and relabels it
            // [1].
            Control<ListBox>("lstCmd").SelectedIndex = 1;
            Ui.Click(dialog, "btnRemove_Click");

            Assert.Equal(new[] { "$01M", "$022" }, Commands.Select(c => c.cmdPtn.cmd));
            Assert.Equal(new[] { "[0]$01M==>!017060", "[1]$022==>!02000640" }, Control<ListBox>("lstCmd").Items.Cast<string>());
        }

        [Fact]
        public void ChoosingACommandShowsItsSettings()
        {
            // The first command goes on COM1 slot 3 with format 3, timeout 2 and span 6, and
            // choosing it later must bring all of these back.
            Control<ComboBox>("cboComport").Text = "COM1";
            Control<ComboBox>("cboSlotList").SelectedIndex = 2;
            Control<ComboBox>("cboFormat").SelectedIndex = 3;
            Control<ComboBox>("cboTimeout").SelectedIndex = 2;
            Control<ComboBox>("cboSpan").SelectedIndex = 6;
            AddCommand("COM1", "$00M", "!0087024");
            // A second command on COM2 makes sure that selecting row 0 switches the fields back
            // instead of leaving them as they were.
            AddCommand("COM2", "$02M", "!027017");

            Control<ListBox>("lstCmd").SelectedIndex = 0;

            Assert.Equal("COM1", Control<ComboBox>("cboComport").Text);
            // A COM1 command relabels the address box lbAA as Slot and shows the slot by name.
            Assert.Equal("Slot", Control<Label>("lbAA").Text);
            Assert.Equal("Slot3", Control<ComboBox>("cboSlotList").Text);
            Assert.Equal(new[] { 3, 2, 6 }, new[] { "cboFormat", "cboTimeout", "cboSpan" }.Select(c => Control<ComboBox>(c).SelectedIndex));
            Assert.Equal("$00M", Control<TextBox>("txtSendCmd").Text);
            Assert.Equal("!0087024", Control<TextBox>("txtCmpResponse").Text);
            // Choosing a row enables Modify, and the modify test checks that the button is
            // disabled again afterwards.
            Assert.True(Control<Button>("btnModify").Enabled);
        }

        [Fact]
        public void ModifyRewritesTheCommandAndTheCurrentConfigFile()
        {
            // Load makes listed.csv the current config file, and Modify then rewrites that file.
            File.WriteAllLines(folder + "listed.csv", new[]
            {
                "COM,Protocol,Baudrate,DataFormat,Checksum,Address,Slot,Timeout(ms),Timespan(ms),SendCmd,ComparedStr,ComparedMode",
                "COM2,DCON,115200,N81,0,1,-1,200,200,$01M,!017060,Full Match,",
                "COM2,DCON,9600,N81,1,2,-1,200,200,$02M,!027017,Full Match,"
            });
            // The file dialog opened by Load is given this path and accepted.
            Ui.Answer(() => Ui.Click(dialog, "btnLoad_Click"), folder + "listed.csv");
            Control<ListBox>("lstCmd").SelectedIndex = 1;

            Control<ComboBox>("cboClientPort").SelectedIndex = 1;
            // Address index 27 is written back in hexadecimal as 1B, while the row's 9600 baud and
            // checksum 1 stay as the loaded line had them.
            Control<ComboBox>("cboSlotList").SelectedIndex = 27;
            Control<TextBox>("txtSendCmd").Text = "$022";
            Control<TextBox>("txtCmpResponse").Text = "!02000640";
            Ui.Click(dialog, "btnModify_Click");

            Assert.Equal("$022", Commands[1].cmdPtn.originalCmd);
            Assert.Equal("[1]$022==>!02000640", Control<ListBox>("lstCmd").Items[1]);
            Assert.False(Control<Button>("btnModify").Enabled);
            string[] saved = File.ReadAllLines(folder + "listed.csv");
            // The header and both rows remain, and only the second row changes.
            Assert.Equal(3, saved.Length);
            Assert.Equal("COM2,DCON,9600,N81,1,1B,-1,200,200,$022,!02000640,Full Match,", saved[2]);
        }

        [Fact]
        public void SaveWritesTheListAsCsvToTheChosenFile()
        {
            Control<ComboBox>("cboComport").Text = "COM2";
            Control<ComboBox>("cboClientPort").SelectedIndex = 1;
            // Address 26 is saved as 1A. Fields left untouched save as DCON, 115200, N81, checksum
            // 0, 200 ms timeout and span, and Full Match.
            Control<ComboBox>("cboSlotList").SelectedIndex = 26;
            AddCommand("COM2", "$1AM", "!1A7060");

            // The name is given without an extension, and the file is expected as saved.csv.
            Ui.Answer(() => Ui.Click(dialog, "btnSave_Click"), folder + "saved");

            Assert.Equal(new[]
            {
                "COM,Protocol,Baudrate,DataFormat,Checksum,Address,Slot,Timeout(ms),Timespan(ms),SendCmd,ComparedStr,ComparedMode",
                "COM2,DCON,115200,N81,0,1A,-1,200,200,$1AM,!1A7060,Full Match,"
            }, File.ReadAllLines(folder + "saved.csv"));
        }

        [Fact]
        public void LoadReplacesTheListWithTheFileAndKeepsItWhenCancelled()
        {
            // The rows cover different choices: even parity, hex address 1A and Length Match in
            // one, and a slot, two stop bits and Partial Match in the other.
            File.WriteAllLines(folder + "loaded.csv", new[]
            {
                "COM,Protocol,Baudrate,DataFormat,Checksum,Address,Slot,Timeout(ms),Timespan(ms),SendCmd,ComparedStr,ComparedMode",
                "COM2,DCON,9600,E81,1,1A,-1,1000,3000,$1A2,9,Length Match,",
                "COM1,DCON,57600,N82,0,0,3,500,500,$00M,87024,Partial Match,"
            });
            // This command must be gone after Load, because Load replaces the list instead of
            // adding to it.
            AddCommand("COM2", "$01M", "!017060");

            Ui.Answer(() => Ui.Click(dialog, "btnLoad_Click"), folder + "loaded.csv");

            LogPattern first = Commands[0], second = Commands[1];
            Assert.Equal(2, Commands.Count);
            // Traced: COM2 gives usePort 2, DCON gives protocol 0, 9600 gives baud code 6, E gives
            // parity 2, and 1A gives address 26 with slot -1. Timespan 3000 goes into
            // nextCmdTicks.
            Assert.Equal(new short[] { 2, 0, 6, 2, 1, 1, 26, -1, 1000 }, new[] { first.io.usePort, first.io.useProtocol, first.io.useBaudrate,
                first.io.useParity, first.io.useStopBit, first.io.useChecksum, first.io.netAddress, first.io.slotLocate, first.io.useTimeout });
            Assert.Equal(3000, first.nextCmdTicks);
            Assert.Equal(new object[] { "$1A2", "9", (short)1 }, new object[] { first.cmdPtn.originalCmd, first.comparedStr, first.compareMode });
            // 57600 becomes baud code 9, N82 gives two stop bits, and slot 3 stays 3.
            Assert.Equal(new short[] { 1, 9, 2, 3 }, new[] { second.io.usePort, second.io.useBaudrate,
                second.io.useStopBit, second.io.slotLocate });
            Assert.Equal(2, second.compareMode);
            Assert.Equal(new[] { "[0]$1A2==>9", "[1]$00M==>87024" }, Control<ListBox>("lstCmd").Items.Cast<string>());
            // After a load the first row is chosen and its command is shown.
            Assert.Equal(0, Control<ListBox>("lstCmd").SelectedIndex);
            Assert.Equal("$1A2", Control<TextBox>("txtSendCmd").Text);

            // A cancelled file dialog leaves the loaded list in place, and its rows can still be
            // chosen.
            Ui.Answer(() => Ui.Click(dialog, "btnLoad_Click"), null);

            Assert.Equal(2, Commands.Count);
            Control<ListBox>("lstCmd").SelectedIndex = 1;
            Assert.Equal("$00M", Control<TextBox>("txtSendCmd").Text);
        }

        [Fact]
        public void SearchListsTheModulesOnAComPortOrTheBackplane()
        {
            string probe = null;
            // The progress event fires for each probe with the settings being tried. At baud code
            // 10, checksum 0 and address 2, the handler records the status bar and clicks Search
            // again, and that second click is expected to end the search.
            EventCenter.SearchingProgressHandler stopAtSecondAddressAtTopBaud = io =>
            {
                if (io.useBaudrate == 10 && io.useChecksum == 0 && io.netAddress == 2)
                {
                    probe = Control<StatusBar>("sbar").Text;
                    Ui.Click(dialog, "btnSearch_Click");
                }
            };
            // Client port index 1 is COM2, where the two DCON example modules sit on usePort 2.
            Control<ComboBox>("cboClientPort").SelectedIndex = 1;
            EventCenter.SearchingEvent += stopAtSecondAddressAtTopBaud;
            try
            {
                Ui.Click(dialog, "btnSearch_Click");
            }
            finally
            {
                // The handler is removed in finally because EventCenter.SearchingEvent is static
                // and would outlive this test.
                EventCenter.SearchingEvent -= stopAtSecondAddressAtTopBaud;
            }

            // The status bar shows baud code 10 as 115200 and address 2 in hex as 02h.
            Assert.Equal("COM:2[N81] || Address:2[02h] || Baud Rate:115200 || Checksum:Disable", probe);
            // Both COM2 modules are listed as AA[address],ID with address 2 first, and portIOList
            // holds both of them.
            Assert.Equal(new[] { "AA[2],7017", "AA[1],7060" }, Control<ListBox>("lstID").Items.Cast<string>());
            Assert.Equal(2, Ui.Get<List<CIO>>(dialog, "portIOList").Count);
            Assert.Equal("Start Search", Control<Button>("btnSearch").Text);

            // Index 0, COM1, is where the example slot modules sit, and they list as S[slot],ID.
            Control<ComboBox>("cboClientPort").SelectedIndex = 0;
            Ui.Click(dialog, "btnSearch_Click");
            Ui.Click(dialog, "btnSearch_Click");

            Assert.Equal(new[] { "S[1],87017", "S[2],87024" }, Control<ListBox>("lstID").Items.Cast<string>());
        }

        [Fact]
        public void ChoosingAFoundModuleFillsTheFieldsAndItsCommands()
        {
            ChooseFoundModule();

            Assert.Equal("COM2", Control<ComboBox>("cboComport").Text);
            // The 7017's settings come back as combo indexes: checksum 1, baud code 6 at index 4,
            // the 1000 ms timeout at index 4 and address 2 in the slot list.
            Assert.Equal(new[] { 0, 0, 1, 4, 4, 2 }, new[] { "cboProtocol", "cboFormat", "cboChecksum", "cboBaudrate", "cboTimeout", "cboSlotList" }
                .Select(c => Control<ComboBox>(c).SelectedIndex));
            // The reference list offers the module's commands, fills in the first one, and uses
            // the searched ID reply as the compared response.
            Assert.Equal(new[] { "Get Module Name", "Get Configuration" }, Control<ComboBox>("cboCmdSelector").Items.Cast<string>());
            Assert.Equal("$02M", Control<TextBox>("txtSendCmd").Text);
            Assert.Equal("!027017", Control<TextBox>("txtCmpResponse").Text);
        }

        [Fact]
        public void ChoosingAnotherReferenceCommandPutsItInSendCommand()
        {
            ChooseFoundModule();

            // Choosing a reference command other than the first fills in that command and clears
            // the compared response.
            Control<ComboBox>("cboCmdSelector").SelectedIndex = 1;

            Assert.Equal("$022", Control<TextBox>("txtSendCmd").Text);
            Assert.Equal("", Control<TextBox>("txtCmpResponse").Text);
        }

        /// <summary>Lists the modules a search found on COM2, as the host keeps them, and chooses 7017.</summary>
        void ChooseFoundModule()
        {
            // The found modules go into IOAPI.InterfaceContainer, which the base constructor
            // clears, under portIndex 2, the way a search on COM2 would leave them.
            ClientInterface found = new ClientInterface { portIndex = 2 };
            found.Add(new CIO { usePort = 2, netAddress = 1, useBaudrate = 10, useTimeout = 1000, module = { ID = "7060", searchedIDResult = "!017060" } });
            found.Add(new CIO { usePort = 2, netAddress = 2, useBaudrate = 6, useChecksum = 1, useTimeout = 1000, module = { ID = "7017", searchedIDResult = "!027017" } });
            IOAPI.InterfaceContainer.Add(found);
            Control<ComboBox>("cboClientPort").SelectedIndex = 1;
            // Row 1 is the second module added, the 7017.
            Control<ListBox>("lstID").SelectedIndex = 1;
        }
    }
}
