/*
 * Tests of the licence screen and the trial period: the machine id the screen shows, registration
 * writing a licence file, and an unfitting licence file leaving the trial running. Each test
 * starts frmMain in a fresh folder through Harness. It reads the trial's registry values through
 * Harness.Value.
 */
using System;
using System.IO;
using System.Windows.Forms;
using mbReader;
using Xunit;

namespace mbReader.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void LicenceScreenShowsThisMachinesId()
        {
            Harness.Folder(Harness.Cfg("4000", "2"));
            frmMain frm = Harness.Start();
            // The expected id is the first 16 hex digits of /etc/machine-id read as a decimal
            // Int64. These are the same digits the System.Management stub reports as ProcessorId.
            string sId = Convert.ToInt64(File.ReadAllText("/etc/machine-id").Substring(0, 16), 16).ToString();

            // The screen is opened twice to check that a second opening shows the same ids and
            // still has Registered at 1.
            for (int i = 0; i < 2; i++)
            {
                frmLicence frmLic = Harness.Open<frmLicence>(frm, "mnuLicens");
                Assert.Equal(1, Harness.Value("Registered"));
                Assert.Equal(sId, Harness.Control<TextBox>(frmLic, "txbIdPc").Text);
                Assert.Equal(0x1d02.ToString(), Harness.Control<TextBox>(frmLic, "txbIdPrg").Text);
                frmLic.Close();
            }
            frm.Close();
        }

        [Fact]
        public void RegistrationWaitsForACodeAndWritesTheLicenceFile()
        {
            Harness.Folder(Harness.Cfg("4000", "2"));
            frmMain frm = Harness.Start();
            frmLicence frmLic = Harness.Open<frmLicence>(frm, "mnuLicens");
            Button btnLicence = Harness.Control<Button>(frmLic, "btnLicence");
            TextBox txbLicence = Harness.Control<TextBox>(frmLic, "txbLicence");
            Assert.Equal("", txbLicence.Text);
            // The register button stays disabled until a code is typed.
            Assert.False(btnLicence.Enabled);

            txbLicence.Text = "12345";
            Assert.True(btnLicence.Enabled);
            btnLicence.PerformClick();

            Assert.True(frmLic.IsDisposed);
            // The written file's length is expected to be a non-zero multiple of 16.
            Assert.Equal(0, new FileInfo("licence.lic").Length % 16);
            Assert.NotEqual(0, new FileInfo("licence.lic").Length);
            frm.Close();
        }

        [Fact]
        public void ForeignLicenceKeepsTheTrial()
        {
            Harness.Folder(Harness.Cfg("4000", "2"));
            frmMain frm = Harness.Start();
            Harness.Open<frmLicence>(frm, "mnuLicens").Close();
            frm.Close();
            File.WriteAllText("licens.lic", "0000000000000000\n");
            // RunCount is read after the first start, so the second start must add exactly one.
            int iRunCount = (int)Harness.Value("RunCount");

            frm = Harness.Start();

            Assert.False(frmMain.bWorkProgramLicenced);
            Assert.Equal(iRunCount + 1, Harness.Value("RunCount"));
            Assert.True(Harness.Menu(frm, "mnuDevice").Enabled);
            frm.Close();
        }
    }
}
