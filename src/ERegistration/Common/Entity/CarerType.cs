/*
 * A lookup row cached in ListManager.CarerTypeList: an id and a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class CarerType
    {
        public string CarerTypeId { get; set; }
        public string CrmReference { get; set; }
    }
}
