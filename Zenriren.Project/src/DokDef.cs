/*
 * Declares an authentication scheme choice and the result codes of an integrity check.
 */
using System;

namespace Zenriren.Project
{
    public enum DokAuthScheme
    {
        WindowsAnmeldung,
        Keine
    }
}
namespace Zenriren.Project.DokWeb
{
    public enum CheckIntegError
    {
        FileNotFound,
        HistoryNotFound,
        FileWithoutDb,
        Exception,
        OK,
        Resolved
    }
}
