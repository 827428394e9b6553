/*
 * Polling tests against the serial device that the test command links as COM1. Each test builds a
 * fresh folder and configuration through Harness, starts frmMain, and polls. It then checks the
 * tabs, CSV files, static error counters, menu states or the port handle. The expected numbers
 * assume the device answers the configured registers with these values.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using mbReader;
using Xunit;

namespace mbReader.Tests
{
    public class PollTests
    {
        /// <summary>
        /// These are formatted by float.ToString under the current culture, so the expected text
        /// carries that culture's decimal separator.
        /// </summary>
        static readonly string Pi = 3.14159f.ToString(), E = 2.71828f.ToString();

        [Fact]
        public void TwoFloatBlocksGoToTabsAndCsv()
        {
            // This configures two Float blocks, 4 registers at 4000 and 2 at 4010, read twice
            // within one interval.
            Harness.Folder(Harness.Cfg("4000,4010", "4,2", iCountRead: 2));
            frmMain frm = Harness.Start();
            TabControl tbc = Harness.Control<TabControl>(frm, "tbcMain");
            Assert.Equal(new[] { "4000", "4010" }, tbc.TabPages.Cast<TabPage>().Select(t => t.Text));
            // Four Float registers give two values plus one leading column, so 3 columns.
            Assert.Equal(3, frmMain.lstTools[0].Columns.Count);

            Harness.Poll(frm);

            // Two rows are expected, one for each read within the interval.
            Assert.Equal(2, Harness.Rows(0).Length);
            Assert.All(Harness.Rows(0), r => Assert.EndsWith("; " + Pi + ";" + E + ";", r));
            Assert.All(Harness.Rows(1), r => Assert.EndsWith("; -12.5;", r));
            string[] sCsv = File.ReadAllLines("dev1_4000.csv");
            // Three lines are expected: a header naming device 1, one data row, and a line holding
            // only ';'.
            Assert.Equal(3, sCsv.Length);
            Assert.StartsWith("Утройство 1 - ", sCsv[0]);
            Assert.EndsWith("; " + Pi + ";" + E + ";", sCsv[1]);
            Assert.Equal(";", sCsv[2]);
            Assert.Equal(new[] { Pi + ";" + E + ";" }, File.ReadAllLines("dev1_4000aver.csv"));
            Assert.Equal(new[] { "-12.5;" }, File.ReadAllLines("dev1_4010aver.csv"));
            frm.Close();
        }

        [Fact]
        public void HexRegistersAreShownAsNumbers()
        {
            Harness.Folder(Harness.Cfg("4020,4021,4100", "2,1,21", "Hex", iCountRead: 2));
            frmMain frm = Harness.Start();
            // Hex gives one column per register plus the leading one: 2+1, 1+1 and 21+1.
            Assert.Equal(new[] { 3, 2, 22 }, frmMain.lstTools.Select(l => l.Columns.Count));

            Harness.Poll(frm);

            // The 21-register block at 4100 is expected to read back 1 through 21.
            string s4100 = string.Join(";", Enumerable.Range(1, 21)) + ";";
            // Hex registers show as decimal numbers, each in its own cell.
            Assert.All(Harness.Rows(0), r => Assert.EndsWith("; 4660;255;", r));
            Assert.All(Harness.Rows(1), r => Assert.EndsWith("; 255;", r));
            Assert.All(Harness.Rows(2), r => Assert.EndsWith("; " + s4100, r));
            Assert.Equal(2, Harness.Rows(2).Length);
            Assert.EndsWith("; 4660;255;", File.ReadAllLines("dev1_4020.csv")[0]);
            Assert.Equal(new[] { "4660;255;" }, File.ReadAllLines("dev1_4020aver.csv"));
            Assert.Equal(new[] { "255;" }, File.ReadAllLines("dev1_4021aver.csv"));
            Assert.Equal(new[] { s4100 }, File.ReadAllLines("dev1_4100aver.csv"));
            frm.Close();
        }

        [Fact]
        public void FailedPollClosesThePort()
        {
            Harness.Folder(Harness.Cfg("4020", "2", "Hex"));
            // A folder with the CSV file's name makes writing that file fail, which drives the
            // poll into its failure path.
            Directory.CreateDirectory("dev1_4020.csv");
            frmMain frm = Harness.Start();
            // The counters are static and carry over between tests, so the test compares against
            // the value taken before the poll.
            int iBusy = frmMain.Err.ErrPortBusy;

            Harness.Poll(frm);

            Assert.Equal(iBusy + 1, frmMain.Err.ErrPortBusy);
            // This resolves the pty behind MBREADER_COM1, then checks that no descriptor of this
            // process still points to it, so the port was closed after the failure.
            string sPty = Harness.Target(Environment.GetEnvironmentVariable("MBREADER_COM1"));
            Assert.DoesNotContain(sPty, Directory.GetFiles("/proc/self/fd").Select(Harness.Target));
            frm.Close();
        }

        [Fact]
        public void StopHoldsThePollAndContinueResumesIt()
        {
            // Three intervals leave intervals still to run after the first poll, for Stop to hold
            // and Continue to resume.
            Harness.Folder(Harness.Cfg("4000", "2", iCountInterval: 3));
            frmMain frm = Harness.Start();
            Harness.Poll(frm);
            Assert.False(Harness.Menu(frm, "mnuRun").Enabled);

            Harness.Click(frm, "mnuStop");
            Harness.Pump(() => Harness.Menu(frm, "mnuContinue").Enabled);
            Harness.Wait(frm);
            // The snapshot is taken once the stopped poll is idle. Then 1.5 s, longer than the 1 s
            // interval, must pass with no new row.
            int iRows = frmMain.lstTools[0].Items.Count, iCnt = frmMain.iCntTime;
            DateTime tEnd = DateTime.Now.AddSeconds(1.5);
            Harness.Pump(() => DateTime.Now > tEnd);
            Assert.Equal(iRows, frmMain.lstTools[0].Items.Count);
            Assert.True(Harness.Menu(frm, "mnuRun").Enabled);

            Harness.Click(frm, "mnuContinue");
            Harness.Wait(frm);
            // Continue runs exactly one more interval, giving one new row and iCntTime up by one.
            Assert.Equal(iRows + 1, frmMain.lstTools[0].Items.Count);
            Assert.Equal(iCnt + 1, frmMain.iCntTime);
            Assert.True(Harness.Menu(frm, "mnuStop").Enabled);

            // The test stops again and waits for idle, so the next test does not inherit a running
            // poll.
            Harness.Click(frm, "mnuStop");
            Harness.Pump(() => !Harness.Menu(frm, "mnuStop").Enabled);
            Harness.Wait(frm);
            frm.Close();
        }

        [Fact]
        public void NoAnswerIsCountedAndClearCountersResetsIt()
        {
            // Unit 7 is polled, which the device is expected not to answer.
            Harness.Folder(Harness.Cfg("4000", "2", iAddress: 7));
            frmMain frm = Harness.Start();
            int iErrors = frmMain.Err.ErrNoAnswer;

            Harness.Poll(frm);

            Assert.EndsWith(" - нет ответа", Harness.Rows(0).Single());
            Assert.Equal(iErrors + 1, frmMain.Err.ErrNoAnswer);
            ToolStripItem sslError = Harness.Control<StatusStrip>(frm, "stsMain").Items["sslError"];
            // The status text shows the sum of all three error counters.
            Assert.Equal("Ошибок: " + (frmMain.Err.ErrCRC + frmMain.Err.ErrNoAnswer + frmMain.Err.ErrPortBusy), sslError.Text);

            Harness.Click(frm, "mnuClearCounters");

            // Clearing resets all three counters, not just ErrNoAnswer.
            Assert.Equal(0, frmMain.Err.ErrNoAnswer + frmMain.Err.ErrCRC + frmMain.Err.ErrPortBusy);
            Assert.Equal("Ошибок: 0", sslError.Text);
            frm.Close();
        }

        [Fact]
        public void ExceptionAnswerIsShownAsAddressNotDefined()
        {
            // Register 5000 is expected to draw a Modbus exception answer. It must show as address
            // not defined without adding to the no-answer or CRC counters.
            Harness.Folder(Harness.Cfg("5000", "2"));
            frmMain frm = Harness.Start();
            int iErrors = frmMain.Err.ErrNoAnswer + frmMain.Err.ErrCRC;

            Harness.Poll(frm);

            Assert.EndsWith(" - адрес не определен", Harness.Rows(0).Single());
            Assert.Equal(iErrors, frmMain.Err.ErrNoAnswer + frmMain.Err.ErrCRC);
            frm.Close();
        }

        [Fact]
        public void CrcOfAKnownModbusFrame()
        {
            // A read-holding-registers request (unit 1, function 03, start 0, count 10) with its
            // CRC appended low byte first, 0xC5 then 0xCD.
            byte[] Frame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD };
            using (frmMain frm = new frmMain())
            {
                // CRC16 returns a short, so 0xCDC5 is compared in its signed form.
                Assert.Equal(unchecked((short)0xCDC5), frm.CRC16(Frame, 6));
                Assert.True(frm.CompareCRC(Frame, 8));
                // Changing the count byte must make the stored CRC no longer match.
                Frame[5] = 0x0B;
                Assert.False(frm.CompareCRC(Frame, 8));
            }
        }
    }
}
