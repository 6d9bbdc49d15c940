/*
 * Exception that carries a ResponseCode with its message, the same pair ResponseMessage returns;
 * the code is set at construction and only read afterwards.
 */
using System;

namespace GalteTec.Client.Cytebex.ERegistration.WebService
{
    [Serializable]
    public class ServiceKnownException : System.ApplicationException
    {
        private ResponseCode _ResponseCode;

        public ResponseCode ResponseCode
        {
            get { return _ResponseCode; }
        }

        public ServiceKnownException(ResponseCode responseCode, string message)
            : base(message)
        {
            _ResponseCode = responseCode;
        }

    }
}
