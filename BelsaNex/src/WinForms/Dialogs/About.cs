using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection; 

namespace BelsaNex.WinForms.Dialogs
{
    public class About : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.LinkLabel llMitarel;
        private System.Windows.Forms.Label _lblProductAndVersion;
        private System.Windows.Forms.Label _lblCopyRight;

        /// <summary>
        /// Disposes designer components only on explicit disposal, not from the finalizer.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.btnOK = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.llMitarel = new System.Windows.Forms.LinkLabel();
            this._lblProductAndVersion = new System.Windows.Forms.Label();
            this._lblCopyRight = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnOK.Location = new System.Drawing.Point(159, 191);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Image = global::BelsaNex.Properties.Resources.TSLogo;
            this.pictureBox1.Location = new System.Drawing.Point(66, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(260, 65);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // llMitarel
            // 
            this.llMitarel.ActiveLinkColor = System.Drawing.Color.DarkRed;
            this.llMitarel.AutoSize = true;
            this.llMitarel.Location = new System.Drawing.Point(63, 138);
            this.llMitarel.Name = "llMitarel";
            this.llMitarel.Size = new System.Drawing.Size(115, 13);
            this.llMitarel.TabIndex = 2;
            this.llMitarel.TabStop = true;
            this.llMitarel.Text = "http://www.vendor.example";
            this.llMitarel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llMitarel_LinkClicked);
            // 
            // _lblProductAndVersion
            // 
            this._lblProductAndVersion.AutoSize = true;
            this._lblProductAndVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblProductAndVersion.Location = new System.Drawing.Point(63, 94);
            this._lblProductAndVersion.Name = "_lblProductAndVersion";
            this._lblProductAndVersion.Size = new System.Drawing.Size(105, 15);
            this._lblProductAndVersion.TabIndex = 3;
            this._lblProductAndVersion.Text = "product,version";
            // 
            // _lblCopyRight
            // 
            this._lblCopyRight.AutoSize = true;
            this._lblCopyRight.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._lblCopyRight.Location = new System.Drawing.Point(63, 113);
            this._lblCopyRight.Name = "_lblCopyRight";
            this._lblCopyRight.Size = new System.Drawing.Size(56, 15);
            this._lblCopyRight.TabIndex = 3;
            this._lblCopyRight.Text = "copyright";
            // 
            // About
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(392, 226);
            this.Controls.Add(this._lblCopyRight);
            this.Controls.Add(this._lblProductAndVersion);
            this.Controls.Add(this.llMitarel);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "About";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        public About() {
            // The labels only exist after InitializeComponent returns, so this call must come
            // before the texts below are set, or those assignments would hit null fields.
            InitializeComponent();

            this.Text = String.Format("About {0}", Application.ProductName);
            this._lblProductAndVersion.Text = String.Format("{0}, version {1}", Application.ProductName, Application.ProductVersion);
            this._lblCopyRight.Text = GetAssemblyCopyright();
        }

        /// <summary>
        /// Opens the web address in the default browser; a failure to start one is shown.
        /// </summary>
        private void llMitarel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
            try {
                // The address comes from the label's Text, so changing the visible text also
                // changes what is opened.
                System.Diagnostics.Process.Start(llMitarel.Text);
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the first AssemblyCopyrightAttribute of this assembly, or an empty string when
        /// it has none, so the label is blank rather than failing.
        /// </summary>
        private string GetAssemblyCopyright() {
            // Passing false leaves inherited attributes out of the search.
            var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attributes.Length == 0) return "";
            return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
        }
    }
}
