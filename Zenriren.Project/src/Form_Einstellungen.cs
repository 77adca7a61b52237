/*
 * Edits the project settings in a modal dialog: OpenDialog clones the given ConfigProject and
 * hands the clone to the PropertyGrid. The OK and Abbrechen buttons close the form through their
 * DialogResult values alone, with no click handlers. AcceptButton and CancelButton map Enter and
 * Escape to them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zenriren.Project
{
    /// <summary>
    /// Settings dialog: the ConfigProject in a PropertyGrid, whose attributes choose what shows
    /// and give the folders their picker.
    /// </summary>
    public class Form_Einstellungen : Form
    {
        private PropertyGrid propertyGrid;
        private Button btn_ok;
        private Button btn_cancel;

        /// <summary>
        /// Shows the settings; OK returns the edited copy and retry true (the caller checks it),
        /// Abbrechen returns the settings as they were and retry false.
        /// </summary>
        public static ConfigProject OpenDialog(ConfigProject cfg, out bool retry)
        {
            // Only the clone is bound to the grid, so on cancel the caller gets back the very
            // object it passed in.
            ConfigProject edit = cfg.Clone();
            using (Form_Einstellungen frm = new Form_Einstellungen())
            {
                frm.propertyGrid.SelectedObject = edit;
                retry = frm.ShowDialog() == DialogResult.OK;
            }
            return retry ? edit : cfg;
        }

        public Form_Einstellungen()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.propertyGrid = new PropertyGrid();
            this.btn_ok = new Button();
            this.btn_cancel = new Button();
            this.SuspendLayout();
            // 
            // propertyGrid
            // 
            this.propertyGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.propertyGrid.Location = new Point(12, 12);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.Size = new Size(460, 300);
            this.propertyGrid.ToolbarVisible = false;
            // 
            // btn_ok
            // 
            this.btn_ok.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btn_ok.DialogResult = DialogResult.OK;
            this.btn_ok.Location = new Point(316, 322);
            this.btn_ok.Name = "btn_ok";
            this.btn_ok.Size = new Size(75, 23);
            this.btn_ok.Text = "OK";
            // 
            // btn_cancel
            // 
            this.btn_cancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btn_cancel.DialogResult = DialogResult.Cancel;
            this.btn_cancel.Location = new Point(397, 322);
            this.btn_cancel.Name = "btn_cancel";
            this.btn_cancel.Size = new Size(75, 23);
            this.btn_cancel.Text = "Abbrechen";
            // 
            // Form_Einstellungen
            // 
            this.AcceptButton = this.btn_ok;
            this.CancelButton = this.btn_cancel;
            this.ClientSize = new Size(484, 357);
            this.Controls.Add(this.propertyGrid);
            this.Controls.Add(this.btn_ok);
            this.Controls.Add(this.btn_cancel);
            this.Name = "Form_Einstellungen";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "DokMan - Einstellungen";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
