namespace ThermalertFWUpdate
{
    partial class T40FWUpdate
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
            this.comm = new System.Windows.Forms.ComboBox();
            this.modelnameShow = new System.Windows.Forms.Label();
            this.serialPort1 = new System.IO.Ports.SerialPort(this.components);
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.zipFilelink = new System.Windows.Forms.TextBox();
            this.zipSelect = new System.Windows.Forms.Button();
            this.FWupdate = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.statusShow = new System.Windows.Forms.StatusStrip();
            this.lbStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.label1 = new System.Windows.Forms.Label();
            this.Close = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.UnitResponse = new System.Windows.Forms.TextBox();
            this.Send = new System.Windows.Forms.Button();
            this.UnitCommand = new System.Windows.Forms.TextBox();
            this.advOptions = new System.Windows.Forms.Button();
            this.HARTSelect = new System.Windows.Forms.CheckBox();
            this.mainlink = new System.Windows.Forms.TextBox();
            this.openfile = new System.Windows.Forms.Button();
            this.analoglink = new System.Windows.Forms.TextBox();
            this.openAnalogfile = new System.Windows.Forms.Button();
            this.updateanalogB = new System.Windows.Forms.Button();
            this.updatemainB = new System.Windows.Forms.Button();
            this.statusShow.SuspendLayout();
            this.SuspendLayout();
            // 
            // comm
            // 
            this.comm.FormattingEnabled = true;
            this.comm.Location = new System.Drawing.Point(66, 38);
            this.comm.Margin = new System.Windows.Forms.Padding(2);
            this.comm.Name = "comm";
            this.comm.Size = new System.Drawing.Size(82, 21);
            this.comm.TabIndex = 0;
            this.comm.SelectedValueChanged += new System.EventHandler(this.comm_SelectedValueChanged);
            // 
            // modelnameShow
            // 
            this.modelnameShow.AutoSize = true;
            this.modelnameShow.ForeColor = System.Drawing.SystemColors.MenuHighlight;
            this.modelnameShow.Location = new System.Drawing.Point(99, 15);
            this.modelnameShow.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.modelnameShow.Name = "modelnameShow";
            this.modelnameShow.Size = new System.Drawing.Size(0, 13);
            this.modelnameShow.TabIndex = 7;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(34, 106);
            this.progressBar.Margin = new System.Windows.Forms.Padding(2);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(523, 15);
            this.progressBar.Step = 2;
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar.TabIndex = 12;
            this.progressBar.UseWaitCursor = true;
            // 
            // zipFilelink
            // 
            this.zipFilelink.Location = new System.Drawing.Point(34, 73);
            this.zipFilelink.Margin = new System.Windows.Forms.Padding(2);
            this.zipFilelink.Name = "zipFilelink";
            this.zipFilelink.Size = new System.Drawing.Size(386, 20);
            this.zipFilelink.TabIndex = 13;
            // 
            // zipSelect
            // 
            this.zipSelect.Location = new System.Drawing.Point(426, 70);
            this.zipSelect.Margin = new System.Windows.Forms.Padding(2);
            this.zipSelect.Name = "zipSelect";
            this.zipSelect.Size = new System.Drawing.Size(58, 22);
            this.zipSelect.TabIndex = 14;
            this.zipSelect.Text = ".fw";
            this.zipSelect.UseVisualStyleBackColor = true;
            this.zipSelect.Click += new System.EventHandler(this.zipSelect_Click);
            // 
            // FWupdate
            // 
            this.FWupdate.Location = new System.Drawing.Point(488, 70);
            this.FWupdate.Margin = new System.Windows.Forms.Padding(2);
            this.FWupdate.Name = "FWupdate";
            this.FWupdate.Size = new System.Drawing.Size(69, 22);
            this.FWupdate.TabIndex = 15;
            this.FWupdate.Text = "download";
            this.FWupdate.UseVisualStyleBackColor = true;
            this.FWupdate.Click += new System.EventHandler(this.FWupdate_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(34, 42);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(26, 13);
            this.label4.TabIndex = 16;
            this.label4.Text = "Port";
            // 
            // statusShow
            // 
            this.statusShow.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.statusShow.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lbStatus});
            this.statusShow.Location = new System.Drawing.Point(0, 168);
            this.statusShow.Name = "statusShow";
            this.statusShow.Padding = new System.Windows.Forms.Padding(1, 0, 9, 0);
            this.statusShow.Size = new System.Drawing.Size(577, 22);
            this.statusShow.TabIndex = 17;
            this.statusShow.Text = "statusStrip1";
            // 
            // lbStatus
            // 
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(45, 17);
            this.lbStatus.Text = "Initial...";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 15);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(70, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "ModelName :";
            // 
            // Close
            // 
            this.Close.Location = new System.Drawing.Point(482, 35);
            this.Close.Margin = new System.Windows.Forms.Padding(2);
            this.Close.Name = "Close";
            this.Close.Size = new System.Drawing.Size(75, 23);
            this.Close.TabIndex = 30;
            this.Close.Text = "CloseCOM";
            this.Close.UseVisualStyleBackColor = true;
            this.Close.Click += new System.EventHandler(this.Close_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(225, 230);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(50, 13);
            this.label3.TabIndex = 28;
            this.label3.Text = "response";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(225, 195);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 13);
            this.label2.TabIndex = 29;
            this.label2.Text = "command";
            // 
            // UnitResponse
            // 
            this.UnitResponse.Location = new System.Drawing.Point(281, 229);
            this.UnitResponse.Margin = new System.Windows.Forms.Padding(2);
            this.UnitResponse.Name = "UnitResponse";
            this.UnitResponse.Size = new System.Drawing.Size(151, 20);
            this.UnitResponse.TabIndex = 21;
            // 
            // Send
            // 
            this.Send.Location = new System.Drawing.Point(372, 192);
            this.Send.Margin = new System.Windows.Forms.Padding(2);
            this.Send.Name = "Send";
            this.Send.Size = new System.Drawing.Size(58, 24);
            this.Send.TabIndex = 20;
            this.Send.Text = "Send";
            this.Send.UseVisualStyleBackColor = true;
            this.Send.Click += new System.EventHandler(this.Send_Click);
            // 
            // UnitCommand
            // 
            this.UnitCommand.Location = new System.Drawing.Point(281, 195);
            this.UnitCommand.Margin = new System.Windows.Forms.Padding(2);
            this.UnitCommand.Name = "UnitCommand";
            this.UnitCommand.Size = new System.Drawing.Size(68, 20);
            this.UnitCommand.TabIndex = 19;
            // 
            // advOptions
            // 
            this.advOptions.Location = new System.Drawing.Point(35, 135);
            this.advOptions.Name = "advOptions";
            this.advOptions.Size = new System.Drawing.Size(28, 23);
            this.advOptions.TabIndex = 31;
            this.advOptions.Text = "...";
            this.advOptions.UseVisualStyleBackColor = true;
            this.advOptions.Click += new System.EventHandler(this.advOptions_Click);
            // 
            // HARTSelect
            // 
            this.HARTSelect.AutoSize = true;
            this.HARTSelect.Location = new System.Drawing.Point(158, 39);
            this.HARTSelect.Margin = new System.Windows.Forms.Padding(2);
            this.HARTSelect.Name = "HARTSelect";
            this.HARTSelect.Size = new System.Drawing.Size(56, 17);
            this.HARTSelect.TabIndex = 32;
            this.HARTSelect.Text = "HART";
            this.HARTSelect.UseVisualStyleBackColor = true;
            this.HARTSelect.CheckedChanged += new System.EventHandler(this.HARTSelect_CheckedChanged);
            // 
            // mainlink
            // 
            this.mainlink.Location = new System.Drawing.Point(35, 307);
            this.mainlink.Margin = new System.Windows.Forms.Padding(2);
            this.mainlink.Name = "mainlink";
            this.mainlink.Size = new System.Drawing.Size(386, 20);
            this.mainlink.TabIndex = 22;
            this.mainlink.Visible = false;
            // 
            // openfile
            // 
            this.openfile.Location = new System.Drawing.Point(427, 304);
            this.openfile.Margin = new System.Windows.Forms.Padding(2);
            this.openfile.Name = "openfile";
            this.openfile.Size = new System.Drawing.Size(58, 24);
            this.openfile.TabIndex = 23;
            this.openfile.Text = "Main";
            this.openfile.UseVisualStyleBackColor = true;
            this.openfile.Visible = false;
            // 
            // analoglink
            // 
            this.analoglink.Location = new System.Drawing.Point(35, 276);
            this.analoglink.Margin = new System.Windows.Forms.Padding(2);
            this.analoglink.Name = "analoglink";
            this.analoglink.Size = new System.Drawing.Size(386, 20);
            this.analoglink.TabIndex = 24;
            this.analoglink.Visible = false;
            // 
            // openAnalogfile
            // 
            this.openAnalogfile.Location = new System.Drawing.Point(427, 273);
            this.openAnalogfile.Margin = new System.Windows.Forms.Padding(2);
            this.openAnalogfile.Name = "openAnalogfile";
            this.openAnalogfile.Size = new System.Drawing.Size(58, 24);
            this.openAnalogfile.TabIndex = 25;
            this.openAnalogfile.Text = "Analog";
            this.openAnalogfile.UseVisualStyleBackColor = true;
            this.openAnalogfile.Visible = false;
            // 
            // updateanalogB
            // 
            this.updateanalogB.Location = new System.Drawing.Point(489, 273);
            this.updateanalogB.Margin = new System.Windows.Forms.Padding(2);
            this.updateanalogB.Name = "updateanalogB";
            this.updateanalogB.Size = new System.Drawing.Size(69, 24);
            this.updateanalogB.TabIndex = 26;
            this.updateanalogB.Text = "download";
            this.updateanalogB.UseVisualStyleBackColor = true;
            this.updateanalogB.Visible = false;
            // 
            // updatemainB
            // 
            this.updatemainB.Location = new System.Drawing.Point(489, 304);
            this.updatemainB.Margin = new System.Windows.Forms.Padding(2);
            this.updatemainB.Name = "updatemainB";
            this.updatemainB.Size = new System.Drawing.Size(69, 24);
            this.updatemainB.TabIndex = 27;
            this.updatemainB.Text = "download";
            this.updatemainB.UseVisualStyleBackColor = true;
            this.updatemainB.Visible = false;
            // 
            // T40FWUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(577, 190);
            this.Controls.Add(this.HARTSelect);
            this.Controls.Add(this.advOptions);
            this.Controls.Add(this.Close);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.updatemainB);
            this.Controls.Add(this.updateanalogB);
            this.Controls.Add(this.openAnalogfile);
            this.Controls.Add(this.analoglink);
            this.Controls.Add(this.openfile);
            this.Controls.Add(this.mainlink);
            this.Controls.Add(this.UnitResponse);
            this.Controls.Add(this.Send);
            this.Controls.Add(this.UnitCommand);
            this.Controls.Add(this.statusShow);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.FWupdate);
            this.Controls.Add(this.zipSelect);
            this.Controls.Add(this.zipFilelink);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.modelnameShow);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comm);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "T40FWUpdate";
            this.Text = "T4.0 firmware update";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.T40FWUpdate_FormClosed);
            this.Load += new System.EventHandler(this.T40FWUpdate_Load);
            this.statusShow.ResumeLayout(false);
            this.statusShow.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ComboBox comm;
        private System.Windows.Forms.Label modelnameShow;
        private System.IO.Ports.SerialPort serialPort1;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.TextBox zipFilelink;
        private System.Windows.Forms.Button zipSelect;
        private System.Windows.Forms.Button FWupdate;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.StatusStrip statusShow;
        private System.Windows.Forms.ToolStripStatusLabel lbStatus;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button Close;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox UnitResponse;
        private System.Windows.Forms.Button Send;
        private System.Windows.Forms.TextBox UnitCommand;
        private System.Windows.Forms.Button advOptions;
        private System.Windows.Forms.CheckBox HARTSelect;
        private System.Windows.Forms.TextBox mainlink;
        private System.Windows.Forms.Button openfile;
        private System.Windows.Forms.TextBox analoglink;
        private System.Windows.Forms.Button openAnalogfile;
        private System.Windows.Forms.Button updateanalogB;
        private System.Windows.Forms.Button updatemainB;
    }
}
