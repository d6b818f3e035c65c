/*
 * Looks up a quote's sessions by SESSIONS value or by name, with Names listing the available keys
 * as a SAFEARRAY of strings.
 */
using System;
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("7BF87662-0525-4b73-86C6-F19A701AC5CB")]
    public interface ISessionCollection
    {
        string[] Names { [return: MarshalAs(UnmanagedType.SafeArray)] get; }

        [return: MarshalAs(UnmanagedType.Interface)]
        ISession GetSession(SESSIONS session);

        /// <summary>
        /// Overloaded GetSession is exported to COM with a numbered suffix on this second form.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        ISession GetSession(string session);
    }
}
