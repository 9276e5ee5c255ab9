/*
 * IException subtype; its internal constructor stores the given description and calling function
 * name through the inherited setters.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class ResourceInUseException : IException
    {
        public ResourceInUseException() : base() { }

        internal ResourceInUseException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
