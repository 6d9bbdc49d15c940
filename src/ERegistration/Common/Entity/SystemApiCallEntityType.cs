/*
 * A lookup row that ListManager reduces to the SystemApiCallEntityTypeIdList shortcode-to-id map.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class SystemApiCallEntityType
    {
        public string SystemApiCallEntityTypeId { get; set; }
        public string SystemApiCallEntityTypeShortcode { get; set; }
    }
}
