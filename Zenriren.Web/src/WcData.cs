/*
 * Builds form controls, hidden key fields and client script data for one FrRow. Element ids come
 * from Get_Id, which combines the row's table name with a column name. The GetControl overloads
 * either choose a control kind from the column's data type or take one from the caller; the typed
 * overload then reads the field as a string, creates the matching control and wraps it with its
 * label. AllDisabled supplies the disabled flag to every overload that does not take one.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;

using Zenriren.Basic;
using Zenriren.FrData;

namespace Zenriren.Web
{
    public class WcData
    {

        public WcData(FrRow _row)
        {
            this.row = _row;
            this.AllDisabled = false;
        }

        public FrRow row { get; set ;}
        public bool AllDisabled { get; set; }


        public string Get_Id(string fldName)
        {
            // Table "Orders" and field "Name" give "wc_Orders_Name"; the primary-key input uses
            // just "wc_Orders".
            return "wc_" + row.Tabstruc.TableName + "_" + fldName;
        }


        public WcDataControl GetControl(string fldName, string label)
        {
            return GetControl(fldName, label, this.AllDisabled);
        }

        public WcDataControl GetControl(string fldName, string label , bool _disabled)
        {

            if (!row.Tabstruc.ContainsColumn(fldName))
            {
                // An unknown name fails here, whereas the typed overload looks the column up
                // without this check.
                throw new Exception("No Column: " + fldName);
            }
            FrColumn col = row.Tabstruc.GetColumn(fldName);
            // The caller's name is replaced by the column's own ColumnName, so ids and row lookups
            // use that spelling.
            fldName = col.ColumnName;

            if (col.DataType() == typeof(String))
            {
                // Strings longer than 255 get a textarea: a MaxLength of 256 gives Textarea, and
                // 255 gives Text.
                if ((col.MaxLength > 255))
                {
                    // Textarea
                    return GetControl(fldName, label, WcControlTyp.Textarea, _disabled);
                }
                else
                {
                    // String
                    return GetControl(fldName, label, WcControlTyp.Text, _disabled);
                }
            }
            else if (col.DataType() == typeof(DateTime))
            {
                // DateTime
                return GetControl(fldName, label, WcControlTyp.DateTime, _disabled);
            }
            else
            {
                // Can't find the typ, falling back to string.
                return GetControl(fldName, label, WcControlTyp.Text, _disabled);
            }
        }


        public WcDataControl GetControl(string fldName, string label, Dictionary<string, string> Options)
        {
            return GetControl(fldName, label, Options, this.AllDisabled);
        }

        public WcDataControl GetControl(string fldName, string label, Dictionary<string,string> Options, bool _disabled)
        {
            WcDataControl _Ctl;
            _Ctl = GetControl(fldName, label, WcControlTyp.Select, _disabled);
            // The Select-typed overload creates a WcControlSelect, so the ControlSelect cast
            // holds; the options replace the null OptionList left by that constructor.
            _Ctl.ControlSelect.OptionList = Options;
            return _Ctl;
        }


        public WcDataControl GetControl(string fldName, string label , WcControlTyp _typ)
        {
            return GetControl(fldName, label, _typ , this.AllDisabled);
        }

        public WcDataControl GetControl(string fldName, string label, WcControlTyp _typ, bool _disabled)
        {

            fldName = row.Tabstruc.GetColumn(fldName).ColumnName;

            WcControl _wcControl ;

            // Each case reads the field as a string; the DateTime control parses that string
            // itself and keeps MinValue when parsing fails.
            switch (_typ)
            {
                case WcControlTyp.Text:
                    _wcControl = new WcControlText(Get_Id(fldName), row.Get<String>(fldName));
                    break;
                
                case WcControlTyp.Textarea:
                    _wcControl = new WcControlTextarea(Get_Id(fldName), row.Get<String>(fldName));
                    break;

                case WcControlTyp.YesNo:
                case WcControlTyp.CheckBox:
                    // YesNo and CheckBox produce the same control class.
                    _wcControl = new WcControlYesNo(Get_Id(fldName), row.Get<String>(fldName));
                    break;
                
                case WcControlTyp.Select:
                    _wcControl = new WcControlSelect(Get_Id(fldName), row.Get<String>(fldName));
                    break;

                case WcControlTyp.DateTime:
                    _wcControl = new WcControlDateTime(Get_Id(fldName), row.Get<String>(fldName));
                    break;

                default:
                    _wcControl = new WcControlText(Get_Id(fldName), row.Get<String>(fldName));
                    break;
            
            }

            _wcControl.IsDataControl = true;
            _wcControl.Disabled = _disabled;
            return new WcDataControl(label, _wcControl);
        }

        public HtmlTag GetRowPrimaryKeyHidden()
        {
            HtmlTag h = new HtmlTag("input") { type = "hidden", id = "wc_" + row.Tabstruc.TableName };
            var pk = row.Tabstruc.PriKey();
            FrColumn pkCol = row.Tabstruc.GetColumn(pk);
            h.Data("primarykeyfield", pkCol.ColumnName);
            // The value is the row's Id, while data-primarykeyfield names the key column, so the
            // page carries both the key value and its column name.
            h.Value = row.Id.ToString();
            return h;
        }

        public void Add_RowPrimaryKeyHidden(ContentBuilder c)
        {
            c.c = GetRowPrimaryKeyHidden().Get();
        }


        public void Add_RowPrimaryKeyHidden(System.Text.StringBuilder c)
        {
            c.Append(GetRowPrimaryKeyHidden().Get());
        }


        /// <summary>
        /// The parameter is passed by ref because strings are immutable; without ref the caller's
        /// variable would keep the old text.
        /// </summary>
        public void Add_RowPrimaryKeyHidden(ref String c)
        {
            c += GetRowPrimaryKeyHidden().Get();
        }


        public void Add_HeadRecordData(HtmlHeadScripts headScripts)
        {
            String Tablename = row.Tabstruc.TableName;
            String rec_varname = Tablename + "_rec";
            // For table "Orders" the record becomes the script variable Orders_rec, and on load it
            // is stored under WC.DataRows['Orders']. The cast throws InvalidCastException if
            // ToDict returns another dictionary type.
            headScripts.Add_JsonVar(rec_varname, (Dictionary<string, object>)row.ToDict());
            headScripts.Add_OnLoad("WC.DataRows['" + Tablename + "'] = " + rec_varname + ";");

        }


    
    }


}
