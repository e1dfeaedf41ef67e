using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using IO;
using LANNOTRA;

namespace LoggerTests
{
    /// <summary>
    /// A shown dialog on the example host's modules, with "COMn" in its port boxes as Windows CE
    /// lists them, and a fresh folder for the config files a test writes.
    /// </summary>
    public abstract class DialogTests : IDisposable
    {
        protected readonly frm_Logger dialog = new frm_Logger();
        protected readonly string folder = Path.Combine(Path.GetTempPath(), "logger" + Guid.NewGuid().ToString("N")) + "/";

        protected DialogTests()
        {
            Directory.CreateDirectory(folder);
            IOAPI.InterfaceContainer.Clear();
            Wiring.Modules.Clear();
            Wiring.Modules.Add(new CIO { usePort = 2, netAddress = 1, useBaudrate = 10, module = { ID = "7060" } });
            Wiring.Modules.Add(new CIO { usePort = 2, netAddress = 2, useBaudrate = 6, useChecksum = 1, module = { ID = "7017" } });
            Wiring.Modules.Add(new CIO { usePort = 1, slotLocate = 1, useBaudrate = 10, module = { ID = "87017" } });
            Wiring.Modules.Add(new CIO { usePort = 1, slotLocate = 2, useBaudrate = 10, module = { ID = "87024" } });
            // Start writes the file options beside the current config file, which is static: each
            // test names its own, as Save or Load would.
            Ui.Set(typeof(frm_Logger), "configPath", folder);
            Ui.Set(typeof(frm_Logger), "configFile", "cfg");
            dialog.Show();
            foreach (string box in new[] { "cboComport", "cboClientPort" })
            {
                Control<ComboBox>(box).Items.Clear();
                Control<ComboBox>(box).Items.AddRange(new object[] { "COM1", "COM2", "COM3" });
            }
        }

        protected T Control<T>(string name)
        {
            return Ui.Get<T>(dialog, name);
        }

        protected List<LogPattern> Commands
        {
            get { return Ui.Get<List<LogPattern>>(dialog, "loggerList"); }
        }

        /// <summary>Adds a command on the port with the dialog's other fields as they stand.</summary>
        protected void AddCommand(string port, string command, string compared)
        {
            Control<ComboBox>("cboComport").Text = port;
            Control<TextBox>("txtSendCmd").Text = command;
            Control<TextBox>("txtCmpResponse").Text = compared;
            Ui.Click(dialog, "btnAdd_Click");
        }

        public void Dispose()
        {
            if (!dialog.IsDisposed)
                dialog.Close();
            Directory.Delete(folder, true);
        }
    }
}
