/*
 * Reads and writes patients, their addresses, regiments and products. Patients are looked up by
 * CRM reference and hospital number, loaded with their addresses and a pending-amendment flag, and
 * saved together with their change audits. Submission status is kept both on the patient row and
 * on each PatientRegiment row, and each is updated by its own method. Product rows are checked for
 * duplicates, saved, deleted or put on hold.
 */
using System;
using System.Linq;
using GalteTec.Client.Cytebex.ERegistration.Common;
using GalteTec.Client.Cytebex.ERegistration.Common.Entity;
using GalteTec.Client.Cytebex.ERegistration.Common.Search;

namespace GalteTec.Client.Cytebex.ERegistration.DataAccess
{
    public class PatientDataProvider : DataProviderBase
    {
        public static string PatientSearchPatientId(string crmContactId, string patientHospitalNumber)
        {
            return Search("Patient", "PatientId", new { CrmReference = crmContactId, PatientHospitalNumber = patientHospitalNumber });
        }

        public static string PatientSearchAmendmentId(string patientId, string amendmentId)
        {
            // Amendment ids are stored in the Reference column, and PatientRegimentCreate fills it
            // with the new regiment's own id, so a regiment it made is found by that id.
            return Search("PatientRegiment", "PatientRegimentId", new { PatientId = patientId, Reference = amendmentId });
        }

        public static Patient PatientGet(string patientId)
        {
            // IsHasPendingRegiment is true when at least one of the patient's regiments has the
            // status shortcode SUBMITTED.
            Patient patient = GetList<Patient>("SELECT p.*, EXISTS(SELECT 1 FROM PatientRegiment r JOIN PatientSubmissionStatus s ON s.PatientSubmissionStatusId = r.PatientSubmissionStatusId "
                + "WHERE r.PatientId = p.PatientId AND s.PatientSubmissionStatusShortcode = 'SUBMITTED') AS IsHasPendingRegiment FROM Patient p WHERE p.PatientId = @PatientId", new { PatientId = patientId }).FirstOrDefault();
            if (patient != null)
            {
                // Addresses are loaded only for a found patient and are keyed by PatientAddressId;
                // an unknown id returns null without a second query.
                patient.Addresses = GetList<PatientAddress>("SELECT * FROM PatientAddress WHERE PatientId = @PatientId", new { PatientId = patientId }).ToDictionary(p => p.PatientAddressId);
            }
            return patient;
        }

        public static string PatientGetPatientStatus(string crmContactId)
        {
            // Returns the status shortcode, not the status id, of the patient with this CRM
            // reference.
            return GetValue("SELECT s.PatientStatusShortcode FROM Patient p JOIN PatientStatus s ON s.PatientStatusId = p.PatientStatusId WHERE p.CrmReference = @CrmReference", new { CrmReference = crmContactId });
        }

        public static void PatientSave(Patient patient, string userId)
        {
            Save("Patient", patient, userId);
            // Audits are written after the patient row and are linked by PatientId and the acting
            // user.
            SaveChangeAudits("PatientChangeAudit", patient.CurrentChangeAudits, "PatientId", patient.PatientId, userId);
        }

        public static void PatientSubmissionStatusSave(string patientId, string patientSubmissionStatusId, string crmContactId, string rejectionReason, DateTime actionDate, string userId)
        {
            // IFNULL keeps the stored CrmReference when crmContactId is null, but the rejection
            // reason is overwritten even with null, which clears any earlier reason.
            Execute("UPDATE Patient SET PatientSubmissionStatusId = @PatientSubmissionStatusId, CrmReference = IFNULL(@CrmReference, CrmReference), SubmissionRejectionReason = @RejectionReason, "
                + "SubmissionActionDate = @ActionDate, SubmissionActionUserId = @UserId WHERE PatientId = @PatientId",
                new { PatientId = patientId, PatientSubmissionStatusId = patientSubmissionStatusId, CrmReference = crmContactId, RejectionReason = rejectionReason, ActionDate = actionDate, UserId = userId });
        }

        public static string PatientRegimentCreate(string patientId, string patientSubmissionStatusId, string userId)
        {
            string patientRegimentId = Guid.NewGuid().ToString();
            // Reference starts out equal to the regiment id, and DateCreated takes local time from
            // DateTime.Now.
            Insert("PatientRegiment", GetValues(new { PatientRegimentId = patientRegimentId, PatientId = patientId, Reference = patientRegimentId,
                PatientSubmissionStatusId = patientSubmissionStatusId, DateCreated = DateTime.Now, CreatedByUserId = userId }));
            return patientRegimentId;
        }

        public static void PatientRegimentStatusSave(string patientId, string patientRegimentId, string patientSubmissionStatusId, string crmAmendmentId, string rejectionReason, DateTime actionDate, string userId)
        {
            // Matching on PatientId as well as PatientRegimentId means a regiment id that belongs
            // to another patient updates no row.
            Execute("UPDATE PatientRegiment SET PatientSubmissionStatusId = @PatientSubmissionStatusId, CrmAmendmentId = @CrmAmendmentId, RejectionReason = @RejectionReason, "
                + "ActionDate = @ActionDate, ActionUserId = @UserId WHERE PatientRegimentId = @PatientRegimentId AND PatientId = @PatientId",
                new { PatientId = patientId, PatientRegimentId = patientRegimentId, PatientSubmissionStatusId = patientSubmissionStatusId, CrmAmendmentId = crmAmendmentId, RejectionReason = rejectionReason, ActionDate = actionDate, UserId = userId });
        }

        public static string PatientProductSearchPatientProductId(string patientId, string crmPatientProductId)
        {
            return Search("PatientProduct", "PatientProductId", new { PatientId = patientId, CrmReference = crmPatientProductId });
        }

        public static PatientProduct PatientProductGetWebService(string patientProductId)
        {
            return GetItem<PatientProduct>("PatientProduct", patientProductId);
        }

        public static Enumeration.ResponseCode PatientProductCheckExists(PatientProductSearch patientProductSearch)
        {
            // IFNULL makes null and the empty string equal on both sides, so a search with no pump
            // serial matches a stored row whose serial is null or empty; the search object's own
            // properties supply the parameters.
            string count = GetValue("SELECT COUNT(*) FROM PatientProduct WHERE PatientId = @PatientId AND ProductId = @ProductId "
                + "AND IFNULL(PatientAddressId, '') = IFNULL(@PatientAddressId, '') AND IFNULL(PumpSerialNumber, '') = IFNULL(@PumpSerialNumber, '')", patientProductSearch);
            // GetValue returns the count as text, so only the string "0" means Success, and any
            // other count gives AlreadyExists.
            return (count == "0") ? Enumeration.ResponseCode.Success : Enumeration.ResponseCode.AlreadyExists;
        }

        public static void PatientProductSave(PatientProduct patientProduct, string userId)
        {
            Save("PatientProduct", patientProduct, userId);
        }

        public static void PatientProductDelete(string patientProductId, string userId)
        {
            Execute("DELETE FROM PatientProduct WHERE PatientProductId = @PatientProductId", new { PatientProductId = patientProductId });
        }

        public static void PatientProductOnHold(string patientProductId, string userId, bool isProductOnHold)
        {
            // This also stamps the modifying user, and local DateTime.Now as the last-modified
            // time.
            Execute("UPDATE PatientProduct SET IsProductOnHold = @IsProductOnHold, LastModifiedByUserId = @UserId, DateLastModified = @DateLastModified WHERE PatientProductId = @PatientProductId",
                new { PatientProductId = patientProductId, IsProductOnHold = isProductOnHold, UserId = userId, DateLastModified = DateTime.Now });
        }
    }
}
