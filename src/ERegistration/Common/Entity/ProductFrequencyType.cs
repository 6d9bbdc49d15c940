/*
 * A lookup row cached in ListManager.ProductFrequencyTypeList: an id and a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class ProductFrequencyType
    {
        public string ProductFrequencyTypeId { get; set; }
        public string CrmReference { get; set; }
    }
}
