/*
 * A single shared progress window collects text lines from any thread and gets out of the way on
 * its own. Static methods forward to one lazily created instance. Tx and TxClear move onto the
 * window's thread, show the window if it is hidden, restart the tick count and enable the close
 * button, then append or clear text. A 500 ms timer counts ticks since the last text, enabling the
 * close button and later hiding the window, each behind a static flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Zenriren.Basic;

using log4net;
using System.Reflection;

namespace Zenriren.Project
{
    public class Form_Progress : Form
    {
        public static bool AutoHideAfter5Sek = true;
        public static bool AutoEnableClose = true;
        private static Form_Progress _frm { get; set; }
        /// <summary>
        /// Creates the instance on first access; ShowForm swaps in a new one after a failed show.
        /// </summary>
        private static Form_Progress frm { get { if (_frm == null) _frm = new Form_Progress(); return _frm; } set { _frm = value; } }

        SafeCounter tickCounter = new SafeCounter();

        private IContainer components;
        private TextBox ctlText;
        private Button btn_close;
        private Timer timer;

        public static void ShowForm()
        {
            int count = 0;
            // The extra increment on success ends the loop after one pass; a failure leaves count
            // at 1, so a new form gets exactly one retry.
            while (count++ < 2)
            {
                try
                {
                    frm.Show();
                    frm.TopLevel = true;
                    frm.ctlText.Focus();
                    count++;
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Error(NetBaseObjects.PpString(e));
                    frm = new Form_Progress();
                }
            }
        }
        public static void HideForm()
        {
            frm.Hide();
        }
        public static void Tx(string tx)
        {
            trackAction();
            frm.tx(tx);
        }
        public static void TxClear()
        {
            trackAction();
            frm.txClear();
        }
        public static void EnableClose(bool enable)
        {
            frm.enableClose(enable);
        }

        private static void trackAction()
        {
            // Showing runs on the window's thread, like tx and txClear.
            if (frm.InvokeRequired)
            {
                frm.Invoke(new Action(trackAction));
                return;
            }
            if (!frm.Visible) ShowForm();
            // Restarting the count measures both timer deadlines from the latest text.
            frm.tickCounter.Set(0);
            EnableClose(true);
        }

        public Form_Progress()
        {
            InitializeComponent();
        }
        public void tx(String Text)
        {
            if (InvokeRequired)
            {
                // Invoke waits until the UI thread has appended the line.
                Invoke(new Action<string>(tx), new object[] { Text });
                return;
            }
            ctlText.AppendText(Text + "\r\n");
        }
        public void txClear()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(txClear));
                return;
            }
            ctlText.Text = "";
        }
        public void enableClose(bool enable)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<bool>(enableClose), new object[] { enable });
                return;
            }
            btn_close.Enabled = enable;
        }
        private void btn_close_Click(object sender, EventArgs e)
        {
            // Hiding rather than closing keeps the shared instance usable for the next Show.
            this.Hide();
        }
        private void timer_Tick(object sender, EventArgs e)
        {
            var log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            tickCounter.Inc();
            // Two ticks per second, so 6 ticks give 3 seconds.
            int secs = tickCounter.Val / 2;
            if (secs > 2)
            {
                // Acts only when the button is still disabled, as on a fresh form or after
                // EnableClose(false).
                if (AutoEnableClose && !btn_close.Enabled)
                {
                    log.Debug("AUTO-ENABLE");
                    btn_close.Enabled = true;
                }
            }
            // Needs 12 ticks, about 6 seconds without new text.
            if (secs > 5)
            {
                if (AutoHideAfter5Sek && Visible)
                {
                    log.Debug("AUTO-HIDE");
                    this.Hide();
                }
            }
        }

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
            this.components = new Container();
            this.ctlText = new TextBox();
            this.btn_close = new Button();
            this.timer = new Timer(this.components);
            this.SuspendLayout();
            // 
            // ctlText
            // 
            this.ctlText.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.ctlText.Location = new Point(12, 12);
            this.ctlText.Multiline = true;
            this.ctlText.Name = "ctlText";
            this.ctlText.Size = new Size(445, 131);
            this.ctlText.TabIndex = 0;
            // 
            // btn_close
            // 
            this.btn_close.Anchor = AnchorStyles.Bottom;
            this.btn_close.Enabled = false;
            this.btn_close.Location = new Point(194, 152);
            this.btn_close.Name = "btn_close";
            this.btn_close.Size = new Size(75, 23);
            this.btn_close.TabIndex = 1;
            this.btn_close.Text = "Schließen";
            this.btn_close.UseVisualStyleBackColor = true;
            this.btn_close.Click += new EventHandler(this.btn_close_Click);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 500;
            this.timer.Tick += new EventHandler(this.timer_Tick);
            // 
            // Form_Progress
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(469, 184);
            this.ControlBox = false;
            this.Controls.Add(this.btn_close);
            this.Controls.Add(this.ctlText);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_Progress";
            this.ShowInTaskbar = false;
            this.Text = "DokMan:";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
