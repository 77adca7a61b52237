/*
 * Shows a modal message box that stays above other windows, built from a plain Form with a centred
 * label and a single OK button that closes it.
 */
using System;
using System.Windows.Forms;

namespace Zenriren.Project
{
    public class TopMsgBox
    {

        protected void ShowOk(string title, string msg)
        {
            Form frm = new Form()
            {
                Width = 400,
                Height = 250,
                Text = title
            };
            Label label = new Label
            {
                Name = "labLoad",
                Text = msg,
                AutoSize = false,
                Width = frm.Width,
                Height = 100,
                Top = 0,
                Left = 0,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter
            };

            int y = label.Height + 8;
            frm.Controls.Add(label);

            Button btnOk = new Button
            {
                Text = "OK",
                Width = 80,
                Top = y,
                Anchor = AnchorStyles.Top
            };
            // Centres the button: with a 400-wide form and an 80-wide button, Left = 200 - 40 =
            // 160.
            btnOk.Left = frm.Width / 2 - btnOk.Width / 2;
            btnOk.Click += delegate (Object sender, EventArgs e)

            {
                frm.Close();
                return;
            };

            y = y + btnOk.Height + 50;
            // The form height is reduced to fit its content: 100 for the label, an 8 gap, the
            // button's height and 50 more below it.
            frm.Height = y;
            frm.Controls.Add(btnOk);

            frm.TopMost = true;
            // ShowDialog blocks the caller until the OK handler closes the form.
            frm.ShowDialog();
        }
        public static void Show(string title, string msg)
        {
            TopMsgBox t = new TopMsgBox();
            t.ShowOk(title, msg);
        }

    }
}
