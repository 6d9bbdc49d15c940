/*
 * A product held by a patient at an address, with plastic, feed and pump details. The pump
 * delivery fields are nullable, so unset differs from false or MinValue. GetList leaves them null
 * for a NULL column, and CreateCommand binds a null back as SQL NULL.
 */
using System;

namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class PatientProduct
    {
        public string PatientProductId { get; set; }
        public string PatientId { get; set; }
        public string ProductId { get; set; }
        public string CrmReference { get; set; }
        public string PatientAddressId { get; set; }
        public string ProductTypeId { get; set; }
        public bool ProductIsCytebexProduct { get; set; }
        public string PlasticProductFrequencyTypeId { get; set; }
        public int PlasticQuantity { get; set; }
        public int FeedCasesPerMonth { get; set; }
        public int FeedVolumePer24Hours { get; set; }
        public string PumpSerialNumber { get; set; }
        public DateTime? PumpDeliveryDate { get; set; }
        public bool? PumpIsDeliveryRequired { get; set; }
        public string AdditionalPumpDeliveryReason { get; set; }
        public bool IsProductOnHold { get; set; }
    }
}
