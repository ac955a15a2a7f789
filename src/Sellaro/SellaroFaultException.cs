using System;

namespace Sellaro
{
    /// <summary>
    /// A fault of the program itself, such as a field that cannot be built.
    /// </summary>
    public class SellaroFaultException : Exception
    {
        public SellaroFaultException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
