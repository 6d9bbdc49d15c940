/*
 * A serializable ApplicationException whose only constructor takes the message.
 */
using System;

namespace GalteTec.Client.Cytebex.ERegistration.Common.CustomException
{
    [Serializable]
    public class UserException : ApplicationException
    {
        public UserException(string message)
            : base(message)
        {
        }
    }
}
