/*
 * Runs project-level checks against a real document database created in a new temporary folder:
 * licence gating, automatic database backups and how many of them are kept, and the settings and
 * port checks. Each test first calls ProjectEnv.Create, which sets Rn.cfgProj and DB.Rn, so the
 * tests share that program-wide state and each run replaces whatever the previous test set.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zenriren.Basic;
using Zenriren.FrData;
using Zenriren.Math;
using Zenriren.Project;

namespace DokMan.Tests
{
    /// <summary>
    /// A document database and settings in a temporary folder, set as the program's own.
    /// </summary>
    static class ProjectEnv
    {
        /// <summary>
        /// Steps run in order: the folders exist before DB is built from the configuration, and the
        /// table structure test must pass before the document cache is refreshed.
        /// </summary>
        public static ConfigProject Create()
        {
            FrDbmsManager.Rn.CheckDlls();
            string root = TestDir.Create();
            var cfg = new ConfigProject()
            {
                InboxDir = Path.Combine(root, "InboxDir"),
                DoksDir = Path.Combine(root, "DoksDir"),
                DatabaseDir = Path.Combine(root, "DatabaseDir"),
                WwwDir = Path.Combine(root, "www"),
                HttpContentFromDir = true,
                WebServerPort = WebTests.FreePort(),
            };
            foreach (string dir in new[] { cfg.InboxDir, cfg.DoksDir, cfg.DatabaseDir, cfg.WwwDir }) Directory.CreateDirectory(dir);
            Rn.cfgProj = cfg;
            DB.Rn = new DB(cfg.GetDbConfig());
            Assert.False(DB.Rn.TableStrucTest().Errors);
            Rn.RefreshDokCache(true);
            return cfg;
        }
    }

    public class ProjectTests
    {
        [Fact]
        public void D3_Licence_Reports_Unlicensed_And_Keeps_Gates_Shut()
        {
            ProjectEnv.Create();
            Parameter.Init("LICENSE_PARAMETER_KEY", Rn.DataPath);
            string err = null;
            // Without a licence, IsRealInt fails and writes its message into err.
            Assert.False(Parameter.IsRealInt(-1, ref err));
            Assert.Equal("Keine gültige Lizenz vorhanden.", err);

            Parameter.SetDefault(439);
            Parameter.Refresh();
            Rn.RefreshDokCache(true);
            // After a default is set and the parameters are refreshed, the rebuilt cache still
            // keeps both flags false and carries the same licence message as its name.
            Assert.False(Rn.dokCacheResult.AD);
            Assert.False(Rn.dokCacheResult.AU);
            Assert.Equal(err, Rn.dokCacheResult.Name);
            Assert.StartsWith("Nicht lizenziert", Parameter.ToString());
        }

        [Fact]
        public void D7_DbBackup_Copies_The_Db_And_Keeps_The_Newest()
        {
            ConfigProject cfg = ProjectEnv.Create();
            // a copy that fails (an old file under this minute's name) still leaves the next run
            // scheduled
            string[] taken = new[] { DateTime.Now, DateTime.Now.AddMinutes(1) }
                .Select(t => Path.Combine(cfg.DatabaseDir, "DokMan-Autobackup-" + t.ToString("yyMMdd-HHmm") + ".db")).ToArray();
            // Both this minute's and the next minute's names are taken, so the clash holds even if
            // the clock turns over before CheckDbBackup runs.
            foreach (string file in taken)
            {
                File.WriteAllText(file, "alt");
                File.SetLastWriteTime(file, DateTime.Now.AddHours(-7));
            }
            // Removing the scheduled call first makes the later Contains check prove that this run
            // scheduled it again.
            DelayedCallMan.Rn.Remove("DbBackup");
            DB.Rn.CheckDbBackup();
            Assert.True(DelayedCallMan.Rn.Contains("DbBackup"));
            foreach (string file in taken) File.Delete(file);

            // Twelve older backups with last-write times one to twelve days back.
            for (int i = 1; i <= 12; i++)
            {
                string old = Path.Combine(cfg.DatabaseDir, "DokMan-Autobackup-0001" + i.ToString("00") + "-1200.db");
                File.WriteAllText(old, "alt");
                File.SetLastWriteTime(old, DateTime.Now.AddDays(-i));
            }

            DB.Rn.CheckDbBackup();
            var backups = new DirectoryInfo(cfg.DatabaseDir).GetFiles("DokMan-Autobackup-*.db").OrderByDescending(f => f.LastWriteTime).ToList();
            // Thirteen files exist after the new copy and eleven remain; the newest has the
            // database file's size, and the one dated twelve days back is among those removed.
            Assert.Equal(11, backups.Count);
            Assert.Equal(new FileInfo(DB.Rn.DbCfg.Database).Length, backups[0].Length);
            Assert.DoesNotContain(backups, f => f.Name.Contains("000112"));
            Assert.True(DelayedCallMan.Rn.Contains("DbBackup"));

            DB.Rn.CheckDbBackup();
            var kept = new DirectoryInfo(cfg.DatabaseDir).GetFiles("DokMan-Autobackup-*.db");
            // A further run brings the count from eleven down to ten, and the earlier newest copy
            // is still there.
            Assert.Equal(10, kept.Length);
            Assert.Contains(kept, f => f.Name == backups[0].Name);
        }

        [Fact]
        public void D1_D2_Settings_Checks_And_Port_Reservation()
        {
            ConfigProject cfg = ProjectEnv.Create();
            Assert.False(Rn.TestConfig(cfg).Errors);
            // 70000 is above the TCP maximum of 65535, so the check names the port.
            cfg.WebServerPort = 70000;
            Assert.Equal("Bitte WebServerPort korrigieren.", Rn.TestConfig(cfg).MessageError);
            cfg.WwwDir = Path.Combine(cfg.WwwDir, "fehlt");
            cfg.WebServerPort = 8080;
            // With the port valid again, the missing www folder alone still produces errors.
            Assert.True(Rn.TestConfig(cfg).Errors);

            StubPath.Use();
            int port = WebTests.FreePort(), next = WebTests.FreePort();
            // Activating a free port with 0 as the previous one reserves it; activating the same
            // port again passes, and moving to next releases the old port and reserves the new
            // one.
            Assert.False(Rn.TestAndActivatePort(port, 0).Errors);
            Assert.True(new Zenriren.Web.NethShHttp(port).PortExists());
            Assert.False(Rn.TestAndActivatePort(port, port).Errors);
            Assert.False(Rn.TestAndActivatePort(next, port).Errors);
            Assert.False(new Zenriren.Web.NethShHttp(port).PortExists());
            Assert.True(new Zenriren.Web.NethShHttp(next).PortExists());
            // Port 135 is refused, and the message names it as a reserved port.
            Assert.Contains("reservierter Port", Rn.TestAndActivatePort(135, next).MessageError);
        }
    }
}
