/*
 * A small topmost tool window shows log text and hides itself in the tray. AddMsg only adds a
 * string to a locked queue and never touches the controls. Every 1.5 seconds the poll timer takes
 * all queued text, appends it to the read-only text box and brings the window up when a batch
 * contains "ERROR". Minimizing hides the form and shows the tray icon, clicking the icon restores
 * it, and closing is turned into minimizing. After 5 seconds without focus the window fades, and
 * regaining focus makes it opaque again. A separate timer raises a diagnostics event every 150
 * seconds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace Veldetor.Core.Diagnostics
{
    internal class Console : Form
    {
        private TextBox textBox1;
        private NotifyIcon notifyIcon1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Last window state seen by Console_Resize, so it acts only when the state changes to or
        /// from Minimized.
        /// </summary>
        private FormWindowState _oldState;
        private System.Windows.Forms.Timer tmrDeActivated;
        private System.Windows.Forms.Timer tmrFade;
        private System.Windows.Forms.Timer tmrDiags;
        private System.Windows.Forms.Timer tmrPoll;
        /// <summary>
        /// Set by Dispose so that poll ticks arriving after disposal return without touching the
        /// text box.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Filled by AddMsg and drained by tmrPoll_Tick; both lock the queue itself.
        /// </summary>
        private Queue<string> _msgq;

        delegate void AddMsgDelegate(string msg);

        internal Console()
        {
            _disposed = false;
            _oldState = FormWindowState.Normal;
            _msgq = new Queue<string>();
            InitializeComponent();
            Show();
            // Show followed by Hide creates the window handle without leaving the form on screen.
            Hide();
        }

        protected override void Dispose(bool disposing)
        {
            // Set before the components are disposed so a late tick sees it.
            _disposed = true;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Console));
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.tmrDeActivated = new System.Windows.Forms.Timer(this.components);
            this.tmrFade = new System.Windows.Forms.Timer(this.components);
            this.tmrDiags = new System.Windows.Forms.Timer(this.components);
            this.tmrPoll = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // textBox1
            this.textBox1.AcceptsReturn = true;
            this.textBox1.BackColor = System.Drawing.SystemColors.Info;
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox1.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox1.ForeColor = System.Drawing.SystemColors.InfoText;
            this.textBox1.Location = new System.Drawing.Point(0, 0);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(504, 317);
            this.textBox1.TabIndex = 1;
            this.textBox1.WordWrap = false;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Veldetor Console";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.Click += new System.EventHandler(this.notifyIcon1_Click);
            this.tmrDeActivated.Interval = 5000;
            this.tmrDeActivated.Tick += new System.EventHandler(this.tmrDeActivated_Tick);
            this.tmrFade.Interval = 250;
            this.tmrFade.Tick += new System.EventHandler(this.tmrFade_Tick);
            this.tmrDiags.Enabled = true;
            this.tmrDiags.Interval = 150000;
            this.tmrDiags.Tick += new System.EventHandler(this.tmrDiags_Tick);
            this.tmrPoll.Enabled = true;
            this.tmrPoll.Interval = 1500;
            this.tmrPoll.Tick += new System.EventHandler(this.tmrPoll_Tick);
            // Console
            this.AutoScaleBaseSize = new System.Drawing.Size(8, 17);
            this.ClientSize = new System.Drawing.Size(504, 317);
            this.Controls.Add(this.textBox1);
            this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Console";
            this.Text = "Veldetor Console";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Deactivate += new System.EventHandler(this.Console_Deactivate);
            this.Activated += new System.EventHandler(this.Console_Activated);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Console_Closing);
            this.Resize += new System.EventHandler(this.Console_Resize);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Events
        public void AddMsg(string msg)
        {
            // Only enqueues, so callers never touch controls; the poll timer writes the text
            // later.
            lock (_msgq)
            {
                _msgq.Enqueue(msg);
            }
        }

        void Console_Resize(object sender, EventArgs e)
        {
            // Moving into Minimized hides the form and leaves only the tray icon.
            if (WindowState == FormWindowState.Minimized && _oldState != FormWindowState.Minimized)
            {
                this.Visible = false;
                notifyIcon1.Visible = true;
            }

            // Leaving Minimized shows the form again and removes the tray icon.
            if (WindowState != FormWindowState.Minimized && _oldState == FormWindowState.Minimized)
            {
                this.Visible = true;
                notifyIcon1.Visible = false;
            }

            _oldState = WindowState;
        }

        public void Awake()
        {
            // Visible is set before the state, so Console_Resize sees the change away from
            // Minimized and hides the tray icon; DoEvents lets the window paint right away.
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
            Application.DoEvents();
        }

        private void notifyIcon1_Click(object sender, EventArgs e)
        {
            Awake();
        }

        private void Console_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps the form alive, and minimizing sends it to the tray through
            // Console_Resize.
            e.Cancel = true;
            WindowState = FormWindowState.Minimized;
        }

        private void Console_Activated(object sender, EventArgs e)
        {
            // Regaining focus stops a pending or running fade and makes the window fully opaque.
            this.tmrDeActivated.Enabled = false;
            this.tmrFade.Enabled = false;
            this.Opacity = 1.0;
        }
        private void Console_Deactivate(object sender, EventArgs e)
        {
            this.tmrDeActivated.Enabled = true;
        }

        private void tmrDeActivated_Tick(object sender, EventArgs e)
        {
            this.tmrDeActivated.Enabled = false;
            // After 5 seconds unfocused, hand over to the 250 ms fade timer.
            this.tmrFade.Enabled = true;
        }

        private void tmrFade_Tick(object sender, EventArgs e)
        {
            if (!this.Visible)
            {
                this.tmrFade.Enabled = false;
                return;
            }
            // Each tick lowers opacity by 0.075 from 1.0, and the fade stops once it drops below
            // 0.55, so the window stays partly visible.
            this.Opacity -= 0.075;
            if (this.Opacity < 0.55)
            {
                this.tmrFade.Enabled = false;
            }
        }

        private void tmrDiags_Tick(object sender, EventArgs e)
        {
            TelraraApp.Events.RaiseRunDiagnosticChecks(TelraraEventArgs.Empty);
        }

        private void tmrPoll_Tick(object sender, EventArgs e)
        {
            try
            {
                // This check skips the lock when nothing is queued.
                if(_disposed || _msgq.Count == 0)
                        return;
                StringBuilder sb = new StringBuilder();
                if (_msgq.Count > 0)
                {
                    lock (_msgq)
                    {
                        // The whole queue is drained under one lock, one line per message, ending
                        // in CRLF.
                        while (_msgq.Count > 0)
                        {
                            string msg = _msgq.Dequeue();
                            sb.Append(msg);
                            sb.Append("\r\n");
                        }
                    }
                }

                if (sb.Length > 0)
                {
                    string msg = sb.ToString();
                    // Past 30000 characters the first 1024 are dropped before appending, so the
                    // box keeps a bounded size.
                    if (textBox1.Text.Length > 30000)
                    {
                        textBox1.Text = textBox1.Text.Substring(1024);
                    }
                    textBox1.AppendText(msg);
                    // The caret is moved to the end so the newest text stays in view.
                    textBox1.SelectionStart = textBox1.Text.Length;

                    // A case-insensitive "ERROR" anywhere in the batch restores the window.
                    if (msg.IndexOf("ERROR", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        Awake();
                    }
                    Application.DoEvents();
                }
            }
            catch (Exception){}
        }
        #endregion
    }
}
