/*
 * Shared helpers for the tests: one in-process DefaultService, raw SQL through the 'ERegistration'
 * connection string, fresh ids, and ready-made dietitians and patients. Parallel runs are disabled
 * for the assembly because every test writes to the same database and uses the same service
 * instance.
 */
using System;
using System.Configuration;
using GalteTec.Client.Cytebex.ERegistration.WebService;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LinkApp.Tests
{
    //The service as the CRM calls it, and the rows that the eReg front end would have written
    public static class TestData
    {
        public static readonly DefaultService Service = new DefaultService();

        public static string Query(string sql)
        {
            using (SqliteConnection connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["ERegistration"].ConnectionString))
            using (SqliteCommand command = new SqliteCommand(sql, connection))
            {
                connection.Open();
                object value = command.ExecuteScalar();
                // No row and a SQL NULL both become null, so tests can assert absence with
                // Assert.Null, while an empty string stays ''.
                return (value == null || value == DBNull.Value) ? null : value.ToString();
            }
        }

        public static string NewId()
        {
            // The first 12 of the 32 lowercase hex digits of a new GUID, used to keep test rows
            // apart.
            return Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        //An accepted dietitian of North Trust (contract-1); returns the user id, also the end of its CRM id and username
        public static string AddDietitian(string userSubmissionStatusId = "3")
        {
            string userId = NewId();
            // Stores CRM reference 'crm-' + id, username 'user-' + id, trust '1' and access to
            // trust '1'; the default status '3' is the accepted one.
            Query("INSERT INTO User (UserId, CrmReference, Username, UserSubmissionStatusId, TrustId, FirstName, LastName) VALUES ('" + userId + "', 'crm-" + userId
                + "', 'user-" + userId + "', '" + userSubmissionStatusId + "', '1', 'Dee', 'Dietitian'); INSERT INTO UserTrustAccess VALUES ('" + NewId() + "', '" + userId + "', '1')");
            return userId;
        }

        public static Patient NewPatient()
        {
            // Each call adds two new dietitians, one receiving and one referring, and fresh
            // contact id and hospital number, so patients do not share them.
            return new Patient()
            {
                CrmContactId = "crm-" + NewId(), HospitalNumber = "NHS" + NewId(), IsConsentObtained = "1", ConsentType = "1", CrmTitleId = "2",
                FirstName = "Anna", LastName = "Smith", DateOfBirth = new DateTime(1980, 5, 1), AdultPaediatric = "1", Gender = "2", ContactNumber = "0123 456",
                IsContactableByEmail = "1", IsContactableBySms = "0", AddressLine1 = "1 High Street", AddressTown = "Leeds", AddressPostcodeOuter = "LS1",
                AddressPostcodeInner = "4AB", AddressCountry = "GB", CrmGPSurgeryId = "gp-high-street", DischargeDate = DateTime.Today, CrmANAId = "ana-north",
                CrmReferringHospitalId = "hosp-general", CrmReceivingTrustId = "trust-north", CrmReceivingDieticianContactId = "crm-" + AddDietitian(),
                CrmRefferingDieticianContactId = "crm-" + AddDietitian(), IsBudgetHolderAgreedToPay = "1", IsRequestedPrescriptionFromGP = "0", Bolus = "1", Sip = "1"
            };
        }

        //A patient created by the CRM, so accepted; returns its patient id
        public static string AddPatient(Patient patient)
        {
            // A failing create stops the test here; the patient is then found by the CRM contact
            // id stored as CrmReference.
            Assert.Equal(ResponseCode.Success, Service.PatientCreate(patient).Code);
            return Query("SELECT PatientId FROM Patient WHERE CrmReference = '" + patient.CrmContactId + "'");
        }
    }
}
