/*
 * IException subtype; its internal constructor saves the description and the calling function name
 * through the inherited setters.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class InvalidParameterException : IException
    {
        public InvalidParameterException() : base() { }

        internal InvalidParameterException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
