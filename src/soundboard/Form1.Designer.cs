namespace soundboard
{
    [Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
    public partial class Form1 : System.Windows.Forms.Form
    {

        //Form overrides dispose to clean up the component list.
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing && components is object)
                {
                    components.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        //Required by the Windows Form Designer
        private System.ComponentModel.IContainer components;

        private System.IO.Ports.SerialPort _SerialPort1;
        private System.Windows.Forms.TextBox _TextBox1;
        private System.Windows.Forms.Label _Label1;
        private System.Windows.Forms.Button _Button1;
        private System.Windows.Forms.Panel _Panel1;
        private System.Windows.Forms.Button _Button2;
        private System.Windows.Forms.Button _Button3;
        private System.Windows.Forms.Button _Button4;
        private System.Windows.Forms.Button _Button5;
        private System.Windows.Forms.Button _Button6;
        private System.Windows.Forms.Button _Button7;
        private System.Windows.Forms.Button _Button8;
        private System.Windows.Forms.Button _Button9;
        private System.Windows.Forms.Button _Button10;
        private System.Windows.Forms.Button _Button11;
        private System.Windows.Forms.OpenFileDialog _load_sound;
        private System.Windows.Forms.Button _Button12;

        //NOTE: The following procedure is required by the Windows Form Designer
        //It can be modified using the Windows Form Designer.  
        //Do not modify it using the code editor.
        [System.Diagnostics.DebuggerStepThrough()]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.SerialPort1 = new System.IO.Ports.SerialPort(this.components);
            TextBox1 = new System.Windows.Forms.TextBox();
            Label1 = new System.Windows.Forms.Label();
            Button1 = new System.Windows.Forms.Button();
            Panel1 = new System.Windows.Forms.Panel();
            Button2 = new System.Windows.Forms.Button();
            Button3 = new System.Windows.Forms.Button();
            Button4 = new System.Windows.Forms.Button();
            Button5 = new System.Windows.Forms.Button();
            Button6 = new System.Windows.Forms.Button();
            Button7 = new System.Windows.Forms.Button();
            Button8 = new System.Windows.Forms.Button();
            Button9 = new System.Windows.Forms.Button();
            Button10 = new System.Windows.Forms.Button();
            Button11 = new System.Windows.Forms.Button();
            load_sound = new System.Windows.Forms.OpenFileDialog();
            Button12 = new System.Windows.Forms.Button();
            Panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // SerialPort1
            // 
            this.SerialPort1.DtrEnable = true;
            this.SerialPort1.PortName = "COM9";
            this.SerialPort1.RtsEnable = true;
            // 
            // TextBox1
            // 
            TextBox1.Location = new System.Drawing.Point(60, 3);
            TextBox1.Name = "TextBox1";
            TextBox1.Size = new System.Drawing.Size(53, 20);
            TextBox1.TabIndex = 0;
            TextBox1.Text = "COM9";
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.Location = new System.Drawing.Point(3, 3);
            Label1.Name = "Label1";
            Label1.Size = new System.Drawing.Size(58, 13);
            Label1.TabIndex = 1;
            Label1.Text = "Serial Port:";
            // 
            // Button1
            // 
            Button1.Location = new System.Drawing.Point(2, 29);
            Button1.Name = "Button1";
            Button1.Size = new System.Drawing.Size(111, 23);
            Button1.TabIndex = 2;
            Button1.Text = "Connect";
            Button1.UseVisualStyleBackColor = true;
            // 
            // Panel1
            // 
            Panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            Panel1.Controls.Add(Button12);
            Panel1.Controls.Add(Label1);
            Panel1.Controls.Add(Button1);
            Panel1.Controls.Add(TextBox1);
            Panel1.Location = new System.Drawing.Point(12, 12);
            Panel1.Name = "Panel1";
            Panel1.Size = new System.Drawing.Size(118, 59);
            Panel1.TabIndex = 3;
            // 
            // Button2
            // 
            Button2.Location = new System.Drawing.Point(136, 12);
            Button2.Name = "Button2";
            Button2.Size = new System.Drawing.Size(30, 24);
            Button2.TabIndex = 3;
            Button2.Text = "1";
            Button2.UseVisualStyleBackColor = true;
            // 
            // Button3
            // 
            Button3.Location = new System.Drawing.Point(256, 12);
            Button3.Name = "Button3";
            Button3.Size = new System.Drawing.Size(30, 24);
            Button3.TabIndex = 4;
            Button3.Text = "5";
            Button3.UseVisualStyleBackColor = true;
            // 
            // Button4
            // 
            Button4.Location = new System.Drawing.Point(166, 12);
            Button4.Name = "Button4";
            Button4.Size = new System.Drawing.Size(30, 24);
            Button4.TabIndex = 5;
            Button4.Text = "2";
            Button4.UseVisualStyleBackColor = true;
            // 
            // Button5
            // 
            Button5.Location = new System.Drawing.Point(196, 12);
            Button5.Name = "Button5";
            Button5.Size = new System.Drawing.Size(30, 24);
            Button5.TabIndex = 6;
            Button5.Text = "3";
            Button5.UseVisualStyleBackColor = true;
            // 
            // Button6
            // 
            Button6.Location = new System.Drawing.Point(226, 12);
            Button6.Name = "Button6";
            Button6.Size = new System.Drawing.Size(30, 24);
            Button6.TabIndex = 7;
            Button6.Text = "4";
            Button6.UseVisualStyleBackColor = true;
            // 
            // Button7
            // 
            Button7.Location = new System.Drawing.Point(226, 41);
            Button7.Name = "Button7";
            Button7.Size = new System.Drawing.Size(30, 24);
            Button7.TabIndex = 12;
            Button7.Text = "9";
            Button7.UseVisualStyleBackColor = true;
            // 
            // Button8
            // 
            Button8.Location = new System.Drawing.Point(196, 41);
            Button8.Name = "Button8";
            Button8.Size = new System.Drawing.Size(30, 24);
            Button8.TabIndex = 11;
            Button8.Text = "8";
            Button8.UseVisualStyleBackColor = true;
            // 
            // Button9
            // 
            Button9.Location = new System.Drawing.Point(166, 41);
            Button9.Name = "Button9";
            Button9.Size = new System.Drawing.Size(30, 24);
            Button9.TabIndex = 10;
            Button9.Text = "7";
            Button9.UseVisualStyleBackColor = true;
            // 
            // Button10
            // 
            Button10.Location = new System.Drawing.Point(256, 41);
            Button10.Name = "Button10";
            Button10.Size = new System.Drawing.Size(30, 24);
            Button10.TabIndex = 9;
            Button10.Text = "10";
            Button10.UseVisualStyleBackColor = true;
            // 
            // Button11
            // 
            Button11.Location = new System.Drawing.Point(136, 41);
            Button11.Name = "Button11";
            Button11.Size = new System.Drawing.Size(30, 24);
            Button11.TabIndex = 8;
            Button11.Text = "6";
            Button11.UseVisualStyleBackColor = true;
            // 
            // load_sound
            // 
            load_sound.DefaultExt = "wav";
            load_sound.Filter = "Wave Audio|*.wav";
            // 
            // Button12
            // 
            Button12.Location = new System.Drawing.Point(3, 29);
            Button12.Name = "Button12";
            Button12.Size = new System.Drawing.Size(111, 23);
            Button12.TabIndex = 3;
            Button12.Text = "Disconnect";
            Button12.UseVisualStyleBackColor = true;
            Button12.Visible = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6.0f, 13.0f);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 77);
            this.Controls.Add(Button7);
            this.Controls.Add(Button8);
            this.Controls.Add(Button9);
            this.Controls.Add(Button10);
            this.Controls.Add(Button11);
            this.Controls.Add(Button6);
            this.Controls.Add(Button5);
            this.Controls.Add(Button4);
            this.Controls.Add(Button3);
            this.Controls.Add(Button2);
            this.Controls.Add(Panel1);
            this.Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            this.Name = "Form1";
            this.Text = "Soundboard";
            Panel1.ResumeLayout(false);
            Panel1.PerformLayout();
            this.ResumeLayout(false);
        }

        internal virtual System.IO.Ports.SerialPort SerialPort1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _SerialPort1;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.IO.Ports.SerialDataReceivedEventHandler handler = MySP_DataReceived;
                if (_SerialPort1 != null)
                    _SerialPort1.DataReceived -= handler;
                _SerialPort1 = value;
                if (_SerialPort1 != null)
                    _SerialPort1.DataReceived += handler;
            }
        }

        internal virtual System.Windows.Forms.TextBox TextBox1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _TextBox1;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = TextBox1_TextChanged;
                if (_TextBox1 != null)
                    _TextBox1.TextChanged -= handler;
                _TextBox1 = value;
                if (_TextBox1 != null)
                    _TextBox1.TextChanged += handler;
            }
        }

        internal virtual System.Windows.Forms.Label Label1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Label1;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                _Label1 = value;
            }
        }

        internal virtual System.Windows.Forms.Button Button1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button1;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button1_Click;
                if (_Button1 != null)
                    _Button1.Click -= handler;
                _Button1 = value;
                if (_Button1 != null)
                    _Button1.Click += handler;
            }
        }

        internal virtual System.Windows.Forms.Panel Panel1
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Panel1;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                _Panel1 = value;
            }
        }

        internal virtual System.Windows.Forms.Button Button2
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button2;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button2_Click;
                if (_Button2 != null)
                    _Button2.Click -= handler;
                _Button2 = value;
                if (_Button2 != null)
                    _Button2.Click += handler;
            }
        }

        internal virtual System.Windows.Forms.Button Button3
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button3;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button3_Click;
                if (_Button3 != null)
                    _Button3.Click -= handler;
                _Button3 = value;
                if (_Button3 != null)
                    _Button3.Click += handler;
            }
        }

        internal virtual System.Windows.Forms.Button Button4
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button4;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button4_Click;
                if (_Button4 != null)
                    _Button4.Click -= handler;
                _Button4 = value;
                if (_Button4 != null)
                    _Button4.Click += handler;
            }
        }

        internal virtual System.Windows.Forms.Button Button5
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button5;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button5_Click;
                if (_Button5 != null)
                    _Button5.Click -= handler;
                _Button5 = value;
                if (_Button5 != null)
                    _Button5.Click += handler;
            }
        }

        internal virtual System.Windows.Forms.Button Button6
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button6;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button6_Click;
                if (_Button6 != null)
                    _Button6.Click -= handler;
                _Button6 = value;
                if (_Button6 != null)
                    _Button6.Click += handler;
            }
        }

        internal virtual System.Windows.Forms.Button Button7
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button7;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button7_Click;
                if (_Button7 != null)
                    _Button7.Click -= handler;
                _Button7 = value;
                if (_Button7 != null)
                    _Button7.Click += handler;
            }
        }

        internal virtual System.Windows.Forms.Button Button8
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button8;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button8_Click;
                if (_Button8 != null)
                    _Button8.Click -= handler;
                _Button8 = value;
                if (_Button8 != null)
                    _Button8.Click += handler;
            }
        }

        internal virtual System.Windows.Forms.Button Button9
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button9;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button9_Click;
                if (_Button9 != null)
                    _Button9.Click -= handler;
                _Button9 = value;
                if (_Button9 != null)
                    _Button9.Click += handler;
            }
        }

        internal virtual System.Windows.Forms.Button Button10
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button10;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button10_Click;
                if (_Button10 != null)
                    _Button10.Click -= handler;
                _Button10 = value;
                if (_Button10 != null)
                    _Button10.Click += handler;
            }
        }

        internal virtual System.Windows.Forms.Button Button11
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button11;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button11_Click;
                if (_Button11 != null)
                    _Button11.Click -= handler;
                _Button11 = value;
                if (_Button11 != null)
                    _Button11.Click += handler;
            }
        }

        internal virtual System.Windows.Forms.OpenFileDialog load_sound
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _load_sound;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                _load_sound = value;
            }
        }

        internal virtual System.Windows.Forms.Button Button12
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            get
            {
                return _Button12;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            [System.Diagnostics.DebuggerNonUserCode()]
            set
            {
                System.EventHandler handler = Button12_Click;
                if (_Button12 != null)
                    _Button12.Click -= handler;
                _Button12 = value;
                if (_Button12 != null)
                    _Button12.Click += handler;
            }
        }
    }
}
