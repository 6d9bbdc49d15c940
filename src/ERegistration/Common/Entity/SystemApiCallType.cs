/*
 * A lookup row that ListManager reduces to the SystemApiCallTypeIdList shortcode-to-id map.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class SystemApiCallType
    {
        public string SystemApiCallTypeId { get; set; }
        public string SystemApiCallTypeShortcode { get; set; }
    }
}
