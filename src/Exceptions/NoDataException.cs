/*
 * IException subtype; its internal constructor records the description and calling function name
 * using inherited setters.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class NoDataException : IException
    {
        public NoDataException() : base() { }

        internal NoDataException(String description, String funcname)
        {
            setDescription(description);
            setFunctionName(funcname);
        }
    }
}
