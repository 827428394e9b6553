/*
 * Starts and closes the main form repeatedly, checking that the device menu and one tab stay
 * available and that each close writes the config file, until the stored RunCount reaches five.
 * The next start must then show every listed menu disabled and no tabs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using mbReader;
using Xunit;

namespace mbReader.Tests
{
    public class TrialTests
    {
        [Fact]
        public void TrialEndsAfterFiveStarts()
        {
            // The first start has no mbReader.cfg yet: the first close writes it
            Harness.Folder();
            File.Delete("mbReader.cfg");
            frmMain frm;
            int iRunCount;
            do
            {
                frm = Harness.Start();
                Assert.True(Harness.Menu(frm, "mnuDevice").Enabled);
                Assert.Equal(1, Harness.Control<TabControl>(frm, "tbcMain").TabCount);
                frm.Close();
                // The file is read only after Close, because closing is what writes it.
                Assert.Contains("RegisterAddress=4000", File.ReadAllLines("mbReader.cfg"));
                iRunCount = (int)Harness.Value("RunCount");
            } while (iRunCount < 5);

            frm = Harness.Start();
            DateTime tEnd = DateTime.Now.AddSeconds(0.5);
            // Lets queued window messages run for half a second before the menus and tabs are
            // checked.
            Harness.Pump(() => DateTime.Now > tEnd);

            foreach (string sMenu in new[] { "mnuSaveAs", "mnuDevice", "mnuSettings", "mnuClearField", "mnuClearCounters" })
                Assert.False(Harness.Menu(frm, sMenu).Enabled, sMenu);
            Assert.Equal(0, Harness.Control<TabControl>(frm, "tbcMain").TabCount);
            frm.Close();
        }
    }
}
