/*
 * A lookup row cached in ListManager.ConsentObtainedList: an id and its shortcode.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class ConsentObtained
    {
        public string ConsentObtainedId { get; set; }
        public string ConsentObtainedShortcode { get; set; }
    }
}
