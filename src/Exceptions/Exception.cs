/*
 * Defines the exceptions thrown when a native call fails. IException, derived from
 * System.Exception, is the shared base, and each subclass stands for one failing Result code that
 * ThrowBGAPI2Exception.start picks. Every subclass only passes the message and function name on to
 * the base, so the exception's type alone tells callers which kind of error occurred.
 */
using System;

namespace ELSARO.Exceptions
{
    /// <summary>
    /// Every exception type here derives from this class, so a single catch on IException handles
    /// any failure raised through ThrowBGAPI2Exception.start. The msg text becomes
    /// System.Exception.Message.
    /// </summary>
    public class IException : Exception
    {
        private int m_error_code = 0;

        public int GetErrorCode()
        {
            return m_error_code;
        }

        public IException(String msg, String funcname)
            : base(msg)
        {
        }
    }

    public class ErrorException : IException
    {
        public ErrorException(String msg, String funcname)
            : base(msg, funcname)
        {
        }
    }
    
    public class NotInitializedException : IException
    {
        public NotInitializedException(String msg, String funcname) : base(msg, funcname)
        {
        }
    }

    /// <summary>
    /// This shares its name with System.NotImplementedException, so code that imports both System
    /// and this namespace must qualify it, as ThrowBGAPI2Exception.start does.
    /// </summary>
    public class NotImplementedException : IException
    {
        public NotImplementedException(String msg, String funcname)
            : base(msg, funcname)
        {
        }
    }
    
    public class ResourceInUseException : IException
    {
        public ResourceInUseException(String msg, String funcname)
            : base(msg, funcname)
        {
        }
    }
    
    public class AccessDeniedException : IException
    {
        public AccessDeniedException(String msg, String funcname)
            : base(msg, funcname)
        {
        }
    }
    
    public class InvalidHandleException : IException
    {
        public InvalidHandleException(String msg, String funcname)
            : base(msg, funcname)
        {
        }
    }
    
    public class NoDataException : IException
    {
        public NoDataException(String msg, String funcname)
            : base(msg, funcname)
        {
        }
    }
    
    public class InvalidParameterException : IException
    {
        public InvalidParameterException(String msg, String funcname)
            : base(msg, funcname)
        {
        }
    }
    
    public class AbortException : IException
    {
        public AbortException(String msg, String funcname)
            : base(msg, funcname)
        {
        }
    }
    
    public class InvalidBufferException : IException
    {
        public InvalidBufferException(String msg, String funcname)
            : base(msg, funcname)
        {
        }
    }
    
    public class NotAvailableException : IException
    {
        public NotAvailableException(String msg, String funcname)
            : base(msg, funcname)
        {
        }
    }
    
    /// <summary>
    /// This is raised for LOWLEVEL_ERROR. Like the other subclasses it adds nothing to the base and
    /// exists so callers can catch this result code by its type.
    /// </summary>
    public class LowLevelException : IException
    {
        public LowLevelException(String msg, String funcname)
            : base(msg, funcname)
        {
        }
    }
}
