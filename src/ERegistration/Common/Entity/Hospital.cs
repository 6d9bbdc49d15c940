/*
 * A lookup row cached in ListManager.HospitalList: an id and a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class Hospital
    {
        public string HospitalId { get; set; }
        public string CrmReference { get; set; }
    }
}
