namespace MountProc
{
    partial class TMountForm
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this.Timer1 = new System.Windows.Forms.Timer(this.components);
            this.mf_btn_StopSend = new System.Windows.Forms.Button();
            this.mf_btn_StopAdd = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // Timer1
            // 
            this.Timer1.Enabled = true;
            this.Timer1.Interval = 1;
            this.Timer1.Tick += new System.EventHandler(this.Timer1_Tick);
            // 
            // mf_btn_StopSend
            // 
            this.mf_btn_StopSend.Enabled = false;
            this.mf_btn_StopSend.Location = new System.Drawing.Point(85, 0);
            this.mf_btn_StopSend.Name = "mf_btn_StopSend";
            this.mf_btn_StopSend.Size = new System.Drawing.Size(80, 20);
            this.mf_btn_StopSend.TabIndex = 0;
            this.mf_btn_StopSend.TabStop = false;
            this.mf_btn_StopSend.Text = "停止发送";
            this.mf_btn_StopSend.UseVisualStyleBackColor = true;
            this.mf_btn_StopSend.Click += new System.EventHandler(this.mf_btn_StopSend_Click);
            // 
            // mf_btn_StopAdd
            // 
            this.mf_btn_StopAdd.Enabled = false;
            this.mf_btn_StopAdd.Location = new System.Drawing.Point(0, 0);
            this.mf_btn_StopAdd.Name = "mf_btn_StopAdd";
            this.mf_btn_StopAdd.Size = new System.Drawing.Size(80, 20);
            this.mf_btn_StopAdd.TabIndex = 1;
            this.mf_btn_StopAdd.TabStop = false;
            this.mf_btn_StopAdd.Text = "停止加好友";
            this.mf_btn_StopAdd.UseVisualStyleBackColor = true;
            this.mf_btn_StopAdd.Click += new System.EventHandler(this.mf_btn_StopAdd_Click);
            // 
            // TMountForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Magenta;
            this.ClientSize = new System.Drawing.Size(165, 20);
            this.Controls.Add(this.mf_btn_StopAdd);
            this.Controls.Add(this.mf_btn_StopSend);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(165, 20);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(165, 20);
            this.Name = "TMountForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Tag = "9999";
            this.Text = "TMountForm";
            this.TopMost = true;
            this.TransparencyKey = System.Drawing.Color.Magenta;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TMountForm_FormClosing);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Timer Timer1;
        private System.Windows.Forms.Button mf_btn_StopSend;
        private System.Windows.Forms.Button mf_btn_StopAdd;
    }
}
