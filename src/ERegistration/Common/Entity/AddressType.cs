/*
 * A lookup row cached in ListManager.AddressTypeList: an id and its shortcode.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class AddressType
    {
        public string AddressTypeId { get; set; }
        public string AddressTypeShortcode { get; set; }
    }
}
