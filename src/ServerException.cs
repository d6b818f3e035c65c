/*
 * Defines COM exceptions for a missing Server, UserName, Password or Symbol value. Each is a
 * COMException with its own fixed message and its own fixed HRESULT, so a COM caller can tell them
 * apart by the error code alone, without parsing the text.
 */
using System.Runtime.InteropServices;

namespace DDFPBridge
{
    public class ServerIsNullOrEmptyException : COMException
    {
        public ServerIsNullOrEmptyException()
            : base("Server property is null or empty", (int)HRESULTS.E_SERVERISNULLOREMPTY)
        {

        }
    }

    public class UserNameIsNullOrEmptyException : COMException
    {
        public UserNameIsNullOrEmptyException()
            : base("UserName property is null or empty", (int)HRESULTS.E_USERNAMEISNULLOREMPTY)
        {
        }
    }

    public class PasswordIsNullOrEmptyException : COMException
    {
        public PasswordIsNullOrEmptyException()
            : base("Password property is null or empty", (int)HRESULTS.E_PASSWORDISNULLOREMPTY)
        {
        }
    }

    public class SymbolIsNullOrEmptyException : COMException
    {
        public SymbolIsNullOrEmptyException()
            : base("Symbol property is null or empty", (int)HRESULTS.E_SYMBOLISNULLOREMPTY)
        {
        }

    
    }
}
