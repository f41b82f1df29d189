namespace Quabera
{
	partial class WlanForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.IForm_CancelButton = new System.Windows.Forms.Button();
			this.OkButton = new System.Windows.Forms.Button();
			this.SsidListBox = new System.Windows.Forms.ListBox();
			this.RefreshButton = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.PasswordTextBox = new System.Windows.Forms.TextBox();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.TestConnectionButton = new System.Windows.Forms.Button();
			this.RefreshButtonToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.TestConnectionButtonToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// IForm_CancelButton
			// 
			this.IForm_CancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.IForm_CancelButton.Location = new System.Drawing.Point(214, 323);
			this.IForm_CancelButton.Name = "IForm_CancelButton";
			this.IForm_CancelButton.Size = new System.Drawing.Size(85, 23);
			this.IForm_CancelButton.TabIndex = 17;
			this.IForm_CancelButton.Text = "Cancel";
			this.IForm_CancelButton.UseVisualStyleBackColor = true;
			this.IForm_CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// 
			// OkButton
			// 
			this.OkButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.OkButton.Location = new System.Drawing.Point(309, 323);
			this.OkButton.Name = "OkButton";
			this.OkButton.Size = new System.Drawing.Size(85, 23);
			this.OkButton.TabIndex = 16;
			this.OkButton.Text = "OK";
			this.OkButton.UseVisualStyleBackColor = true;
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			// 
			// SsidListBox
			// 
			this.SsidListBox.FormattingEnabled = true;
			this.SsidListBox.Location = new System.Drawing.Point(6, 13);
			this.SsidListBox.Name = "SsidListBox";
			this.SsidListBox.Size = new System.Drawing.Size(331, 225);
			this.SsidListBox.TabIndex = 18;
			this.SsidListBox.SelectedIndexChanged += new System.EventHandler(this.SsidListBox_SelectedIndexChanged);
			// 
			// RefreshButton
			// 
			this.RefreshButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.RefreshButton.Font = new System.Drawing.Font("Segoe UI Symbol", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.RefreshButton.Location = new System.Drawing.Point(343, 13);
			this.RefreshButton.Name = "RefreshButton";
			this.RefreshButton.Size = new System.Drawing.Size(30, 31);
			this.RefreshButton.TabIndex = 16;
			this.RefreshButton.Text = "\uE117";
			this.RefreshButtonToolTip.SetToolTip(this.RefreshButton, "Scan again for available access points and update list accordingly.");
			this.RefreshButton.UseVisualStyleBackColor = true;
			this.RefreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
			// 
			// label4
			// 
			this.label4.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(6, 247);
			this.label4.Name = "label4";
			this.label4.Padding = new System.Windows.Forms.Padding(3);
			this.label4.Size = new System.Drawing.Size(62, 19);
			this.label4.TabIndex = 27;
			this.label4.Text = "Password:";
			// 
			// PasswordTextBox
			// 
			this.PasswordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.PasswordTextBox.Location = new System.Drawing.Point(71, 247);
			this.PasswordTextBox.Margin = new System.Windows.Forms.Padding(0, 3, 15, 3);
			this.PasswordTextBox.Name = "PasswordTextBox";
			this.PasswordTextBox.Size = new System.Drawing.Size(302, 20);
			this.PasswordTextBox.TabIndex = 28;
			this.PasswordTextBox.TextChanged += new System.EventHandler(this.PasswordTextBox_TextChanged);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.TestConnectionButton);
			this.groupBox1.Controls.Add(this.RefreshButton);
			this.groupBox1.Controls.Add(this.PasswordTextBox);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.SsidListBox);
			this.groupBox1.Location = new System.Drawing.Point(12, 2);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(379, 309);
			this.groupBox1.TabIndex = 29;
			this.groupBox1.TabStop = false;
			// 
			// TestConnectionButton
			// 
			this.TestConnectionButton.Location = new System.Drawing.Point(9, 280);
			this.TestConnectionButton.Name = "TestConnectionButton";
			this.TestConnectionButton.Size = new System.Drawing.Size(364, 23);
			this.TestConnectionButton.TabIndex = 29;
			this.TestConnectionButton.Text = "Test Connection";
			this.RefreshButtonToolTip.SetToolTip(this.TestConnectionButton, "Try to establish a connection using the selected SSID and entered password in order to verify the password. A connection will be closed right after a successful test. ");
			this.TestConnectionButton.UseVisualStyleBackColor = true;
			this.TestConnectionButton.Click += new System.EventHandler(this.TestConnectionButton_Click);
			// 
			// WlanForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(404, 355);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.IForm_CancelButton);
			this.Controls.Add(this.OkButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "WlanForm";
			this.ShowIcon = false;
			this.Text = "Select WiFi-AccessPoint";
			this.Load += new System.EventHandler(this.WlanForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.Button IForm_CancelButton;
		private System.Windows.Forms.Button OkButton;
		private System.Windows.Forms.ListBox SsidListBox;
		private System.Windows.Forms.Button RefreshButton;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox PasswordTextBox;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Button TestConnectionButton;
		private System.Windows.Forms.ToolTip RefreshButtonToolTip;
		private System.Windows.Forms.ToolTip TestConnectionButtonToolTip;
	}
}
