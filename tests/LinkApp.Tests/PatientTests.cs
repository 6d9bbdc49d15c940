/*
 * Checks the patient operations of DefaultService: PatientCreate, PatientUpdate, GetPatientStatus
 * and the CRM's submission accept and reject answers. Patients come from TestData.NewPatient,
 * which also adds their two dietitians, and AddPatient creates them through the service and
 * returns the stored PatientId. The assertions read the Patient, PatientRegiment and
 * SystemApiCallLog tables back to show how CRM values are mapped, which submission status blocks
 * an update, how an amendment is found by its reference and the hospital number, and that a
 * refused request is logged with its code but saves nothing.
 */
using System;
using GalteTec.Client.Cytebex.ERegistration.WebService;
using Xunit;
using static LinkApp.Tests.TestData;

namespace LinkApp.Tests
{
    public class PatientTests
    {
        [Fact]
        public void PatientCreateStoresTheMappedPatientWithItsRegistrationAccepted()
        {
            Patient patient = NewPatient();
            // This sold-to id is expected back as DischargeFeedSoldToId '3'.
            patient.CrmFeedSoldToId = "SOLDTO-CYTEBEX-FEED";
            string patientId = AddPatient(patient);

            // The dietitians' user ids are looked up from their CRM references, to compare with
            // the ids the patient row holds.
            string receivingHcpId = Query("SELECT UserId FROM User WHERE CrmReference = '" + patient.CrmReceivingDieticianContactId + "'");
            string referringHcpId = Query("SELECT UserId FROM User WHERE CrmReference = '" + patient.CrmRefferingDieticianContactId + "'");
            // Expected mapping: gender '2' as 'F', AdultPaediatric '1' as 'P', a ';'-joined
            // feeding method list, title '2' as SalutationId, the receiving dietitian as HcpId and
            // the referring one as DischargeReferringHcpId, with the registration already
            // ACCEPTED.
            Assert.Equal("LS1 4AB|F|P|1;4|2|3|" + receivingHcpId + "|" + referringHcpId + "|ACCEPTED|" + patient.CrmContactId,
                Query("SELECT AddressPostcode || '|' || Gender || '|' || AdultPaediatric || '|' || FeedingMethod || '|' || SalutationId || '|' || DischargeFeedSoldToId || '|' || HcpId || '|' "
                + "|| DischargeReferringHcpId || '|' || s.PatientSubmissionStatusShortcode || '|' || CrmReference FROM Patient p JOIN PatientSubmissionStatus s ON s.PatientSubmissionStatusId = p.PatientSubmissionStatusId WHERE PatientId = '" + patientId + "'"));
            Assert.Equal("Patient Created", Query("SELECT Details FROM SystemApiCallLog WHERE SystemApiCallTypeId = '1' AND EntityId = '" + patientId + "'"));

            // An upper-cased contact id still finds the patient, and the message is
            // 'AWAITING_GP_REFERRAL' rather than the ACCEPTED submission shortcode.
            ResponseMessage status = Service.GetPatientStatus(patient.CrmContactId.ToUpper());
            Assert.Equal(ResponseCode.Success, status.Code);
            Assert.Equal("AWAITING_GP_REFERRAL", status.Message);
        }

        [Fact]
        public void GetPatientStatusAnswersEmptyForAnUnknownContactAndAnErrorForNone()
        {
            ResponseMessage unknown = Service.GetPatientStatus("crm-" + NewId());
            Assert.Equal(ResponseCode.Success, unknown.Code);
            // An unknown contact is not an error but Success with an empty message, while an empty
            // id is refused.
            Assert.Equal("", unknown.Message);
            Assert.Equal(ResponseCode.PatientCrmContactIdNotSpecified, Service.GetPatientStatus("").Code);
        }

        [Fact]
        public void TheUnknownHcpOfTheSystemConfigurationLeavesTheReferringDietitianEmpty()
        {
            Patient patient = NewPatient();
            // Per the test name this id is the system configuration's unknown HCP; the column
            // holds an empty string, not NULL, since Query would return null for NULL.
            patient.CrmRefferingDieticianContactId = "UNKNOWN-HCP";
            Assert.Equal("", Query("SELECT DischargeReferringHcpId FROM Patient WHERE PatientId = '" + AddPatient(patient) + "'"));
        }

        [Fact]
        public void AMistakeIsAnsweredWithItsCodeSavesNothingAndIsLogged()
        {
            Patient patient = NewPatient();
            patient.FirstName = "";
            // Counts the log rows first so that exactly one added row can be checked.
            string logCount = Query("SELECT COUNT(*) FROM SystemApiCallLog");

            Assert.Equal(ResponseCode.PatientFirstNameNotSpecified, Service.PatientCreate(patient).Code);
            Assert.Null(Query("SELECT PatientId FROM Patient WHERE CrmReference = '" + patient.CrmContactId + "'"));
            Assert.Equal(int.Parse(logCount) + 1, int.Parse(Query("SELECT COUNT(*) FROM SystemApiCallLog")));
            // The newest log row names the failing code, and no patient row was written.
            Assert.Contains("PatientFirstNameNotSpecified", Query("SELECT Details FROM SystemApiCallLog ORDER BY rowid DESC LIMIT 1"));
        }

        [Fact]
        public void AMissingConsentObtainedIsAnsweredWithItsOwnCode()
        {
            Patient patient = NewPatient();
            patient.IsConsentObtained = null;
            Assert.Equal(ResponseCode.PatientConsentObtainedNotSpecified, Service.PatientCreate(patient).Code);
        }

        [Fact]
        public void PatientCreateWithAHospitalNumberThatAnotherPatientHoldsFallsBackToPatientUpdate()
        {
            Patient first = NewPatient();
            AddPatient(first);
            Patient second = NewPatient();
            // The lower-cased hospital number still matches the first patient, so this create is
            // handled as that patient's update.
            second.HospitalNumber = first.HospitalNumber.ToLower();

            Assert.Equal(ResponseCode.Success, Service.PatientCreate(second).Code);
            // The newest log row is of type '2' and the one before it says the update will be
            // tried, so the fallback is logged before the update runs.
            Assert.Equal("2", Query("SELECT SystemApiCallTypeId FROM SystemApiCallLog ORDER BY rowid DESC LIMIT 1"));
            Assert.Contains("The update routine will be tried", Query("SELECT Details FROM SystemApiCallLog ORDER BY rowid DESC LIMIT 1 OFFSET 1"));
        }

        [Fact]
        public void PatientUpdateStoresTheChangeWithAnAmendmentAcceptedAtOnce()
        {
            Patient patient = NewPatient();
            string patientId = AddPatient(patient);
            patient.LastName = "Jones";
            Assert.Equal(ResponseCode.Success, Service.PatientUpdate(patient).Code);
            patient.AddressPostcodeInner = "9ZZ";
            Assert.Equal(ResponseCode.Success, Service.PatientUpdate(patient).Code);

            // The postcode halves are rejoined as 'LS1 9ZZ' after the inner half changed.
            Assert.Equal("Jones|LS1 9ZZ", Query("SELECT LastName || '|' || AddressPostcode FROM Patient WHERE PatientId = '" + patientId + "'"));
            // Each update added one amendment row already at status '3', and the create added no
            // row at that status.
            Assert.Equal("2", Query("SELECT COUNT(*) FROM PatientRegiment WHERE PatientSubmissionStatusId = '3' AND PatientId = '" + patientId + "'"));
        }

        [Theory]
        [InlineData("2", ResponseCode.PatientHasPendingAmendment)]
        [InlineData("1", ResponseCode.PatientCurrentlyInEditMode)]
        [InlineData("5", ResponseCode.PatientCurrentlyInTransferMode)]
        public void APatientIsNotUpdatedWhileItsRegistrationIsNotAccepted(string patientSubmissionStatusId, ResponseCode expected)
        {
            Patient patient = NewPatient();
            string patientId = AddPatient(patient);
            // Sets the submission status straight in the database: '2' pending amendment, '1' edit
            // mode, '5' transfer mode.
            Query("UPDATE Patient SET PatientSubmissionStatusId = '" + patientSubmissionStatusId + "' WHERE PatientId = '" + patientId + "'");
            Assert.Equal(expected, Service.PatientUpdate(patient).Code);
        }

        [Fact]
        public void APendingAmendmentBlocksUpdatesUntilTheCrmAcceptsIt()
        {
            Patient patient = NewPatient();
            string patientId = AddPatient(patient);
            string reference = "AMD-" + NewId();
            // A pending amendment at status '2' for the patient.
            Query("INSERT INTO PatientRegiment (PatientRegimentId, PatientId, Reference, PatientSubmissionStatusId) VALUES ('" + NewId() + "', '" + patientId + "', '" + reference + "', '2')");
            Assert.Equal(ResponseCode.PatientHasPendingAmendment, Service.PatientUpdate(patient).Code);

            // No CRM id: the patient is found by hospital number and the amendment by a
            // lower-cased reference, and the CRM amendment id is stored on it.
            Assert.Equal(ResponseCode.Success, Service.PatientSubmissionAccept("", patient.HospitalNumber, reference.ToLower(), "crm-amendment-1", DateTime.Now).Code);
            Assert.Equal("3|crm-amendment-1", Query("SELECT PatientSubmissionStatusId || '|' || CrmAmendmentId FROM PatientRegiment WHERE Reference = '" + reference + "'"));
            Assert.Equal(ResponseCode.Success, Service.PatientUpdate(patient).Code);
        }

        [Fact]
        public void PatientSubmissionAcceptAcceptsASubmittedRegistrationWithTheCrmContactId()
        {
            Patient patient = NewPatient();
            string patientId = AddPatient(patient);
            // Clearing CrmReference and setting status '2' gives a registration still waiting for
            // the CRM.
            Query("UPDATE Patient SET PatientSubmissionStatusId = '2', CrmReference = NULL WHERE PatientId = '" + patientId + "'");

            // An empty reference applies the answer to the registration; the contact id becomes
            // CrmReference and the given date SubmissionActionDate.
            Assert.Equal(ResponseCode.Success, Service.PatientSubmissionAccept(patient.CrmContactId, patient.HospitalNumber, "", "", new DateTime(2026, 1, 2)).Code);
            Assert.Equal("3|" + patient.CrmContactId + "|2026-01-02", Query("SELECT PatientSubmissionStatusId || '|' || CrmReference || '|' || date(SubmissionActionDate) FROM Patient WHERE PatientId = '" + patientId + "'"));
            Assert.Equal("Patient Registration Accepted", Query("SELECT Details FROM SystemApiCallLog WHERE SystemApiCallTypeId = '3' AND EntityId = '" + patientId + "'"));
        }

        [Fact]
        public void PatientSubmissionRejectStoresTheReasonOnTheRegistrationOrTheAmendment()
        {
            Patient patient = NewPatient();
            string patientId = AddPatient(patient);
            string reference = "AMD-" + NewId();
            Query("INSERT INTO PatientRegiment (PatientRegimentId, PatientId, Reference, PatientSubmissionStatusId) VALUES ('" + NewId() + "', '" + patientId + "', '" + reference + "', '2')");

            // A reference sends the reason to the amendment's RejectionReason; an empty one sends
            // it to the patient's SubmissionRejectionReason.
            Assert.Equal(ResponseCode.Success, Service.PatientSubmissionReject("", patient.HospitalNumber, reference, "", "Wrong feed", DateTime.Now).Code);
            Assert.Equal("4|Wrong feed", Query("SELECT PatientSubmissionStatusId || '|' || RejectionReason FROM PatientRegiment WHERE Reference = '" + reference + "'"));
            Assert.Equal(ResponseCode.Success, Service.PatientSubmissionReject("", patient.HospitalNumber, "", "", "Duplicate", DateTime.Now).Code);
            Assert.Equal("4|Duplicate", Query("SELECT PatientSubmissionStatusId || '|' || SubmissionRejectionReason FROM Patient WHERE PatientId = '" + patientId + "'"));
        }

        [Fact]
        public void ASubmissionAnswerForAnUnknownPatientOrAmendmentIsRefused()
        {
            Patient patient = NewPatient();
            AddPatient(patient);
            // A known contact id with an unknown hospital number is still not found, so the lookup
            // needs the hospital number to match.
            Assert.Equal(ResponseCode.PatientRecordNotFoundInSystem, Service.PatientSubmissionAccept(patient.CrmContactId, "NHS" + NewId(), "", "", DateTime.Now).Code);
            // A known patient with an unknown reference answers with the amendment code.
            Assert.Equal(ResponseCode.PatientAmendmentRecordNotFoundInSystem, Service.PatientSubmissionReject(patient.CrmContactId, patient.HospitalNumber, "AMD-" + NewId(), "", "No", DateTime.Now).Code);
        }
    }
}
