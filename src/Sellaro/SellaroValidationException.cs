using System;

namespace Sellaro
{
    /// <summary>
    /// A definition that breaks a rule, such as a method without the attribute it needs.
    /// </summary>
    public class SellaroValidationException : Exception
    {
        public SellaroValidationException(string message) : base(message)
        {
        }
    }
}
