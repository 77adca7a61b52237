/*
 * Reads and writes the per-program DWORD value under the FEATURE_BROWSER_EMULATION key in
 * HKEY_LOCAL_MACHINE, and offers a small modal WinForms dialog for both. The constructor fills lst
 * with display labels and their numeric values. ShowForm builds the dialog, reads the current
 * value through GetIeEmluation and shows it via SetLabel. The set button writes the chosen value
 * through SetIeEmluation and then reads it back. CheckBrowserType writes a default only when the
 * program has no value yet, and every registry access uses programName as the value name.
 */
using System;
using Zenriren.Basic;
using Microsoft.Win32;

using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Principal;
using log4net;

namespace Zenriren.Web
{
    /// <summary>
    /// Klasse ermöglicht Einsehung oder setzen von IE-Privileges, um die Darstellung
    /// in einer gewünschten Ansicht (Standard, Compabibilitätsmodus, Quirksmodus zu verwenden).
    /// </summary>
    public class BrowseCheckIe
    {
        
        /// <summary>
        /// ctor(programName) damit Registryeintrag
        /// </summary>
        /// <param name="_progName"></param>
        public BrowseCheckIe(string _progName)
        {
            programName = _progName;
            lst = new KeyValueList();

            // The "-" entry carries 0, which FrmBtnClick treats as "write nothing"; 0 is also what
            // GetIeEmluation returns when no value could be read.
            lst.Add(new KeyValue("-", 0));
            // The order here is the order shown in the combo box; each label is the display text
            // (key) and the number is the DWORD written to the registry (value).
            lst.Add(new KeyValue("IE-11 without doctype", 11001));
            lst.Add(new KeyValue("IE-11 Standard", 11000));
            lst.Add(new KeyValue("IE-10 without doctype", 10001));
            lst.Add(new KeyValue("IE-10 Standard", 10000));
            lst.Add(new KeyValue("IE-9 without doctype", 9999));
            lst.Add(new KeyValue("IE-9 standard", 9000));
            lst.Add(new KeyValue("IE-8 without doctype", 8888));
            lst.Add(new KeyValue("IE-8 standard", 8000));
            lst.Add(new KeyValue("IE-7", 7000));
        }

        /// <summary>
        /// Programmname, unter dem der Registryeintrag gelesen und gesetzt wird
        /// </summary>
        public string programName { get; set; }


        /// <summary>
        /// Form der Ergebnisanzeige
        /// </summary>
        private Form Frm { get; set; }
        /// <summary>
        /// combobox mit den gewünschten IE-Emulationen
        /// </summary>
        ComboBox cmb { get; set; }
        /// <summary>
        /// Ergebnisanzeige
        /// </summary>
        Label lbl { get; set; }
        /// <summary>
        /// Liste aller gültigen IE-Einträge als list<keyValuePair>
        /// </summary>
        public KeyValueList lst { get; set; }

        /// <summary>
        /// ergebnisanzeige setzt Forms.Label
        /// </summary>
        /// <param name="ieFlag"></param>
        public void SetLabel(int ieFlag)
        {

            // IndexOfValue returns -1 when no entry carries ieFlag, and the label then shows
            // "Nicht gesetzt.", e.g. for a stored 12345 that is not in lst. lbl must already
            // exist, so this only works after ShowForm has created it.
            string ieMode = lst.IndexOfValue(ieFlag) > -1 ? lst[lst.IndexOfValue(ieFlag)].key : "Nicht gesetzt.";

            // The first line of the label holds the OS platform and version text as the process
            // sees it; the second line holds the emulation label.
            lbl.Text = "Betriebssystem: " + System.Environment.OSVersion.VersionString + "\r\n"
                + "IE-Emulation: " + ieMode;

        }

        /// <summary>
        /// öffnet ein Ergebnisform, wo man 
        /// 1) die IE--Einstellungen ablesen kann.
        /// 2) die IE--Einstellungen setzten kann.
        /// </summary>
        public void ShowForm()
        {
            #region 
            // Frm is kept in a property so FrmBtnClose can close this same dialog instance.
            Frm = new Form()
            {
                Name = "frmIe",
                Text = "IE-Emulation-Setzen",
                MinimizeBox = false,
                MaximizeBox = false,
            };

            // Controls are stacked vertically, with top advancing by each control's height plus
            // spacing: 10, then 65, 90 and 115. The form height becomes 115 + 80 = 195.
            int w = 250;
            int top = 10;

                // The stored value is read before the controls are built, so the label starts with
                // the real registry state.
                int ieFlag = this.GetIeEmluation();
                lbl = new Label() { Text = "", Top = top, Left = 5, Width = w, Height = 50 };
                top += 55;
                Frm.Controls.Add(lbl);
                SetLabel(ieFlag);

                // Items are the KeyValue objects themselves, so FrmBtnClick can cast SelectedItem
                // back to KeyValue; DisplayMember "key" makes the combo show the labels.
                cmb = new ComboBox() { Name = "cmb", Top = top, Left = 5, Width = w };
                foreach(KeyValue kvp in lst) {
                    cmb.Items.Add(kvp);
                }
                cmb.DisplayMember = "key";
                cmb.ValueMember = "value";

                cmb.SelectedValue = GetIeEmluation();

                Frm.Controls.Add(cmb);
                top += 25;

                Button btn1 = new Button() { Text = "Registry setzten!", Width = 120, Top = top, Left = 5 };
                // Writes the selection and refreshes the label without closing the dialog.
                btn1.Click += new EventHandler(FrmBtnClick);
                Frm.Controls.Add(btn1);
                top += 25;

                Button btn2 = new Button() { Text = "Schließen", Width = 120, Top = top, Left = 5 };
                btn2.Click += new EventHandler(FrmBtnClose);
                Frm.Controls.Add(btn2);

                Frm.Height = top + 80;
                // ShowDialog blocks the caller until FrmBtnClose or the window's close box ends
                // the dialog.
                Frm.ShowDialog();
                #endregion
        }


        /// <summary>
        /// knopfhandler setzt die Emulation nach cmb.selectedItem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FrmBtnClick(object sender, EventArgs e)
        {
            ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            try
            {
                // SelectedItem is null when nothing was picked; the resulting exception is caught
                // below and shown in a message box instead of escaping the event handler.
                KeyValue kvp = (KeyValue)cmb.SelectedItem;
                log.Debug(kvp.ToString().ToString());
                int val = (int)kvp.value;

                // Choosing "-" yields 0, which skips the write and only refreshes the label.
                if (val != 0)
                {
                    log.Debug("Setze Value zu: " + val);
                    this.SetIeEmluation(val);
                }
                // The value is read back from the registry instead of being taken from the
                // selection, so the label shows what is actually stored, e.g. the old value if the
                // write failed.
                int ieEmul = this.GetIeEmluation();
                SetLabel(ieEmul);
            }
            catch (Exception e2)
            {
                MessageBox.Show("Fehler: " + NetBaseObjects.PpString(e2));
            }

        }

        /// <summary>
        /// schließt den Dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void FrmBtnClose(object sender, EventArgs e)
        {
            ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

            // Closing ends ShowDialog in ShowForm and returns control to its caller.
            Frm.Close();
        }
        #region read- /set-ie-registry
        /// <summary>
        /// returns aus dem Registry die Ie-Einstellung des Programms
        /// </summary>
       public int GetIeEmluation()
        {
            ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            // 0 stays the result when anything below throws, matching the value of the "-" entry.
            int ieMode = 0;
            try
            {
                string keyPath = "SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";
                // The key is opened read-only under HKEY_LOCAL_MACHINE, so reading needs no write
                // rights.
                RegistryKey featureControlKey = Registry.LocalMachine.OpenSubKey(keyPath, false);
                Object ieFlagValueObj = featureControlKey.GetValue(programName);
                if (featureControlKey.GetValue(programName, 0) != null)
                {
                    ieMode = (int)ieFlagValueObj;
                    log.Debug("ieFlag: " + ieMode.ToString());
                }
                else
                {
                    log.Debug("ieFlag noch nicht gesetzt.");
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing key, is only logged at debug level; the caller
                // just receives 0.
                log.Debug(NetBaseObjects.PpString(ex));
            }
            return ieMode;
        }
        /// <summary>
        /// setzt den IE-Einstellungsflag für das Programm in der Registry
        /// </summary>
        /// <param name="ieFlagValue">Flags: (11001/ 11000/ 10001/ 10000/  8888/  8000/  7000; 
        /// </param>
         public  void SetIeEmluation(int ieFlagValue)
        {
            ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            // step records the last stage reached so the error message can show where it stopped:
            // i=61 if opening the key for writing threw, i=62 if SetValue threw.
            int step = 0;
            try
            {
                string keyPath = "SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";
                step = 1;
                OperatingSystem osInfo = System.Environment.OSVersion;
                step = 2;
                string version = osInfo.Version.Major.ToString() + "." + osInfo.Version.Minor.ToString();
                step = 3;
                step = 4;
                RegistryKey featureControlKey = Registry.LocalMachine.OpenSubKey(keyPath, false);
                step = 5;
                    step = 61;
                    // Opening with writable true under HKEY_LOCAL_MACHINE needs sufficient rights,
                    // which the error text asks the user to obtain by starting once as
                    // administrator.
                    RegistryKey featureBrowserEmulationKey = Registry.LocalMachine.OpenSubKey(keyPath, true);
                    step = 62;
                    // The value is stored as a DWORD under programName. The success message box
                    // appears after every successful write, including writes triggered from
                    // FrmBtnClick.
                    featureBrowserEmulationKey.SetValue(programName, ieFlagValue, RegistryValueKind.DWord);
                    step = 63;
                    log.Debug("Einstellungen erfolgreich gesetzt.");
                    MessageBox.Show("Die Internetbrowsereinstellungen wurden erfolgreich gesetzt.");
            }
            catch (Exception ex)
            {
                log.Debug(NetBaseObjects.PpString(ex));
                // Failure is reported only here and in the debug log. The method does not rethrow
                // and returns nothing, so callers cannot tell success from failure.
                MessageBox.Show("Das Programm konnte nicht die erforderlichen Einstellungen \r\n"
                    + "für den Internetbrowser vornehmen. \r\n"
                    + "Bitte starten sie einmal mit Administratorrechten! (i=" + step +")\r\n\r\n\r\n"
                    + Func.GetExceptionText(ex, true));
            }
        }



        /// <summary>
        /// Bzgl. Ifeature_browser_emulation stellt sich Registry-Eintrag um
        /// </summary>
        public void CheckBrowserType()
        {

            // As in SetIeEmluation, step marks the stage reached for the error message.
            int step = 0;
            try
            {
                string keyPath = "SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";
                step = 1;
                OperatingSystem osInfo = System.Environment.OSVersion;
                step = 2;
                string version = osInfo.Version.Major.ToString() + "." + osInfo.Version.Minor.ToString();
                step = 3;
                // The default depends only on the OS major.minor string: "6.2" gives 10000, and
                // any other version, e.g. "6.1" or "10.0", gives 9000.
                UInt32 defZoom = (uint)(version == "6.2" ? 10000 : 9000);
                step = 4;
                RegistryKey featureControlKey = Registry.LocalMachine.OpenSubKey(keyPath, false);
                step = 5;
                // An existing value is left untouched whatever it holds, and no message is shown;
                // only a missing value gets the default.
                if (featureControlKey.GetValue(programName) == null)
                {
                    step = 61;
                    RegistryKey featureBrowserEmulationKey = Registry.LocalMachine.OpenSubKey(keyPath, true);
                    step = 62;
                    featureBrowserEmulationKey.SetValue(programName, (int)defZoom, RegistryValueKind.DWord);
                    step = 63;
                    MessageBox.Show("Die Internetbrowsereinstellungen wurden erfolgreich gesetzt.");
                }
            }
            catch (Exception ex)
            {
                // Unlike SetIeEmluation, failures here are not logged, only shown with the step
                // number.
                MessageBox.Show("Das Programm konnte nicht die erforderlichen Einstellungen \r\n"
                    + "für den Internetbrowser vornehmen. \r\n"
                    + "Bitte starten sie einmal mit Administratorrechten! (i=" + step + ")\r\n\r\n\r\n"
                    + Func.GetExceptionText( ex, true));
            }
        }

        #endregion
   
    }
}
