/*
 * IException subtype; its internal constructor records the description and calling function name
 * through the inherited setters.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class InvalidBufferException : IException
    {
        public InvalidBufferException() : base() { }

        internal InvalidBufferException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
