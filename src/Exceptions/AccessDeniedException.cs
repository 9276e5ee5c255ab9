/*
 * IException subtype; its internal constructor records the description and calling function name
 * via inherited setters.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class AccessDeniedException : IException
    {
        public AccessDeniedException() : base() { }
        internal AccessDeniedException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
