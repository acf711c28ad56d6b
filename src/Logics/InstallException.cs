using System;

namespace RenroLor.Logics
{
    /// <summary>
    /// A step of an install failed; the message is the text shown to the user.
    /// </summary>
    public class InstallException : Exception
    {
        public InstallException(string message) : base(message)
        {
        }

        public InstallException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
