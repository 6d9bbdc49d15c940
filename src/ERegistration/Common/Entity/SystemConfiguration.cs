/*
 * The configuration row that ListManager.RefreshAll publishes through
 * ConfigurationHelper.CurrentSystemConfiguration.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class SystemConfiguration
    {
        public string SystemConfigurationId { get; set; }
        public string CrmUnknownHcpId { get; set; }
    }
}
