/*
 * IException subtype whose internal constructor stores the description and function name through
 * IException's setters.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class NotAvailableException : IException
    {
        public NotAvailableException() : base() { }
        internal NotAvailableException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
