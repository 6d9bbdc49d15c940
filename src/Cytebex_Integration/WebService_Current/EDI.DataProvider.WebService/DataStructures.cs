/*
 * Defines the data contracts the web service exchanges: patient, address, product, dietician,
 * order, order line, delivery line and response records. Each is a flat set of auto-properties
 * with no logic. DataContractSerializer maps each DataMember property to an element named after
 * the property, so renaming a property changes the wire format. Identifiers travel as strings, and
 * flags such as IsConsentObtained are strings too, so no value checking happens here. Non-nullable
 * DateTime and int members keep their defaults (DateTime.MinValue, 0) when a message omits them,
 * so a receiver cannot tell an absent value from a real one.
 */
using System;
using System.Runtime.Serialization;

namespace GalteTec.Client.Cytebex.ERegistration.WebService
{
    /// <summary>
    /// Registration record for one patient, grouped by the section comments below. The grouping
    /// only helps reading: with no Order values on the DataMember attributes, the serializer writes
    /// members alphabetically, not in declaration order. No Name or Namespace is set, so the
    /// contract is named after the class, in a namespace derived from the CLR namespace; moving or
    /// renaming the class changes the contract.
    /// </summary>
    [DataContract]
    public class Patient
    {
        //Patient Header - 6 fields
        [DataMember]
        public string CrmContactId { get; set; }               
        [DataMember]
        public string IsConsentObtained { get; set; }
        [DataMember]
        public string ConsentType { get; set; }
        [DataMember]
        public string ReasonForNoPatientConsent { get; set; }
        [DataMember]
        public string HospitalNumber { get; set; }
        [DataMember]
        public string CrmTitleId { get; set; }

        //Patient General - 22 fields
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string LastName { get; set; }
        /// <summary>
        /// Non-nullable, so a message without this element leaves DateTime.MinValue, not null.
        /// </summary>
        [DataMember]
        public DateTime DateOfBirth { get; set; }
        [DataMember]
        public string AdultPaediatric { get; set; } 
        [DataMember]
        public string Gender { get; set; } 
        [DataMember]
        public string ContactNumber { get; set; }
        [DataMember]
        public string MobileNumber { get; set; }
        [DataMember]
        public string EmailAddress { get; set; }      
        [DataMember]
        public string AddressLine1 { get; set; }
        [DataMember]
        public string AddressLine2 { get; set; }
        [DataMember]
        public string AddressLine3 { get; set; }
        [DataMember]
        public string AddressTown { get; set; }
        [DataMember]
        public string AddressPostcodeInner { get; set; }
        [DataMember]
        public string AddressPostcodeOuter { get; set; }
        [DataMember]
        public string AddressCountry { get; set; }
        [DataMember]
        public string CarerName { get; set; }
        [DataMember]
        public string CarerTelephoneNumber { get; set; }
        [DataMember]
        public string CRMCarerRelationshipId { get; set; }
        [DataMember]
        public string IsContactableBySms { get; set; }
        [DataMember]
        public string IsContactableByEmail { get; set; }
        [DataMember]
        public string PrefferedContactMethod { get; set; }
        [DataMember]
        public string PrefferedLanguage { get; set; }

        //Patient Referal Details - 11 fields
        [DataMember]
        public string CrmGPNameId { get; set; }
        [DataMember]
        public string CrmGPSurgeryId { get; set; }
        [DataMember]
        public string AdditionalDetails { get; set; }
        /// <summary>
        /// Same default as DateOfBirth: an omitted discharge date arrives as DateTime.MinValue,
        /// which looks like a real date unless callers check for it.
        /// </summary>
        [DataMember]
        public DateTime DischargeDate { get; set; }
        [DataMember]
        public string DieticianCompletingForm { get; set; }
        [DataMember]
        public string CrmRefferingDieticianContactId { get; set; }
        [DataMember]
        public string CrmReceivingDieticianContactId { get; set; }
        [DataMember]
        public string CrmTrustId { get; set; }
        [DataMember]
        public string CrmReferringHospitalId { get; set; }
        [DataMember]
        public string CrmReceivingTrustId { get; set; }
        [DataMember]
        public string CrmANAId { get; set; }

        //Patient Billing  - 14 fields
        [DataMember]
        public string CrmAncillaryInvoiceAddressId { get; set; }
        [DataMember]
        public string AncillaryInvoiceNumber { get; set; }
        [DataMember]
        public string CrmPlasticInvoiceAddressId { get; set; }
        [DataMember]
        public string PlasticInvoiceNumber { get; set; }
        [DataMember]
        public string CrmFeedInvoiceAddressId { get; set; }
        [DataMember]
        public string FeedInvoiceNumber { get; set; }
        /// <summary>
        /// An int, so an omitted value and an explicit zero both read as 0; DaysPlasticTTO behaves
        /// the same way.
        /// </summary>
        [DataMember]
        public int DaysFeedTTO { get; set; }
        [DataMember]
        public int DaysPlasticTTO { get; set; }
        [DataMember]
        public string DispensingOption { get; set; }
        [DataMember]
        public string DeliveryInstructions { get; set; }
        [DataMember]
        public string IsBudgetHolderAgreedToPay { get; set; }
        [DataMember]
        public string IsRequestedPrescriptionFromGP { get; set; }
        [DataMember]
        public string ScheduleDeliveryOption { get; set; }
        [DataMember]
        public string PatientStatus { get; set; }

        //Patient Extra Fields (not ERF) - 5 fields
        [DataMember]
        public string NonInventoryProducts { get; set; }
        [DataMember]
        public string IsVatExemption { get; set; }
        [DataMember]
        public string CrmAncillarySoldToId { get; set; }
        [DataMember]
        public string CrmPlasticSoldToId { get; set; }
        [DataMember]
        public string CrmFeedSoldToId { get; set; }

        /// <summary>
        /// Bolus, Gravity, Pump and Sip come after the five counted extra fields and are not part
        /// of that count; each is a plain string.
        /// </summary>
        [DataMember]
        public string Bolus { get; set; }
        [DataMember]
        public string Gravity { get; set; }
        [DataMember]
        public string Pump { get; set; }
        [DataMember]
        public string Sip { get; set; }
    }

    /// <summary>
    /// Address record with the same seven address fields as Patient plus AddressType; Patient has
    /// no property of this type, so nothing in these classes ties an instance to a patient.
    /// </summary>
    [DataContract]
    public class PatientAddress
    {
        [DataMember]
        public string AddressLine1 { get; set; }
        [DataMember]
        public string AddressLine2 { get; set; }
        [DataMember]
        public string AddressLine3 { get; set; }
        [DataMember]
        public string AddressTown { get; set; }
        [DataMember]
        public string AddressPostcodeInner { get; set; }
        [DataMember]
        public string AddressPostcodeOuter { get; set; }
        [DataMember]
        public string AddressCountry { get; set; }
        [DataMember]
        public string AddressType { get; set; }
    }

    /// <summary>
    /// Ties a contact to a product through CrmContactId and CrmProductId, with feed, plastic and
    /// pump details in one shape whether or not the product is a pump.
    /// </summary>
    [DataContract]
    public class PatientProduct
    {
        [DataMember]
        public string CrmPatientProductId { get; set; }
        [DataMember]
        public string CrmContactId { get; set; }
        [DataMember]
        public string CrmProductId { get; set; }
        [DataMember]
        public int FeedVolumePer24Hours { get; set; }
        [DataMember]
        public string FeedVolumeInformation { get; set; }
        [DataMember]
        public string PlasticFrequency { get; set; }
        [DataMember]
        public int Quantity { get; set; }
        [DataMember]
        public string PumpSerialNumber { get; set; }
        /// <summary>
        /// Nullable, unlike IsPump, so a sender can leave pump delivery details unset; an omitted
        /// or nil element deserializes to null.
        /// </summary>
        [DataMember]
        public bool? PumpIsDeliveryRequired { get; set; }
        [DataMember]
        public DateTime? PumpDeliveryDate { get; set; }
        /// <summary>
        /// Plain bool: an omitted element reads as false, the same as an explicit non-pump.
        /// </summary>
        [DataMember]
        public bool IsPump { get; set; }
        [DataMember]
        public string CrmPumpType { get; set; }
        [DataMember]
        public string AddressType { get; set; }
        [DataMember]
        public string ERegistrationOnHold { get; set; }
        [DataMember]
        public string AdditionalPumpReason { get; set; }
    }

    /// <summary>
    /// Dietician profile keyed by CrmContactId. Username is a second identifier, and the dietician
    /// accept and reject operations also take it.
    /// </summary>
    [DataContract]
    public class Dietician
    {
        [DataMember]
        public string CrmContactId { get; set; }
        [DataMember]
        public string CrmTrustId { get; set; }
        [DataMember]
        public string CrmTitleId { get; set; }
        [DataMember]
        public string Username { get; set; }
        [DataMember]
        public string FirstName { get; set; }
        [DataMember]
        public string LastName { get; set; }
        [DataMember]
        public string Department { get; set; }
        [DataMember]
        public string JobTitle { get; set; }
        [DataMember]
        public string TelephoneNumber { get; set; }
        [DataMember]
        public string TelephoneExtension { get; set; }
        [DataMember]
        public string MobileNumber { get; set; }
        [DataMember]
        public string EmailAddress { get; set; }
        [DataMember]
        public string AddressLine1 { get; set; }
        [DataMember]
        public string AddressLine2 { get; set; }
        [DataMember]
        public string AddressLine3 { get; set; }
        [DataMember]
        public string AddressTown { get; set; }
        [DataMember]
        public string AddressPostcodeInner { get; set; }
        [DataMember]
        public string AddressPostcodeOuter { get; set; }
        [DataMember]
        public string AddressCountry { get; set; }
        [DataMember]
        public string IndividualEmail { get; set; }
    }

    /// <summary>
    /// Order header whose lines are held in OrderLines; a null or empty array is not rejected at
    /// this level.
    /// </summary>
    public class PatientOrder
    {
        [DataMember]
        public string CrmContactId { get; set; }

        [DataMember]
        public string OrderNumber { get; set; }

        /// <summary>
        /// An array, not a list. Each line carries its own DispatchDate beside the order-level one,
        /// and nothing here keeps the two equal.
        /// </summary>
        [DataMember]
        public PatientOrderLine[] OrderLines { get; set; }

        [DataMember]
        public DateTime DispatchDate { get; set; }
        public string PatientId { get; set; }
    }

    /// <summary>
    /// One product line of an order. UnitPrice and LinePrice are decimals, so money amounts keep
    /// exact decimal fractions without binary rounding.
    /// </summary>
    public class PatientOrderLine
    {
        [DataMember]
        public string CrmProductId { get; set; }

        [DataMember]
        public int Quantity { get; set; }

        [DataMember]
        public decimal UnitPrice { get; set; }

        [DataMember]
        public decimal LinePrice { get; set; }

        [DataMember]
        public DateTime DispatchDate { get; set; }

        [DataMember]
        public string DeliveryReferenceNumber { get; set; }

        public string ProductId { get; set; }
    }

    /// <summary>
    /// Flattened delivery record: each instance repeats the contact, order number and postcode for
    /// a single shipped line, instead of nesting lines under an order.
    /// </summary>
    [DataContract]
    public class OrderDeliveryLine
    {
        [DataMember]
        public string CrmContactId { get; set; }
        
        [DataMember]
        public string CrmProductId { get; set; }

        [DataMember]
        public string OrderNumber { get; set; }

        [DataMember]
        public DateTime OrderPlannedDispatchDate { get; set; }

        [DataMember]
        public decimal LineUnitPrice { get; set; }

        [DataMember]
        public decimal LineTotalPrice { get; set; }

        [DataMember]
        public int LineQuantityShipped { get; set; }

        [DataMember]
        public string LineDeliveryReferenceNumber { get; set; }

        [DataMember]
        public DateTime LineDispatchDate { get; set; }

        [DataMember]
        public string LineUid { get; set; }

		/// <summary>
		/// ProductId and PatientId have no DataMember attribute and the class has DataContract, so
		/// the serializer leaves them out; they only hold values set in process.
		/// </summary>
		public string ProductId { get; set; }
        public string PatientId { get; set; }

        [DataMember]
        public string OrderPostCode { get; set; }

        [DataMember]
        public string StandardMonthlyOrder { get; set; }

        [DataMember]
        public string CrmCourierId { get; set; }
    }

    /// <summary>
    /// Reply returned by every IDefaultService operation: Code gives the outcome and Message its
    /// text, the same pair ServiceKnownException carries.
    /// </summary>
    [DataContract]
    public class ResponseMessage
    {
        [DataMember]
        public ResponseCode Code { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
