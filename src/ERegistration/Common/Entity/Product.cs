/*
 * A catalogue row in ListManager.ProductList giving each product its type id and a boolean flag.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class Product
    {
        public string ProductId { get; set; }
        public string CrmReference { get; set; }
        public string ProductTypeId { get; set; }
        public bool IsCytebexProduct { get; set; }
    }
}
