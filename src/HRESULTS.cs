/*
 * Failure codes, one for each required historical request field; unchecked lets values above
 * int.MaxValue wrap to negative ints.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    [ComVisible(true)]
    public enum HRESULTS
    {
        E_SERVERISNULLOREMPTY = unchecked((int)0x8000FFFE),
        E_USERNAMEISNULLOREMPTY = unchecked((int)0x8000FFFD),
        E_PASSWORDISNULLOREMPTY = unchecked((int)0x8000FFFC),
        E_SYMBOLISNULLOREMPTY = unchecked((int)0x8000FFFB)
    }
}
