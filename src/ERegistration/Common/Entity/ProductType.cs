/*
 * A lookup row cached in ListManager.ProductTypeList: an id and its shortcode.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class ProductType
    {
        public string ProductTypeId { get; set; }
        public string ProductTypeShortcode { get; set; }
    }
}
