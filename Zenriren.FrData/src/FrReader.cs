/*
 * Runs an SQL command on an FrDb and hands back its result rows one at a time as FrRows. The
 * constructor only prepares the connection, command and parameters. The first access to Reader
 * opens the connection and executes the command, and the first access to tabStruc builds the
 * column layout from the reader's fields. Get_NextRows pulls up to a given number of rows through
 * Get_NextRow.
 */
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using Zenriren.Basic;

namespace Zenriren.FrData
{
    public class FrReader
    {
        public FrDb Db { get; set; }
        public DbCommand Cmd { get; set; }
        private FrTabstruc _tabStruc { get; set; }
        /// <summary>
        /// Built once from the reader's field names, types and ordinals. Reading it executes the
        /// command if that has not happened yet.
        /// </summary>
        public FrTabstruc tabStruc
        {
            get
            {
                if (_tabStruc == null)
                {

                    log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                    _tabStruc = new FrTabstruc(Db, "ReaderStruc");
                    List<FrColumn> _columns = new List<FrColumn>();
                    for (int i = 0; i < Reader.FieldCount; i++)
                    {
                        FrColumn newCol = new FrColumn(Reader.GetName(i), Reader.GetFieldType(i));
                        newCol.Ordinal = i;
                        _columns.Add(newCol);
                    }
                    _tabStruc.Columns = _columns.ToArray();
                    _tabStruc.InitalizeAfterColumnSettings();
                }
                return _tabStruc;
            }
        }
        private DbConnection Connection { get; set; }
        private DbDataReader _reader { get; set; }
        public DbDataReader Reader
        {
            get
            {
                // Opens the connection and executes only on first use. CmdBehaviour therefore has
                // to be set before anything touches Reader, tabStruc or Get_NextRow.
                if (_reader == null)
                {
                    Connection.Open();
                    _reader = Cmd.ExecuteReader(CmdBehaviour);
                }
                return _reader;
            }
        }
        public CommandBehavior CmdBehaviour = CommandBehavior.Default;

        public FrReader(FrDb db, string sqltext, Zenriren.Basic.KeyValueList parameterSql)
        {
            log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Db = db;
            Connection = Db.Connection();
            Cmd = Db.Command(sqltext, Connection);
            // Binds the key/value pairs as parameters of the command.
            Cmd = Db.Exe_CommandAddPara(Cmd, parameterSql);

            log.Debug("Reader Prepared...");
        }

        public FrReader(FrDb db, FrParaStatement frStat):
            this (db, frStat.Sqltext, frStat.Parameters_ToKeyValue())
            {
            }

        /// <summary>
        /// Gets(reads) the next row from fr.Reader, gets row from connected datareader
        /// </summary>
        public FrRow Get_NextRow()
        {
            // Advances the shared reader, so each call consumes one row.
            var read = Reader.Read();
            if (read)
            {
                object[] values = new object[tabStruc.ColumnCount];
                Reader.GetValues(values);
                FrRow erg = new FrRow(tabStruc, values);
                // Rows read from the database are marked as existing. At the end of the data, a
                // fresh row from tabStruc.New_Row() is returned instead of null.
                erg.IsNewRow = false;
                return erg;
            }
            else
            {
                return tabStruc.New_Row();
            }
        }
        public List<FrRow> Get_NextRows(int rowCount)
        {
            int i = 0;
            bool go = true;
            List<FrRow> erg = new List<FrRow>();
            // Stops after rowCount rows, or earlier at the first row marked new, which marks the
            // end of the data. For example, 10 requested with 4 left returns 4, and a rowCount of
            // 0 returns an empty list without reading.
            while (i < rowCount & go)
            {
                FrRow nextrow = Get_NextRow();
                if (nextrow.IsNewRow)
                {
                    go = false;
                }
                else
                {
                    erg.Add(nextrow);
                    i++;
                }
            }
            return erg;

        }
    }
}
