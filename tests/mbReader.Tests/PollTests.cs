using System.IO;
using System.Linq;
using mbReader;
using Xunit;

namespace mbReader.Tests
{
    public class PollTests
    {
        [Fact]
        public void TwoFloatBlocksGoToTabsAndCsv()
        {
            Harness.Folder(Harness.Cfg("4000,4010", "4,2", iCountRead: 2));
            frmMain frm = Harness.Start();
            Harness.Poll(frm);
            System.Console.WriteLine(string.Join("\n", Harness.Rows(0)));
            System.Console.WriteLine(File.ReadAllText("dev1_4000.csv"));
            System.Console.WriteLine(File.ReadAllText("dev1_4000aver.csv"));
            frm.Close();
        }
    }
}
