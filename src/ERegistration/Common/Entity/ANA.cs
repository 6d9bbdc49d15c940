/*
 * A lookup row cached in ListManager.ANAList, pairing an id with a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class ANA
    {
        public string ANAId { get; set; }
        public string CrmReference { get; set; }
    }
}
