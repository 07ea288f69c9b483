namespace melridex
{
	partial class Form1
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btnQueryOCSP;
		private System.Windows.Forms.TextBox tbCert;
		private System.Windows.Forms.Label lbCert;
		private System.Windows.Forms.TextBox tbOCSPUrl;
		private System.Windows.Forms.Label lbOCSPUrl;
		private System.Windows.Forms.Button btnOpenCertFile;
		
		/// <summary>
		/// Disposes resources used by the form.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.btnQueryOCSP = new System.Windows.Forms.Button();
			this.tbCert = new System.Windows.Forms.TextBox();
			this.lbCert = new System.Windows.Forms.Label();
			this.tbOCSPUrl = new System.Windows.Forms.TextBox();
			this.lbOCSPUrl = new System.Windows.Forms.Label();
			this.btnOpenCertFile = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnQueryOCSP
			// 
			this.btnQueryOCSP.Location = new System.Drawing.Point(141, 327);
			this.btnQueryOCSP.Name = "btnQueryOCSP";
			this.btnQueryOCSP.Size = new System.Drawing.Size(107, 36);
			this.btnQueryOCSP.TabIndex = 0;
			this.btnQueryOCSP.Text = "证书验证";
			this.btnQueryOCSP.UseVisualStyleBackColor = true;
			this.btnQueryOCSP.Click += new System.EventHandler(this.btnQueryOCSP_Click);
			// 
			// tbCert
			// 
			this.tbCert.Location = new System.Drawing.Point(12, 42);
			this.tbCert.Multiline = true;
			this.tbCert.Name = "tbCert";
			this.tbCert.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.tbCert.Size = new System.Drawing.Size(522, 235);
			this.tbCert.TabIndex = 1;
			this.tbCert.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbCert_KeyDown);
			// 
			// lbCert
			// 
			this.lbCert.AutoSize = true;
			this.lbCert.Location = new System.Drawing.Point(12, 9);
			this.lbCert.Name = "lbCert";
			this.lbCert.Size = new System.Drawing.Size(122, 20);
			this.lbCert.TabIndex = 2;
			this.lbCert.Text = "证书(Base64编码)";
			// 
			// tbOCSPUrl
			// 
			this.tbOCSPUrl.Location = new System.Drawing.Point(102, 283);
			this.tbOCSPUrl.Name = "tbOCSPUrl";
			this.tbOCSPUrl.Size = new System.Drawing.Size(432, 26);
			this.tbOCSPUrl.TabIndex = 3;
			this.tbOCSPUrl.Text = "http://ocsp.example";
			// 
			// lbOCSPUrl
			// 
			this.lbOCSPUrl.AutoSize = true;
			this.lbOCSPUrl.Location = new System.Drawing.Point(8, 287);
			this.lbOCSPUrl.Name = "lbOCSPUrl";
			this.lbOCSPUrl.Size = new System.Drawing.Size(88, 20);
			this.lbOCSPUrl.TabIndex = 4;
			this.lbOCSPUrl.Text = "OCSP地址：";
			// 
			// btnOpenCertFile
			// 
			this.btnOpenCertFile.Location = new System.Drawing.Point(12, 327);
			this.btnOpenCertFile.Name = "btnOpenCertFile";
			this.btnOpenCertFile.Size = new System.Drawing.Size(107, 36);
			this.btnOpenCertFile.TabIndex = 0;
			this.btnOpenCertFile.Text = "打开证书";
			this.btnOpenCertFile.UseVisualStyleBackColor = true;
			this.btnOpenCertFile.Click += new System.EventHandler(this.btnOpenCertFile_Click);
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(554, 392);
			this.Controls.Add(this.lbOCSPUrl);
			this.Controls.Add(this.tbOCSPUrl);
			this.Controls.Add(this.lbCert);
			this.Controls.Add(this.tbCert);
			this.Controls.Add(this.btnOpenCertFile);
			this.Controls.Add(this.btnQueryOCSP);
			this.Font = new System.Drawing.Font("微软雅黑", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.Name = "Form1";
			this.Text = "GDCA证书验证工具";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
