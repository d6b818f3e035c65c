/*
 * Historical sort choices; any value besides NONE or ASC sorts descending.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    public enum SORTORDER
    {
        NONE,
        ASC,
        DESC
    }
}
