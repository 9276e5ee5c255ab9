/*
 * IException subtype whose internal constructor stores the description and function name through
 * IException's setters.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class ErrorException : IException
    {
        public ErrorException() : base() { }

        internal ErrorException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
