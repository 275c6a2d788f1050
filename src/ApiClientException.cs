/*
 * Exception that ApiClient throws when an API reply cannot be treated as success, such as an
 * unparsed error status or a redeem reply without the success code.
 */
using System;
using System.Runtime.Serialization;

namespace Get.Plugins.STC.Qitaf
{
    [Serializable]
    internal class ApiClientException : Exception
    {
        public ApiClientException()
        {
        }

        public ApiClientException(string? message) : base(message)
        {
        }

        public ApiClientException(string? message, Exception? innerException) : base(message, innerException)
        {
        }

        protected ApiClientException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
