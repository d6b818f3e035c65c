/*
 * Download formats numbered from 1; any value other than CSV downloads as XML.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    public enum FORMAT
    {
        CSV = 1,
        XML
    }
}
