/*
 * Declares callback signatures that pass a handler nothing, EventArgs, one string or two strings.
 */
using System;

namespace Zenriren.Basic {

    public delegate void DelegString(string Text);

    public delegate void PpEventHandler(EventArgs e);

    public delegate void PpEventHandlerNoArgs();

    public delegate void PpEventHandlerString(string s);

    public delegate void PpEventHandlerString2(string a, string b);
}
