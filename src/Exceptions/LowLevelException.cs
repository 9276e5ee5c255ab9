/*
 * IException subtype whose internal constructor stores a description and function name via the
 * inherited setters.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class LowLevelException : IException
    {
        public LowLevelException() : base() { }

        internal LowLevelException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
