/*
 * A lookup row cached in ListManager.PatientTypeList: an id and its shortcode.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class PatientType
    {
        public string PatientTypeId { get; set; }
        public string PatientTypeShortcode { get; set; }
    }
}
