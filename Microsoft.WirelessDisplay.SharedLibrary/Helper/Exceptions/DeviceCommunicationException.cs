using Microsoft.WirelessDisplay.SharedLibrary.Logging;
using System;
using Windows.ApplicationModel.Resources;

namespace Microsoft.WirelessDisplay.SharedLibrary.Helper.Exceptions
{
    /// <summary>
    /// Device communication exception
    /// </summary>
    public class DeviceCommunicationException : Exception
    {
        /// <summary>
        /// Communication Error Info
        /// </summary>
        public DeviceCommunicationErrorType CommunicationErrorInfo { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorType">error type</param>
        /// <param name="exception">original exception thrown out</param>
        /// <param name="errorDetail">error detail comments</param>
        public DeviceCommunicationException(DeviceCommunicationErrorType errorType, Exception exception = null, string errorDetail = null)
            : base("Exception type is:" + errorType.ToString(), exception)
        {
            CommunicationErrorInfo = errorType;
            ModernLogging.Error("DeviceCommunicationException", errorDetail, exception);
        }

        /// <summary>
        /// Override method
        /// </summary>
        /// <returns>string info</returns>
        public override string ToString()
        {
            if (InnerException == null)
            {
                return base.ToString();
            }
            return CommunicationErrorInfo.ToString();
        }
    }
}
