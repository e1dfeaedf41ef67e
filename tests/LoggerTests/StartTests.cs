/*
 * Checks that Logger.Execute shows the logger dialog with its three tabs and returns only after
 * the dialog closes.
 */
using System.Linq;
using System.Windows.Forms;
using LANNOTRA;
using Xunit;

namespace LoggerTests
{
    public class StartTests
    {
        [Fact]
        public void ExecuteShowsTheDialogAndReturnsOnceItIsClosed()
        {
            string[] tabs = null;
            // Execute blocks, so a timer run by the dialog's message loop reads the tabs and then
            // closes it.
            Ui.After(300, () =>
            {
                frm_Logger dialog = Application.OpenForms.OfType<frm_Logger>().Single();
                tabs = Ui.Get<TabControl>(dialog, "tbDataLogger").TabPages.Cast<TabPage>().Select(t => t.Text).ToArray();
                dialog.Close();
            });

            new Logger().Execute(new CIO(), false);

            Assert.Equal(new[] { "Edit Command", "Data Logger", "About" }, tabs);
        }
    }
}
