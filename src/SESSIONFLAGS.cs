/*
 * Flags passed to ISession.GetSessionFlag, numbered from 0 by position.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    public enum SESSIONFLAGS
    {
        None,
        Session,
        Open,
        High,
        Low,
        Last
    }
}
