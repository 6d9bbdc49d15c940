/*
 * A lookup row cached in ListManager.DispensingOptionList: an id and a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class DispensingOption
    {
        public string DispensingOptionId { get; set; }
        public string CrmReference { get; set; }
    }
}
