/*
 * Holds SQL statements as named text slots and converts between those slots and full text. The
 * FrSqlParts constructor splits a SELECT, UPDATE, INSERT or DELETE string into slots by cutting
 * keywords off its end. Get_Sql and the per-command getters join the slots again, padding each one
 * with spaces. Which command a parts object holds comes only from which table slot is filled.
 * FrOrderBy pairs a column with a sort direction and compares by column name, and
 * GetTableNameFromSql picks the word after the first FROM as a table name.
 */
using Zenriren.Basic;
using System;
using System.Linq;
using System.Reflection;

namespace Zenriren.FrData
{
  public class FrOrderBy : IEquatable<FrOrderBy>, IComparable<FrOrderBy>
  {

    public string ColumnName { get; set; }
    public FrOrderTyp OrderDir { get; set; }

    public FrOrderBy() { }

    public FrOrderBy(string _columnName, FrOrderTyp _orderDir)
    {
      ColumnName = _columnName;
      OrderDir = _orderDir;
    }
    public FrOrderBy(string _columnName)
    {
      ColumnName = _columnName;
      OrderDir = FrOrderTyp.Asc;
    }

    /// <summary>
    /// Ascending is the default and is left out, so Id with Asc gives "Id", and any other direction
    /// appends its enum name after a space.
    /// </summary>
    public string ToString()
    {
      if (String.IsNullOrEmpty(ColumnName)) return "NULL";
      return ColumnName + (OrderDir == FrOrderTyp.Asc ? "" : " " + OrderDir.ToString());
    }

    public FrOrderBy Clone()
    {
      FrOrderBy r = new FrOrderBy()
      {
        ColumnName = ColumnName,
        OrderDir = OrderDir
      };
      return r;
    }

    //==============
    #region Equatable
    public override int GetHashCode()
    {
      // Hashing, equality and ordering all use ColumnName alone, so two entries for the same
      // column with different directions count as equal.
      return ColumnName.GetHashCode();
    }

    public bool Equals(FrOrderBy other)
    {
      return ColumnName.Equals(other.ColumnName);
    }

    #endregion

    #region IComparable

    public int CompareTo(FrOrderBy other)
    {
      // Ordering uses the culture-sensitive string.CompareTo, while Equals above compares
      // ordinally.
      return ColumnName.CompareTo(other.ColumnName);
    }


    #endregion
  }



  public class FrSqlParts
  {
    #region CustomAccessors
    public FrSqlCmdType Typ
    {
      get
      {
        // Checked in this order, so Select wins when several table slots are filled; with none
        // filled the type is Empty and Get_Sql returns an empty string.
        if (!String.IsNullOrEmpty(Select_4b_FromTable)) return FrSqlCmdType.Select;
        else if (!String.IsNullOrEmpty(update_1b_TableName)) return FrSqlCmdType.Update;
        else if (!String.IsNullOrEmpty(delete_2_fromTableName)) return FrSqlCmdType.Delete;
        else if (!String.IsNullOrEmpty(insert_2_intoTableName)) return FrSqlCmdType.Insert;
        else return FrSqlCmdType.Empty;
      }
    }
    public string Get_Sql()
    {
      if (Typ == FrSqlCmdType.Select) return Select_Get();
      else if (Typ == FrSqlCmdType.Delete) return delete_Get();
      else if (Typ == FrSqlCmdType.Update) return update_Get();
      else if (Typ == FrSqlCmdType.Insert) return insert_Get();
      else return "";
    }
    #endregion


    public FrSqlParts()
    { }

    public FrSqlParts(string SqlText)
    {
      var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
      // Line breaks become spaces so that keywords on separate lines are still found with their
      // surrounding spaces, and one trailing semicolon is removed. The text must hold at least one
      // non-space character, since the last character is read directly.
      string s = SqlText.Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " ");
      s = s.Trim();
      if (s[s.Length - 1] == ';') s = s.Substring(0, s.Length - 1);

      string[] idx;

      //---------
      if (s.StartsWith(FrSqlCmdType.Select.ToString(), StringComparison.OrdinalIgnoreCase))
      {
        string sp = s.Substring("select".Length).Trim();

        // 2-Before Fields
        if (sp.IndexOf("distinct", StringComparison.InvariantCultureIgnoreCase) == 0)
        {
          Select_2_BeforeFlds = " DISTINCT ";
          sp = sp.Substring("distinct".Length).Trim();
        }

        // last = >> separate first !! limit
        idx = FrFunc.Split2ByWord(sp, " limit ", true);
        if (idx.Length == 2)
        {
          Select_7_AfterOrder = " LIMIT " + idx[1];
          sp = idx[0];
        }

        // >>  dann separate second order by
        idx = FrFunc.Split2ByWord(sp, " order by ", true);
        if (idx.Length == 2)
        {
          Select_6_OrderBy = " ORDER BY " + idx[1];
          sp = idx[0];
        }

        // >> dann where
        idx = FrFunc.Split2ByWord(sp, " where ", true);
        if (idx.Length == 2)
        {
          Select_5_Where = " WHERE " + idx[1];
          sp = idx[0];
        }

        // >> dann from
        idx = FrFunc.Split2ByWord(sp, " from ", true);
        if (idx.Length == 2)
        {
          Select_4b_FromTable = idx[1];
          sp = idx[0];
        }

        // Whatever remains after the cuts becomes the field list, including any text the cuts did
        // not recognise.
        Select_3_Flds = sp;
      }

      //---------
      else if (s.StartsWith(FrSqlCmdType.Update.ToString(), StringComparison.OrdinalIgnoreCase))
      {
        string sp = s.Substring("update".Length).Trim();

        // siparate end where
        idx = FrFunc.Split2ByWord(sp, " where ", true);
        if (idx.Length == 2)
        {
          update_4_Where = " WHERE " + idx[1];
          sp = idx[0];
        }

        // separate table name and set
        idx = FrFunc.Split2ByWord(sp, " set ", false);
        // Without a SET the method stops with no table name, so Typ stays Empty and only the WHERE
        // slot is filled.
        if (idx.Length == 2)
        {
          update_1b_TableName = idx[0];
          sp = idx[1];
        }
        else
        {
          return;
        }

        update_3_FldAssign = sp;

      }

      //---------
      else if (s.StartsWith(FrSqlCmdType.Insert.ToString(), StringComparison.OrdinalIgnoreCase))
      {
        // Insert and delete skip a fixed prefix length, so their text is expected to start with
        // "insert into" or "delete from" written with one space between the words.
        string sp = s.Substring("insert into".Length).Trim();

        // separate end values
        idx = FrFunc.Split2ByWord(sp, " values ", true);
        if (idx.Length == 2)
        {
          insert_5_valuelist = idx[1];
          sp = idx[0];
        }

        // separate table name and field list
        idx = FrFunc.Split2ByWord(sp, "(", false);
        // The text before the splitting bracket becomes the table name, and the field list gets
        // the bracket back; without a split the method stops, so Typ stays Empty.
        if (idx.Length == 2)
        {
          insert_2_intoTableName = idx[0];
          insert_3_FieldList = "(" + idx[1];
        }
        else
        {
          return;
        }
      }

      //---------
      else if (s.StartsWith(FrSqlCmdType.Delete.ToString(), StringComparison.OrdinalIgnoreCase))
      {
        string sp = s.Substring("delete from".Length).Trim();

        // siparate end where
        idx = FrFunc.Split2ByWord(sp, " where ", true);
        if (idx.Length == 2)
        {
          delete_3_where = " WHERE " + idx[1];
          sp = idx[0];
        }

        delete_2_fromTableName = sp;
      }


    }

    public FrSqlParts Clone()
    {
      var res = new FrSqlParts();
      Zenriren.Basic.Func.ObjectCopyProperties(this, res);
      return res;
    }

    /// <summary>
    /// Pads a slot with one space on each side so joined slots never run together; null yields
    /// nothing, but an empty string yields two spaces, so the output can carry extra blanks.
    /// </summary>
    string v(string s)
    {
      if (s != null)
      {
        return " " + s + " ";
      }
      else return "";
    }
    //-------------------------------------
    #region Select

    //1-Select
    public string Select_1_Select { get; set; }
    //2 Functionparts<
    public string Select_2_BeforeFlds { get; set; }
    //3 Flds3
    public string Select_3_Flds { get; set; }
    //4 from
    public string Select_4_From { get; set; }

    //4 Fromtable
    public string Select_4b_FromTable { get; set; }

    //5 Where
    public string Select_5_Where { get; set; }
    //6 Order by
    public string Select_6_OrderBy { get; set; }
    //7 After_Order
    public string Select_7_AfterOrder { get; set; }

    public string Select_Get()
    {
      // FROM is always written, even when no table slot is filled.
      string res = "SELECT " + v(Select_2_BeforeFlds) + v(Select_3_Flds) + " FROM " + v(Select_4b_FromTable)
          + v(Select_5_Where) + v(Select_6_OrderBy) + v(Select_7_AfterOrder);
      return res;
    }
    #endregion


    //--------------------------------------
    #region Update
    public string update_1_Update { get; set; }

    public string update_1b_TableName { get; set; }

    public string update_2_Set { get; set; }

    public string update_3_FldAssign { get; set; }

    public string update_4_Where { get; set; }

    public string update_Get()
    {
      return "UPDATE " + v(update_1b_TableName)
          + " SET " + v(update_3_FldAssign)
          + v(update_4_Where);
    }
    #endregion

    //---------------------------------
    #region Insert
    public string insert_1_insertInto { get; set; }

    public string insert_2_intoTableName { get; set; }

    public string insert_3_FieldList { get; set; }

    public string insert_4_values { get; set; }

    public string insert_5_valuelist { get; set; }

    public string insert_Get()
    {
      return "INSERT INTO " + v(insert_2_intoTableName) + v(insert_3_FieldList)
          + " VALUES " + v(insert_5_valuelist);
    }
    #endregion

    //------------------------------------
    #region Delete
    public string delete_1_deleteFrom { get; set; }

    public string delete_2_fromTableName { get; set; }

    public string delete_3_where { get; set; }

    public string delete_Get()
    {
      return "DELETE FROM " + v(delete_2_fromTableName) + v(delete_3_where);
    }
    #endregion

    //-------------------------------

    public static string GetTableNameFromSql(string sql)
    {
      // Example: in "select * from orders where x=1" the match starts at 8, the name starts 6
      // later at 14 and ends at the space at 20, giving "orders". Without " from ", or on an
      // exception, which is logged, the default name is returned.
      string res = "tableselect";   // Potwntial defaultname if no from-clause
      try
      {
        string s = sql.Replace("\r", " ").Replace("\n", " ").Replace("(", " ");
        int idx = s.IndexOf(" from ", StringComparison.CurrentCultureIgnoreCase);
        if (idx < 0) return res;
        idx += 6;
        int idxEnd = s.IndexOf(" ", idx + 1);
        if (idxEnd < 0) idxEnd = s.Length;
        res = s.Substring(idx, idxEnd - idx).Trim();

      }
      catch (Exception ex)
      {
        var log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        log.Error("Error extracting Tablename: " + ex.PpString());
      }
      return res;
    }

  }
}
