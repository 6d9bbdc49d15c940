/*
 * A lookup row in ListManager.FeedingMethodList; columns map to properties by exact name, so the
 * column must be spelled FeedingMethodShortCode.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class FeedingMethod
    {
        public string FeedingMethodId { get; set; }
        public string FeedingMethodShortCode { get; set; }
    }
}
