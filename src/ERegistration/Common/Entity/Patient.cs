/*
 * A patient record as passed between the management layer and the database: identity, contact
 * details, lookup ids resolved against ListManager's lists, and Discharge-prefixed fields.
 * DataProviderBase maps only properties of primitive, string, DateTime or decimal type. So
 * Addresses and CurrentChangeAudits never reach the patient's own columns, while every simple
 * property does, provided its table has a column of the same name.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class Patient
    {
        public string PatientId { get; set; }
        public string CrmReference { get; set; }
        public string PatientHospitalNumber { get; set; }
        public string PatientSubmissionStatusId { get; set; }
        public string PatientTypeId { get; set; }
        public string PatientStatusId { get; set; }
        public bool IsConsentObtained { get; set; }
        public string ConsentObtainedId { get; set; }
        public string PatientConsentNotObtainedReason { get; set; }
        public string TrustId { get; set; }
        public string SalutationId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Not nullable: GetList skips NULL cells, so a NULL date leaves DateTime.MinValue here and
        /// in DischargeRegistrationDate.
        /// </summary>
        public DateTime DateOfBirth { get; set; }
        public string AdultPaediatric { get; set; }
        public string Gender { get; set; }
        public string ContactNumber { get; set; }
        public string MobileNumber { get; set; }
        public string EmailAddress { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressTown { get; set; }
        public string AddressPostcode { get; set; }
        public string AddressCountryId { get; set; }
        public string CarerName { get; set; }
        public string CarerTelephoneNumber { get; set; }
        public string CarerTypeId { get; set; }
        public bool IsContactableByEmail { get; set; }
        public bool IsContactableBySms { get; set; }
        public string ContactMethodId { get; set; }
        public string PrefferedLanguageId { get; set; }
        public string GPId { get; set; }
        public string Comments { get; set; }
        public string HcpId { get; set; }
        public string FeedingMethod { get; set; }
        public DateTime DischargeRegistrationDate { get; set; }
        public string DischargeReferringTrustId { get; set; }
        public string DischargeReferringHospitalId { get; set; }
        public string DischargeReferringHcpId { get; set; }
        public string DischargeReceivingTrustId { get; set; }
        public string DischargeReceivingHcpId { get; set; }
        public string DischargeANAId { get; set; }
        public string DischargeAncillarySoldToId { get; set; }
        public string DischargeAncillaryInvoiceNumber { get; set; }
        public string DischargePlasticsSoldToId { get; set; }
        public string DischargePlasticsInvoiceNumber { get; set; }
        public string DischargeFeedSoldToId { get; set; }
        public string DischargeFeedInvoiceNumber { get; set; }
        /// <summary>
        /// A NULL column leaves 0 in these ints, so zero days and an unknown value read the same.
        /// </summary>
        public int DischargeDaysFeedTTO { get; set; }
        public int DischargeDaysPlasticTTO { get; set; }
        public string DischargeDispensingOptionId { get; set; }
        public string DischargeDeliveryInstructions { get; set; }
        public bool DischargeIsBudgetHolderAgreedToPay { get; set; }
        public bool DischargeIsRequestedPrescriptionFromGP { get; set; }
        public string DischargeDeliveryOptionId { get; set; }
        public string DischargeNonInventoryProducts { get; set; }
        public bool DischargeIsVatExemption { get; set; }

        public bool IsHasPendingRegiment { get; set; }
        /// <summary>
        /// Starts empty from the constructor; as a dictionary it is never a column.
        /// </summary>
        public Dictionary<string, PatientAddress> Addresses { get; set; }
        /// <summary>
        /// Has the shape DataProviderBase.SaveChangeAudits takes: each row is inserted against an
        /// id and the table then emptied, and null means there is nothing to store. Stays null
        /// unless set.
        /// </summary>
        public DataTable CurrentChangeAudits { get; set; }

        public Patient()
        {
            Addresses = new Dictionary<string, PatientAddress>();
        }
    }
}
