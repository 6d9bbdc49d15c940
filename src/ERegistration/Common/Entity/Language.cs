/*
 * A lookup row cached in ListManager.LanguageList: an id and a CRM reference.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class Language
    {
        public string LanguageId { get; set; }
        public string CrmReference { get; set; }
    }
}
