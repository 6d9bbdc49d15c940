/*
 * A lookup row cached in ListManager.DeliveryOptionList: an id and a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class DeliveryOption
    {
        public string DeliveryOptionId { get; set; }
        public string CrmReference { get; set; }
    }
}
