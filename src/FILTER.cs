/*
 * Choices for a stream connection's Filter; values count from 0 by position.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    public enum FILTER
    {
        Filtered,
        Unfiltered,
        Raw
    }
}
