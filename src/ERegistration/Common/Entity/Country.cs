/*
 * A lookup row cached in ListManager.CountryList: an id and a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class Country
    {
        public string CountryId { get; set; }
        public string CrmReference { get; set; }
    }
}
