/*
 * Named constants shared across the layers, nested in one class.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common
{
    public class Enumeration
    {
        public enum EnumSystemApiCallType
        {
            CREATE_PATIENT,
            RECEIVED_PATIENT_UPDATE,
            UPDATE_PATIENT,
            REJECT_PATIENT,
            CREATE_PATIENT_PRODUCT,
            RECEIVED_PATIENT_PRODUCT_UPDATE,
            RECEIVED_PATIENT_ORDER_LINE_CREATE,
            RECEIVED_PATIENT_ORDER_LINE_UPDATE,
            RECEIVED_DIETICIAN_UPDATE,
            ACCEPT_DIETICIAN,
            REJECT_DIETICIAN
        }

        public enum EnumSystemApiCallEntityType
        {
            PATIENT,
            USER
        }

        /// <summary>
        /// Member names must equal the PatientSubmissionStatusShortcode values, since
        /// GetPatientSubmissionStatusId matches on ToString(); renaming a member breaks its lookup.
        /// </summary>
        public enum EnumPatientSubmissionStatus
        {
            IN_EDIT,
            SUBMITTED,
            ACCEPTED,
            REJECTED,
            PATIENT_TRANSFERRED
        }

        public enum EnumPatientType
        {
            PATIENT
        }

        public enum EnumPatientStatus
        {
            AWAITING_GP_REFERRAL
        }

        public enum EnumFeedingMethod
        {
            BOLUS,
            GRAVITY,
            PUMP,
            SIP
        }

        /// <summary>
        /// The same name rule holds against UserSubmissionStatusShortcode through
        /// GetUserSubmissionStatusId.
        /// </summary>
        public enum EnumUserSubmissionStatus
        {
            SUBMITTED,
            ACCEPTED,
            REJECTED
        }

        public enum ProductTypeEnum
        {
            FEED,
            PLASTIC,
            ANCILLARY,
            PUMP
        }

        /// <summary>
        /// PatientExistenceCheck returns Success when there is no match, else one of the two
        /// matching-number codes.
        /// </summary>
        public enum ResponseCode
        {
            Success,
            AlreadyExists,
            PatientRecordWithMatchingNhsNumberFound,
            PatientRecordWithMatchingChiNumberFound,
            PatientOrderLineRecordCouldNotBeInserted,
            PatientOrderLineRecordCouldNotBeUpdated
        }
    }
}
