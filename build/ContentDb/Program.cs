using System;
using System.IO;
using Zenriren.FrData;
using Zenriren.Project;

namespace ContentDb
{
    /// <summary>
    /// Build step: "ContentDb wwwDir contentDbFile" fills the table scripts of Content.db with the
    /// files of wwwDir through the program's own DbWeb.Refresh_Scripts.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            FrDbmsManager.Rn.CheckDlls();
            Rn.cfgProj = new ConfigProject() { WwwDir = Path.GetFullPath(args[0]) };
            DbWeb.Rn.DbCfg.Database = Path.GetFullPath(args[1]);
            DbWeb.Rn.Refresh_Scripts();

            int count = DbWeb.Rn.Db.Get_Table("scripts").Get_Count();
            int files = Directory.GetFiles(args[0], "*.*", SearchOption.AllDirectories).Length;
            Console.WriteLine("Content.db: " + count + " of " + files + " files");
            return count == files ? 0 : 1;
        }
    }
}
