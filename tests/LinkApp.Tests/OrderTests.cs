/*
 * Checks OrderDeliveryLineCreate, which takes one CRM delivery line and stores both its order and
 * its line for the patient found by CRM contact id. Sending the same line twice keeps one order
 * and one line, and a resend with a changed value updates that line in place and logs it as an
 * update.
 */
using System;
using GalteTec.Client.Cytebex.ERegistration.WebService;
using Xunit;
using static LinkApp.Tests.TestData;

namespace LinkApp.Tests
{
    public class OrderTests
    {
        [Fact]
        public void OrderDeliveryLineCreateStoresTheOrderAndItsLineOnceAndUpdatesAChangedLine()
        {
            Patient patient = NewPatient();
            string patientId = AddPatient(patient);
            OrderDeliveryLine line = new OrderDeliveryLine() { CrmContactId = patient.CrmContactId, CrmProductId = "prod-feed", OrderNumber = "SO-" + NewId(), OrderPlannedDispatchDate = new DateTime(2026, 12, 15),
                OrderPostCode = "LS1 4AB", StandardMonthlyOrder = "1", CrmCourierId = "courier-1", LineUid = "L-" + NewId(), LineDispatchDate = new DateTime(2026, 12, 16), LineUnitPrice = 12.5m,
                LineTotalPrice = 50m, LineQuantityShipped = 4, LineDeliveryReferenceNumber = "DEL-1" };

            Assert.Equal(ResponseCode.Success, Service.OrderDeliveryLineCreate(line).Code);
            // The identical resend must not add a second order or line.
            Assert.Equal(ResponseCode.Success, Service.OrderDeliveryLineCreate(line).Code);
            Assert.Equal(patientId + "|2026-12-15|LS1 4AB|1|courier-1", Query("SELECT PatientId || '|' || date(DispatchDate) || '|' || OrderPostCode || '|' || StandardMonthlyOrder || '|' || CrmCourierId FROM \"Order\" WHERE OrderNumber = '" + line.OrderNumber + "'"));
            // Quantity shipped is stored as Quantity, and the decimal prices come back as '12.5'
            // and '50'.
            Assert.Equal("1|2026-12-16|12.5|50|DEL-1|4", Query("SELECT ProductId || '|' || date(DispatchDate) || '|' || CostPerProduct || '|' || CostPerLine || '|' || DeliveryReferenceNumber || '|' || Quantity FROM OrderLine WHERE CrmDeliveryLineId = '" + line.LineUid + "'"));
            // Only one log row of type '7' for the patient despite two calls.
            Assert.Equal("1", Query("SELECT COUNT(*) FROM SystemApiCallLog WHERE SystemApiCallTypeId = '7' AND EntityId = '" + patientId + "'"));
            // The newest log row for the patient has neither a call type nor details, unlike the
            // type '7' row of the first call.
            Assert.Equal("|", Query("SELECT IFNULL(SystemApiCallTypeId, '') || '|' || IFNULL(Details, '') FROM SystemApiCallLog WHERE EntityId = '" + patientId + "' ORDER BY rowid DESC LIMIT 1"));

            line.LineQuantityShipped = 5;
            Assert.Equal(ResponseCode.Success, Service.OrderDeliveryLineCreate(line).Code);
            // A changed quantity updates the row matched by CrmDeliveryLineId; the count stays 1.
            Assert.Equal("5|1", Query("SELECT Quantity || '|' || COUNT(*) FROM OrderLine WHERE CrmDeliveryLineId = '" + line.LineUid + "'"));
            Assert.Equal("Patient Order Delivery Line Updated", Query("SELECT Details FROM SystemApiCallLog WHERE SystemApiCallTypeId = '8' AND EntityId = '" + patientId + "'"));
        }

        [Fact]
        public void OrderDeliveryLineCreateRefusesAnEmptyLineAndAnUnknownPatient()
        {
            OrderDeliveryLine line = new OrderDeliveryLine() { CrmContactId = "crm-" + NewId(), CrmProductId = "prod-feed", OrderNumber = "SO-" + NewId(), OrderPlannedDispatchDate = DateTime.Today,
                OrderPostCode = "LS1 4AB", LineUid = "L-" + NewId(), LineDispatchDate = DateTime.Today, LineQuantityShipped = 1, LineDeliveryReferenceNumber = "DEL-1" };
            // With quantity 1 the unknown contact is reported; with 0 the quantity error comes
            // instead, so the quantity check runs before the patient lookup.
            Assert.Equal(ResponseCode.PatientWithCrmContactIdNotFound, Service.OrderDeliveryLineCreate(line).Code);
            line.LineQuantityShipped = 0;
            Assert.Equal(ResponseCode.OrderLineQuantityMustBeGreaterThanZero, Service.OrderDeliveryLineCreate(line).Code);
        }
    }
}
