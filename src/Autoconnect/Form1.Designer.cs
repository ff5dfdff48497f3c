namespace VPN
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            System.Windows.Forms.DataGridViewCellStyle countryCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle pptpCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle l2tpCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle sstpCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle statusCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
            this.vpn = new System.Windows.Forms.NotifyIcon(this.components);
            this.gd2 = new System.Windows.Forms.DataGridView();
            this.country = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PPTP = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.L2TP = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.SSTP = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Status = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.L2TPipsec = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ipaddress = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IPmask = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Demo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Servername = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cms2 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmsiConnect = new System.Windows.Forms.ToolStripMenuItem();
            this.pPbox = new System.Windows.Forms.PictureBox();
            this.username = new System.Windows.Forms.TextBox();
            this.usernamelabel = new System.Windows.Forms.Label();
            this.passwordlabel = new System.Windows.Forms.Label();
            this.password = new System.Windows.Forms.TextBox();
            this.pptpvpntype = new System.Windows.Forms.RadioButton();
            this.l2tpvpntype = new System.Windows.Forms.RadioButton();
            this.sstpvpntype = new System.Windows.Forms.RadioButton();
            this.demouser = new System.Windows.Forms.CheckBox();
            this.AllUsersPhoneBook = new DotRas.RasPhoneBook(this.components);
            this.Dialer = new DotRas.RasDialer(this.components);
            this.connectbtn = new System.Windows.Forms.Button();
            this.disconnectbtn = new System.Windows.Forms.Button();
            this.refreshbtn = new System.Windows.Forms.Button();
            this.dnsstatus = new System.Windows.Forms.TextBox();
            this.reconnectchk = new System.Windows.Forms.CheckBox();
            this.rasConnectionWatcher = new DotRas.RasConnectionWatcher(this.components);
            this.connectionTimer = new System.Windows.Forms.Timer(this.components);
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.vpnstatus = new System.Windows.Forms.RichTextBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.drawtimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.gd2)).BeginInit();
            this.cms2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pPbox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rasConnectionWatcher)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // vpn
            // 
            this.vpn.Icon = ((System.Drawing.Icon)(resources.GetObject("vpn.Icon")));
            this.vpn.Text = "vpn";
            this.vpn.Visible = true;
            this.vpn.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
            // 
            // gd2
            // 
            this.gd2.AllowUserToAddRows = false;
            this.gd2.AllowUserToDeleteRows = false;
            this.gd2.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.gd2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.gd2.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gd2.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.country,
            this.PPTP,
            this.L2TP,
            this.SSTP,
            this.Status,
            this.L2TPipsec,
            this.ipaddress,
            this.IPmask,
            this.Demo,
            this.Servername});
            this.gd2.Location = new System.Drawing.Point(10, 8);
            this.gd2.MultiSelect = false;
            this.gd2.Name = "gd2";
            this.gd2.ReadOnly = true;
            this.gd2.RowTemplate.Height = 23;
            this.gd2.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.gd2.Size = new System.Drawing.Size(391, 156);
            this.gd2.TabIndex = 1;
            this.gd2.ContextMenuStrip = this.cms2;
            this.gd2.CellContentDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.gd2_CellContentDoubleClick);
            this.gd2.RowPostPaint += new System.Windows.Forms.DataGridViewRowPostPaintEventHandler(this.gd2_RowPostPaint);
            // 
            // country
            // 
            this.country.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.country.DataPropertyName = "Country";
            countryCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.country.DefaultCellStyle = countryCellStyle;
            this.country.HeaderText = "Country";
            this.country.Name = "country";
            this.country.ReadOnly = true;
            this.country.Width = 68;
            // 
            // PPTP
            // 
            this.PPTP.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.PPTP.DataPropertyName = "PPTP";
            pptpCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            pptpCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            pptpCellStyle.NullValue = false;
            this.PPTP.DefaultCellStyle = pptpCellStyle;
            this.PPTP.FalseValue = "0";
            this.PPTP.HeaderText = "PPTP";
            this.PPTP.Name = "PPTP";
            this.PPTP.ReadOnly = true;
            this.PPTP.TrueValue = "1";
            this.PPTP.Width = 41;
            // 
            // L2TP
            // 
            this.L2TP.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.L2TP.DataPropertyName = "L2TP";
            l2tpCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            l2tpCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            l2tpCellStyle.NullValue = false;
            this.L2TP.DefaultCellStyle = l2tpCellStyle;
            this.L2TP.FalseValue = "0";
            this.L2TP.HeaderText = "L2TP";
            this.L2TP.Name = "L2TP";
            this.L2TP.ReadOnly = true;
            this.L2TP.TrueValue = "1";
            this.L2TP.Width = 39;
            // 
            // SSTP
            // 
            this.SSTP.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.SSTP.DataPropertyName = "SSTP";
            sstpCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            sstpCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            sstpCellStyle.NullValue = false;
            this.SSTP.DefaultCellStyle = sstpCellStyle;
            this.SSTP.FalseValue = "0";
            this.SSTP.HeaderText = "SSTP";
            this.SSTP.Name = "SSTP";
            this.SSTP.ReadOnly = true;
            this.SSTP.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.SSTP.TrueValue = "1";
            this.SSTP.Width = 41;
            // 
            // Status
            // 
            this.Status.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Status.DataPropertyName = "Status";
            statusCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.Status.DefaultCellStyle = statusCellStyle;
            this.Status.HeaderText = "Status";
            this.Status.Name = "Status";
            this.Status.ReadOnly = true;
            this.Status.Width = 62;
            // 
            // L2TPipsec
            // 
            this.L2TPipsec.DataPropertyName = "L2TPipsec";
            this.L2TPipsec.HeaderText = "L2TPipsec";
            this.L2TPipsec.Name = "L2TPipsec";
            this.L2TPipsec.ReadOnly = true;
            this.L2TPipsec.Visible = false;
            // 
            // ipaddress
            // 
            this.ipaddress.DataPropertyName = "Ip";
            this.ipaddress.HeaderText = "ipaddress";
            this.ipaddress.Name = "ipaddress";
            this.ipaddress.ReadOnly = true;
            this.ipaddress.Visible = false;
            // 
            // IPmask
            // 
            this.IPmask.DataPropertyName = "IPmask";
            this.IPmask.HeaderText = "IPmask";
            this.IPmask.Name = "IPmask";
            this.IPmask.ReadOnly = true;
            this.IPmask.Visible = false;
            // 
            // Demo
            // 
            this.Demo.DataPropertyName = "Demo";
            this.Demo.HeaderText = "Demo";
            this.Demo.Name = "Demo";
            this.Demo.ReadOnly = true;
            this.Demo.Visible = false;
            // 
            // Servername
            // 
            this.Servername.DataPropertyName = "Servername";
            this.Servername.HeaderText = "Servername";
            this.Servername.Name = "Servername";
            this.Servername.ReadOnly = true;
            this.Servername.Visible = false;
            // 
            // cms2
            // 
            this.cms2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmsiConnect});
            this.cms2.Name = "cms2";
            this.cms2.Size = new System.Drawing.Size(160, 26);
            // 
            // cmsiConnect
            // 
            this.cmsiConnect.Name = "cmsiConnect";
            this.cmsiConnect.Size = new System.Drawing.Size(159, 22);
            this.cmsiConnect.Text = "Connect to VPN";
            this.cmsiConnect.Click += new System.EventHandler(this.cmsiConnect_Click);
            // 
            // pPbox
            // 
            this.pPbox.ErrorImage = ((System.Drawing.Image)(resources.GetObject("pPbox.ErrorImage")));
            this.pPbox.InitialImage = ((System.Drawing.Image)(resources.GetObject("pPbox.InitialImage")));
            this.pPbox.Location = new System.Drawing.Point(409, 178);
            this.pPbox.Name = "pPbox";
            this.pPbox.Size = new System.Drawing.Size(170, 90);
            this.pPbox.TabIndex = 5;
            this.pPbox.TabStop = false;
            this.pPbox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.goToReseller);
            // 
            // username
            // 
            this.username.Location = new System.Drawing.Point(64, 13);
            this.username.Name = "username";
            this.username.Size = new System.Drawing.Size(100, 20);
            this.username.TabIndex = 2;
            // 
            // usernamelabel
            // 
            this.usernamelabel.AutoSize = true;
            this.usernamelabel.Location = new System.Drawing.Point(6, 18);
            this.usernamelabel.Name = "usernamelabel";
            this.usernamelabel.Size = new System.Drawing.Size(55, 13);
            this.usernamelabel.TabIndex = 7;
            this.usernamelabel.Text = "Username";
            // 
            // passwordlabel
            // 
            this.passwordlabel.AutoSize = true;
            this.passwordlabel.Location = new System.Drawing.Point(6, 40);
            this.passwordlabel.Name = "passwordlabel";
            this.passwordlabel.Size = new System.Drawing.Size(53, 13);
            this.passwordlabel.TabIndex = 8;
            this.passwordlabel.Text = "Password";
            // 
            // password
            // 
            this.password.Location = new System.Drawing.Point(64, 37);
            this.password.Name = "password";
            this.password.PasswordChar = '*';
            this.password.Size = new System.Drawing.Size(100, 20);
            this.password.TabIndex = 3;
            // 
            // pptpvpntype
            // 
            this.pptpvpntype.AutoSize = true;
            this.pptpvpntype.Location = new System.Drawing.Point(418, 111);
            this.pptpvpntype.Name = "pptpvpntype";
            this.pptpvpntype.Size = new System.Drawing.Size(53, 17);
            this.pptpvpntype.TabIndex = 6;
            this.pptpvpntype.TabStop = true;
            this.pptpvpntype.Text = "PPTP";
            this.pptpvpntype.UseVisualStyleBackColor = true;
            // 
            // l2tpvpntype
            // 
            this.l2tpvpntype.AutoSize = true;
            this.l2tpvpntype.Location = new System.Drawing.Point(468, 111);
            this.l2tpvpntype.Name = "l2tpvpntype";
            this.l2tpvpntype.Size = new System.Drawing.Size(51, 17);
            this.l2tpvpntype.TabIndex = 7;
            this.l2tpvpntype.TabStop = true;
            this.l2tpvpntype.Text = "L2TP";
            this.l2tpvpntype.UseVisualStyleBackColor = true;
            // 
            // sstpvpntype
            // 
            this.sstpvpntype.AutoSize = true;
            this.sstpvpntype.Location = new System.Drawing.Point(518, 111);
            this.sstpvpntype.Name = "sstpvpntype";
            this.sstpvpntype.Size = new System.Drawing.Size(53, 17);
            this.sstpvpntype.TabIndex = 8;
            this.sstpvpntype.TabStop = true;
            this.sstpvpntype.Text = "SSTP";
            this.sstpvpntype.UseVisualStyleBackColor = true;
            // 
            // demouser
            // 
            this.demouser.AutoSize = true;
            this.demouser.Location = new System.Drawing.Point(14, 57);
            this.demouser.Name = "demouser";
            this.demouser.Size = new System.Drawing.Size(140, 17);
            this.demouser.TabIndex = 4;
            this.demouser.Text = "I don't have a username";
            this.demouser.UseVisualStyleBackColor = true;
            this.demouser.CheckedChanged += new System.EventHandler(this.demouser_CheckedChanged);
            // 
            // AllUsersPhoneBook
            // 
            this.AllUsersPhoneBook.SynchronizingObject = this;
            // 
            // Dialer
            // 
            this.Dialer.Credentials = null;
            this.Dialer.EapOptions = new DotRas.RasEapOptions(false, false, false);
            this.Dialer.Options = new DotRas.RasDialOptions(false, false, false, false, false, false, false, false, false, false, false);
            this.Dialer.SynchronizingObject = this;
            this.Dialer.StateChanged += new System.EventHandler<DotRas.StateChangedEventArgs>(this.Dialer_StateChanged);
            this.Dialer.DialCompleted += new System.EventHandler<DotRas.DialCompletedEventArgs>(this.Dialer_DialComplete);
            // 
            // connectbtn
            // 
            this.connectbtn.Location = new System.Drawing.Point(415, 151);
            this.connectbtn.Name = "connectbtn";
            this.connectbtn.Size = new System.Drawing.Size(75, 23);
            this.connectbtn.TabIndex = 10;
            this.connectbtn.Text = "Connect";
            this.connectbtn.UseVisualStyleBackColor = true;
            this.connectbtn.Click += new System.EventHandler(this.connectbtn_Click);
            // 
            // disconnectbtn
            // 
            this.disconnectbtn.Location = new System.Drawing.Point(496, 151);
            this.disconnectbtn.Name = "disconnectbtn";
            this.disconnectbtn.Size = new System.Drawing.Size(75, 23);
            this.disconnectbtn.TabIndex = 11;
            this.disconnectbtn.Text = "Disconnect";
            this.disconnectbtn.UseVisualStyleBackColor = true;
            this.disconnectbtn.Click += new System.EventHandler(this.disconnectbtn_Click);
            // 
            // refreshbtn
            // 
            this.refreshbtn.Location = new System.Drawing.Point(8, 76);
            this.refreshbtn.Name = "refreshbtn";
            this.refreshbtn.Size = new System.Drawing.Size(156, 23);
            this.refreshbtn.TabIndex = 5;
            this.refreshbtn.Text = "Apply and Load server list";
            this.refreshbtn.UseVisualStyleBackColor = true;
            this.refreshbtn.Click += new System.EventHandler(this.refreshbtn_Click);
            // 
            // dnsstatus
            // 
            this.dnsstatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dnsstatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.dnsstatus.Location = new System.Drawing.Point(6, 15);
            this.dnsstatus.Multiline = true;
            this.dnsstatus.Name = "dnsstatus";
            this.dnsstatus.ReadOnly = true;
            this.dnsstatus.Size = new System.Drawing.Size(176, 84);
            this.dnsstatus.TabIndex = 13;
            // 
            // reconnectchk
            // 
            this.reconnectchk.AutoSize = true;
            this.reconnectchk.Location = new System.Drawing.Point(418, 130);
            this.reconnectchk.Name = "reconnectchk";
            this.reconnectchk.Size = new System.Drawing.Size(99, 17);
            this.reconnectchk.TabIndex = 9;
            this.reconnectchk.Text = "Auto reconnect";
            this.reconnectchk.UseVisualStyleBackColor = true;
            this.reconnectchk.CheckedChanged += new System.EventHandler(this.reconnectchk_CheckedChanged);
            // 
            // rasConnectionWatcher
            // 
            this.rasConnectionWatcher.Handle = null;
            this.rasConnectionWatcher.SynchronizingObject = this;
            this.rasConnectionWatcher.Disconnected += new System.EventHandler<DotRas.RasConnectionEventArgs>(this.Watcher_Disconnect);
            // 
            // connectionTimer
            // 
            this.connectionTimer.Interval = 500;
            this.connectionTimer.Tick += new System.EventHandler(this.Timer_Action);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.vpnstatus);
            this.groupBox1.Location = new System.Drawing.Point(12, 164);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(194, 105);
            this.groupBox1.TabIndex = 20;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "VPN status";
            // 
            // vpnstatus
            // 
            this.vpnstatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.vpnstatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.vpnstatus.Location = new System.Drawing.Point(6, 14);
            this.vpnstatus.Name = "vpnstatus";
            this.vpnstatus.ReadOnly = true;
            this.vpnstatus.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.vpnstatus.Size = new System.Drawing.Size(182, 85);
            this.vpnstatus.TabIndex = 12;
            this.vpnstatus.Text = "";
            this.vpnstatus.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.vpnstatus_Linkclicked);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.dnsstatus);
            this.groupBox2.Location = new System.Drawing.Point(213, 164);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(188, 105);
            this.groupBox2.TabIndex = 21;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "DNS proxy server on 127.0.0.1";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.username);
            this.groupBox3.Controls.Add(this.demouser);
            this.groupBox3.Controls.Add(this.usernamelabel);
            this.groupBox3.Controls.Add(this.passwordlabel);
            this.groupBox3.Controls.Add(this.password);
            this.groupBox3.Controls.Add(this.refreshbtn);
            this.groupBox3.Location = new System.Drawing.Point(410, 3);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(170, 107);
            this.groupBox3.TabIndex = 22;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Authentication";
            // 
            // drawtimer
            // 
            this.drawtimer.Interval = 250;
            this.drawtimer.Tick += new System.EventHandler(this.vpnList_Redraw);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(588, 272);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.reconnectchk);
            this.Controls.Add(this.disconnectbtn);
            this.Controls.Add(this.connectbtn);
            this.Controls.Add(this.pPbox);
            this.Controls.Add(this.sstpvpntype);
            this.Controls.Add(this.l2tpvpntype);
            this.Controls.Add(this.pptpvpntype);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.gd2);
            this.Controls.Add(this.groupBox3);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "VPN Autoconnect 1.15";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_Closing);
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gd2)).EndInit();
            this.cms2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pPbox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rasConnectionWatcher)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.NotifyIcon vpn;
        private System.Windows.Forms.DataGridView gd2;
        private System.Windows.Forms.ContextMenuStrip cms2;
        private System.Windows.Forms.ToolStripMenuItem cmsiConnect;
        private System.Windows.Forms.PictureBox pPbox;
        private System.Windows.Forms.TextBox username;
        private System.Windows.Forms.Label usernamelabel;
        private System.Windows.Forms.Label passwordlabel;
        private System.Windows.Forms.TextBox password;
        private System.Windows.Forms.RadioButton pptpvpntype;
        private System.Windows.Forms.RadioButton l2tpvpntype;
        private System.Windows.Forms.RadioButton sstpvpntype;
        private System.Windows.Forms.CheckBox demouser;
        private DotRas.RasPhoneBook AllUsersPhoneBook;
        private DotRas.RasDialer Dialer;
        private System.Windows.Forms.Button refreshbtn;
        private System.Windows.Forms.Button disconnectbtn;
        private System.Windows.Forms.Button connectbtn;
        private System.Windows.Forms.TextBox dnsstatus;
        private System.Windows.Forms.CheckBox reconnectchk;
        private DotRas.RasConnectionWatcher rasConnectionWatcher;
        private System.Windows.Forms.Timer connectionTimer;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.DataGridViewTextBoxColumn country;
        private System.Windows.Forms.DataGridViewCheckBoxColumn PPTP;
        private System.Windows.Forms.DataGridViewCheckBoxColumn L2TP;
        private System.Windows.Forms.DataGridViewCheckBoxColumn SSTP;
        private System.Windows.Forms.DataGridViewTextBoxColumn Status;
        private System.Windows.Forms.DataGridViewTextBoxColumn L2TPipsec;
        private System.Windows.Forms.DataGridViewTextBoxColumn ipaddress;
        private System.Windows.Forms.DataGridViewTextBoxColumn IPmask;
        private System.Windows.Forms.DataGridViewTextBoxColumn Demo;
        private System.Windows.Forms.DataGridViewTextBoxColumn Servername;
        private System.Windows.Forms.RichTextBox vpnstatus;
        private System.Windows.Forms.Timer drawtimer;
    }
}
