/*
 * An exception that carries a ServiceError code and a text exposed as ErrorDescription. Every
 * constructor except the deserialization one logs the exception through GenericFunctions.SendLogs
 * at Error level while it is built, so creating one logs it even if it is never thrown. Which text
 * is stored depends on the constructor: the caller's message, the error code's name, a caller
 * string, or a fixed short marker.
 */
using System;
using Custom.CuPrinterStatusMonitorService;

namespace CuPrinterStatusMonitorService
{
    public class ServiceException : Exception
    {
        public enum ServiceError : int
        {
            ERR_NO = 0,
            ERR_MEM_ALLOCATION = 1,
            ERR_OPEN_PRINTER = 2,
            ERR_SET_PRINTER = 3,
            [System.ComponentModel.Description("Not Available")]
            COMMON_NA = 4,
            /// <summary>
            /// 0xFF is 255, far above the other codes.
            /// </summary>
            ERR_GENERIC = 0xFF
        }

        /// <summary>
        /// Left at its default, ERR_NO (0), by every constructor that takes no ServiceError,
        /// including deserialization.
        /// </summary>
        private ServiceError m_errorCode;

        public ServiceError CErrorCode{ get { return m_errorCode; }}

        private string m_strData = null;
        public string ErrorDescription { get { return m_strData; } }

        /// <summary>
        /// Overloaded Constructure for custom Exception Handling.
        /// </summary>
        public ServiceException()
        {
            // m_strData is still null at this point, so the log entry carries no text.
            GenericFunctions.SendLogs(m_strData,GenericFunctions.WEvent.Error,this);
        }


        /// <summary>
        /// Overloaded Constructure for custom Exception Handling.
        /// </summary>
        /// <param name="message"></param>
        public ServiceException(string message) : base(message)
        {
            m_strData = "ems";
            GenericFunctions.SendLogs(m_strData, GenericFunctions.WEvent.Error, this);

        }

        /// <summary>
        /// Overloaded Constructure for custom Exception Handling.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public ServiceException(string message, Exception inner) : base(message, inner)
        {
            this.m_strData = "ise";
            GenericFunctions.SendLogs(m_strData, GenericFunctions.WEvent.Error, this);

        }

        public ServiceException(string message, Exception inner, ServiceException.ServiceError ceError) : base(message, inner)
        {
            m_errorCode = ceError;

            this.m_strData = message;
            // The log line is the message followed by the code, for example "open failed :
            // ERR_OPEN_PRINTER".
            GenericFunctions.SendLogs(m_strData + " : " + ceError, GenericFunctions.WEvent.Error, this);
        }

        public ServiceException(ServiceError ceError)
        {
            m_strData = ceError.ToString();
            m_errorCode = ceError;

            // The stored text is the code's name, so the log repeats it, as in
            // "ERR_OPEN_PRINTER:ERR_OPEN_PRINTER".
            GenericFunctions.SendLogs(string.Format("{0}:{1}", ceError, m_strData), GenericFunctions.WEvent.Error,this);

        }


        public ServiceException(ServiceError ceError, string strErr)
        {
            m_strData = strErr;
            m_errorCode = ceError;

            GenericFunctions.SendLogs(m_strData + " : " + ceError, GenericFunctions.WEvent.Error, this);

        }

        protected ServiceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            // The base constructor restores the standard exception fields. The error code stays
            // ERR_NO, and nothing is logged here.
            m_strData = "ee";
        }
    }

  
   
}
