/*
 * Tests of the service menu: settings that rebuild the tabs and reach mbReader.cfg, refused
 * settings, clearing the tabs, Save As, and writing the configuration back on exit. Message boxes
 * and file dialogs are answered through Harness.Answer. It must be armed before the click that
 * opens a dialog, because that click does not return until the dialog closes.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using mbReader;
using Xunit;

namespace mbReader.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void SettingsRebuildTheTabsAndReachTheConfiguration()
        {
            Harness.Folder(Harness.Cfg("4000", "2"));
            frmMain frm = Harness.Start();
            frmSettings frmSet = Harness.Open<frmSettings>(frm, "mnuSettings");
            Assert.Equal("4000", Harness.Control<TextBox>(frmSet, "txbStartRegistr").Text);
            // The address field lists only the addresses in use, here the one from the
            // configuration.
            Assert.Equal("1", Harness.Control<TextBox>(frmSet, "txbDeviceAddress").Text);

            Harness.Control<TextBox>(frmSet, "txbStartRegistr").Text = "4000,4010,4020";
            Harness.Control<TextBox>(frmSet, "txbCountRegistr").Text = "2,2,4";
            // Index 1 is Hex, which must come back as TypeData=Hex.
            Harness.Control<ComboBox>(frmSet, "cmbTypeRegistr").SelectedIndex = 1;
            Harness.Control<TextBox>(frmSet, "txbDeviceAddress").Text = "1,3";
            Harness.Control<CheckBox>(frmSet, "chbLogFileWrite").Checked = false;
            Harness.Control<Button>(frmSet, "btnOK").PerformClick();
            // OK only sets ChangeSettings. The test then pumps messages until frmMain has applied
            // the settings and cleared the flag.
            Harness.Pump(() => !frmMain.ChangeSettings);

            Assert.True(frmSet.IsDisposed);
            TabControl tbc = Harness.Control<TabControl>(frm, "tbcMain");
            Assert.Equal(new[] { "4000", "4010", "4020" }, tbc.TabPages.Cast<TabPage>().Select(t => t.Text));
            // Hex gives one column per register plus one: 2+1, 2+1 and 4+1.
            Assert.Equal(new[] { 3, 3, 5 }, frmMain.lstTools.Select(l => l.Columns.Count));
            // The configuration is written on close, so it is read only after frm.Close.
            frm.Close();
            string[] sCfg = File.ReadAllLines("mbReader.cfg");
            Assert.Contains("RegisterAddress=4000,4010,4020", sCfg);
            Assert.Contains("RegisterCount=2,2,4", sCfg);
            Assert.Contains("TypeData=Hex", sCfg);
            Assert.Contains("Log=False", sCfg);
            // The device lines come last: the count, then one line per address.
            Assert.Equal(new[] { "DeviceCounter=2", "AddressDevice1=1", "AddressDevice2=3" }, sCfg.Skip(sCfg.Length - 3));
        }

        [Fact]
        public void RefusedSettingsChangeNothing()
        {
            Harness.Folder(Harness.Cfg("4000", "2"));
            frmMain frm = Harness.Start();
            frmSettings frmSet = Harness.Open<frmSettings>(frm, "mnuSettings");

            // The first refusal is two counts for one start address. The second, after the counts
            // are set right again, is a non-numeric interval. Each shows a warning that Answer
            // dismisses.
            Harness.Control<TextBox>(frmSet, "txbCountRegistr").Text = "2,2";
            Harness.Answer("OK");
            Harness.Control<Button>(frmSet, "btnOK").PerformClick();
            Harness.Control<TextBox>(frmSet, "txbCountRegistr").Text = "2";
            Harness.Control<TextBox>(frmSet, "txbTime").Text = "x";
            Harness.Answer("OK");
            Harness.Control<Button>(frmSet, "btnOK").PerformClick();

            Assert.False(frmSet.IsDisposed);
            Assert.False(frmMain.ChangeSettings);
            // The values from before the refused edits remain.
            Assert.Equal(new[] { 2 }, frmMain.iCountRegistr);
            Assert.Equal(1, frmMain.iTime);
            frmSet.Close();
            frm.Close();
        }

        [Fact]
        public void ClearFieldEmptiesTheTabs()
        {
            Harness.Folder(Harness.Cfg("4000", "2"));
            frmMain frm = Harness.Start();
            Harness.Poll(frm);
            Assert.Single(frmMain.lstTools[0].Items);

            // Clearing asks for confirmation, which Answer gives with OK.
            Harness.Answer("OK");
            Harness.Click(frm, "mnuClearField");

            Assert.Empty(frmMain.lstTools[0].Items);
            frm.Close();
        }

        [Fact]
        public void SaveAsWritesTheTab()
        {
            string sDir = Harness.Folder(Harness.Cfg("4000", "2"));
            frmMain frm = Harness.Start();
            Harness.Poll(frm);

            // The file name is typed into the dialog's empty combo box before Save is pressed.
            Harness.Answer("Save", Path.Combine(sDir, "saved.csv"));
            Harness.Click(frm, "mnuSaveAs");

            // Each saved line is a row's cells joined by ';', with one more ';' at the end.
            Assert.Equal(Harness.Rows(0).Select(r => r + ";"), File.ReadAllLines(Path.Combine(sDir, "saved.csv")));
            frm.Close();
        }

        [Fact]
        public void ConfigurationIsReadAndWrittenBackOnExit()
        {
            // The shipped configuration with logging off and Hex in place of Float, so that
            // loading it has to change the static settings.
            string[] sCfg = File.ReadAllLines(Harness.Shipped).Select(l => l.Replace("Log=True", "Log=False").Replace("Float", "Hex")).ToArray();
            Harness.Folder(sCfg);
            // The statics are set to the opposite values first, because they persist between tests
            // and might already match.
            frmMain.iTypeRegistr = 1;
            frmMain.bLogFileWrite = true;
            frmMain frm = Harness.Start();

            // Exit asks for confirmation before the form closes.
            Harness.Answer("OK");
            Harness.Click(frm, "mnuExit");

            Assert.True(frm.IsDisposed);
            // The configuration must be written back unchanged, line for line.
            Assert.Equal(sCfg, File.ReadAllLines("mbReader.cfg"));
            string[] sLog = File.ReadAllLines("mbReader.log");
            Assert.Equal(2, sLog.Length);
            Assert.EndsWith("Программа завершена.", sLog[1]);
        }
    }
}
