/*
 * IException subtype whose internal constructor stores the given description and function name
 * using IException's setter methods.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class InvalidHandleException : IException
    {
        public InvalidHandleException() : base() { }

        internal InvalidHandleException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
