/*
 * IException subtype; its internal constructor records the given description and the calling
 * function name through inherited setters.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class NotInitializedException : IException
    {
        public NotInitializedException() : base() { }
        internal NotInitializedException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }

    }
}
