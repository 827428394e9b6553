// Stand-in for a Modbus RTU device (slave) on a serial port, for mbReader to poll.
// mbDevice PORT MAP [UNIT]: serves function 03 (read holding registers) for unit UNIT (default 1)
// from MAP, a text file of lines "address value" (address decimal, 16-bit value hex, # starts a comment).
// A register not in the map answers exception 02, any other function exception 01;
// a frame for another unit or with a bad CRC gets no answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace mbDevice
{
    static class Program
    {
        static void Main(string[] args)
        {
            Dictionary<int, int> map = new Dictionary<int, int>();
            foreach (string sLine in File.ReadAllLines(args[1]))
            {
                string[] sPart = sLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (sPart.Length == 2 && !sPart[0].StartsWith("#")) map[int.Parse(sPart[0])] = Convert.ToInt32(sPart[1], 16);
            }
            int iUnit = args.Length > 2 ? int.Parse(args[2]) : 1;

            SerialPort SP = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One);
            SP.Open();
            Console.WriteLine("mbDevice: unit " + iUnit + ", " + map.Count + " registers on " + args[0]);

            // A frame ends after 20 ms of silence on the line
            List<byte> frame = new List<byte>();
            DateTime tLast = DateTime.Now;
            while (true)
            {
                int n = SP.BytesToRead;
                if (n > 0)
                {
                    byte[] Buf = new byte[n];
                    n = SP.Read(Buf, 0, n);
                    for (int i = 0; i < n; i++) frame.Add(Buf[i]);
                    tLast = DateTime.Now;
                }
                else if (frame.Count > 0 && (DateTime.Now - tLast).TotalMilliseconds > 20)
                {
                    byte[] Answer = Reply(frame.ToArray(), iUnit, map);
                    if (Answer != null) SP.Write(Answer, 0, Answer.Length);
                    frame.Clear();
                }
                else Thread.Sleep(5);
            }
        }

        static byte[] Reply(byte[] Req, int iUnit, Dictionary<int, int> map)
        {
            int L = Req.Length;
            if (L < 4 || Req[0] != iUnit || CRC16(Req, L - 2) != (Req[L - 2] | (Req[L - 1] << 8))) return null;

            List<byte> Answer = new List<byte> { Req[0], Req[1] };
            if (Req[1] != 0x03 || L != 8) Answer.AddRange(new byte[] { (byte)(Req[1] | 0x80), 0x01 });
            else
            {
                int iStart = (Req[2] << 8) | Req[3], iCount = (Req[4] << 8) | Req[5];
                Answer.Add((byte)(iCount * 2));
                for (int r = iStart; r < iStart + iCount; r++)
                {
                    int iValue;
                    if (!map.TryGetValue(r, out iValue))
                    {
                        Answer = new List<byte> { Req[0], (byte)(Req[1] | 0x80), 0x02 };
                        break;
                    }
                    Answer.Add((byte)(iValue >> 8));
                    Answer.Add((byte)iValue);
                }
            }
            int CRC = CRC16(Answer.ToArray(), Answer.Count);
            Answer.Add((byte)CRC);
            Answer.Add((byte)(CRC >> 8));
            return Answer.ToArray();
        }

        static int CRC16(byte[] Buf, int L)
        {
            int CRC = 0xFFFF;
            for (int l = 0; l < L; l++)
            {
                CRC ^= Buf[l];
                for (int i = 0; i < 8; i++) CRC = (CRC & 1) != 0 ? (CRC >> 1) ^ 0xA001 : CRC >> 1;
            }
            return CRC;
        }
    }
}
