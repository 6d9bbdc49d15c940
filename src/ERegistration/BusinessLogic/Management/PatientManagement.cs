/*
 * Static patient operations that pass straight through to PatientDataProvider. Each status change
 * names an EnumPatientSubmissionStatus member, and GetPatientSubmissionStatusId turns it into the
 * database id. It finds that id in the lookup list that ListManager.RefreshAll loads, so the
 * refresh must run before any status call. An amendment row is first created as SUBMITTED; when
 * the CRM made the change, the same accept path that a later CRM acceptance uses runs straight
 * after. Pump products go through the ordinary product save.
 */
using System;
using System.Linq;
using GalteTec.Client.Cytebex.ERegistration.BusinessLogic.Web;
using GalteTec.Client.Cytebex.ERegistration.Common;
using GalteTec.Client.Cytebex.ERegistration.Common.Entity;
using GalteTec.Client.Cytebex.ERegistration.DataAccess;

namespace GalteTec.Client.Cytebex.ERegistration.BusinessLogic.Management
{
    public class PatientManagement
    {
        //isHcpChange: false where the change comes from the CRM rather than from an HCP on the eReg front end
        public static void PatientSave(Patient patient, string userId, bool isHcpChange)
        {
            PatientDataProvider.PatientSave(patient, userId);
        }

        public static Enumeration.ResponseCode PatientExistenceCheck(string patientHospitalNumber, bool isChiNumber)
        {
            // PatientSearchPatientId gets an empty first argument and the hospital number. A null
            // or empty result means no match and gives Success. Any returned id means a record
            // already holds the number: isChiNumber true gives
            // PatientRecordWithMatchingChiNumberFound, false gives the Nhs code.
            if (string.IsNullOrEmpty(PatientDataProvider.PatientSearchPatientId("", patientHospitalNumber)))
            {
                return Enumeration.ResponseCode.Success;
            }
            return isChiNumber ? Enumeration.ResponseCode.PatientRecordWithMatchingChiNumberFound : Enumeration.ResponseCode.PatientRecordWithMatchingNhsNumberFound;
        }

        //IN_EDIT -> SUBMITTED, or ACCEPTED at once where the CRM made the registration itself
        public static void PatientRegistrationSubmit(string patientId, bool isHcpChange, string userId, bool isAcceptedByCrm, bool isTransfer)
        {
            // isAcceptedByCrm true skips SUBMITTED and writes ACCEPTED at once; false leaves the
            // registration SUBMITTED until PatientDischargeAccept or PatientDischargeReject runs.
            Enumeration.EnumPatientSubmissionStatus status = isAcceptedByCrm ? Enumeration.EnumPatientSubmissionStatus.ACCEPTED : Enumeration.EnumPatientSubmissionStatus.SUBMITTED;
            // At submission there is no CRM contact id or rejection reason yet, so both are null,
            // and the time is the server's local now.
            PatientDataProvider.PatientSubmissionStatusSave(patientId, GetPatientSubmissionStatusId(status), null, null, DateTime.Now, userId);
        }

        public static void PatientDischargeAccept(string patientId, string crmContactId, DateTime dateTimeAccepted, string userId)
        {
            // Acceptance stores the CRM contact id and the caller's time rather than now, with a
            // null reason; rejection below mirrors it, storing the reason and a null contact id.
            PatientDataProvider.PatientSubmissionStatusSave(patientId, GetPatientSubmissionStatusId(Enumeration.EnumPatientSubmissionStatus.ACCEPTED), crmContactId, null, dateTimeAccepted, userId);
        }

        public static void PatientDischargeReject(string patientId, string rejectionReason, DateTime dateTimeRejected, string userId)
        {
            PatientDataProvider.PatientSubmissionStatusSave(patientId, GetPatientSubmissionStatusId(Enumeration.EnumPatientSubmissionStatus.REJECTED), null, rejectionReason, dateTimeRejected, userId);
        }

        //Records an amendment: pending until the CRM answers it, or accepted at once where the CRM made the change itself
        public static void PatientAmendmentSubmit(string patientId, bool isHcpChange, string userId, bool isAcceptedByCrm, bool isTransfer)
        {
            // The amendment row must exist first, because the accept below needs the id returned
            // here.
            string patientRegimentId = PatientDataProvider.PatientRegimentCreate(patientId, GetPatientSubmissionStatusId(Enumeration.EnumPatientSubmissionStatus.SUBMITTED), userId);
            if (isAcceptedByCrm)
            {
                // A CRM-made change has no CRM amendment id to record, so null is passed with the
                // current time.
                PatientRegimentDischargeAccept(patientId, patientRegimentId, null, DateTime.Now, userId);
            }
        }

        public static void PatientRegimentDischargeAccept(string patientId, string patientRegimentId, string crmAmendmentId, DateTime dateTimeAccepted, string userId)
        {
            // The amendment is addressed by patient id and amendment id together; acceptance
            // records crmAmendmentId with no reason.
            PatientDataProvider.PatientRegimentStatusSave(patientId, patientRegimentId, GetPatientSubmissionStatusId(Enumeration.EnumPatientSubmissionStatus.ACCEPTED), crmAmendmentId, null, dateTimeAccepted, userId);
        }

        public static void PatientRegimentDischargeReject(string patientId, string patientRegimentId, string rejectionReason, DateTime dateTimeRejected, string userId)
        {
            PatientDataProvider.PatientRegimentStatusSave(patientId, patientRegimentId, GetPatientSubmissionStatusId(Enumeration.EnumPatientSubmissionStatus.REJECTED), null, rejectionReason, dateTimeRejected, userId);
        }

        public static void PatientProductSave(PatientProduct patientProduct, string userId)
        {
            PatientDataProvider.PatientProductSave(patientProduct, userId);
        }

        //A pump sent by the CRM: stored with its serial number, delivery details and on-hold flag
        public static void PatientProductSavePumpWebService(PatientProduct patientProduct, string userId)
        {
            // The product is passed on unchanged, so pump fields such as PumpSerialNumber and
            // IsProductOnHold are written by the same save as any product.
            PatientProductSave(patientProduct, userId);
        }

        private static string GetPatientSubmissionStatusId(Enumeration.EnumPatientSubmissionStatus status)
        {
            // Compares the enum member's name with each loaded shortcode, e.g. ACCEPTED matches
            // "ACCEPTED". The list must already be loaded and hold that shortcode; otherwise
            // FirstOrDefault yields null and reading PatientSubmissionStatusId throws
            // NullReferenceException. If shortcodes repeat, the first one enumerated wins.
            return ListManager.PatientSubmissionStatusList.Values.Where(p => p.PatientSubmissionStatusShortcode == status.ToString()).FirstOrDefault().PatientSubmissionStatusId;
        }
    }
}
