/*
 * One line of an order, repeating the order's number, dispatch date and postcode alongside its own
 * DispatchDate. The decimal costs and the int Quantity are column types for DataProviderBase,
 * which fills them through Convert.ChangeType. A NULL column leaves zero.
 */
using System;

namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class OrderLine
    {
        public string OrderLineId { get; set; }
        public string OrderId { get; set; }
        public string PatientId { get; set; }
        public string ProductId { get; set; }
        public string OrderNumber { get; set; }
        public DateTime OrderDispatchDate { get; set; }
        public string OrderPostCode { get; set; }
        public string StandardMonthlyOrder { get; set; }
        public string CrmCourierId { get; set; }
        public string CrmDeliveryLineId { get; set; }
        public DateTime DispatchDate { get; set; }
        public decimal CostPerProduct { get; set; }
        public decimal CostPerLine { get; set; }
        public string DeliveryReferenceNumber { get; set; }
        public int Quantity { get; set; }
    }
}
