using GalteTec.Client.Cytebex.ERegistration.Common.Entity;

namespace GalteTec.Client.Cytebex.ERegistration.Common.Helper
{
    public class ConfigurationHelper
    {
        //Filled from the database's system configuration row by ListManager.RefreshAll
        public static SystemConfiguration CurrentSystemConfiguration { get; set; }
    }
}
