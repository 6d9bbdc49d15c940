/*
 * A lookup row cached in ListManager.ContactMethodList: an id and a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class ContactMethod
    {
        public string ContactMethodId { get; set; }
        public string CrmReference { get; set; }
    }
}
