/*
 * Settings dialog for frmMain's static settings. On load it fills its fields from them. On OK it
 * parses and checks every field before it writes anything back, then sets frmMain.ChangeSettings.
 * A refused entry or Cancel leaves frmMain unchanged. Register start addresses, register counts
 * and device addresses are entered as comma-separated lists. InitializeComponent builds the
 * controls in code and pairs each label with its field by position.
 */
using System;
using System.Linq;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace mbReader
{
    public class frmSettings : Form
    {
        private ComboBox cmbPort;
        private ComboBox cmbSpeed;
        private TextBox txbStartRegistr;
        private TextBox txbCountRegistr;
        private ComboBox cmbTypeRegistr;
        private TextBox txbTime;
        private TextBox txbCountTime;
        private TextBox txbCount;
        private TextBox txbDeviceAddress;
        private CheckBox chbLogFileWrite;
        private Button btnOK;
        private Button btnCancel;

        public frmSettings()
        {
            InitializeComponent();
        }

        private void frmSettings_Load(object sender, EventArgs e)
        {
            cmbPort.Items.AddRange(SerialPort.GetPortNames());
            cmbPort.Text = frmMain.sPort;
            cmbSpeed.Text = frmMain.iSpeed.ToString();
            txbStartRegistr.Text = string.Join(",", frmMain.iStartRegistr);
            txbCountRegistr.Text = string.Join(",", frmMain.iCountRegistr);
            // The combo's indices start at 0 and frmMain's type codes start at 1, so Float is 1
            // and Hex is 2; btnOK_Click adds the 1 back.
            cmbTypeRegistr.SelectedIndex = frmMain.iTypeRegistr - 1;
            txbTime.Text = frmMain.iTime.ToString();
            txbCountTime.Text = frmMain.iCountTime.ToString();
            txbCount.Text = frmMain.iCount.ToString();
            chbLogFileWrite.Checked = frmMain.bLogFileWrite;
            // Only the first iDeviceCount entries of the fixed-size address array are in use, so
            // only those are shown.
            txbDeviceAddress.Text = string.Join(",", frmMain.iDeviceAddress.Take(frmMain.iDeviceCount));
        }

        /// <summary>
        /// Список чисел через запятую
        /// </summary>
        /// <returns>Массив чисел или null, если число не распознано</returns>
        private static int[] ParseList(string sText)
        {
            string[] sSp = sText.Split(',');
            int[] iList = new int[sSp.Length];
            // One piece that fails to parse rejects the whole list, and empty text splits into one
            // empty piece, so it gives null too. For example, "4000, 4010" parses, because
            // int.TryParse accepts surrounding whitespace, while "4000,,4010" gives null.
            for (int l = 0; l < sSp.Length; l++) if (!int.TryParse(sSp[l], out iList[l])) return null;
            return iList;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            int iSpeed, iTime, iCountTime, iCount;
            int[] iStartRegistr = ParseList(txbStartRegistr.Text);
            int[] iCountRegistr = ParseList(txbCountRegistr.Text);
            int[] iDeviceAddress = ParseList(txbDeviceAddress.Text);

            // Everything is checked before anything is stored, so a refusal leaves the dialog open
            // and frmMain untouched. Start addresses and counts must pair one to one. There can be
            // no more device addresses than frmMain.iDeviceAddress has slots.
            if (iStartRegistr == null || iCountRegistr == null || iDeviceAddress == null ||
                !int.TryParse(cmbSpeed.Text, out iSpeed) || !int.TryParse(txbTime.Text, out iTime) ||
                !int.TryParse(txbCountTime.Text, out iCountTime) || !int.TryParse(txbCount.Text, out iCount) ||
                iStartRegistr.Length != iCountRegistr.Length || iDeviceAddress.Length > frmMain.iDeviceAddress.Length)
            {
                MessageBox.Show("Настройки заданы неверно.", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }

            frmMain.sPort = cmbPort.Text;
            frmMain.iSpeed = iSpeed;
            frmMain.iStartRegistr = iStartRegistr;
            frmMain.iCountRegistr = iCountRegistr;
            frmMain.iTypeRegistr = cmbTypeRegistr.SelectedIndex + 1;
            frmMain.iTime = iTime;
            frmMain.iCountTime = iCountTime;
            frmMain.iCount = iCount;
            frmMain.bLogFileWrite = chbLogFileWrite.Checked;
            // The addresses are copied into frmMain's existing array rather than replacing it, so
            // slots past the new count keep their old values.
            iDeviceAddress.CopyTo(frmMain.iDeviceAddress, 0);
            frmMain.iDeviceCount = iDeviceAddress.Length;
            // ChangeSettings is set after every value it stands for is in place.
            frmMain.iCountList = iStartRegistr.Length;
            frmMain.ChangeSettings = true;

            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Labels and fields are laid out in one loop, 32 pixels per row in array order. The loop
        /// also gives the fields TabIndex 0 to 8, and the check box and buttons take 9 to 11.
        /// </summary>
        private void InitializeComponent()
        {
            this.cmbPort = new ComboBox();
            this.cmbSpeed = new ComboBox();
            this.txbStartRegistr = new TextBox();
            this.txbCountRegistr = new TextBox();
            this.cmbTypeRegistr = new ComboBox();
            this.txbTime = new TextBox();
            this.txbCountTime = new TextBox();
            this.txbCount = new TextBox();
            this.txbDeviceAddress = new TextBox();
            this.chbLogFileWrite = new CheckBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            // 
            // Подписи полей
            // 
            string[] sLabels = { "Порт", "Скорость, бод", "Адреса регистров", "Количество регистров", "Тип данных",
                "Интервал, с", "Количество интервалов", "Опросов за интервал", "Адреса устройств" };
            string[] sNames = { "lblPort", "lblSpeed", "lblStartRegistr", "lblCountRegistr", "lblTypeRegistr",
                "lblTime", "lblCountTime", "lblCount", "lblDeviceAddress" };
            Control[] cFields = { this.cmbPort, this.cmbSpeed, this.txbStartRegistr, this.txbCountRegistr, this.cmbTypeRegistr,
                this.txbTime, this.txbCountTime, this.txbCount, this.txbDeviceAddress };
            for (int i = 0; i < cFields.Length; i++)
            {
                Label lbl = new Label();
                lbl.AutoSize = true;
                lbl.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
                lbl.Location = new Point(12, 15 + i * 32);
                lbl.Name = sNames[i];
                lbl.Text = sLabels[i];
                this.Controls.Add(lbl);

                cFields[i].Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
                cFields[i].Location = new Point(246, 12 + i * 32);
                cFields[i].Size = new Size(176, 26);
                cFields[i].TabIndex = i;
                this.Controls.Add(cFields[i]);
            }
            this.cmbPort.Name = "cmbPort";
            this.cmbSpeed.Name = "cmbSpeed";
            this.cmbSpeed.Items.AddRange(new object[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
            this.txbStartRegistr.Name = "txbStartRegistr";
            this.txbCountRegistr.Name = "txbCountRegistr";
            this.cmbTypeRegistr.Name = "cmbTypeRegistr";
            this.cmbTypeRegistr.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbTypeRegistr.Items.AddRange(new object[] { "Float", "Hex" });
            this.txbTime.Name = "txbTime";
            this.txbCountTime.Name = "txbCountTime";
            this.txbCount.Name = "txbCount";
            this.txbDeviceAddress.Name = "txbDeviceAddress";
            // 
            // chbLogFileWrite
            // 
            this.chbLogFileWrite.AutoSize = true;
            this.chbLogFileWrite.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.chbLogFileWrite.Location = new Point(12, 303);
            this.chbLogFileWrite.Name = "chbLogFileWrite";
            this.chbLogFileWrite.TabIndex = 9;
            this.chbLogFileWrite.Text = "Вести log-файл";
            // 
            // btnOK
            // 
            this.btnOK.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.btnOK.Location = new Point(156, 338);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(130, 28);
            this.btnOK.TabIndex = 10;
            this.btnOK.Text = "ОК";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.btnCancel.Location = new Point(292, 338);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(130, 28);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Отмена";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // frmSettings
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(434, 378);
            this.Controls.Add(this.chbLogFileWrite);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSettings";
            this.Text = "Настройки";
            this.Load += new EventHandler(this.frmSettings_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
