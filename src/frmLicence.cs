/*
 * Shows the machine and program identifiers from frmMain and, when frmMain reports the program is
 * not licensed, lets the user enter a licence code and save it. On load, the licensed flag decides
 * which fields are editable and whether the registration button and link appear. The button is
 * enabled only while the code box has text. It joins the program id, the licence code and
 * frmMain.sVersion into one string, encrypts it with AES keyed from frmMain.ProcId, writes
 * licence.lic to the current directory and closes the form.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace mbReader
{
    public class frmLicence : Form
    {
        private LinkLabel llbQuaravanSite;
        private Button btnLicence;
        private TextBox txbLicence;
        private TextBox txbIdPrg;
        private TextBox txbIdPc;
        private Label lblLicence;
        private Label lblIdPrg;
        private Label lblIdPc;
        private IContainer components = null;

        public frmLicence()
        {
            InitializeComponent();
        }

        private void frmLicence_Load(object sender, EventArgs e)
        {
            long iLongKey = frmMain.ProcId;

            txbIdPc.Text = iLongKey.ToString();

            txbIdPrg.Text = frmMain.iProg.ToString();

            // When licensed, the stored licence is shown read-only and the registration controls
            // are hidden.
            if (frmMain.bWorkProgramLicenced == true)
            {
                txbLicence.Text = frmMain.iLicence.ToString();

                txbLicence.ReadOnly = true;

                txbIdPrg.ReadOnly = true;

                llbQuaravanSite.Visible = false;
                btnLicence.Visible = false;
            }
            else
            {
                txbLicence.Text = "";

                txbLicence.ReadOnly = false;

                txbIdPrg.ReadOnly = false;

                llbQuaravanSite.Visible = true;
                btnLicence.Visible = true;
                // The button starts disabled, and txbLicence_TextChanged enables it once a code is
                // typed.
                btnLicence.Enabled = false;
            }
        }

        private void llbQuaravanSite_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.registration.example/html/registration.html");
        }

        private void txbLicence_TextChanged(object sender, EventArgs e)
        {
            if (frmMain.bWorkProgramLicenced == false)
            {
                if (txbLicence.Text.Length > 0) btnLicence.Enabled = true;
                else btnLicence.Enabled = false;
            }
        }

        private void btnLicence_Click(object sender, EventArgs e)
        {
            // ФАЙЛ
            string sCurrDir = Directory.GetCurrentDirectory();

            // For example, program id 7, code 123 and version v give "7:123;v".
            string sVerLicence = txbIdPrg.Text + ":" + txbLicence.Text + ";" + frmMain.sVersion;

            Aes aes = Aes.Create();
            //Инициализационный вектор
            MD5 md5Hash = MD5.Create();
            byte[] keyHash = md5Hash.ComputeHash(Encoding.UTF8.GetBytes("Quaravan"));
            // The 16-byte MD5 digest matches AES's 128-bit block size, which the IV must equal.
            aes.IV = keyHash;
            // Ключ
            SHA256 sha256 = SHA256.Create();
            byte[] hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(frmMain.ProcId.ToString()));
            // The 32-byte SHA-256 digest selects AES-256, and the key depends only on ProcId.
            aes.Key = hash;

            // FileMode.Create overwrites any existing licence file.
            FileStream fs = new FileStream(sCurrDir + "\\licence.lic", FileMode.Create);

            CryptoStream cs = new CryptoStream(fs, aes.CreateEncryptor(aes.Key, aes.IV), CryptoStreamMode.Write);

            // Each char is cast to one byte, keeping only its low 8 bits.
            var data = sVerLicence.Select(c => (byte)c).ToArray();
            
            cs.Write(data, 0, data.Length);
            
            // Closing the CryptoStream writes the final padded block, so it must happen before the
            // file stream closes.
            cs.Close();
            
            fs.Close();

            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmLicence));
            this.llbQuaravanSite = new LinkLabel();
            this.btnLicence = new Button();
            this.txbLicence = new TextBox();
            this.txbIdPrg = new TextBox();
            this.txbIdPc = new TextBox();
            this.lblLicence = new Label();
            this.lblIdPrg = new Label();
            this.lblIdPc = new Label();
            this.SuspendLayout();
            // 
            // llbQuaravanSite
            // 
            this.llbQuaravanSite.AutoSize = true;
            this.llbQuaravanSite.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.llbQuaravanSite.Location = new Point(13, 98);
            this.llbQuaravanSite.Name = "llbQuaravanSite";
            this.llbQuaravanSite.Size = new Size(191, 20);
            this.llbQuaravanSite.TabIndex = 15;
            this.llbQuaravanSite.TabStop = true;
            this.llbQuaravanSite.Text = "Получить код лицензии";
            this.llbQuaravanSite.LinkClicked += new LinkLabelLinkClickedEventHandler(this.llbQuaravanSite_LinkClicked);
            // 
            // btnLicence
            // 
            this.btnLicence.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.btnLicence.Location = new Point(246, 89);
            this.btnLicence.Name = "btnLicence";
            this.btnLicence.Size = new Size(176, 28);
            this.btnLicence.TabIndex = 14;
            this.btnLicence.Text = "Регистрация";
            this.btnLicence.UseVisualStyleBackColor = true;
            this.btnLicence.Click += new EventHandler(this.btnLicence_Click);
            // 
            // txbLicence
            // 
            this.txbLicence.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.txbLicence.Location = new Point(246, 123);
            this.txbLicence.Name = "txbLicence";
            this.txbLicence.Size = new Size(176, 26);
            this.txbLicence.TabIndex = 13;
            this.txbLicence.TextChanged += new EventHandler(this.txbLicence_TextChanged);
            // 
            // txbIdPrg
            // 
            this.txbIdPrg.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.txbIdPrg.Location = new Point(246, 44);
            this.txbIdPrg.Name = "txbIdPrg";
            this.txbIdPrg.ReadOnly = true;
            this.txbIdPrg.Size = new Size(176, 26);
            this.txbIdPrg.TabIndex = 12;
            // 
            // txbIdPc
            // 
            this.txbIdPc.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.txbIdPc.Location = new Point(246, 12);
            this.txbIdPc.Name = "txbIdPc";
            this.txbIdPc.ReadOnly = true;
            this.txbIdPc.Size = new Size(176, 26);
            this.txbIdPc.TabIndex = 11;
            // 
            // lblLicence
            // 
            this.lblLicence.AutoSize = true;
            this.lblLicence.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.lblLicence.Location = new Point(12, 126);
            this.lblLicence.Name = "lblLicence";
            this.lblLicence.Size = new Size(115, 20);
            this.lblLicence.TabIndex = 10;
            this.lblLicence.Text = "Код лицензии";
            // 
            // lblIdPrg
            // 
            this.lblIdPrg.AutoSize = true;
            this.lblIdPrg.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.lblIdPrg.Location = new Point(12, 47);
            this.lblIdPrg.Name = "lblIdPrg";
            this.lblIdPrg.Size = new Size(145, 20);
            this.lblIdPrg.TabIndex = 9;
            this.lblIdPrg.Text = "Id-код программы";
            // 
            // lblIdPc
            // 
            this.lblIdPc.AutoSize = true;
            this.lblIdPc.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.lblIdPc.Location = new Point(12, 15);
            this.lblIdPc.Name = "lblIdPc";
            this.lblIdPc.Size = new Size(234, 20);
            this.lblIdPc.TabIndex = 8;
            this.lblIdPc.Text = "Id-код персональной машины";
            // 
            // frmLicence
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(434, 161);
            this.Controls.Add(this.llbQuaravanSite);
            this.Controls.Add(this.btnLicence);
            this.Controls.Add(this.txbLicence);
            this.Controls.Add(this.txbIdPrg);
            this.Controls.Add(this.txbIdPc);
            this.Controls.Add(this.lblLicence);
            this.Controls.Add(this.lblIdPrg);
            this.Controls.Add(this.lblIdPc);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmLicence";
            this.Text = "Лицензия";
            this.Load += new EventHandler(this.frmLicence_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
