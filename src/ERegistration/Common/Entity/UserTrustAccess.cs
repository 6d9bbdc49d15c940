/*
 * Links a user id to a trust id under its own row id.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class UserTrustAccess
    {
        public string UserTrustAccessId { get; set; }
        public string UserId { get; set; }
        public string TrustId { get; set; }
    }
}
