using System.ComponentModel;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// The texts of Win32 and DIFx error codes.
    /// </summary>
    public static class ErrorString
    {
        /// <summary>
        /// The text of the error code, with the code.
        /// </summary>
        public static string GetErrorString(int errorCode)
        {
            return new Win32Exception(errorCode).Message + " (" + errorCode + ")";
        }
    }
}
