/*
 * A lookup row cached in ListManager.SalutationList: an id and a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class Salutation
    {
        public string SalutationId { get; set; }
        public string CrmReference { get; set; }
    }
}
