/*
 * Holds the application's static state and its start-up sequence: install and data paths, the
 * active project config, a lazily computed cache/licence result, and the steps that check a
 * config, reserve the HTTP port, prepare the database and start the web server. StartWithConfig
 * drives the flow, looping over TestConfig, TestAndActivatePort and database checks, with dialogs
 * for corrections, until the config passes or the user gives up. On success it saves the config,
 * rebuilds DB.Rn and RM.Rn, then calls PublishConfigAndStartWebsrv, which sets cfgProj and the
 * global server settings that page handlers read later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Math;
using Zenriren.Web;

namespace Zenriren.Project
{
    public class Rn
    {
        private static String _AppPath { get; set; }
        public static String AppPath
        {
            get
            {
                // Computed once and kept in the static field: CodeBase is a file URI of the
                // executing assembly, unescaped so that "%20" becomes a space, and its Parent is
                // the folder holding the assembly.
                if (string.IsNullOrEmpty(_AppPath))
                {
                    //bin-Dir...
                    DirectoryInfo mydir = new DirectoryInfo(Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().CodeBase).AbsolutePath));
                    _AppPath = mydir.Parent.FullName;
                }
                return _AppPath;
            }
        }
        public static String DataPath
        {
            get
            {
                // Recomputed on each read: the machine-wide application data folder with two fixed
                // subfolders appended.
                String r = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                r = DocWorker.PathCombine(r, "Melririo GmbH", "DokMan");
                return r;
            }
        }
        public static ConfigProject cfgProj { get; set; }

        private static Zenriren.Math.Parameter.DokCacheResult _dokCacheResult { get; set; }
        public static Zenriren.Math.Parameter.DokCacheResult dokCacheResult
        {
            get
            {
                // Built on first read from the document count and the user cache count; its AU
                // flag decides elsewhere whether unknown logons may be registered as users.
                if (_dokCacheResult == null)
                {
                    var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    log.Debug("dokCacheResult init...");
                    int cachedocsgot = DB.Rn.user.cache.Count;
                    _dokCacheResult = Zenriren.Math.Parameter.DokCheckCache(DB.Rn.doc.Get_Count(), cachedocsgot);
                    log.Debug("dokCacheResult done.");
                }
                return _dokCacheResult;
            }
        }
        public static void RefreshDokCache(bool force)
        {
            // Clearing the field makes the next read of dokCacheResult recompute it from current
            // counts.
            _dokCacheResult = null;
        }

        public static MethodResult TestConfig(ConfigProject c)
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            log.Debug("TestConfig Start");
            MethodResult mr = new MethodResult(false);
            mr.MessageInfo = "Config checked, ok.";

            try
            {
                // The port must lie in 80..32000 inclusive; both comparisons are always evaluated.
                if (c.WebServerPort < 80 | c.WebServerPort > 32000)
                {
                    mr.MessageError = "Bitte WebServerPort korrigieren.";
                    return mr;
                }

                ConfigProject cemtp = new ConfigProject();
                // Each missing folder is offered for creation by a dialog; if the user declines,
                // the existence checks below fail with a "nicht gefunden" error.
                if (!Directory.Exists(c.DoksDir))
                {
                    if (MessageBox.Show("Soll der Ordner " + c.DoksDir + " angelegt werden?", "Neues Directory: DoksDir", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        Directory.CreateDirectory(c.DoksDir);
                }

                if (!Directory.Exists(c.InboxDir))
                {
                    if (MessageBox.Show("Soll der Ordner " + c.InboxDir + " angelegt werden?", "Neues Directory: InboxDir", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        Directory.CreateDirectory(c.InboxDir);
                }

                if (!Directory.Exists(c.DatabaseDir))
                {
                    if (MessageBox.Show("Soll der Ordner " + c.DatabaseDir + " angelegt werden?", "Neues Directory: DatabaseDir", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        Directory.CreateDirectory(c.DatabaseDir);
                }

                if (string.IsNullOrEmpty(c.DatabaseDir) || !Directory.Exists(c.DatabaseDir))
                {
                    mr.MessageError = "Fehler, DatabaseDir nicht gefunden.";
                    return mr;
                }
                // mr is replaced by the writability result, so later messages and the final return
                // value come from these checks.
                mr = FileIo.PathWritable(c.DatabaseDir, false);
                if (mr.Errors)
                {
                    mr.MessageError = "Fehler, DatabaseDir nicht beschreibbar: " + mr.MessageError;
                    return mr;
                }

                if (string.IsNullOrEmpty(c.InboxDir) || !Directory.Exists(c.InboxDir))
                {
                    mr.MessageError = "Fehler, InboxDir nicht gefunden.";
                    return mr;
                }
                mr = FileIo.PathWritable(c.InboxDir, false);
                if (mr.Errors)
                {
                    mr.MessageError = "Fehler, InboxDir nicht beschreibbar: " + mr.MessageError;
                    return mr;
                }

                if (string.IsNullOrEmpty(c.DoksDir) || !Directory.Exists(c.DoksDir))
                {
                    mr.MessageError = "Fehler, DoksDir nicht gefunden.";
                    return mr;
                }
                mr = FileIo.PathWritable(c.DoksDir, false);
                if (mr.Errors)
                {
                    mr.MessageError = "Fehler, DoksDir nicht beschreibbar: " + mr.MessageError;
                    return mr;
                }

                // Web content comes either from WwwDir or from the content database file, so only
                // the source in use must exist.
                if (c.HttpContentFromDir)
                {
                    if (!Directory.Exists(c.WwwDir))
                    {
                        mr.MessageError = "WwwDir - not Exists: " + c.WwwDir;
                        return mr;
                    }
                }
                else
                {
                    if (!File.Exists(DbWeb.Rn.DbCfg.Database))
                    {
                        mr.MessageError = "Content.Db - not Exists: " + DbWeb.Rn.DbCfg.Database;
                        return mr;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.PpString());
                mr.MessageError = ex.PpString(false);
            }

            return mr;
        }
        public static MethodResult TestAndActivatePort(int newPort, int oldPort)
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            log.Debug("TestAndActivatePort");
            MethodResult result = new MethodResult(false);
            result.Message = "";
            // Reserved ports are rejected before any reservation is touched.
            if (NethShHttp.IsReservedPort(newPort))
            {
                result.MessageError = "Der Port:" + newPort.ToString() + " ist ein reservierter Port, bitte wählen Sie einen anderen!";
                return result;
            }

            NethShHttp shttp = new NethShHttp(newPort, "Jeder");
            // If a reservation already exists and the port is unchanged, nothing else is done;
            // with a changed port the existing reservation is reused and the old one is still
            // released below.
            if (shttp.PortExists())
            {
                log.Debug("Portfreigabe für " + newPort + " gefunden.");

                //Wir hatten den GLeichen Port vorher auch
                if (newPort == oldPort)
                {
                    log.Debug("Port ist korrekt freigegeben.");
                    return result;
                }

                log.Warn("Der Port ist bereits freigegeben ... obwohl Portwechsel");
            }
            else
            {
                log.Debug("Portfreigabe für " + newPort + " nicht gefunden.");
                // A port already used under another path only adds a warning message; the
                // reservation is still attempted.
                if (!shttp.PortFree())
                {
                    log.Debug("Der Port wird bereits genutzt mit anderem /Unterverzeichnis");
                    result.Message = "Der Port:" + newPort.ToString() + " wird bereits mit Unterverzeichnis genutzt, es kann zu Fehler kommen, bitte testen Sie!";
                }

                log.Debug("Portfreigabe " + newPort + " add ...");
                if (!shttp.PortAdd())
                {
                    result.MessageError = "Der Port:" + newPort.ToString() + " kann nicht werden. Bitte wählen Sie einen anderen!";

                }
                else
                {
                    log.Debug("Port " + newPort.ToString() + " erfolgreich hinzugefügt");

                }
            }

            //Jetzt noch den alten Port aufheben :
            if ((!result.Errors) && oldPort != 0 && oldPort != newPort)
            {
                log.Debug("Alte Portfreigabe " + oldPort + " prüfen ...");
                NethShHttp shttpOld = new NethShHttp(oldPort, "Jeder");
                if (shttpOld.PortExists())
                {
                    if (!shttpOld.PortDel())
                    {
                        log.Error("Die alte Portfreigabe:" + oldPort.ToString() + " konnte nicht aufgehoben werden.");
                    }
                    else
                    {
                        log.Debug("Die alte Portfreigabe:" + oldPort.ToString() + " wurde gelöscht.");
                    }

                }
                else
                {
                    log.Debug("Alte Portfreigabe existiert nicht.");
                }

            }

            log.Debug("Port fertig, Result=" + result.Message);

            return result;
        }
        public static MethodResult WECH_TestOrCreateDatabase(ConfigProject c, Boolean doCreateUpdate)
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            log.Debug("TestOrCreateDatabase");

            DB db = new DB(c.GetDbConfig());

            // If the database is found, that result is returned unchanged; structure test and
            // default content run only for a missing database when doCreateUpdate is set.
            MethodResult r = db.DatabaseExists();
            if (r.Errors)
            {
                if (doCreateUpdate)
                {
                    r = db.TableStrucTest();
                    if (!r.Errors)
                        r = db.DefaultDbContentInsert(c);
                    else
                        log.Debug("Error, Skip Insert Default Content");
                }
            }
            return r;
        }

        public static MethodResult PublishConfigAndStartWebsrv(ConfigProject c)
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            MethodResult r = new MethodResult(false);
            // Schritt 3 : Auch Prüfung doch nur mit den richtigen (neuen) Werten...
            try
            {
                // Publishing cfgProj here is what later requests read, for example the upload
                // page's InboxDir.
                cfgProj = c;

                DB.Rn = new DB(c.GetDbConfig());

                DokWeb.MyWeb.loaderFile = null;
                // Chooses between the directory-based and the database-based content loader
                // according to HttpContentFromDir.
                if (c.HttpContentFromDir)
                    HttpSrv2.Rn.ContentLoader = DokWeb.MyWeb.loaderFile;
                else
                    HttpSrv2.Rn.ContentLoader = DokWeb.MyWeb.loaderDb;

                HttpSrv2.Rn.port = c.WebServerPort;
                HttpSrv2.Rn.HostName = c.WebHostname;
                // Authentication defaults to none and switches to NTLM only for WindowsAnmeldung.
                HttpSrv2.Rn.AuthScheme = HttpSrvAuthScheme.None;
                if (c.Authentifizierung == DokAuthScheme.WindowsAnmeldung)
                    HttpSrv2.Rn.AuthScheme = HttpSrvAuthScheme.Ntlm;

                HttpSrv2.Rn.Debug_Footer_ReqVars = false;
                HttpSrv2.Rn.Start();

                r.MessageInfo = "Config aktiviert, Db gestartet, Webserver gestartet.";
            }
            catch (Exception ex)
            {
                log.Error(ex.PpString());
                r.MessageError = ex.PpString();
            }

            return r;
        }
        public static MethodResult StartWithConfig(ConfigProject c, Boolean forcePopup)
        {
            var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // With forcePopup the settings dialog opens on the first pass; otherwise the given
            // config is tested first and the dialog appears only after an error the user agrees to
            // correct.
            Boolean retry = forcePopup;
            MethodResult r;
            ConfigProject cnew = c.Clone();
            do
            {
                try
                {
                    // cold keeps a copy of the current candidate to hand to the dialog, which
                    // returns the edited config in cnew.
                    ConfigProject cold = cnew.Clone(); //cold ist für uns wichtig, da wir in der seriure gleich überschreiben ...
                    if (retry)
                    {
                        cnew = Form_Einstellungen.OpenDialog(cold, out retry);
                    }

                    r = TestConfig(cnew);
                    if (!r.Errors)
                    {
                        // The port is compared with c.WebServerPort, the port of the config passed
                        // in, since c is only replaced on success, which also ends the loop.
                        r = TestAndActivatePort(cnew.WebServerPort, c.WebServerPort);
                    }

                    DB db = null;
                    if (!r.Errors)
                    {
                        db = new DB(cnew.GetDbConfig());
                        r = db.DatabaseExists();
                        if (r.Errors)
                        {
                            if (MessageBox.Show("Keine vorhandene Dokument-Datenbank gefunden, soll eine neue Datenbank angelegt werden?", "Neue Datenbank", MessageBoxButtons.OKCancel) != DialogResult.OK)
                            {
                                r.MessageError = "Keine Datenbank vorhanden.";
                            }
                            else
                            {
                                // Accepting creation clears the error so the structure test and
                                // default content insert below run against the new database.
                                r = new MethodResult(false, "Datenbank wird erstellt");
                            }
                        }
                    }

                    // Die Struktur muss auf Kompatibilität getestet werden !!!!
                    if (!r.Errors)
                    {
                        r = db.TableStrucTest();
                    }

                    if (!r.Errors)
                    {
                        r = db.DefaultDbContentInsert(cnew);
                    }

                }
                catch (Exception ex)
                {
                    log.Error(ex.PpString(true));
                    r = new MethodResult(true, ex.PpString(true));
                }

                // After an error the user chooses whether to edit the settings; OK sets retry and
                // loops back into the dialog, Cancel leaves the loop with the error.
                if (r.Errors)
                {
                    //Fehler.... also konfig prüfen
                    log.Debug("Check Retry ?");
                    retry = (MessageBox.Show(r.MessageError + "\r\n\r\nWollen Sie die Einstellungen korrigieren?", "Fehler in den Einstellungen", MessageBoxButtons.OKCancel) == DialogResult.OK);
                }
                else
                {
                    log.Debug("Save new Config");
                    c = cnew;
                    // Saved once, only after every check passed; the existing comment gives the
                    // reason.
                    c.Save(); //Nur einmal, sonst hauen die Defaultwerte mit ReadOnly rein

                    log.Debug("Flush DB.Rn, RM.Rn");
                    DB.Rn = new DB(c.GetDbConfig());
                    RM.Rn.ReInitalize();
                }
            } while (r.Errors & retry);
            log.Debug("Exit Confit loop ...");

            if (!r.Errors)
            {
                Form_Progress.Tx("Dok-Server wird gestartet.");
                r = PublishConfigAndStartWebsrv(c);

                // Testbackup nach 15 Sekunden erstmalig durchführen ...
                DelayedCall dcbkadd = new DelayedCall(DateTime.Now.AddSeconds(15), DB.Rn.CheckDbBackup, "DbBackup");
                DelayedCallMan.Rn.Remove(dcbkadd.Name);
                DelayedCallMan.Rn.Add(dcbkadd);

                Form_Progress.Tx("Dok-Server gestartet.");
                Form_Progress.EnableClose(true);
            }

            return r;
        }
    }
}
