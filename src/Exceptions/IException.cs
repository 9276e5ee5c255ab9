/*
 * Base exception of the library. It keeps a description and a function name, and the function name
 * is also copied into Exception.Source. ToString returns only the description.
 */
using System;

using ELSARO.Exceptions;

namespace ELSARO.Exceptions
{
    public class IException : Exception
    {
        private String mErrorMsg;
        private String mFunctionName;

        public IException() : base() { }
        public String GetFunctionName()
        {
            return mFunctionName;
        }

        public String GetErrorDescription()
        {
            return mErrorMsg;
        }

        public override string ToString()
        {
            // A null or empty description is replaced by a fixed fallback text that is stored, so
            // later GetErrorDescription calls return it too.
            if (String.IsNullOrEmpty(mErrorMsg))
            {
                mErrorMsg = "Error while retrieving the error message!";
            }
            return mErrorMsg;
        }

        /// <summary>
        /// Unlike the subclasses' internal constructors, this one also passes the description to
        /// Exception's Message.
        /// </summary>
        internal IException(String description, String funcname) : base(description)
        {
            setDescription(description);
            setFunctionName(funcname);
        }

        internal void setDescription(String description)
        {
            mErrorMsg = description;
        }
        internal void setFunctionName(String funcname)
        {
            mFunctionName = funcname;
            base.Source = funcname;
        }

    }

}
