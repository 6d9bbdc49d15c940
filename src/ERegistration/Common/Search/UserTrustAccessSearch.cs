/*
 * Criteria for finding trust access rows by user id.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Search
{
    public class UserTrustAccessSearch
    {
        public string UserId { get; set; }
    }
}
