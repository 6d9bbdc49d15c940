/*
 * A lookup row in ListManager.TrustList, giving a trust its CRM reference and contract id.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class Trust
    {
        public string TrustId { get; set; }
        public string CrmReference { get; set; }
        public string ContractId { get; set; }
    }
}
