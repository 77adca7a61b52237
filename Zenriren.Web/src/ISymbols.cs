/*
 * Declares the kinds of form control and an interface that supplies IHtmlTag instances for
 * buttons, paging arrows, sort arrows, navigation markers and entity images.
 */
using System;

namespace Zenriren.Web {
    public enum WcControlTyp {
        Text,
        Textarea,
        Date,
        DateTime,
        YesNo,
        CheckBox,
        Select,
        Hidden
    }

    public interface ISymbols {
        IHtmlTag BtnOk();
        IHtmlTag BtnSave();
        IHtmlTag BtnSearch();
        IHtmlTag BtnNew();
        IHtmlTag BtnDelete();
        IHtmlTag BtnEnd();
        IHtmlTag BtnReload();

        IHtmlTag First();
        IHtmlTag Previous();
        IHtmlTag Next();
        IHtmlTag Last();

        /// <summary>
        /// These disabled variants pair one-to-one with First, Previous, Next and Last above.
        /// </summary>
        IHtmlTag First_disabled();
        IHtmlTag Previous_disabled();
        IHtmlTag Next_disabled();
        IHtmlTag Last_disabled();

        IHtmlTag Up();
        IHtmlTag Down();

        /// <summary>
        /// Pfeil nach oben
        /// </summary>
        IHtmlTag OrderAsc();
        /// <summary>
        /// Pfeil nach oben, grauunterlegt
        /// </summary>
        IHtmlTag OrderAscActive();
        /// <summary>
        /// Pfeil nach unten
        /// </summary>
        IHtmlTag OrderDesc();
        /// <summary>
        /// Pfeil nach unten, grauunterlegt
        /// </summary>
        IHtmlTag OrderDescActive();

        /// <summary>
        /// NotDefined is the only property here; every other symbol is a method, so an
        /// implementation may build a new tag on each call.
        /// </summary>
        IHtmlTag NotDefined { get; }
        IHtmlTag Debug();
        IHtmlTag NaviBase();
        IHtmlTag NaviActive();
        /// <summary>
        /// Both entity methods take an image file name as their only argument.
        /// </summary>
        IHtmlTag entity_small(string imgfile);
        IHtmlTag entity_big(string imgfile);
    }
}
