/*
 * IException subtype, distinct from System.NotImplementedException; its internal constructor
 * stores description and function name via setters.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class NotImplementedException : IException
    {
        public NotImplementedException() : base() { }
        internal NotImplementedException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
