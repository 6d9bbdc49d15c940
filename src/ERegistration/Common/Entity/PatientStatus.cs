/*
 * A lookup row in ListManager.PatientStatusList carrying both a shortcode and a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class PatientStatus
    {
        public string PatientStatusId { get; set; }
        public string PatientStatusShortcode { get; set; }
        public string CrmReference { get; set; }
    }
}
