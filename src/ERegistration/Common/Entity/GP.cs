/*
 * A lookup row cached in ListManager.GPList: an id and a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class GP
    {
        public string GPId { get; set; }
        public string CrmReference { get; set; }
    }
}
