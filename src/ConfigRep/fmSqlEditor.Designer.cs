namespace ConfigRep
{
	public partial class fmSqlEditor : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RichTextBox textedit;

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
			button1 = new System.Windows.Forms.Button();
			button2 = new System.Windows.Forms.Button();
			label1 = new System.Windows.Forms.Label();
			textedit = new System.Windows.Forms.RichTextBox();
			SuspendLayout();
			// 
			// button1
			// 
			button1.Location = new System.Drawing.Point(11, 527);
			button1.Name = ResourceText.bw(-507682132);
			button1.Size = new System.Drawing.Size(75, 23);
			button1.TabIndex = 1;
			button1.Text = ResourceText.bw(-507683404);
			button1.UseVisualStyleBackColor = true;
			button1.Click += new System.EventHandler(_button_Click);
			// 
			// button2
			// 
			button2.Location = new System.Drawing.Point(92, 527);
			button2.Name = ResourceText.bw(-507682086);
			button2.Size = new System.Drawing.Size(75, 23);
			button2.TabIndex = 2;
			button2.Text = ResourceText.bw(-507682641);
			button2.UseVisualStyleBackColor = true;
			button2.Click += new System.EventHandler(_button_Click);
			// 
			// label1
			// 
			label1.AutoSize = true;
			label1.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			label1.Location = new System.Drawing.Point(254, 532);
			label1.Name = ResourceText.bw(-507683818);
			label1.Size = new System.Drawing.Size(518, 13);
			label1.TabIndex = 3;
			label1.Text = ResourceText.bw(-507682103);
			// 
			// textedit
			// 
			textedit.BackColor = System.Drawing.SystemColors.ControlLightLight;
			textedit.Location = new System.Drawing.Point(2, 2);
			textedit.MaxLength = 1000000;
			textedit.Name = ResourceText.bw(-507681939);
			textedit.Size = new System.Drawing.Size(781, 510);
			textedit.TabIndex = 4;
			textedit.Text = string.Empty;
			// 
			// fmSqlEditor
			// 
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(784, 562);
			Controls.Add(textedit);
			Controls.Add(label1);
			Controls.Add(button2);
			Controls.Add(button1);
			Name = ResourceText.bw(-507681893);
			Text = ResourceText.bw(-507681907);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
