/*
 * IException subtype whose internal constructor saves the description and the function name using
 * IException's setter methods.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class ObjectInvalidException : IException
    {
        public ObjectInvalidException() : base() { }
        internal ObjectInvalidException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
