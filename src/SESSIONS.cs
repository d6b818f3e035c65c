/*
 * Session keys for SessionCollection.GetSession, with Combined as 0 and Previous as 1.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    public enum SESSIONS
    {
        Combined,
        Previous
    }
}
