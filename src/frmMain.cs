/*
 * Polls Modbus RTU slaves over a serial port with function 0x03 (read holding registers), shows
 * each reply in a tab per register block, and appends the values to CSV files per device and
 * block. The UI-thread timer tmrMain acts on the flags bRun, bStop, bContinue, ChangeSettings,
 * bDataReady, bError and bCountTime. Opros runs on a worker thread and passes its results back
 * only through static fields (sAr, CurrentList, Err) plus those flags. bCOMFree stops tmrWork from
 * starting a poll while the previous one is still running. Load reads mbReader.cfg, closing writes
 * it back in the same key=value form, and log lines queued in LogString are written by tmrLog.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using System.Management;
using System.IO.Ports;

namespace mbReader
{
	public partial class frmMain : Form
	{
		/// <summary>
		/// Size of the shared request/response buffer in Opros; the per-device sums array fVal
		/// holds up to half this many values per block.
		/// </summary>
		const int UARTBUFFERLENGTH = 200;
		/// <summary>
		/// Upper bound for the number of devices: DeviceCounter from the config is clamped to it,
		/// and it sizes iDeviceAddress, sAr, fVal and iFrequency.
		/// </summary>
		const int MAXDEVICEINLINE = 50;
		/// <summary>
		/// Modbus exception codes. In Opros, only ILLEGAL_FUNCTION, ILLEGAL_DATA_ADDRESS and
		/// ILLEGAL_DATA_VALUE produce a message; other codes in a short reply show no text.
		/// </summary>
		const int ILLEGAL_FUNCTION = 0x01;
		const int ILLEGAL_DATA_ADDRESS = 0x02;
		const int ILLEGAL_DATA_VALUE = 0x03;
		const int SLAVE_DEVICE_FAILURE = 0x04;
		const int ACKNOWLEDGE = 0x05;
		const int SLAVE_DEVICE_BUSY = 0x06;
		const int MEMORY_PARITY_ERROR = 0x08;
		const int GATEWAY_PATH_UNAVAILABLE = 0x0A;
		const int GATEWAY_TARGET_DEVICE_FAILED_RESPOND = 0x0B;

		/// <summary>
		/// Error counters shown in the status bar, where their sum is the total and each is listed
		/// separately in the tooltip.
		/// </summary>
		public class ProgramErr
		{
			/// <summary>
			/// Replies whose CRC check failed.
			/// </summary>
			public int ErrCRC { get; set; }

			/// <summary>
			/// Requests that received no bytes within the wait after sending.
			/// </summary>
			public int ErrNoAnswer { get; set; }

			/// <summary>
			/// Polls aborted by any exception in Opros outside the inner catch blocks, such as a
			/// port that could not be opened.
			/// </summary>
			public int ErrPortBusy { get; set; }
		}

		/// <summary>
		/// Настройки программы
		/// </summary>
        public static string sPort = "COM1";
        /// <summary>
        /// Baud rate; the port always uses 8 data bits, no parity and one stop bit.
        /// </summary>
        public static int iSpeed = 9600;
        /// <summary>
        /// Parallel arrays with one entry per register block: start address and register count. The
        /// count of entries in iStartRegistr sets iCountList and therefore the number of tabs.
        /// </summary>
        public static int[] iStartRegistr = { 4000 }, iCountRegistr = { 2 };
        /// <summary>
        /// 1 means pairs of registers are decoded as floats; 2 means each register is shown as an
        /// unsigned 16-bit number.
        /// </summary>
        public static int iTypeRegistr = 1;
        /// <summary>
        /// Seconds between polls; it becomes tmrWork's interval in milliseconds and drives the
        /// remaining-time display.
        /// </summary>
        public static int iTime = 1;
        /// <summary>
        /// Number of read rounds per device within one poll; averages are written only when this is
        /// above 1.
        /// </summary>
        public static int iCount = 1;
        public static bool ChangeSettings = false;
        public static int iDeviceCount = 1;
        /// <summary>
        /// Modbus slave addresses, filled from AddressDeviceN keys; the first entry defaults to 255
        /// at load.
        /// </summary>
        public static int[] iDeviceAddress = new int[MAXDEVICEINLINE];
        /// <summary>
        /// False while a poll thread is running; Opros sets it back to true as its last step.
        /// </summary>
        public static bool bCOMFree = true;
        public static bool bDataReady = false;
        public static bool bError = false;
        /// <summary>
        /// Planned number of polls. The value 9999 is treated specially and only fills the progress
        /// bar.
        /// </summary>
        public static int iCountTime = 9999;
        public static bool bCountTime = false;
        public static bool bLogFileWrite = true;
        public static DateTime T1, T2;
        /// <summary>
        /// Most recent text per register block, in the form label followed by values separated by
        /// ';'. tmrMain splits it into list columns.
        /// </summary>
        public static string[,] sAr = new string[MAXDEVICEINLINE, 1];
        public static ProgramErr Err = new ProgramErr();
        /// <summary>
        /// Number of polls started in the current run: set to 1 on start and incremented on each
        /// later poll or continue.
        /// </summary>
        public static int iCntTime = 0;
        public static int iCountList = 1;
        /// <summary>
        /// Index of the block whose sAr entry tmrMain shows next when bDataReady is set.
        /// </summary>
        public static int CurrentList = 0;
		/// <summary>
		/// One ListView per register block, created together with the tabs when ChangeSettings is
		/// handled.
		/// </summary>
		public static ListView[] lstTools;
		/// <summary>
		/// Log queue shared with the worker thread; access is locked on the list itself.
		/// </summary>
		public static List<string> LogString = new List<string>();
		public static string sVersion;
		public static bool bWorkProgramLicenced = false;
		public static long ProcId, iLicence;
		public static int iProg = 0x1d02;

		/// <summary>
		/// Расчёт CRC для Modbus
		/// </summary>
		/// <param name="Buf">Буфер с данными.</param>
		/// <param name="L">Размер буфера для расчёта CRC. Должен быть заранее определён</param>
		/// <returns>Значение CRC</returns>
		public Int16 CRC16(byte[] Buf, int L)
		{
			// Modbus CRC-16: start at 0xFFFF, XOR in each byte, then shift right eight times and
			// XOR 0xA001 whenever the bit shifted out was 1. Example first step: 0xFFFF XOR 0x01 =
			// 0xFFFE, whose low bit is 0, so it only shifts to 0x7FFF.
			int CRC = 0xFFFF;
			for (int l = 0; l < L; l++)
			{
				CRC ^= Buf[l];
				for (int i = 8; i != 0; i--)
				{
					if ((CRC & 0x0001) != 0)
					{
						CRC >>= 1;
						CRC ^= 0xA001;
					}
					else CRC >>= 1;
				}
			}
			// Callers place the low byte first and the high byte second, which is the order Modbus
			// RTU sends the CRC.
			return (Int16)CRC;
		}

		/// <summary>
		/// Проверка CRC
		/// </summary>
		/// <param name="Buf">Буфер с данными для расчёта CRC</param>
		/// <param name="L">Размер буфера для расчёта CRC. Должен быть заранее определён</param>
		/// <returns>True, если CRC верный, false, если не верный</returns>
		public bool CompareCRC(byte[] Buf, int L)
		{
			// Expects L of at least 2, because the last two bytes are the received CRC. For a
			// 9-byte reply, the CRC is computed over bytes 0 to 6 and compared with bytes 7 (low)
			// and 8 (high).
			Int16 CRC = CRC16(Buf, L - 2);
			if ((Buf[L - 2] == (byte)CRC) && (Buf[L - 1] == (byte)(CRC >> 8))) return true;
			else return false;
		}

		/// <summary>
		/// Тестовая версия
		/// </summary>
		/// <returns>True, если программа работает в ограниченном режиме, false, если программа работает в полной версии</returns>
		public bool ProgramTrial()
		{
			// Stays limited unless the license file and the registry both agree.
			bool bLimit = true;

			//Проверка лицензии

			if (File.Exists("licens.lic"))
			{
				FileStream fos1 = new FileStream("licens.lic", FileMode.Open);
				StreamReader sr1 = new StreamReader(fos1);

				// Only the first line of the license file is used; it must equal the processor ID
				// read below.
				string sSerial = sr1.ReadLine();

				sr1.Close();
				fos1.Close();

				string sCPUserialNumber = "";
				ManagementClass mos = new ManagementClass("Win32_Processor");
				ManagementObjectCollection moc = mos.GetInstances();
				foreach (ManagementObject mo in moc)
				{
					// Only the first processor returned by WMI is read.
					sCPUserialNumber = mo["ProcessorId"].ToString();
					break;
				}

				RegistryKey reg0 = Registry.CurrentUser.OpenSubKey("Software", false);

				RegistryKey reg1 = reg0.OpenSubKey("p000001d02", false);

				if (reg1 != null)
				{
					// Registered is read as a 32-bit integer; the registry value has to be stored
					// as a DWORD for this cast to succeed.
					int iRegistered = (int)reg1.GetValue("Registered");
					reg1.Close();

					if ((sSerial == sCPUserialNumber) && (iRegistered == 1)) bLimit = false;
					// The serial is parsed as hexadecimal only once the check has passed.
					if (!bLimit) iLicence = Convert.ToInt64(sSerial, 16);
				}
			}

			return bLimit;
		}

		public bool bRun = false;
		public bool bStop = false;
		public bool bContinue = false;

		public frmMain()
		{
			InitializeComponent();
		}

		private void frmMain_Load(object sender, EventArgs e)
		{
			// The version is the text after the '_' in the tray balloon text, so that text must
			// contain exactly one underscore before the version.
			string[] sSplit = nicMain.BalloonTipText.Split('_');

			// Truncates the log for this session; tmrLog then appends queued lines to it.
			FileStream fos1 = new FileStream("mbReader.log", System.IO.FileMode.Create);
			fos1.Close();
			tmrLog.Enabled = true;

			LogString.Add(DateTime.Now + "    Загрузка программы.");

			tmrMain.Enabled = true;
			// Default slave address for the first device, used when the config does not set
			// AddressDevice1.
			iDeviceAddress[0] = 255;
			mnuStop.Enabled = false;
			mnuContinue.Enabled = false;
			spbCountTime.Value = 0;
			sVersion = sSplit[1];
			sslVersion.Text = "Версия " + sSplit[1];
			sslError.ToolTipText = "Ошибок: " + (Err.ErrCRC + Err.ErrNoAnswer + Err.ErrPortBusy).ToString() + "\nОшибок CRC: " + Err.ErrCRC.ToString() +
				"\nОшибок связи: " + Err.ErrNoAnswer.ToString() + "\nПорт занят: " + Err.ErrPortBusy.ToString();
			sslTime.Text = "Времени осталось: 00:00:00";
			mnuSaveAs.Enabled = false;

			LogString.Add(DateTime.Now + "    Чтение файла конфигурации.");

			if (File.Exists("mbReader.cfg"))
			{
				FileStream fos = new FileStream("mbReader.cfg", FileMode.Open);
				StreamReader sr = new StreamReader(fos);

				string sString = sr.ReadLine();
				while (sString != null)
				{
					// Each config line is key=value; a line without '=' matches no key, except
					// that a long enough name still enters the AddressDevice check below.
					string[] sSplited = sString.Split('=');
					if (sSplited[0] == "Port") sPort = sSplited[1];
					if (sSplited[0] == "Speed") iSpeed = int.Parse(sSplited[1]);
					if (sSplited[0] == "RegisterAddress")
					{
						string[] sSp = sSplited[1].Split(',');
						// The array length follows the number of comma-separated values, so
						// RegisterCount should list as many entries as RegisterAddress.
						iStartRegistr = new int[sSp.Count()];
						for (int l = 0; l < iStartRegistr.Count(); l++) iStartRegistr[l] = int.Parse(sSp[l]);
					}
					if (sSplited[0] == "RegisterCount")
					{
						string[] sSp = sSplited[1].Split(',');
						iCountRegistr = new int[sSp.Count()];
						for (int l = 0; l < iCountRegistr.Count(); l++) iCountRegistr[l] = int.Parse(sSp[l]);
					}
					// Float or float selects 1 and Hex selects 2; any other TypeData value keeps
					// the previous setting.
					if (sSplited[0] == "TypeData") if ((sSplited[1] == "Float") || (sSplited[1] == "float")) iTypeRegistr = 1;
					if (sSplited[0] == "TypeData" && sSplited[1] == "Hex") iTypeRegistr = 2;
					if (sSplited[0] == "Interval") iTime = int.Parse(sSplited[1]);
					if (sSplited[0] == "CountInterval") iCountTime = int.Parse(sSplited[1]);
					if (sSplited[0] == "Log")
					{
						if ((sSplited[1] == "true") || (sSplited[1] == "True")) bLogFileWrite = true;
						else
						{
							LogString.Add(DateTime.Now + "    Ведение log-файла отменено.");
							bLogFileWrite = false;
						}
					}
					if (sSplited[0] == "CountReadDevice") iCount = int.Parse(sSplited[1]);
					if (sSplited[0] == "DeviceCounter")
					{
						iDeviceCount = int.Parse(sSplited[1]);
						if (iDeviceCount > MAXDEVICEINLINE) iDeviceCount = MAXDEVICEINLINE;
					}
					// The name AddressDevice has 13 characters, so this accepts a one- or
					// two-digit suffix. Example: AddressDevice3=17 sets iDeviceAddress[2] to 17.
					if (sSplited[0].Length > 13 && sSplited[0].Length < 16)
					{
						// sString is reused here to hold the suffix. It is safe to overwrite
						// because the next line is read into it at the end of the loop.
						sString = sSplited[0].Remove(0, 13);
						sSplited[0] = sSplited[0].Remove(13, sSplited[0].Length - 13);
						if (sSplited[0] == "AddressDevice")
						{
							int iN = int.Parse(sString);
							iDeviceAddress[iN - 1] = int.Parse(sSplited[1]);
						}
					}
					sString = sr.ReadLine();
				}

				sr.Close();
				fos.Close();
			}
			// One tab and one ListView per configured start address.
			iCountList = iStartRegistr.Count();

			nicMain.ShowBalloonTip(10000);

			// When unlicensed, each start counts up RunCount in HKCU\Software. Example: a stored 4
			// becomes 5 and the program stays usable; at the next start, with 5 stored, the
			// device, settings, save and clear menus are disabled.
			bWorkProgramLicenced = !ProgramTrial();
			if (!bWorkProgramLicenced)
			{
				RegistryKey reg0 = Registry.CurrentUser.OpenSubKey("Software", true);

				RegistryKey reg1 = reg0.OpenSubKey("p000001d02", true);

				if (reg1 == null)
				{
					// The first unlicensed start only creates the key with RunCount 0, so it does
					// not count as a run.
					reg1 = reg0.CreateSubKey("p000001d02");
					reg1.SetValue("Name", "mbReader");
					reg1.SetValue("RunCount", 0);
					reg1.SetValue("Registered", 0);
					reg1.Close();
				}
				else
				{
					int iN = (int)reg1.GetValue("RunCount");

					if (iN < 5)
					{
						reg1.SetValue("RunCount", ++iN);
						reg1.Close();
					}
					else
					{
						mnuSaveAs.Enabled = false;
						mnuDevice.Enabled = false;
						mnuSettings.Enabled = false;
						mnuClearField.Enabled = false;
						mnuClearCounters.Enabled = false;
					}
				}
			}
			// Вкладки по конфигурации, если пробный период не окончен
			ChangeSettings = mnuSettings.Enabled;
		}

		private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
		{
			FileStream fos = new FileStream("mbReader.cfg", FileMode.Create);
			StreamWriter sw = new StreamWriter(fos);

			string sString = "Port=" + sPort;
			sw.WriteLine(sString);

			sString = "Speed=" + iSpeed.ToString();
			sw.WriteLine(sString);

			// Written in the same key=value format that frmMain_Load parses. Lists are joined with
			// commas, with the first item written before the loop.
			sString = iStartRegistr[0].ToString();
			for (int l = 1; l < iStartRegistr.Count(); l++) sString += "," + iStartRegistr[l].ToString();
			sString = "RegisterAddress=" + sString;
			sw.WriteLine(sString);

			sString = iCountRegistr[0].ToString();
			for (int l = 1; l < iCountRegistr.Count(); l++) sString += "," + iCountRegistr[l].ToString();
			sString = "RegisterCount=" + sString;
			sw.WriteLine(sString);

			if (iTypeRegistr == 1) sString = "TypeData=Float";
			else sString = "TypeData=Hex";
			sw.WriteLine(sString);

			sString = "Interval=" + iTime.ToString();
			sw.WriteLine(sString);

			sString = "CountInterval=" + iCountTime.ToString();
			sw.WriteLine(sString);

			sString = "CountReadDevice=" + iCount.ToString();
			sw.WriteLine(sString);

			if (bLogFileWrite) sString = "Log=True";
			else sString = "Log=False";
			sw.WriteLine(sString);

			sString = "DeviceCounter=" + iDeviceCount.ToString();
			sw.WriteLine(sString);

			// Only the first iDeviceCount addresses are saved, numbered from 1 to match the
			// AddressDeviceN keys.
			for (int i = 0; i < iDeviceCount; i++)
			{
				sString = "AddressDevice" + ((i + 1).ToString()) + "=" + iDeviceAddress[i];
				sw.WriteLine(sString);
			}

			sw.Close();
			fos.Close();

			// tmrLog is stopped first so that these final lines are not written while the timer
			// could also open the file.
			tmrLog.Enabled = false;
			FileStream fos1 = new FileStream("mbReader.log", System.IO.FileMode.Append);
			StreamWriter sw1 = new StreamWriter(fos1);
			sw1.WriteLine(DateTime.Now.ToString() + "    Файл конфигурации перезаписан.");
			sw1.WriteLine(DateTime.Now.ToString() + "    Программа завершена.");
			sw1.Close();
			fos1.Close();

			// Очистка папки с логами

			string[] sFiles = Directory.GetFiles(Directory.GetCurrentDirectory(), "*.log");
			// Deletes .log files in the working folder whose creation time and last write time are
			// both older than 7 days.
			int iClearDay = 7;
			foreach (string sFile in sFiles)
			{
				if (File.GetCreationTime(sFile).AddDays(iClearDay) < DateTime.Now &&
						File.GetLastWriteTime(sFile).AddDays(iClearDay) < DateTime.Now)
					File.Delete(sFile);
			}

			//Создание лог-файла из последнего лога

			string sFilename = DateTime.Now.Ticks.ToString() + ".log";
			try
			{
				// Keeps a copy of this session's log under a name built from the current tick
				// count.
				File.Copy("mbReader.log", sFilename, true);
			}
			catch (Exception E)
			{
				MessageBox.Show(E.Message, "Программное сообщение", MessageBoxButtons.OK, MessageBoxIcon.Error,
						MessageBoxDefaultButton.Button1);
			}
		}

		private void mnuExit_Click(object sender, EventArgs e)
		{
			DialogResult selection = MessageBox.Show("Вы уверены, что хотите завершить работу программы?", "Внимание", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			if (selection == DialogResult.OK) Close();
		}

		private void mnuRun_Click(object sender, EventArgs e)
		{
			// Only sets a flag; tmrMain starts the poll on its next tick.
			bRun = true;
		}

		private void mnuStop_Click(object sender, EventArgs e)
		{
			bStop = true;
		}

		private void mnuSettings_Click(object sender, EventArgs e)
		{
			frmSettings frmSet = new frmSettings();
			frmSet.StartPosition = FormStartPosition.CenterScreen;
			frmSet.Show();
		}

		private void mnuClearField_Click(object sender, EventArgs e)
		{
			DialogResult selection = MessageBox.Show("Вы уверены, что хотите удалить все данные?", "Внимание", MessageBoxButtons.OKCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
			if (selection == DialogResult.OK)
				for (int l = 0; l < iCountList; l++) lstTools[l].Items.Clear();
		}

		private void mnuClearCounters_Click(object sender, EventArgs e)
		{
			Err.ErrCRC = 0;
			Err.ErrNoAnswer = 0;
			Err.ErrPortBusy = 0;
			sslError.Text = "Ошибок: " + (Err.ErrCRC + Err.ErrNoAnswer + Err.ErrPortBusy).ToString();
			sslError.ToolTipText = "Ошибок: " + (Err.ErrCRC + Err.ErrNoAnswer + Err.ErrPortBusy).ToString() + "\nОшибок CRC: " + Err.ErrCRC.ToString() +
				"\nОшибок связи: " + Err.ErrNoAnswer.ToString() + "\nПорт занят: " + Err.ErrPortBusy.ToString();
		}

		/// <summary>
		/// One complete poll on a worker thread. The port is opened with the current settings, then
		/// for each device and each of the iCount rounds an 8-byte request is sent per register
		/// block. After waiting 350 ms, whatever bytes have arrived are taken as the reply. Each
		/// reply is passed to the UI only as sAr[j], CurrentList and bDataReady.
		/// </summary>
		private void Opros()
        {
			SerialPort SP = null;
            try
            {
                int i, iN, k, j;
				Int16 iCRC;

				// The constructor values are replaced by the settings just below, before the port
				// is opened.
				SP = new SerialPort("COM1", 9600, Parity.None, 8, StopBits.One);
				FileStream fos = null;
				StreamWriter sw;
				string sString;
				byte[] Data = new byte[UARTBUFFERLENGTH];

				SP.PortName = sPort;
				SP.Parity = Parity.None;
				SP.DataBits = 8;
				SP.StopBits = StopBits.One;
				SP.BaudRate = iSpeed;
				SP.Open();

				for (int z = 0; z < iDeviceCount; z++)
				{
					// Created per device, so sums and counts are averaged within one device only.
					float[,] fVal = new float[MAXDEVICEINLINE, UARTBUFFERLENGTH / 2];
					int[] iFrequency = new int[MAXDEVICEINLINE];

					i = 0;
					while (i < iCount)
					{
						i++;
						for (j = 0; j < iCountList; j++)
						{
							k = 0;
							// Request frame: address, function 3, start address high and low,
							// count high fixed at 0, count low, and then the CRC.
							Data[k++] = (byte)iDeviceAddress[z];
							Data[k++] = 0x03;
							Data[k++] = (byte)(iStartRegistr[j] >> 8);
							Data[k++] = (byte)(iStartRegistr[j]);
							Data[k++] = 0x00;
							Data[k++] = (byte)(iCountRegistr[j]);
							iCRC = CRC16(Data, k);
							Data[k++] = (byte)iCRC;
							Data[k++] = (byte)(iCRC >> 8);
							SP.Write(Data, 0, k);
							// No framing timer is used: the reply length is whatever arrived
							// during this pause.
							Thread.Sleep(350);

							k = SP.BytesToRead;
							if (k > 0)
							{
								SP.Read(Data, 0, k);
								if (CompareCRC(Data, k))
								{
									// A reply shorter than 7 bytes is taken as an exception reply,
									// whose third byte is the exception code.
									if (k < 7)
									{
										if (Data[2] == ILLEGAL_DATA_ADDRESS)
										{
											sAr[j, 0] = "Утройство " + (z + 1) + " - " + DateTime.Now + " - адрес не определен";
											CurrentList = j;
											bDataReady = true;
										}
										else if (Data[2] == ILLEGAL_DATA_VALUE)
										{
											sAr[j, 0] = "Утройство " + (z + 1) + " - " + DateTime.Now + " - область данных не определена";
											CurrentList = j;
											bDataReady = true;
										}
										else if (Data[2] == ILLEGAL_FUNCTION)
										{
											sAr[j, 0] = "Утройство " + (z + 1) + " - " + DateTime.Now + " - функция не определена";
											CurrentList = j;
											bDataReady = true;
										}
									}
									else
									{
										// Hex mode: each register is high byte times 256 plus low
										// byte, read from offset 3 after address, function and
										// byte count. Example: bytes 0x0F and 0xA0 give 4000.
										if (iTypeRegistr == 2)
										{
											// Appends to dev{device}_{start}.csv; for example,
											// device 1 and block 4000 go to dev1_4000.csv.
											if (File.Exists("dev" + (z + 1) + "_" + iStartRegistr[j] + ".csv")) fos = new FileStream("dev" + (z + 1) + "_" + iStartRegistr[j] + ".csv", FileMode.Append, FileAccess.Write);
											else fos = new FileStream("dev" + (z + 1) + "_" + iStartRegistr[j] + ".csv", FileMode.Create, FileAccess.Write);
											sw = new StreamWriter(fos);

											sString = "Утройство " + (z + 1) + " - " + DateTime.Now + "; ";

											// Counts successful reads per block, used as the
											// divisor for averages.
											iFrequency[j]++;
											for (iN = 0; iN < iCountRegistr[j]; iN++)
											{
												sString += (Data[3 + iN * 2] * 256) + (Data[4 + iN * 2]) + ";";
												fVal[j, iN] += (Data[3 + iN * 2] * 256) + (Data[4 + iN * 2]);
											}
											sAr[j, 0] = sString;
											sw.WriteLine(sString);

											sw.Close();
											fos.Close();
										}
										else if (iTypeRegistr == 1)
										{
											try
											{
												Union UN;

												if (File.Exists("dev" + (z + 1) + "_" + iStartRegistr[j] + ".csv")) fos = new FileStream("dev" + (z + 1) + "_" + iStartRegistr[j] + ".csv", FileMode.Append, FileAccess.Write);
												else fos = new FileStream("dev" + (z + 1) + "_" + iStartRegistr[j] + ".csv", FileMode.Create, FileAccess.Write);
												sw = new StreamWriter(fos);

												sString = "Утройство " + (z + 1) + " - " + DateTime.Now + "; ";

												iFrequency[j]++;
												// Float mode: each pair of registers gives one
												// value, so a count of 2 yields a single float from
												// bytes 3 to 6. The four bytes are placed into Union
												// in the order shown, and fValue is read back.
												for (iN = 0; iN < iCountRegistr[j] / 2; iN++)
												{
													UN = new Union();
													UN.byte2 = Data[3 + iN * 4];
													UN.byte1 = Data[4 + iN * 4];
													UN.byte4 = Data[5 + iN * 4];
													UN.byte3 = Data[6 + iN * 4];

													sString += UN.fValue.ToString() + ";";
													fVal[j, iN] += UN.fValue;
												}
												sAr[j, 0] = sString;
												sw.WriteLine(sString);

												sw.Close();
												fos.Close();

											}
											catch (Exception E)
											{
												lock (LogString) LogString.Add(DateTime.Now + "    " + E.ToString());
												if (fos != null) fos.Close();
											}
										}
									}
									// Also runs after an exception reply, so tmrMain shows the
									// text set above for that block.
									CurrentList = j;
									bDataReady = true;
								}
								else
								{
									sAr[j, 0] = "Утройство " + (z + 1) + " - " + DateTime.Now + " - ошибка CRC";
									Err.ErrCRC++;
									bError = true;
									CurrentList = j;
									bDataReady = true;
								}
							}
							else
							{
								sAr[j, 0] = "Утройство " + (z + 1) + " - " + DateTime.Now + " - нет ответа";
								Err.ErrNoAnswer++;
								bError = true;
								CurrentList = j;
								bDataReady = true;
							}
						}
					}

					// After all rounds for a device, a ';' line is written as a batch separator in
					// each block's CSV, and averages are appended to the ...aver.csv file.
					Thread.Sleep(300);
					for (iN = 0; iN < iCountList; iN++)
					{
						try
						{
							if (File.Exists("dev" + (z + 1) + "_" + iStartRegistr[iN] + ".csv")) fos = new FileStream("dev" + (z + 1) + "_" + iStartRegistr[iN] + ".csv", FileMode.Append, FileAccess.Write);
							else fos = new FileStream("dev" + (z + 1) + "_" + iStartRegistr[iN] + ".csv", FileMode.Create, FileAccess.Write);
							sw = new StreamWriter(fos);
							sString = ";";
							sw.WriteLine(sString);
							sw.Close();
							fos.Close();

							if (File.Exists("dev" + (z + 1) + "_" + iStartRegistr[iN] + "aver.csv")) fos = new FileStream("dev" + (z + 1) + "_" + iStartRegistr[iN] + "aver.csv", FileMode.Append, FileAccess.Write);
							else fos = new FileStream("dev" + (z + 1) + "_" + iStartRegistr[iN] + "aver.csv", FileMode.Create, FileAccess.Write);
							sw = new StreamWriter(fos);

							// Averages are written only with more than one round and at least one
							// good read; otherwise the aver file is only opened and closed.
							if (iCount > 1 && iFrequency[iN] > 0)
							{
								sString = "";
								// The number of values matches the decode mode: register count for
								// hex, half of it for floats.
								for (int l = 0; l < (iTypeRegistr == 2 ? iCountRegistr[iN] : iCountRegistr[iN] / 2); l++) sString += (fVal[iN, l] / iFrequency[iN]).ToString() + ";";
								sw.WriteLine(sString);
							}

							sw.Close();
							fos.Close();

						}
						catch (Exception E)
						{
							lock (LogString) LogString.Add(DateTime.Now + "    " + E.ToString());
						}
					}

				}

				SP.Close();
			}
			catch (Exception E)
			{
				lock (LogString) LogString.Add(DateTime.Now + "    " + E.ToString());

				// Any failure that escapes the inner catches, including a failure to open the
				// port, is counted as port busy.
				Err.ErrPortBusy++;
				bError = true;
				SP.Close();
			}

			// Always reached, so tmrWork can start the next poll even after an error.
			bCOMFree = true;
		}

		/// <summary>
		/// Runs on the UI thread on the timer's default interval, since the designer sets none. It
		/// turns the flags raised by menus and by Opros into thread starts, menu states and list
		/// updates.
		/// </summary>
		private void tmrMain_Tick(object sender, EventArgs e)
		{
			if (bRun)
			{
				// Cleared before the thread starts so that tmrWork cannot start a second poll at
				// the same time.
				bCOMFree = false;
				Thread Op = new Thread(Opros);
				Op.Priority = ThreadPriority.Normal;
				Op.Start();

				bRun = false;
				// Polls repeat every iTime seconds, counted from this first one.
				tmrWork.Interval = iTime * 1000;
				tmrWork.Enabled = true;
				mnuRun.Enabled = false;
				mnuStop.Enabled = true;
				mnuSettings.Enabled = false;
				mnuContinue.Enabled = false;
				spbCountTime.Value = 0;
				iCntTime = 1;
				bCountTime = true;

				T1 = DateTime.Now;
			}

			if (iCntTime < iCountTime && iCntTime > 0 && tmrWork.Enabled)
			{
				T2 = DateTime.Now;
				// Remaining time until the next poll. Example: iTime 60 with 15 s elapsed shows
				// 00:00:45.
				TimeSpan tWorkTime = TimeSpan.FromSeconds(iTime) - (T2 - T1);
				sslTime.Text = "Времени осталось: " + String.Format("{0:D2}", tWorkTime.Hours) + ":" + String.Format("{0:D2}", tWorkTime.Minutes) + ":" + String.Format("{0:D2}", tWorkTime.Seconds);
			}

			if (bStop)
			{
				bStop = false;
				tmrWork.Enabled = false;
				mnuStop.Enabled = false;
				mnuRun.Enabled = true;
				mnuSettings.Enabled = true;
				// Continue is offered only when the planned count of polls was not yet reached.
				if (iCntTime != iCountTime) mnuContinue.Enabled = true;
				sslTime.Text = "Времени осталось: 00:00:00";
			}

			if (bContinue)
			{
				bContinue = false;

				bCOMFree = false;
				// Continue starts a poll at once and counts it, then resumes the interval timer.
				Thread Op = new Thread(Opros);
				Op.Priority = ThreadPriority.Normal;
				Op.Start();

				tmrWork.Enabled = true;
				mnuRun.Enabled = false;
				mnuStop.Enabled = true;
				mnuSettings.Enabled = false;
				mnuContinue.Enabled = false;
				iCntTime++;
				bCountTime = true;
				T1 = DateTime.Now;
			}

			if (ChangeSettings)
			{
				ChangeSettings = false;

				// Rebuilds all tabs, so any rows shown before are discarded.
				tbcMain.TabPages.Clear();

				lstTools = new ListView[iCountList];

				for (int l = 0; l < iCountList; l++)
				{
					tbcMain.TabPages.Add(iStartRegistr[l].ToString());
					lstTools[l] = new ListView();
					tbcMain.TabPages[l].Controls.Add(lstTools[l]);
					lstTools[l].Dock = DockStyle.Fill;
					lstTools[l].BackColor = System.Drawing.Color.LightYellow;
					lstTools[l].View = View.Details;
					lstTools[l].FullRowSelect = true;
					lstTools[l].GridLines = true;
					// One extra column holds the device and time label. Example: 2 registers as
					// float give columns #0 and #1.
					if (iTypeRegistr == 1) for (int i = 0; i < iCountRegistr[l] / 2 + 1; i++) lstTools[l].Columns.Add("#" + i.ToString());
					else for (int i = 0; i < iCountRegistr[l] + 1; i++) lstTools[l].Columns.Add("#" + i.ToString());
				}

				if (iCountList > 0) mnuSaveAs.Enabled = true;
			}

			if (bDataReady)
			{
				bDataReady = false;

				string[] sSplitted;
				// The first ';'-separated piece becomes the row text and the rest become subitems;
				// the trailing ';' adds an empty last cell.
				sSplitted = sAr[CurrentList, 0].Split(';');
				lstTools[CurrentList].Items.Add(sSplitted[0]);
				for (int i = 1; i < sSplitted.Length; i++) lstTools[CurrentList].Items[lstTools[CurrentList].Items.Count - 1].SubItems.Add(sSplitted[i]);
				lstTools[CurrentList].EnsureVisible(lstTools[CurrentList].Items.Count - 1);
			}

			if (bError)
			{
				bError = false;
				sslError.Text = "Ошибок: " + (Err.ErrCRC + Err.ErrNoAnswer + Err.ErrPortBusy).ToString();
				sslError.ToolTipText = "Ошибок: " + (Err.ErrCRC + Err.ErrNoAnswer + Err.ErrPortBusy).ToString() + "\nОшибок CRC: " + Err.ErrCRC.ToString() +
				"\nОшибок связи: " + Err.ErrNoAnswer.ToString() + "\nПорт занят: " + Err.ErrPortBusy.ToString();
			}

			if (bCountTime)
			{
				bCountTime = false;

				// With the value 9999 the bar is just filled; otherwise it is scaled to 400.
				// Example: 3 of 12 polls gives 100.
				if (iCountTime == 9999) spbCountTime.Value = 400;
				else
				{
					spbCountTime.Value = (int)(((float)iCntTime / (float)iCountTime) * 400d);

					// Reaching the planned count stops tmrWork and restores the start and settings
					// menus.
					if (iCntTime == iCountTime)
					{
						tmrWork.Enabled = false;
						mnuStop.Enabled = false;
						mnuRun.Enabled = true;
						mnuSettings.Enabled = true;
					}
				}
			}
		}

		private void tmrWork_Tick(object sender, EventArgs e)
		{
			// Skips the tick while the previous poll still holds the port.
			if (bCOMFree)
			{
				bCOMFree = false;
				Thread Op = new Thread(Opros);
				Op.Priority = ThreadPriority.Normal;
				Op.Start();
				iCntTime++;
				bCountTime = true;
				T1 = DateTime.Now;
			}
		}

		private void mnuUserManual_Click(object sender, EventArgs e)
		{
			string sPath = Directory.GetCurrentDirectory();

			// Looks for usermanual.pdf in the working folder and opens it with the associated
			// program.
			if (File.Exists(sPath + "\\usermanual.pdf")) System.Diagnostics.Process.Start(sPath + "\\usermanual.pdf");
			else MessageBox.Show("Файл руководство пользователя не найден.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
		}

		private void mnuSaveAs_Click(object sender, EventArgs e)
		{
			SaveFileDialog savFilDlg = new SaveFileDialog();

			savFilDlg.Filter = "CSV файл (*.csv)|*.csv";
			savFilDlg.FilterIndex = 1;
			savFilDlg.RestoreDirectory = true;

			if (savFilDlg.ShowDialog() == DialogResult.OK)
			{
				FileStream fos = new FileStream(savFilDlg.FileName, System.IO.FileMode.Create);
				StreamWriter sw = new StreamWriter(fos);
				string sLine;
				// Exports only the list in the selected tab, ending each cell with ';'.
				for (int i = 0; i < lstTools[tbcMain.SelectedIndex].Items.Count; i++)
				{
					sLine = "";
					for (int l = 0; l < lstTools[tbcMain.SelectedIndex].Items[i].SubItems.Count; l++)
					{
						sLine += lstTools[tbcMain.SelectedIndex].Items[i].SubItems[l].Text + ";";
					}
					sw.WriteLine(sLine);
				}
				sw.Close();
				fos.Close();
			}

			savFilDlg.Dispose();
		}

		private void frmMain_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.F1)
			{
				string sPath = Directory.GetCurrentDirectory();

				if (File.Exists(sPath + "\\usermanual.pdf")) System.Diagnostics.Process.Start(sPath + "\\usermanual.pdf");
				else MessageBox.Show("Файл руководство пользователя не найден.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
			}
		}

		private void tmrLog_Tick(object sender, EventArgs e)
		{
			// Writes one queued line per tick, oldest first, under the same lock the worker uses.
			// When logging is off, lines are dropped at the same rate.
			lock (LogString) if (LogString.Count > 0)
			{
				if (bLogFileWrite)
				{
					FileStream fos;

					if (!File.Exists("mbReader.log"))
					{
						// Recreates the log if it was removed since startup.
						FileStream fos1 = new System.IO.FileStream("mbReader.log", System.IO.FileMode.CreateNew);
						fos1.Close();
					}
					fos = new FileStream("mbReader.log", FileMode.Append);
					StreamWriter sw = new StreamWriter(fos);
					sw.WriteLine(LogString[0]);
					LogString.Remove(LogString[0]);
					sw.Close();
					fos.Close();
				}
				else LogString.Remove(LogString[0]);
			}
		}

		private void mnuLicens_Click(object sender, EventArgs e)
		{
			string CID1;

			CID1 = "";
			ManagementClass mos = new ManagementClass("Win32_Processor");
			ManagementObjectCollection moc = mos.GetInstances();
			foreach (ManagementObject mo in moc)
			{
				CID1 = mo["ProcessorId"].ToString();
				break;
			}
			// Stores the first processor's ID, parsed as hexadecimal, in the static ProcId.
			ProcId = Convert.ToInt64(CID1, 16);

			RegistryKey reg0 = Registry.CurrentUser.OpenSubKey("Software", true);

			RegistryKey reg1 = reg0.OpenSubKey("p000001d02", true);

			if (reg1 != null)
			{
				// Changes Registered from 0 to 1 only when the key already exists.
				if ((int)reg1.GetValue("Registered") == 0)
				{
					reg1.SetValue("Registered", 1);
				}

				reg1.Close();
			}

			frmLicence frmLic = new frmLicence();
			frmLic.StartPosition = FormStartPosition.CenterScreen;
			frmLic.Show();
		}

		private void mnuContinue_Click(object sender, EventArgs e)
		{
			// Only sets a flag; tmrMain starts the continued poll on its next tick.
			bContinue = true;
		}

	}
}
