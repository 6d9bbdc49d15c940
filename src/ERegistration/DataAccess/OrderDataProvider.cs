/*
 * Stores an incoming order line under its patient's order, creating the order the first time it is
 * seen, and reports through a response code whether the line was added, was already present
 * unchanged, or was changed.
 */
using System;
using System.Linq;
using GalteTec.Client.Cytebex.ERegistration.Common;
using GalteTec.Client.Cytebex.ERegistration.Common.Entity;

namespace GalteTec.Client.Cytebex.ERegistration.DataAccess
{
    public class OrderDataProvider : DataProviderBase
    {
        //Finds or creates the patient's order, then inserts the line (Success), leaves an identical one alone
        //(PatientOrderLineRecordCouldNotBeInserted) or updates a changed one (PatientOrderLineRecordCouldNotBeUpdated)
        public static Enumeration.ResponseCode OrderLineCreate(OrderLine orderLine)
        {
            // An order is identified by patient plus order number; the id found, or null or empty
            // when there is none, is written back onto the line.
            orderLine.OrderId = Search("Order", "OrderId", new { PatientId = orderLine.PatientId, OrderNumber = orderLine.OrderNumber });
            if (string.IsNullOrEmpty(orderLine.OrderId))
            {
                // The order's dispatch date, post code, monthly flag and courier come from the
                // line that creates it, and later lines never change them.
                orderLine.OrderId = Guid.NewGuid().ToString();
                Insert("Order", GetValues(new { OrderId = orderLine.OrderId, PatientId = orderLine.PatientId, OrderNumber = orderLine.OrderNumber, DispatchDate = orderLine.OrderDispatchDate,
                    OrderPostCode = orderLine.OrderPostCode, StandardMonthlyOrder = orderLine.StandardMonthlyOrder, CrmCourierId = orderLine.CrmCourierId }));
            }

            // Lines within an order are matched by CrmDeliveryLineId.
            OrderLine existingLine = GetList<OrderLine>("SELECT * FROM OrderLine WHERE OrderId = @OrderId AND CrmDeliveryLineId = @CrmDeliveryLineId",
                new { OrderId = orderLine.OrderId, CrmDeliveryLineId = orderLine.CrmDeliveryLineId }).FirstOrDefault();
            if (existingLine == null)
            {
                Save("OrderLine", orderLine, null);
                return Enumeration.ResponseCode.Success;
            }
            // Only these six fields count as a change, so a line that differs only in some other
            // field is left as it is.
            if (existingLine.ProductId == orderLine.ProductId && existingLine.DispatchDate == orderLine.DispatchDate && existingLine.CostPerProduct == orderLine.CostPerProduct
                && existingLine.CostPerLine == orderLine.CostPerLine && existingLine.DeliveryReferenceNumber == orderLine.DeliveryReferenceNumber && existingLine.Quantity == orderLine.Quantity)
            {
                return Enumeration.ResponseCode.PatientOrderLineRecordCouldNotBeInserted;
            }
            // The line takes the stored OrderLineId before Save, so the saved data is tied to the
            // existing row.
            orderLine.OrderLineId = existingLine.OrderLineId;
            Save("OrderLine", orderLine, null);
            return Enumeration.ResponseCode.PatientOrderLineRecordCouldNotBeUpdated;
        }
    }
}
