/*
 * IException subtype whose internal constructor stores a description and function name through the
 * inherited setters.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class AbortException : IException
    {
        public AbortException() : base() {}

        internal AbortException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
