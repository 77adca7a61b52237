/*
 * Defines two enumerations with explicit numeric values. The first lists kinds of background
 * messages, and the second lists the kinds a data field can take.
 */
namespace Zenriren.Basic {

    public enum BackGroundMsgType {
        Info = 0,
        Warn = 1,
        Result = 2,
        Error = 3,
        Cancel = 4,
        Done = 5,
    }

    public enum DataFieldTyp {
        keyfield = 0,
        foreignkeyfield = 1,
        number0 = 2,
        number2 = 3,
        text = 4,
        textarea = 5,
        text_readonly = 6,
        date = 7,
        datetime = 8,
        password = 9,
        select = 10,
        yesno = 11,
        yesno_checkbox = 12,
        hidden = 13,
    }
}
