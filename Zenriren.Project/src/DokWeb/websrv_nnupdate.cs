/*
 * Holds a table name, a key field with its Guid value, and a second field with a list of string
 * values.
 */
using System;
using System.Collections.Generic;

namespace Zenriren.Project.DokWeb
{
    public class websrv_nnupdate
    {
        public string table { get; set; }
        public string pkfield { get; set; }
        public Guid pkvalue { get; set; }
        public string fkfield { get; set; }
        public List<string> fkvalues { get; set; }

        public websrv_nnupdate()
        {
            // Both constructors create an empty list, so fkvalues is not null after construction.
            fkvalues = new List<string>();
        }

        public websrv_nnupdate(string _tab, string _pkfld, Guid _pk, string _fkfld)
        {
            table = _tab;
            pkfield = _pkfld;
            pkvalue = _pk;
            fkfield = _fkfld;
            fkvalues = new List<string>();
        }
    }
}
