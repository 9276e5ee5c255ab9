/*
 * Turns a failing native result code into the matching exception from ELSARO.Exceptions. Wrappers
 * around native calls only check for SUCCESS, then pass the code, the last error text and the
 * calling method's name here.
 */
using System;
using ELSARO.Exceptions;

namespace ELSARO
{
    class ThrowBGAPI2Exception
    {
        /// <summary>
        /// This never returns normally, because every path ends in a throw. A caller that must
        /// return a value still needs a return statement after the call, as
        /// ImageProcessor.CreateBitmap has.
        /// </summary>
        public static void start(int errorcode, String description, String funcname)
        {
            switch(errorcode)
            {
                case ELSARO.Result.ERROR:
                    throw new ErrorException(description, funcname);

                case ELSARO.Result.NOT_INITIALIZED:
                    throw new NotInitializedException(description, funcname);

                case ELSARO.Result.NOT_IMPLEMENTED:
                    throw new ELSARO.Exceptions.NotImplementedException(description, funcname);

                case ELSARO.Result.RESOURCE_IN_USE:
                    throw new ResourceInUseException(description, funcname);

                case ELSARO.Result.ACCESS_DENIED:
                    throw new AccessDeniedException(description, funcname);

                case ELSARO.Result.INVALID_HANDLE:
                    throw new InvalidHandleException(description, funcname);

                case ELSARO.Result.NO_DATA:
                    throw new NoDataException(description, funcname);

                case ELSARO.Result.INVALID_PARAMETER:
                    throw new InvalidParameterException(description, funcname);

                case ELSARO.Result.ABORT:
                    throw new AbortException(description, funcname);

                case ELSARO.Result.INVALID_BUFFER:
                    throw new InvalidBufferException(description, funcname);

                case ELSARO.Result.NOT_AVAILABLE:
                    throw new NotAvailableException(description, funcname);

                case ELSARO.Result.LOWLEVEL_ERROR:
                    throw new LowLevelException(description, funcname);
            }

            // Codes without a case, such as TIMEOUT (-1011), OBJECT_INVALID (-1098) or SUCCESS
            // (0), fall through to a plain IException.
            throw new IException(description, funcname);
        }
    }
}
