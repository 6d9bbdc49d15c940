/*
 * A sold-to account; a null or empty TrustId puts it in ListManager's trustless sold-to list.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class SoldTo
    {
        public string SoldToId { get; set; }
        public string CrmReference { get; set; }
        public string TrustId { get; set; }
    }
}
