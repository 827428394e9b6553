using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using mbReader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mbReader.Tests
{
    /// <summary>
    /// Drives frmMain as the program joins it: a working folder of its own with COM1 linked to the
    /// pty pair's end that the test command made (MBREADER_COM1), the form shown, the timers pumped.
    /// </summary>
    static class Harness
    {
        [DllImport("libc")]
        static extern int symlink(string target, string linkpath);

        [DllImport("libc")]
        static extern int readlink(string path, byte[] buf, int bufsiz);

        /// <summary>Where a symbolic link points (an open file, under /proc/self/fd)</summary>
        public static string Target(string sLink)
        {
            byte[] Buf = new byte[4096];
            int n = readlink(sLink, Buf, Buf.Length);
            return n < 0 ? null : System.Text.Encoding.UTF8.GetString(Buf, 0, n);
        }

        public static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mbReader.cfg");

        public static string Folder(params string[] cfg)
        {
            string sDir = Path.Combine(Path.GetTempPath(), "mbReader-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            Directory.SetCurrentDirectory(sDir);
            Assert.Equal(0, symlink(Environment.GetEnvironmentVariable("MBREADER_COM1"), "COM1"));
            File.WriteAllLines("mbReader.cfg", cfg);
            return sDir;
        }

        public static string[] Cfg(string sRegisters, string sCounts, string sType = "Float", int iAddress = 1, int iCountRead = 1, int iCountInterval = 1)
        {
            return new[] { "Port=COM1", "Speed=9600", "RegisterAddress=" + sRegisters, "RegisterCount=" + sCounts, "TypeData=" + sType,
                "Interval=1", "CountInterval=" + iCountInterval, "CountReadDevice=" + iCountRead, "Log=True", "DeviceCounter=1", "AddressDevice1=" + iAddress };
        }

        public static frmMain Start()
        {
            frmMain frm = new frmMain();
            frm.Show();
            Pump(() => !frmMain.ChangeSettings);
            return frm;
        }

        public static void Pump(Func<bool> until, int iSeconds = 30)
        {
            DateTime tEnd = DateTime.Now.AddSeconds(iSeconds);
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
                if (DateTime.Now > tEnd) throw new TimeoutException();
            } while (!until());
        }

        /// <summary>Устройство -> Опрос, until the poll thread is done and its last row is shown</summary>
        public static void Poll(frmMain frm)
        {
            Click(frm, "mnuRun");
            Wait(frm);
        }

        public static void Wait(frmMain frm)
        {
            Pump(() => !frm.bRun && !frm.bContinue && frmMain.bCOMFree && !frmMain.bDataReady);
        }

        public static ToolStripMenuItem Menu(Form frm, string sName)
        {
            return Items(frm.MainMenuStrip.Items).Single(m => m.Name == sName);
        }

        static IEnumerable<ToolStripMenuItem> Items(ToolStripItemCollection items)
        {
            return items.OfType<ToolStripMenuItem>().SelectMany(m => new[] { m }.Concat(Items(m.DropDownItems)));
        }

        public static void Click(Form frm, string sName)
        {
            Menu(frm, sName).PerformClick();
        }

        /// <summary>Opens a screen by its menu item and returns it once shown</summary>
        public static T Open<T>(Form frm, string sMenu) where T : Form
        {
            Click(frm, sMenu);
            T frmOpen = Application.OpenForms.OfType<T>().Single();
            Application.DoEvents();
            return frmOpen;
        }

        public static T Control<T>(Form frm, string sName) where T : Control
        {
            return (T)frm.Controls.Find(sName, true).Single();
        }

        /// <summary>A value of the program's registry key, as the trial keeps it</summary>
        public static object Value(string sName)
        {
            using (RegistryKey reg = Registry.CurrentUser.OpenSubKey("Software\\p000001d02"))
                return reg == null ? null : reg.GetValue(sName);
        }

        /// <summary>The rows of a tab, as the poll wrote them: the cells joined by ';'</summary>
        public static string[] Rows(int iList)
        {
            return frmMain.lstTools[iList].Items.Cast<ListViewItem>()
                .Select(it => string.Join(";", it.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray();
        }

        /// <summary>Answers the next modal dialog by the button with this text once it opens (a file dialog with this file name)</summary>
        public static void Answer(string sButton, string sFileName = null)
        {
            System.Windows.Forms.Timer tmr = new System.Windows.Forms.Timer { Interval = 100 };
            tmr.Tick += (s, e) =>
            {
                Form frmBox = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                if (frmBox == null) return;
                tmr.Dispose();
                if (sFileName != null) frmBox.Controls.OfType<ComboBox>().First(c => c.Text == "").Text = sFileName;
                frmBox.Controls.OfType<Button>().Single(b => b.Text == sButton).PerformClick();
            };
            tmr.Start();
        }
    }
}
