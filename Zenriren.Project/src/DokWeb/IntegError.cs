/*
 * Describes one result of an integrity check, with a code, a text and a subject. The subject is
 * either a database document row or a file path, and isDoc selects which one applies. ToString
 * formats either kind for display.
 */
using System;
using System.IO;
using Zenriren;
using Zenriren.Basic;
using Zenriren.FrData;

namespace Zenriren.Project.DokWeb
    {
    public class IntegError
        {
        #region Members

        public Guid Id { get; set; }
        public CheckIntegError Error { get; set; }
        public string ErrorText { get; set; }

        /// <summary>
        /// True when created from a database row, in which case docRow is set and FullFileName
        /// stays null; the reverse holds for the file-path constructor.
        /// </summary>
        public bool isDoc { get; set; }
        public FrRow docRow { get; set; }

        public string FullFileName { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Gives only a fresh Id, leaving isDoc false and FullFileName null.
        /// </summary>
        public IntegError()
            {
            this.Id = Guid.NewGuid();
            }

        public IntegError(CheckIntegError _err, string _errText, FrRow _docRow)
            {
            this.Id = Guid.NewGuid();
            this.Error = _err;
            this.ErrorText = _errText;
            this.isDoc = true;
            this.docRow = _docRow;
            }

        public IntegError(CheckIntegError _err, string _errText, string _fullFileName)
            {
            this.Id = Guid.NewGuid();
            this.Error = _err;
            this.ErrorText = _errText;
            this.isDoc = false;
            this.FullFileName = _fullFileName;
            }
        #endregion

        #region public Methods
        /// <summary>
        /// For a file entry this produces text such as "Datei ohne Zuordnung in der Datenbank
        /// (File: sub\a.pdf)", with the path shortened against the document root. A row entry shows
        /// the row's filename and docid instead.
        /// </summary>
        public string ToString()
            {
            string sRet = "";
            sRet = sRet + this.ErrorText + " (";
            if (this.isDoc)
                {
                sRet = sRet + "DB: " + this.docRow.Get<string>("filename") + " " + this.docRow.Get<Guid>("docid").ToString();
                }
            else
                {
                sRet = sRet +"File: " +   DocWorker.FilenameWithoutBasePath(this.FullFileName, Rn.cfgProj.DoksDir);
                }
            sRet += ")";
            return sRet;
            }
        #endregion
        }
    }
