using System;

namespace Zenriren.Basic
{
    /// <summary>
    /// Result of an operation: the error flag and the text of all lines reported on the way.
    /// Setting MessageError adds an error line and sets Errors, MessageInfo adds an info line.
    /// </summary>
    public class MethodResult
    {
        public bool Errors { get; set; }
        public string Message { get; set; }

        string _messageError = "";
        string _messageInfo = "";

        public MethodResult() : this(false) { }

        public MethodResult(bool errors)
        {
            Errors = errors;
            Message = "";
        }

        public MethodResult(bool errors, string message) : this(errors)
        {
            if (errors) MessageError = message;
            else MessageInfo = message;
        }

        /// <summary>
        /// The error lines; a value set is appended and marks the result as failed.
        /// </summary>
        public string MessageError
        {
            get { return _messageError; }
            set
            {
                Errors = true;
                _messageError = Append(_messageError, value);
                Add(value);
            }
        }

        /// <summary>
        /// The info lines; a value set is appended without touching Errors.
        /// </summary>
        public string MessageInfo
        {
            get { return _messageInfo; }
            set
            {
                _messageInfo = Append(_messageInfo, value);
                Add(value);
            }
        }

        public void Add(string line)
        {
            Message = Append(Message, line);
        }

        static string Append(string text, string line)
        {
            if (string.IsNullOrEmpty(text)) return line ?? "";
            return text + "\r\n" + line;
        }
    }
}
