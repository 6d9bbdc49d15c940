/*
 * Receives calls from the CRM side and applies them to patient, patient product, dietitian and
 * order line records. Most public operations follow the same path: optionally append the raw
 * request to a text file, fill a SystemApiCallLog, map the incoming contract object into a
 * Common.Entity object through a private Validate method, pass it to the management or data
 * provider calls, and save the log in a finally block. A ServiceKnownException returns its own
 * code and message to the caller, while other exceptions return Failure with a fixed message.
 * Every call shares the static settings from the static constructor and the cached ListManager
 * lists.
 */
using System;
using GalteTec.Client.Cytebex.ERegistration.Common.CustomException;
using GalteTec.Client.Cytebex.ERegistration.Common;
using GalteTec.Client.Cytebex.ERegistration.DataAccess;
using System.Configuration;
using GalteTec.Client.Cytebex.ERegistration.Common.Entity;
using GalteTec.Client.Cytebex.ERegistration.Common.Search;
using System.Collections.Generic;
using System.Linq;
using GalteTec.Client.Cytebex.ERegistration.BusinessLogic.Management;
using GalteTec.Client.Cytebex.ERegistration.BusinessLogic.Web;
using GalteTec.Client.Cytebex.ERegistration.Common.Helper;
using System.Data;
using System.Text;
using System.IO;

namespace GalteTec.Client.Cytebex.ERegistration.WebService
{
    /// <summary>
    /// Implements IDefaultService. Per-call state lives only in locals, so the static fields set by
    /// the static constructor are the only state shared between calls.
    /// </summary>
    public class DefaultService : IDefaultService
    {     
        /// <summary>
        /// Returned as the Message for any exception that is not a ServiceKnownException. Internal
        /// error text therefore reaches the call log and the admin notice but not the caller.
        /// </summary>
        private static string SystemFailureMessage = "An unexpected application error occured";
        /// <summary>
        /// Stays null unless the configured log file already exists or could be created. LogInFile
        /// writes nothing while this is null or empty.
        /// </summary>
        private static string WcfServiceIncomingCallLogFilePath = null;

        /// <summary>
        /// Acting user id passed to every PatientManagement and UserManagement call that takes one.
        /// An app setting read in the static constructor replaces this default when present.
        /// </summary>
        private static string CrmServiceUserId = "1d9b3ba7-8232-42c6-9655-464728a076b4";
        /// <summary>
        /// Defaults to on. When the setting is present, only the exact value "1" keeps logging on,
        /// so any other value, including "true", switches request logging off.
        /// </summary>
        private static bool AppSettingIsWcfServiceLoggingEnabled = true;
        /// <summary>
        /// Held trimmed and lower-cased so it can be compared directly with the normalised
        /// referring dietitian id in ValidatePatientUpdate. It stays null when the system
        /// configuration has no value.
        /// </summary>
        private static string AppSettingDynamicsCrmUnknownHcpId = null;

        /// <summary>
        /// Runs once, before the first use of the class. The whole body sits in one try, so a
        /// failure reported through ExceptionHandler does not stop the type from loading. Every
        /// setting after the failing step keeps its default: if ListManager.RefreshAll throws, for
        /// example, logging stays enabled and the log path stays null.
        /// </summary>
        static DefaultService() {
            try
            {
                // Loads the cached lookup lists. The GetField helpers, the submission status
                // checks and the SystemApiCallLog type lookups all index into these lists, so they
                // rely on this step having run.
                ListManager.RefreshAll();
                if (ConfigurationManager.AppSettings["IsWcfServiceLoggingEnabled "] != null)
                {
                    AppSettingIsWcfServiceLoggingEnabled = ConfigurationManager.AppSettings["IsWcfServiceLoggingEnabled "] == "1";
                }
                if (ConfigurationManager.AppSettings["DynamicsCrm.ERegServiceUserId"] != null)
                {
                    CrmServiceUserId = ConfigurationManager.AppSettings["DynamicsCrm.ERegServiceUserId"];
                }
                // Both the configuration object and its value are checked. A missing configuration
                // leaves the unknown-HCP id null, and the special case in ValidatePatientUpdate is
                // then skipped.
                if (ConfigurationHelper.CurrentSystemConfiguration != null && !string.IsNullOrEmpty(ConfigurationHelper.CurrentSystemConfiguration.CrmUnknownHcpId))
                {
                    AppSettingDynamicsCrmUnknownHcpId = ConfigurationHelper.CurrentSystemConfiguration.CrmUnknownHcpId.Trim().ToLower();
                }
                if (ConfigurationManager.AppSettings["WcfServiceIncomingCallLogFilePath"] != null)
                {
                    // An absent file is created empty and its stream closed at once, so later
                    // File.AppendAllText calls can open it. The path is stored only after that
                    // succeeds, so a failing create leaves file logging off.
                    if (!File.Exists(ConfigurationManager.AppSettings["WcfServiceIncomingCallLogFilePath"]))
                    {
                        File.Create(ConfigurationManager.AppSettings["WcfServiceIncomingCallLogFilePath"]).Close();
                    }
                    WcfServiceIncomingCallLogFilePath = ConfigurationManager.AppSettings["WcfServiceIncomingCallLogFilePath"];
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.ProcessException(ex);
            }
        }

        /// <summary>
        /// Appends the text as given, with no separators of its own; callers build their own blank
        /// and banner lines. Any I/O error is handed to ExceptionHandler and swallowed, so a failed
        /// log write does not change a service result.
        /// </summary>
        private static void LogInFile(string contents){
            try
            {
                if (!string.IsNullOrEmpty(WcfServiceIncomingCallLogFilePath)) { File.AppendAllText(WcfServiceIncomingCallLogFilePath, contents); }
            }
            catch (Exception exc)
            {
                ExceptionHandler.ProcessException(exc);
            }
        }

        /// <summary>
        /// Returns the patient status text as Message with Code Success. A missing contact id
        /// returns the ServiceKnownException code and message instead. Unlike the other operations,
        /// this one writes no SystemApiCallLog and sends no admin notice.
        /// </summary>
        public ResponseMessage GetPatientStatus(string crmContactId){
            // The request logging sits in its own try. A failure while serialising or writing the
            // text is reported, and the request itself still runs.
            if (AppSettingIsWcfServiceLoggingEnabled){
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(" ");
                    str.AppendLine(" ");
                    str.AppendLine(" ===GetPatientStatus=================");
                    str.AppendLine(" crmContactId :" + crmContactId);
                    str.AppendLine(" ================ =================");
                    LogInFile(str.ToString());
                }
                catch (Exception exc)
                {
                    ExceptionHandler.ProcessException(exc);
                }
            }

            ResponseMessage result = new ResponseMessage();
            // Message starts empty, so success paths that never set it return an empty string.
            // Code is set only inside the try or the catch blocks.
            result.Message = "";
            try
            {
                string patientstatus = "";
                if (string.IsNullOrEmpty(crmContactId))
                {
                    throw new ServiceKnownException(ResponseCode.PatientCrmContactIdNotSpecified, " No patient CRM Contact ID specified. ");
                }

                if (!string.IsNullOrEmpty(crmContactId))
                {
                    // The status text comes straight from the data provider and is returned
                    // unchanged as the Message.
                    patientstatus = PatientDataProvider.PatientGetPatientStatus(crmContactId);
                }

                result.Code = ResponseCode.Success;
                result.Message = patientstatus;
            }
            catch (ServiceKnownException esex)
            {
                // A known validation error returns its own code and message to the caller and is
                // still passed to ExceptionHandler.
                result.Code = esex.ResponseCode;
                result.Message = esex.Message;
                ExceptionHandler.ProcessException(esex);
            }
            catch (Exception ex)
            {
                // Any other exception becomes a generic Failure. Its text is recorded only through
                // ExceptionHandler.
                ExceptionHandler.ProcessException(ex);
                result.Message = SystemFailureMessage;
                result.Code = ResponseCode.Failure;
            }
            return result;
        }

        /// <summary>
        /// Applies an acceptance decided on the CRM side. The patient is found by hospital number
        /// only. A non-empty amendmentId accepts that amendment, using crmAmendmentId; otherwise
        /// the registration itself is accepted, and the CRM contact id becomes required.
        /// </summary>
        public ResponseMessage PatientSubmissionAccept(string crmContactId, string patientHospitalNumber, string amendmentId, string crmAmendmentId, DateTime dateTimeAccepted)
        {
            if (AppSettingIsWcfServiceLoggingEnabled)
            {
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(" ");
                    str.AppendLine(" ");
                    str.AppendLine(" ===PatientSubmissionAccept=================");
                    str.AppendLine(" crmContactId :" + crmContactId);
                    str.AppendLine(" patientHospitalNumber :" + patientHospitalNumber);
                    str.AppendLine(" amendmentId :" + amendmentId);
                    str.AppendLine(" crmAmendmentId :" + crmAmendmentId);
                    str.AppendLine(" dateTimeAccepted :" + dateTimeAccepted.ToString());
                    str.AppendLine(" ================ =================");
                    LogInFile(str.ToString());
                }
                catch (Exception exc)
                {
                    ExceptionHandler.ProcessException(exc);
                }
            }

            ResponseMessage result = new ResponseMessage();
            result.Message = "";

            // Created before the try so that the finally block can save it on every path,
            // including validation failures. Details builds up text through += from the success
            // branch and from the catch blocks.
            SystemApiCallLog sysApiCallLog = new SystemApiCallLog();

            try
            {
                // These indexers sit inside the try. A call type or entity type key missing from
                // the cached lists therefore ends as a Failure response, and the log is saved
                // without those ids.
                sysApiCallLog.SystemApiCallTypeId = ListManager.SystemApiCallTypeIdList[Enumeration.EnumSystemApiCallType.UPDATE_PATIENT.ToString()];
                sysApiCallLog.SystemApiCallEntityTypeId = ListManager.SystemApiCallEntityTypeIdList[Enumeration.EnumSystemApiCallEntityType.PATIENT.ToString()];
                // Each incoming call is recorded as a single attempt processed today.
                // DateTime.Today carries no time of day.
                sysApiCallLog.AttemptsCount = 1;
                sysApiCallLog.DateProcessed = DateTime.Today;
                sysApiCallLog.DateProcessLastAttempted = DateTime.Today;

                string patientId = "";
                string amendmentsStageId = "";
                if (string.IsNullOrEmpty(patientHospitalNumber))
                {
                    throw new ServiceKnownException(ResponseCode.PatientHospitalNumberNotSpecified, " No patient hospital number specified. ");
                }
                // The empty first argument leaves the CRM contact id out of the search, so only
                // the hospital number identifies the patient here.
                patientId = PatientDataProvider.PatientSearchPatientId("", patientHospitalNumber);
                if (string.IsNullOrEmpty(patientId))
                {
                    throw new ServiceKnownException(ResponseCode.PatientRecordNotFoundInSystem, " No patient record found with the following Patient Hospital Number: " + patientHospitalNumber);
                }
                // EntityId is set only once the patient is found, so the log for an unknown
                // hospital number is saved without an entity.
                sysApiCallLog.EntityId = patientId;

                if (!string.IsNullOrEmpty(amendmentId))
                {
                    // The amendment is looked up with both the patient id and the reference. An
                    // empty result stops the call with the amendment not-found code before
                    // anything is changed.
                    amendmentsStageId = PatientDataProvider.PatientSearchAmendmentId(patientId, amendmentId);
                    if (string.IsNullOrEmpty(amendmentsStageId))
                    {
                        throw new ServiceKnownException(ResponseCode.PatientAmendmentRecordNotFoundInSystem, " No patient amendment record found with the following reference: " + amendmentId);
                    }
                    PatientManagement.PatientRegimentDischargeAccept(patientId, amendmentsStageId, crmAmendmentId, dateTimeAccepted, CrmServiceUserId);
                    sysApiCallLog.Details += "Patient Amendment Accepted";
                }
                else
                {
                    // Registration acceptance needs the contact id because it is passed to
                    // PatientDischargeAccept together with the acceptance time. The amendment
                    // branch does not check the contact id.
                    if (string.IsNullOrEmpty(crmContactId))
                    {
                        throw new ServiceKnownException(ResponseCode.PatientCrmContactIdNotSpecified, " The patient CRM Contact Id has not been specified ");
                    }
                    PatientManagement.PatientDischargeAccept(patientId, crmContactId, dateTimeAccepted, CrmServiceUserId);
                    sysApiCallLog.Details += "Patient Registration Accepted";
                }
                result.Code = ResponseCode.Success;
            }
            catch (ServiceKnownException esex)
            {
                result.Code = esex.ResponseCode;
                result.Message = esex.Message;
                // The response code name and message are appended after whatever the try had
                // already added. The same Details text is then sent in the admin notice.
                sysApiCallLog.Details += "Response: " + esex.ResponseCode.ToString() + ". Error: " + esex.Message;
                // An admin notice is sent for known errors as well as unexpected ones. It carries
                // the CRM contact id from the request, which may be empty.
                ListManager.NotifyAdmin("From CRM to EReg - Patient Submission Accept Error: " + crmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(esex);
            }
            catch (Exception ex)
            {
                sysApiCallLog.Details += "Failure: Unable to process patient discharge acceptance. Error: " + ex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Patient Submission Accept Error: " + crmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(ex);
                result.Message = SystemFailureMessage;
                result.Code = ResponseCode.Failure;
            }
            finally
            {
                // Saved in finally so that successful, refused and failed calls are all recorded.
                LookupDataProvider.SystemApiCallLogSave(sysApiCallLog);
            }
            return result;
        }       

        /// <summary>
        /// Mirrors PatientSubmissionAccept for a rejection. The patient is found by hospital
        /// number; a non-empty amendmentId rejects that amendment, otherwise the registration is
        /// rejected with the reason and time. The CRM contact id is never required here and appears
        /// only in the log text and the admin notice; crmAmendmentId is only logged.
        /// </summary>
        public ResponseMessage PatientSubmissionReject(string crmContactId, string patientHospitalNumber, string amendmentId, string crmAmendmentId, string rejectionReason, DateTime dateTimeRejected)
        {
            if (AppSettingIsWcfServiceLoggingEnabled)
            {
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(" ");
                    str.AppendLine(" ");
                    str.AppendLine(" ===PatientSubmissionReject =================");
                    str.AppendLine(" crmContactId :" + crmContactId);
                    str.AppendLine(" patientHospitalNumber :" + patientHospitalNumber);
                    str.AppendLine(" amendmentId :" + amendmentId);
                    str.AppendLine(" crmAmendmentId :" + crmAmendmentId);
                    str.AppendLine(" rejectionReason :" + rejectionReason);
                    str.AppendLine(" dateTimeAccepted :" + dateTimeRejected.ToString());
                    str.AppendLine(" ================ =================");
                    LogInFile(str.ToString());
                }
                catch (Exception exc)
                {
                    ExceptionHandler.ProcessException(exc);
                }
            }

            ResponseMessage result = new ResponseMessage();
            result.Message = "";

            SystemApiCallLog sysApiCallLog = new SystemApiCallLog();

            try
            {
                sysApiCallLog.SystemApiCallTypeId = ListManager.SystemApiCallTypeIdList[Enumeration.EnumSystemApiCallType.REJECT_PATIENT.ToString()];
                sysApiCallLog.SystemApiCallEntityTypeId = ListManager.SystemApiCallEntityTypeIdList[Enumeration.EnumSystemApiCallEntityType.PATIENT.ToString()];
                sysApiCallLog.AttemptsCount = 1;
                sysApiCallLog.DateProcessed = DateTime.Today;
                sysApiCallLog.DateProcessLastAttempted = DateTime.Today;

                string patientId = "";
                string amendmentsStageId = "";
                if (string.IsNullOrEmpty(patientHospitalNumber))
                {
                    throw new ServiceKnownException(ResponseCode.PatientHospitalNumberNotSpecified, " No patient hospital number specified. ");
                }
                patientId = PatientDataProvider.PatientSearchPatientId("", patientHospitalNumber);
                if (string.IsNullOrEmpty(patientId))
                {
                    throw new ServiceKnownException(ResponseCode.PatientRecordNotFoundInSystem, " No patient record found with the following Patient Hospital Number: " + patientHospitalNumber);
                }
                sysApiCallLog.EntityId = patientId;

                if (!string.IsNullOrEmpty(amendmentId))
                {
                    amendmentsStageId = PatientDataProvider.PatientSearchAmendmentId(patientId, amendmentId);
                    if (string.IsNullOrEmpty(amendmentsStageId))
                    {
                        throw new ServiceKnownException(ResponseCode.PatientAmendmentRecordNotFoundInSystem, " No patient amendment record found with the following reference: " + amendmentId);
                    }
                    // The rejection reason is passed through unchecked, so an empty reason is not
                    // refused at this level.
                    PatientManagement.PatientRegimentDischargeReject(patientId, amendmentsStageId, rejectionReason, dateTimeRejected, CrmServiceUserId);
                    sysApiCallLog.Details += "Patient Amendment Rejected";
                }
                else
                {
                    PatientManagement.PatientDischargeReject(patientId, rejectionReason, dateTimeRejected, CrmServiceUserId);
                    sysApiCallLog.Details += "Patient Registration Rejected";
                }
                result.Code = ResponseCode.Success;
            }
            catch (ServiceKnownException esex)
            {
                result.Code = esex.ResponseCode;
                result.Message = esex.Message;
                sysApiCallLog.Details += "Response: " + esex.ResponseCode.ToString() + ". Error: " + esex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Patient Submission Reject Error: " + crmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(esex);
            }
            catch (Exception ex)
            {
                sysApiCallLog.Details += "Failure: Unable to process patient discharge rejection. Error: " + ex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Patient Submission Reject Error: " + crmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(ex);
                result.Message = SystemFailureMessage;
                result.Code = ResponseCode.Failure;
            }
            finally
            {
                LookupDataProvider.SystemApiCallLogSave(sysApiCallLog);
            }
            return result;
        }

        /// <summary>
        /// Applies a full patient record from the CRM side to an existing patient.
        /// ValidatePatientUpdate, called with isNewPatient false, finds the patient by contact id
        /// or hospital number, refuses locked records and maps every field. The record is then
        /// saved and submitted as an amendment. PatientCreate also ends up here when the hospital
        /// number already exists.
        /// </summary>
        public ResponseMessage PatientUpdate(Patient patient)
        {
            
            if (AppSettingIsWcfServiceLoggingEnabled)
            {
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(" ");
                    str.AppendLine(" ");
                    str.AppendLine(" ===PatientUpdate =================");
                    str.AppendLine(UtilityHelper.SerializeObjectToXML(patient));
                    str.AppendLine(" ================ =================");
                    LogInFile(str.ToString());
                }
                catch (Exception exc)
                {
                    ExceptionHandler.ProcessException(exc);
                }
            }

            ResponseMessage result = new ResponseMessage();
            result.Message = "";

            SystemApiCallLog sysApiCallLog = new SystemApiCallLog();

            try
            {
                sysApiCallLog.SystemApiCallTypeId = ListManager.SystemApiCallTypeIdList[Enumeration.EnumSystemApiCallType.RECEIVED_PATIENT_UPDATE.ToString()];
                sysApiCallLog.SystemApiCallEntityTypeId = ListManager.SystemApiCallEntityTypeIdList[Enumeration.EnumSystemApiCallEntityType.PATIENT.ToString()];
                sysApiCallLog.AttemptsCount = 1;
                sysApiCallLog.DateProcessed = DateTime.Today;
                sysApiCallLog.DateProcessLastAttempted = DateTime.Today;             

                // Validation and mapping finish before anything is saved, so a
                // ServiceKnownException thrown here leaves the stored patient untouched.
                Common.Entity.Patient patientInfo = ValidatePatientUpdate(patient, false);
                PatientManagement.PatientSave(patientInfo, CrmServiceUserId,false);

                // The save is followed by an amendment submission for the same patient id, so each
                // accepted update enters the amendment workflow.
                PatientManagement.PatientAmendmentSubmit(patientInfo.PatientId, false, CrmServiceUserId, true, false);
                
                sysApiCallLog.EntityId = patientInfo.PatientId;
                sysApiCallLog.Details += "Patient Updated";                
                result.Code = ResponseCode.Success;
            }
            catch (ServiceKnownException esex)
            {
                result.Code = esex.ResponseCode;
                result.Message = esex.Message;
                sysApiCallLog.Details += "Response: " + esex.ResponseCode.ToString() + ". Error: " + esex.Message;
                // Admin notices for this operation carry the contact id from the request body. The
                // general failure Details below use the hospital number instead.
                ListManager.NotifyAdmin("From CRM to EReg - Patient Update Error: " + patient.CrmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(esex);
            }
            catch (Exception ex)
            {
                sysApiCallLog.Details += "Failure: for patient with Hospital Number: " + patient.HospitalNumber + ". Error: " + ex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Patient Update Error: " + patient.CrmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(ex);
                result.Message = SystemFailureMessage;
                result.Code = ResponseCode.Failure;
            }
            finally
            {
                LookupDataProvider.SystemApiCallLogSave(sysApiCallLog);
            }
            return result;
        }
        /// <summary>
        /// Creates and registers a new patient from the CRM side. If the hospital number already
        /// matches an existing record, this attempt is logged and the call is retried as
        /// PatientUpdate, whose result is returned instead. isRetryOfUpdate carries that decision
        /// out of the catch, so the retry starts only after this attempt's log has been saved.
        /// </summary>
        public ResponseMessage PatientCreate(Patient patient)
        {
            bool isRetryOfUpdate = false;

            if (AppSettingIsWcfServiceLoggingEnabled)
            {
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(" ");
                    str.AppendLine(" ");
                    str.AppendLine(" ===PatientCreate =================");
                    str.AppendLine(UtilityHelper.SerializeObjectToXML(patient));
                    str.AppendLine(" ================ =================");
                    LogInFile(str.ToString());
                }
                catch (Exception exc)
                {
                    ExceptionHandler.ProcessException(exc);
                }
            }

            ResponseMessage result = new ResponseMessage();
            result.Message = "";

            SystemApiCallLog sysApiCallLog = new SystemApiCallLog();

            try
            {
                sysApiCallLog.SystemApiCallTypeId = ListManager.SystemApiCallTypeIdList[Enumeration.EnumSystemApiCallType.CREATE_PATIENT.ToString()];
                sysApiCallLog.SystemApiCallEntityTypeId = ListManager.SystemApiCallEntityTypeIdList[Enumeration.EnumSystemApiCallEntityType.PATIENT.ToString()];
                sysApiCallLog.AttemptsCount = 1;
                sysApiCallLog.DateProcessed = DateTime.Today;
                sysApiCallLog.DateProcessLastAttempted = DateTime.Today;              

                // Even with isNewPatient true, a patient already known by contact id is loaded and
                // status-checked as an existing record inside ValidatePatientUpdate. The hospital
                // number duplicate check runs only when no such record exists.
                Common.Entity.Patient patientInfo = ValidatePatientUpdate(patient, true);

                // A new record starts with submission status IN_EDIT and patient type PATIENT.
                // These lookups expect the cached lists to hold entries with those shortcodes.
                patientInfo.PatientSubmissionStatusId = ListManager.PatientSubmissionStatusList.Values.Where(p => p.PatientSubmissionStatusShortcode == Enumeration.EnumPatientSubmissionStatus.IN_EDIT.ToString()).FirstOrDefault().PatientSubmissionStatusId;
                patientInfo.PatientTypeId = ListManager.PatientTypeList.Values.Where(p => p.PatientTypeShortcode == Enumeration.EnumPatientType.PATIENT.ToString()).FirstOrDefault().PatientTypeId;

                PatientManagement.PatientSave(patientInfo, CrmServiceUserId, false);
                          
                PatientManagement.PatientSave(patientInfo, CrmServiceUserId, false);
                // After saving, the record is submitted for registration and accepted straight
                // away, using its CrmReference as the contact id and the current local time. A
                // created patient therefore needs no separate PatientSubmissionAccept call.
                PatientManagement.PatientRegistrationSubmit(patientInfo.PatientId, false, CrmServiceUserId, false, false);
                PatientManagement.PatientDischargeAccept(patientInfo.PatientId, patientInfo.CrmReference, DateTime.Now, CrmServiceUserId);

                sysApiCallLog.EntityId = patientInfo.PatientId;
                sysApiCallLog.Details += "Patient Created";                
                result.Code = ResponseCode.Success;
            }
            catch (ServiceKnownException esex)
            {
                result.Code = esex.ResponseCode;
                result.Message = esex.Message;
                // Only the duplicate hospital number code triggers the retry; in that case the
                // PatientUpdate result replaces the code and message set just above. The admin
                // notice is still sent for the duplicate.
                if (esex.ResponseCode == ResponseCode.PatientWithHospitalNumberAlreadyExists)
                {
                    sysApiCallLog.Details += "Response: " + esex.ResponseCode.ToString() + ". Error: " + esex.Message + " - The update routine will be tried.";
                    isRetryOfUpdate = true;
                }
                else
                {
                    sysApiCallLog.Details += "Response: " + esex.ResponseCode.ToString() + ". Error: " + esex.Message;
                }
                ListManager.NotifyAdmin("From CRM to EReg - Patient Create Error: " + patient.CrmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(esex);
            }
            catch (Exception ex)
            {
                sysApiCallLog.Details += "Failure: for patient with Hospital Number: " + patient.HospitalNumber + ". Error: " + ex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Patient Create Error: " + patient.CrmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(ex);
                result.Message = SystemFailureMessage;
                result.Code = ResponseCode.Failure;
            }
            finally
            {
                LookupDataProvider.SystemApiCallLogSave(sysApiCallLog);
            }

            if (isRetryOfUpdate)
            {
                // Example: a create for a hospital number already on file logs one CREATE_PATIENT
                // row ending in "- The update routine will be tried." PatientUpdate then logs its
                // own RECEIVED_PATIENT_UPDATE row and decides the returned code.
                return this.PatientUpdate(patient);
            }

            return result;
        }

        /// <summary>
        /// Adds a product line for a patient and submits an amendment. ValidatePatientProductUpdate
        /// resolves the patient and product, refuses blocked patient states, and returns either the
        /// stored product or a new one. A UserException is caught separately from the general
        /// handler, so its own message reaches the caller with Code Failure.
        /// </summary>
        public ResponseMessage PatientProductCreate(PatientProduct patientProduct)
        {            
            if (AppSettingIsWcfServiceLoggingEnabled)
            {
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(" ");
                    str.AppendLine(" ");
                    str.AppendLine(" ===PatientProductCreate =================");
                    str.AppendLine(UtilityHelper.SerializeObjectToXML(patientProduct));
                    str.AppendLine(" ================ =================");
                    LogInFile(str.ToString());
                }
                catch (Exception exc){ ExceptionHandler.ProcessException(exc); }
            }
            ResponseMessage result = new ResponseMessage();
            result.Message = "";

            SystemApiCallLog sysApiCallLog = new SystemApiCallLog();

            try
            {
                sysApiCallLog.SystemApiCallTypeId = ListManager.SystemApiCallTypeIdList[Enumeration.EnumSystemApiCallType.CREATE_PATIENT_PRODUCT.ToString()];
                sysApiCallLog.SystemApiCallEntityTypeId = ListManager.SystemApiCallEntityTypeIdList[Enumeration.EnumSystemApiCallEntityType.PATIENT.ToString()];
                sysApiCallLog.AttemptsCount = 1;
                sysApiCallLog.DateProcessed = DateTime.Today;
                sysApiCallLog.DateProcessLastAttempted = DateTime.Today;                

                // Create and update share the same validator. A create whose CRM patient product
                // id is already stored therefore rewrites that stored product instead of failing.
                Common.Entity.PatientProduct patientProductInfo = ValidatePatientProductUpdate(patientProduct);
                // Unlike PatientProductUpdate, this always uses PatientProductSave: there is no
                // quantity-zero delete, no pump-specific save and no separate on-hold update.
                PatientManagement.PatientProductSave(patientProductInfo, CrmServiceUserId);
                PatientManagement.PatientAmendmentSubmit(patientProductInfo.PatientId, false, CrmServiceUserId, true, false);
                sysApiCallLog.EntityId = patientProductInfo.PatientId;
                sysApiCallLog.Details += "Patient Product Created";                
                result.Code = ResponseCode.Success;
            }
            catch (ServiceKnownException esex)
            {
                result.Code = esex.ResponseCode;
                result.Message =esex.Message;
                sysApiCallLog.Details += "Response: " + esex.ResponseCode.ToString() + ". Error: " + esex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Patient Product Create Error: " + patientProduct.CrmPatientProductId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(esex);
            }
            catch (UserException uex)
            {
                // UserException is caught before the general handler so that its text goes back to
                // the caller. The code is still plain Failure, not a specific response code.
                sysApiCallLog.Details += "Failure: for patient product with CRM Patient Product Id: " + patientProduct.CrmPatientProductId + ". Error: " + uex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Patient Product Create Error: " + patientProduct.CrmPatientProductId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(uex);
                result.Message = uex.Message;
                result.Code = ResponseCode.Failure;
            }
            catch (Exception ex)
            {
                sysApiCallLog.Details += "Failure: for patient product with CRM Patient Product Id: " + patientProduct.CrmPatientProductId + ". Error: " + ex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Patient Product Create Error: " + patientProduct.CrmPatientProductId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(ex);
                result.Message = SystemFailureMessage;
                result.Code = ResponseCode.Failure;
            }
            finally
            {
                LookupDataProvider.SystemApiCallLogSave(sysApiCallLog);
            }
            return result;
        }

        /// <summary>
        /// Applies a product change for a patient and then submits an amendment. After validation,
        /// the quantity chooses the action: 0 deletes the stored product, a pump with quantity 1
        /// goes through the pump-specific save, and anything else is saved normally and then gets
        /// its on-hold flag written.
        /// </summary>
        public ResponseMessage PatientProductUpdate(PatientProduct patientProduct)
        {
            if (AppSettingIsWcfServiceLoggingEnabled)
            {
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(" ");
                    str.AppendLine(" ");
                    str.AppendLine(" ===PatientProductUpdate =================");
                    str.AppendLine(UtilityHelper.SerializeObjectToXML(patientProduct));
                    str.AppendLine(" ================ =================");
                    LogInFile(str.ToString());
                }
                catch (Exception exc)
                {
                    ExceptionHandler.ProcessException(exc);
                }
            }
            ResponseMessage result = new ResponseMessage();
            result.Message = "";

            SystemApiCallLog sysApiCallLog = new SystemApiCallLog();

            try
            {
                sysApiCallLog.SystemApiCallTypeId = ListManager.SystemApiCallTypeIdList[Enumeration.EnumSystemApiCallType.RECEIVED_PATIENT_PRODUCT_UPDATE.ToString()];
                sysApiCallLog.SystemApiCallEntityTypeId = ListManager.SystemApiCallEntityTypeIdList[Enumeration.EnumSystemApiCallEntityType.PATIENT.ToString()];
                sysApiCallLog.AttemptsCount = 1;
                sysApiCallLog.DateProcessed = DateTime.Today;
                sysApiCallLog.DateProcessLastAttempted = DateTime.Today;

                Common.Entity.PatientProduct patientProductInfo = ValidatePatientProductUpdate(patientProduct);

                // Only an existing product can reach this branch, because the validator refuses
                // quantity 0 for a new one. The delete uses the stored PatientProductId.
                if (patientProduct.Quantity == 0)
                {
                    PatientDataProvider.PatientProductDelete(patientProductInfo.PatientProductId, CrmServiceUserId);
                }
                else
                {
                    // Example: IsPump true with Quantity 1 uses PatientProductSavePumpWebService.
                    // IsPump true with Quantity 2 falls through to the normal save below.
                    if (patientProduct.IsPump && patientProduct.Quantity == 1)
                    {
                        PatientManagement.PatientProductSavePumpWebService(patientProductInfo, CrmServiceUserId);
                    }
                    else
                    {
                        PatientManagement.PatientProductSave(patientProductInfo, CrmServiceUserId);
                        // The on-hold flag is written separately after the save, and only when the
                        // entity carries a PatientProductId. IsProductOnHold was set from
                        // ERegistrationOnHold equal to "1" for plastic, ancillary, feed and pump
                        // types.
                        if (!string.IsNullOrEmpty(patientProductInfo.PatientProductId))
                        {
                            PatientDataProvider.PatientProductOnHold(patientProductInfo.PatientProductId, CrmServiceUserId, patientProductInfo.IsProductOnHold);
                        }
                    }
                }
                // The amendment is submitted after every branch, the delete included.
                PatientManagement.PatientAmendmentSubmit(patientProductInfo.PatientId, false, CrmServiceUserId, true, false);

                sysApiCallLog.EntityId = patientProductInfo.PatientId;
                sysApiCallLog.Details += "Patient Product Updated";                
                result.Code = ResponseCode.Success;
            }
            catch (ServiceKnownException esex)
            {
                result.Code = esex.ResponseCode;
                result.Message = esex.Message;
                sysApiCallLog.Details += "Response: " + esex.ResponseCode.ToString() + ". Error: " + esex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Patient Product Update Error: " + patientProduct.CrmPatientProductId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(esex);
            }
            catch (UserException uex)
            {
                sysApiCallLog.Details += "Failure: for patient product with CRM Patient Product Id: " + patientProduct.CrmPatientProductId + ". Error: " + uex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Patient Product Update Error: " + patientProduct.CrmPatientProductId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(uex);
                result.Message = uex.Message;
                result.Code = ResponseCode.Failure;
            }
            catch (Exception ex)
            {
                sysApiCallLog.Details += "Failure: for patient product with CRM Patient Product Id: " + patientProduct.CrmPatientProductId + ". Error: " + ex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Patient Product Update Error: " + patientProduct.CrmPatientProductId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(ex);
                result.Message = SystemFailureMessage;
                result.Code = ResponseCode.Failure;
            }
            finally
            {
                LookupDataProvider.SystemApiCallLogSave(sysApiCallLog);
            }
            return result;
        }

        /// <summary>
        /// Applies CRM changes to an existing dietitian user and accepts the resulting amendment at
        /// once. ValidateDieticianUpdate loads the user by contact id, refuses pending or submitted
        /// records, checks any trust change, and overlays the incoming fields. The user is then
        /// saved, submitted, reloaded, and its current regiment accepted.
        /// </summary>
        public ResponseMessage DieticianUpdate(Dietician dietician)
        {
            if (AppSettingIsWcfServiceLoggingEnabled)
            {
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(" ");
                    str.AppendLine(" ");
                    str.AppendLine(" ===DieticianUpdate =================");
                    str.AppendLine(UtilityHelper.SerializeObjectToXML(dietician));
                    str.AppendLine(" ================ =================");
                    LogInFile(str.ToString());
                }
                catch (Exception exc)
                {
                    ExceptionHandler.ProcessException(exc);
                }
            }

            ResponseMessage result = new ResponseMessage();
            result.Message = "";

            SystemApiCallLog sysApiCallLog = new SystemApiCallLog();

            try
            {
                sysApiCallLog.SystemApiCallTypeId = ListManager.SystemApiCallTypeIdList[Enumeration.EnumSystemApiCallType.RECEIVED_DIETICIAN_UPDATE.ToString()];
                // Dietitian calls are logged with the USER entity type; patient and product calls
                // use PATIENT.
                sysApiCallLog.SystemApiCallEntityTypeId = ListManager.SystemApiCallEntityTypeIdList[Enumeration.EnumSystemApiCallEntityType.USER.ToString()];
                sysApiCallLog.AttemptsCount = 1;
                sysApiCallLog.DateProcessed = DateTime.Today;
                sysApiCallLog.DateProcessLastAttempted = DateTime.Today;

                Common.Entity.User dieticianInfo = ValidateDieticianUpdate(dietician);
                UserManagement.UserSave(dieticianInfo, CrmServiceUserId);
                UserManagement.UserRegistrationSubmit(dieticianInfo.UserId, true, CrmServiceUserId);
                // The user is reloaded after submission, so CurrentUserRegimentId comes from the
                // reloaded record rather than the validated object. The acceptance is then made
                // with the current local time.
                dieticianInfo = UserManagement.UserGet(dieticianInfo.UserId);
                UserManagement.UserRegimentSubmissionAccept(dieticianInfo.UserId, dieticianInfo.CurrentUserRegimentId, DateTime.Now);
                sysApiCallLog.EntityId = dieticianInfo.UserId;
                // Only this operation sets EntityName; the other logs carry just an id.
                sysApiCallLog.EntityName = dieticianInfo.Name;
                sysApiCallLog.Details += "Dietitian Updated with an auto-accepted amendment";
                result.Code = ResponseCode.Success;
            }
            catch (ServiceKnownException esex)
            {
                result.Code = esex.ResponseCode;
                result.Message = esex.Message;
                sysApiCallLog.Details += "Response: " + esex.ResponseCode.ToString() + ". Error: " + esex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Dietitian Update Error: " + dietician.Username + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(esex);
            }
            catch (Exception ex)
            {
                sysApiCallLog.Details += "Failure: for dietitian with Crm Contact Id: " + dietician.CrmContactId + ". Error: " + ex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Dietitian Update Error: " + dietician.Username + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(ex);
                result.Message = SystemFailureMessage;
                result.Code = ResponseCode.Failure;
            }
            finally
            {
                LookupDataProvider.SystemApiCallLogSave(sysApiCallLog);
            }
            return result;
        }

        /// <summary>
        /// Accepts a dietitian registration or amendment decided on the CRM side, and requires both
        /// the username and the CRM contact id. With an amendmentId, that amendment is accepted;
        /// without one, the registration is accepted with the contact id. crmAmendmentId is only
        /// logged.
        /// </summary>
        public ResponseMessage DieticianSubmissionAccept(string crmContactId, string username, string amendmentId, string crmAmendmentId, DateTime dateTimeAccepted)
        {
            if (AppSettingIsWcfServiceLoggingEnabled)
            {
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(" ");
                    str.AppendLine(" ");
                    str.AppendLine(" ===DieticianSubmissionAccept=================");
                    str.AppendLine(" crmContactId :" + crmContactId);
                    str.AppendLine(" username :" + username);
                    str.AppendLine(" amendmentId :" + amendmentId);
                    str.AppendLine(" crmAmendmentId :" + crmAmendmentId);
                    str.AppendLine(" dateTimeAccepted :" + dateTimeAccepted.ToString());
                    str.AppendLine(" ================ =================");
                    LogInFile(str.ToString());
                }
                catch (Exception exc)
                {
                    ExceptionHandler.ProcessException(exc);
                }
            }


            ResponseMessage result = new ResponseMessage();
            result.Message = "";

            SystemApiCallLog sysApiCallLog = new SystemApiCallLog();

            try
            {
                sysApiCallLog.SystemApiCallTypeId = ListManager.SystemApiCallTypeIdList[Enumeration.EnumSystemApiCallType.ACCEPT_DIETICIAN.ToString()];
                sysApiCallLog.SystemApiCallEntityTypeId = ListManager.SystemApiCallEntityTypeIdList[Enumeration.EnumSystemApiCallEntityType.USER.ToString()];
                sysApiCallLog.AttemptsCount = 1;
                sysApiCallLog.DateProcessed = DateTime.Today;
                sysApiCallLog.DateProcessLastAttempted = DateTime.Today;

                string userId = "";
                string amendmentsStageId = "";
                if (string.IsNullOrEmpty(username))
                {
                    throw new ServiceKnownException(ResponseCode.DieticianUsernameNotSpecified, " No dietitian username specified.");
                }
                if (string.IsNullOrEmpty(crmContactId))
                {
                    throw new ServiceKnownException(ResponseCode.DieticianCrmContactIdNotSpecified, " The dietitian CRM Contact Id has not been specified ");
                }

                // Example: an empty amendmentId searches with ("", username), while a given
                // amendmentId searches with (crmContactId, username). In both cases, no match
                // gives DieticianRecordNotFoundInSystem.
                if (!string.IsNullOrEmpty(amendmentId))
                {
                    userId = UserDataProvider.UserSearchUserId(crmContactId, username);
                }
                else
                {
                    userId = UserDataProvider.UserSearchUserId("", username);
                }
                if (string.IsNullOrEmpty(userId))
                {
                    throw new ServiceKnownException(ResponseCode.DieticianRecordNotFoundInSystem, " No dietitian record found with the following user name: " + username);
                }
                sysApiCallLog.EntityId = userId;

                if (!string.IsNullOrEmpty(amendmentId))
                {
                    amendmentsStageId = UserDataProvider.UserSearchAmendmentId(userId, amendmentId);
                    if (string.IsNullOrEmpty(amendmentsStageId))
                    {
                        throw new ServiceKnownException(ResponseCode.DieticianAmendmentRecordNotFoundInSystem, " No dietitian amendment record found with the following reference: " + amendmentId);
                    }
                    UserManagement.UserRegimentSubmissionAccept(userId, amendmentsStageId, dateTimeAccepted);
                    sysApiCallLog.Details += "Dietitian Amendment Accepted";
                }
                else
                {
                    UserManagement.UserSubmissionAccept(userId, crmContactId, dateTimeAccepted);
                    sysApiCallLog.Details += "Dietitian Registration Accepted";
                }
                result.Code = ResponseCode.Success;
            }
            catch (ServiceKnownException esex)
            {
                result.Code = esex.ResponseCode;
                result.Message = esex.Message;
                sysApiCallLog.Details += "Response: " + esex.ResponseCode.ToString() + ". Error: " + esex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Dietitian Submission Accept Error: " + crmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(esex);
            }
            catch (Exception ex)
            {
                sysApiCallLog.Details += "Failure: Unable to process dietitian submission acceptance. Error: " + ex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Dietitian Submission Accept Error: " + crmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(ex);
                result.Message = SystemFailureMessage;
                result.Code = ResponseCode.Failure;
            }
            finally
            {
                LookupDataProvider.SystemApiCallLogSave(sysApiCallLog);
            }
            return result;
        }

        /// <summary>
        /// Uses the same lookup as DieticianSubmissionAccept, but only the username is required;
        /// the contact id joins the search only when an amendmentId is given. The rejection applies
        /// to the amendment when amendmentId is set, and to the registration otherwise, with the
        /// reason and time.
        /// </summary>
        public ResponseMessage DieticianSubmissionReject(string crmContactId, string username, string amendmentId, string crmAmendmentId, string rejectionReason, DateTime dateTimeRejected)
        {
            if (AppSettingIsWcfServiceLoggingEnabled)
            {
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(" ");
                    str.AppendLine(" ");
                    str.AppendLine(" ===DieticianSubmissionReject=================");
                    str.AppendLine(" crmContactId :" + crmContactId);
                    str.AppendLine(" username :" + username);
                    str.AppendLine(" amendmentId :" + amendmentId);
                    str.AppendLine(" crmAmendmentId :" + crmAmendmentId);
                    str.AppendLine(" rejectionReason :" + rejectionReason);
                    str.AppendLine(" dateTimeRejected :" + dateTimeRejected.ToString());
                    str.AppendLine(" ================ =================");
                    LogInFile(str.ToString());
                }
                catch (Exception exc)
                {
                    ExceptionHandler.ProcessException(exc);
                }
            }

            ResponseMessage result = new ResponseMessage();
            result.Message = "";

            SystemApiCallLog sysApiCallLog = new SystemApiCallLog();

            try
            {
                sysApiCallLog.SystemApiCallTypeId = ListManager.SystemApiCallTypeIdList[Enumeration.EnumSystemApiCallType.REJECT_DIETICIAN.ToString()];
                sysApiCallLog.SystemApiCallEntityTypeId = ListManager.SystemApiCallEntityTypeIdList[Enumeration.EnumSystemApiCallEntityType.USER.ToString()];
                sysApiCallLog.AttemptsCount = 1;
                sysApiCallLog.DateProcessed = DateTime.Today;
                sysApiCallLog.DateProcessLastAttempted = DateTime.Today;

                string userId = "";
                string amendmentsStageId = "";
                if (string.IsNullOrEmpty(username))
                {
                    throw new ServiceKnownException(ResponseCode.DieticianUsernameNotSpecified, " No dietitian username specified.");
                }
                if (!string.IsNullOrEmpty(amendmentId))
                {
                    userId = UserDataProvider.UserSearchUserId(crmContactId, username);
                }
                else
                {
                    userId = UserDataProvider.UserSearchUserId("", username);
                }
                if (string.IsNullOrEmpty(userId))
                {
                    throw new ServiceKnownException(ResponseCode.DieticianRecordNotFoundInSystem, " No dietitian record found with the following user name: " + username);
                }
                sysApiCallLog.EntityId = userId;

                if (!string.IsNullOrEmpty(amendmentId))
                {
                    amendmentsStageId = UserDataProvider.UserSearchAmendmentId(userId, amendmentId);
                    if (string.IsNullOrEmpty(amendmentsStageId))
                    {
                        throw new ServiceKnownException(ResponseCode.DieticianAmendmentRecordNotFoundInSystem, " No dietitian amendment record found with the following reference: " + amendmentId);
                    }
                    UserManagement.UserRegimentSubmissionReject(userId, amendmentsStageId, rejectionReason, dateTimeRejected);
                    sysApiCallLog.Details += "Dieitican Amendment Rejected";
                }
                else
                {
                    UserManagement.UserSubmissionReject(userId, rejectionReason, dateTimeRejected);
                    sysApiCallLog.Details += "Dieitican Registration Rejected";
                }
                result.Code = ResponseCode.Success;
            }
            catch (ServiceKnownException esex)
            {
                result.Code = esex.ResponseCode;
                result.Message = esex.Message;
                sysApiCallLog.Details += "Response: " + esex.ResponseCode.ToString() + ". Error: " + esex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Dietitian Submission Reject Error: " + crmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(esex);
            }
            catch (Exception ex)
            {
                sysApiCallLog.Details += "Failure: Unable to process dietitian discharge rejection. Error: " + ex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Dietitian Submission Reject Error: " + crmContactId + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(ex);
                result.Message = SystemFailureMessage;
                result.Code = ResponseCode.Failure;
            }
            finally
            {
                LookupDataProvider.SystemApiCallLogSave(sysApiCallLog);
            }
            return result;
        }

        /// <summary>
        /// Records one delivered order line reported from the CRM side.
        /// ValidateOrderDeliveryLineCreate checks the fields and resolves the product and patient;
        /// OrderDataProvider.OrderLineCreate then stores the line. Its response code decides the
        /// log's call type and Details, so the call type is set only after that result is known.
        /// </summary>
        public ResponseMessage OrderDeliveryLineCreate(OrderDeliveryLine orderDeliveryLine)
        {
            if (AppSettingIsWcfServiceLoggingEnabled)
            {
                try
                {
                    StringBuilder str = new StringBuilder();
                    str.AppendLine(" ");
                    str.AppendLine(" ");
                    str.AppendLine(" ===OrderDeliveryLineCreate =================");
                    str.AppendLine(UtilityHelper.SerializeObjectToXML(orderDeliveryLine));
                    str.AppendLine(" ================ =================");
                    LogInFile(str.ToString());
                }
                catch (Exception exc)
                {
                    ExceptionHandler.ProcessException(exc);
                }
            }

            ResponseMessage result = new ResponseMessage();
            result.Message = "";

            SystemApiCallLog sysApiCallLog = new SystemApiCallLog();

            try
            {
                // Order lines are logged against their patient: the entity type is fixed as
                // PATIENT, and EntityId is the resolved patient id.
                sysApiCallLog.SystemApiCallEntityTypeId = ListManager.SystemApiCallEntityTypeIdList[Enumeration.EnumSystemApiCallEntityType.PATIENT.ToString()];
                sysApiCallLog.AttemptsCount = 1;
                sysApiCallLog.DateProcessed = DateTime.Today;
                sysApiCallLog.DateProcessLastAttempted = DateTime.Today;

                Common.Entity.OrderLine orderLine = ValidateOrderDeliveryLineCreate(orderDeliveryLine);
                // EntityId is set before the insert, so a failed insert is still logged against
                // the patient.
                sysApiCallLog.EntityId = orderLine.PatientId;
                Enumeration.ResponseCode createOrderLineResult = OrderDataProvider.OrderLineCreate(orderLine);
                // Three codes return Success. Success is logged as a line create,
                // PatientOrderLineRecordCouldNotBeUpdated is logged as a line update, and
                // PatientOrderLineRecordCouldNotBeInserted leaves the call type and Details unset.
                // Any other code throws and ends as a generic Failure.
                switch (createOrderLineResult)
                {
                    case Enumeration.ResponseCode.Success:
                        sysApiCallLog.SystemApiCallTypeId = ListManager.SystemApiCallTypeIdList[Enumeration.EnumSystemApiCallType.RECEIVED_PATIENT_ORDER_LINE_CREATE.ToString()];
                        sysApiCallLog.Details += "Patient Order Delivery Line Created";
                        result.Code = ResponseCode.Success;
                        break;
                    case Enumeration.ResponseCode.PatientOrderLineRecordCouldNotBeInserted://no change
                        result.Code = ResponseCode.Success;
                        break;
                    case Enumeration.ResponseCode.PatientOrderLineRecordCouldNotBeUpdated:
                        sysApiCallLog.SystemApiCallTypeId = ListManager.SystemApiCallTypeIdList[Enumeration.EnumSystemApiCallType.RECEIVED_PATIENT_ORDER_LINE_UPDATE.ToString()];
                        sysApiCallLog.Details += "Patient Order Delivery Line Updated";
                        result.Code = ResponseCode.Success;
                        break;
                    default:
                        // This plain Exception goes to the general handler. The caller gets
                        // SystemFailureMessage, and the response code name appears only in Details
                        // and the admin notice.
                        throw new Exception("Unable to create the order line with response code: " + createOrderLineResult.ToString());
                    
                }
            }
            catch (ServiceKnownException esex)
            {
                result.Code = esex.ResponseCode;
                result.Message = esex.Message;
                sysApiCallLog.Details += "Response: " + esex.ResponseCode.ToString() + ". Error: " + esex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Order Delivery Line Create Error: " + orderDeliveryLine.OrderNumber + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(esex);
            }
            catch (Exception ex)
            {
                // Details here names the contact id, while the admin notice names the order
                // number.
                sysApiCallLog.Details += "Failure: for patient with Crm Reference Id: " + orderDeliveryLine.CrmContactId + ". Error: " + ex.Message;
                ListManager.NotifyAdmin("From CRM to EReg - Order Delivery Line Create Error: " + orderDeliveryLine.OrderNumber + " >>> " + sysApiCallLog.Details);
                ExceptionHandler.ProcessException(ex);
                result.Message = SystemFailureMessage;
                result.Code = ResponseCode.Failure;
            }
            finally
            {
                LookupDataProvider.SystemApiCallLogSave(sysApiCallLog);
            }

            return result;
        }
        
        public ResponseMessage PatientNurseFormCreate(string nurseFormReference, string patientHospitalNumber, string formType, DateTime dateScanned)
        {
            ResponseMessage result = new ResponseMessage();
            result.Message = "";

            result.Code = ResponseCode.Success;

            return result;
        }

        /// <summary>
        /// Checks an incoming delivery line in a fixed order and maps it into an OrderLine. The
        /// first failing check throws, so the caller learns of only one problem per call. The
        /// product and patient are resolved after the field checks, and the postcode is checked
        /// last.
        /// </summary>
        private static Common.Entity.OrderLine ValidateOrderDeliveryLineCreate(OrderDeliveryLine orderDeliveryLine){
            Common.Entity.OrderLine result = new Common.Entity.OrderLine();
            if (string.IsNullOrEmpty(orderDeliveryLine.CrmContactId)){throw new ServiceKnownException(ResponseCode.PatientCrmContactIdNotSpecified, "The CRM Contact Id was not provided");}
            
            if (string.IsNullOrEmpty(orderDeliveryLine.OrderNumber)){throw new ServiceKnownException(ResponseCode.OrderNumberNotSpecified, "The order number was not provided");}
            if (string.IsNullOrEmpty(orderDeliveryLine.LineUid)){throw new ServiceKnownException(ResponseCode.OrderLineUidNotSpecified, "The line UID was not provided");}             
            // A date more than 100 years before today is refused, so today minus 101 years fails
            // and today minus 99 years passes. An unset DateTime is DateTime.MinValue and also
            // fails this check.
            if (orderDeliveryLine.OrderPlannedDispatchDate.Date < DateTime.Today.AddYears(-100)){throw new ServiceKnownException(ResponseCode.DispatchDateTooInThePast, "The order dispatch date is too far behind: " + orderDeliveryLine.OrderPlannedDispatchDate.Date.ToString());}
            if (string.IsNullOrEmpty(orderDeliveryLine.CrmProductId)){throw new ServiceKnownException(ResponseCode.CrmProductIdNotSpecified, "The line CRM Product Id is not specified");}
            if (string.IsNullOrEmpty(orderDeliveryLine.LineDeliveryReferenceNumber)){throw new ServiceKnownException(ResponseCode.OrderLineDeliveryReferenceNumberNotSpecified, "The line Delivery Reference Number for " + orderDeliveryLine.CrmProductId + "  is not specified");}
            // Zero and negative shipped quantities are refused.
            if (orderDeliveryLine.LineQuantityShipped <= 0){throw new ServiceKnownException(ResponseCode.OrderLineQuantityMustBeGreaterThanZero, "The line quantity for " + orderDeliveryLine.CrmProductId + " is not specified");}
            if (orderDeliveryLine.LineDispatchDate.Date < DateTime.Today.AddYears(-100)){throw new ServiceKnownException(ResponseCode.OrderLineDispatchDateTooInThePast, "The line dispatch date is too far behind: " + orderDeliveryLine.LineDispatchDate.Date.ToString());}
            
            // GetFieldProductId throws ProductWithCrmProductIdNotFound itself when the reference
            // has no match, so an unknown product stops validation there with that code.
            string productId = GetFieldProductId(orderDeliveryLine.CrmProductId);
            if (string.IsNullOrEmpty(productId)){throw new ServiceKnownException(ResponseCode.ProductWithCrmProductIdNotFound, "The ProductId: " + orderDeliveryLine.CrmProductId + " not found in eReg");}

            // The patient is found by CRM contact id only; the hospital number is left out of the
            // search.
            string patientId = PatientDataProvider.PatientSearchPatientId(orderDeliveryLine.CrmContactId, "");
            if (string.IsNullOrEmpty(patientId)) { throw new ServiceKnownException(ResponseCode.PatientWithCrmContactIdNotFound, "A patient with the specified ContactId not found"); }

            if (string.IsNullOrEmpty(orderDeliveryLine.OrderPostCode)) { throw new ServiceKnownException(ResponseCode.OrderPostCodeNotSpecified, "The CRM Order Post Code was not provided"); }

            // Only the resolved ids and the line values are copied. OrderNumber and OrderPostCode
            // pass through as given, and the total and unit prices become cost per line and cost
            // per product.
            result.PatientId = patientId;
            result.ProductId = productId;
            result.OrderNumber = orderDeliveryLine.OrderNumber;
            result.OrderDispatchDate = orderDeliveryLine.OrderPlannedDispatchDate;
            result.CrmDeliveryLineId = orderDeliveryLine.LineUid;
            result.DispatchDate = orderDeliveryLine.LineDispatchDate;            
            result.CostPerLine = orderDeliveryLine.LineTotalPrice;
            result.CostPerProduct = orderDeliveryLine.LineUnitPrice;
            result.DeliveryReferenceNumber = orderDeliveryLine.LineDeliveryReferenceNumber;
            result.Quantity = orderDeliveryLine.LineQuantityShipped;
            result.OrderPostCode = orderDeliveryLine.OrderPostCode;
            result.StandardMonthlyOrder = orderDeliveryLine.StandardMonthlyOrder;
            result.CrmCourierId = orderDeliveryLine.CrmCourierId;

            return result;
        }

        private static Common.Entity.Order ValidatePatientOrderCreate(PatientOrder patientOrder)
        {
            Common.Entity.Order result = new Common.Entity.Order();
            if (string.IsNullOrEmpty(patientOrder.CrmContactId)){throw new ServiceKnownException(ResponseCode.PatientCrmContactIdNotSpecified, "The CRM Contact Id was not provided");}

            if (string.IsNullOrEmpty(patientOrder.OrderNumber)){throw new ServiceKnownException(ResponseCode.OrderNumberNotSpecified, "The order number was not provided");}             
            if (patientOrder.OrderLines == null || patientOrder.OrderLines.Count() == 0){throw new ServiceKnownException(ResponseCode.OrderHasNoLines, "No order lines specified");}             
            if (patientOrder.DispatchDate.Date < DateTime.Today.AddYears(-100)){throw new ServiceKnownException(ResponseCode.DispatchDateTooInThePast, "The dispatch date is too far behind: " + patientOrder.DispatchDate.Date.ToString());}

            string patientId = PatientDataProvider.PatientSearchPatientId(patientOrder.CrmContactId, "");
            if (string.IsNullOrEmpty(patientId)){throw new ServiceKnownException(ResponseCode.PatientWithCrmContactIdNotFound, "A patient with the specified ContactId not found");}            
            
            result.OrderNumber = patientOrder.OrderNumber;
            result.PatientId = patientId;
            result.DispatchDate = patientOrder.DispatchDate;

            Common.Entity.OrderLine orderLine;
            string productId;
            foreach (PatientOrderLine patientOrderLine in patientOrder.OrderLines)
            {           
                if (string.IsNullOrEmpty(patientOrderLine.CrmProductId)){throw new ServiceKnownException(ResponseCode.CrmProductIdNotSpecified, "The CRM Product Id is not specified");}
                if (string.IsNullOrEmpty(patientOrderLine.DeliveryReferenceNumber)){throw new ServiceKnownException(ResponseCode.OrderLineDeliveryReferenceNumberNotSpecified, "The Delivery Reference Number for " + patientOrderLine.CrmProductId + "  is not specified");}
                if (patientOrderLine.Quantity <= 0) { throw new ServiceKnownException(ResponseCode.OrderLineQuantityMustBeGreaterThanZero, "The order line quantity for " + patientOrderLine.CrmProductId + " is not specified"); }
                if (patientOrderLine.DispatchDate.Date < DateTime.Today.AddYears(-100)){throw new ServiceKnownException(ResponseCode.OrderLineDispatchDateTooInThePast, "The dispatch date is too far behind: " + patientOrderLine.DispatchDate.Date.ToString());}
                
                productId = GetFieldProductId(patientOrderLine.CrmProductId);
                if (string.IsNullOrEmpty(productId)){throw new ServiceKnownException(ResponseCode.ProductWithCrmProductIdNotFound, "The ProductId: " + patientOrderLine.CrmProductId + " not found in eReg");}

                orderLine = new Common.Entity.OrderLine();
                orderLine.ProductId = productId;
                orderLine.CostPerLine = patientOrderLine.LinePrice;
                orderLine.CostPerProduct = patientOrderLine.UnitPrice;
                orderLine.DeliveryReferenceNumber = patientOrderLine.DeliveryReferenceNumber;
                orderLine.DispatchDate = patientOrderLine.DispatchDate;
                orderLine.Quantity = patientOrderLine.Quantity;
                result.Lines.Add(orderLine);
            }

            return result;
        }


        /// <summary>
        /// Builds the Common.Entity.Patient to save from the incoming patient. For an existing
        /// record, the stored patient is loaded and its fields overwritten; for a new one, a fresh
        /// entity is filled. isNewPatient is only a request: it is cleared when the contact id
        /// already matches a patient, and that record is then handled as existing.
        /// </summary>
        private static Common.Entity.Patient ValidatePatientUpdate(Patient patient, bool isNewPatient)
        {
            Common.Entity.Patient result = new Common.Entity.Patient();

            // The contact id is tried first. The hospital number is tried only for updates, so a
            // create is matched to an existing patient by contact id alone.
            string patientId = PatientDataProvider.PatientSearchPatientId(patient.CrmContactId, "");
            if (string.IsNullOrEmpty(patientId) && !isNewPatient) { patientId = PatientDataProvider.PatientSearchPatientId("", patient.HospitalNumber); }
            // Entered for every update, and for a create whose contact id already matched. An
            // update with no match on either id reaches PatientGet with an empty id, and a null
            // result gives PatientRecordNotFoundInSystem.
            if (!isNewPatient || !string.IsNullOrEmpty(patientId))
            {

                isNewPatient = false;
                result = PatientDataProvider.PatientGet(patientId);
                if (result == null) { throw new ServiceKnownException(ResponseCode.PatientRecordNotFoundInSystem, "The patient record was not found in the system"); }

                // An existing record is refused while it has a pending regiment or its status is
                // SUBMITTED, IN_EDIT or PATIENT_TRANSFERRED. These checks run before the
                // required-field checks, so a locked record reports its state even when fields are
                // missing. The status id must be a key in the cached list.
                if (result.IsHasPendingRegiment || ListManager.PatientSubmissionStatusList[result.PatientSubmissionStatusId].PatientSubmissionStatusShortcode == Enumeration.EnumPatientSubmissionStatus.SUBMITTED.ToString()){
                    throw new ServiceKnownException(ResponseCode.PatientHasPendingAmendment, "The patient record has a pending amendment that needs to be processed first.");
                }

                if (ListManager.PatientSubmissionStatusList[result.PatientSubmissionStatusId].PatientSubmissionStatusShortcode == Enumeration.EnumPatientSubmissionStatus.IN_EDIT.ToString()){
                    throw new ServiceKnownException(ResponseCode.PatientCurrentlyInEditMode, "The patient record is currently in edit mode.");
                }

                if (ListManager.PatientSubmissionStatusList[result.PatientSubmissionStatusId].PatientSubmissionStatusShortcode == Enumeration.EnumPatientSubmissionStatus.PATIENT_TRANSFERRED.ToString()){
                    throw new ServiceKnownException(ResponseCode.PatientCurrentlyInTransferMode, "The patient record is currently in transfer mode.");
                }
            }

            // Required-field checks run in a fixed order and stop at the first empty value. The
            // string flags are only checked for presence here; they are parsed further below.
            if (string.IsNullOrEmpty(patient.CrmContactId)) {throw new ServiceKnownException(ResponseCode.PatientCrmContactIdNotSpecified, "The CRM Contact Id was not provided");}
            if (string.IsNullOrEmpty(patient.HospitalNumber)) { throw new ServiceKnownException(ResponseCode.PatientHospitalNumberNotSpecified, "The HospitalNumber not specified"); }
            if (string.IsNullOrEmpty(patient.IsConsentObtained)) { throw new ServiceKnownException(ResponseCode.PatientConsentObtainedNotSpecified, "The IsConsentObtained not specified"); }
            if (string.IsNullOrEmpty(patient.ConsentType)) { throw new ServiceKnownException(ResponseCode.PatientConsentTypeNotSpecified, "The ConsentType not specified"); }
            if (string.IsNullOrEmpty(patient.CrmTitleId)) { throw new ServiceKnownException(ResponseCode.PatientCrmTitleIdNotSpecified, "The CrmTitleId not specified"); }
            if (string.IsNullOrEmpty(patient.FirstName)) { throw new ServiceKnownException(ResponseCode.PatientFirstNameNotSpecified, "The FirstName not specified"); }
            if (string.IsNullOrEmpty(patient.LastName)) { throw new ServiceKnownException(ResponseCode.PatientLastNameNotSpecified, "The LastName not specified"); }
            if (string.IsNullOrEmpty(patient.ContactNumber)) { throw new ServiceKnownException(ResponseCode.PatientContactNumberNotSpecified, "The ContactNumber not specified"); }
            if (string.IsNullOrEmpty(patient.IsContactableByEmail)) { throw new ServiceKnownException(ResponseCode.PatientIsContactableByEmailNotSpecified, "The IsContactableByEmail not specified"); }
            if (string.IsNullOrEmpty(patient.IsContactableBySms)) { throw new ServiceKnownException(ResponseCode.PatientIsContactableBySmsNotSpecified, "The IsContactableBySms not specified"); }
            // Date of birth must lie between 150 years ago and today, inclusive. An unset DateTime
            // fails the lower bound.
            if (patient.DateOfBirth.Date > DateTime.Today) { throw new ServiceKnownException(ResponseCode.PatientDateOfBirthGreaterThanToday, "The patient's DOB cannot be greater than today's date"); }
            if (patient.DateOfBirth.Date < DateTime.Today.AddYears(-150)) { throw new ServiceKnownException(ResponseCode.PatientDateOfBirthTooInThePast, "The patient's DOB is too far behind: " + patient.DateOfBirth.Date.ToString()); }
            if (string.IsNullOrEmpty(patient.AdultPaediatric)) { throw new ServiceKnownException(ResponseCode.PatientAdultPaediatricNotSpecified, "The AdultPaediatric not specified"); }
            if (string.IsNullOrEmpty(patient.Gender)) { throw new ServiceKnownException(ResponseCode.PatientGenderNotSpecified, "The Gender not specified"); }
            if (string.IsNullOrEmpty(patient.AddressLine1)) { throw new ServiceKnownException(ResponseCode.PatientAddressLine1NotSpecified, "The AddressLine1 not specified"); }
            if (string.IsNullOrEmpty(patient.AddressPostcodeInner)) { throw new ServiceKnownException(ResponseCode.PatientAddressPostcodeInnerNotSpecified, "The AddressPostcodeInner not specified"); }
            if (string.IsNullOrEmpty(patient.AddressPostcodeOuter)) { throw new ServiceKnownException(ResponseCode.PatientAddressPostcodeOuterNotSpecified, "The AddressPostcodeOuter not specified"); }
            if (string.IsNullOrEmpty(patient.AddressTown)) { throw new ServiceKnownException(ResponseCode.PatientAddressTownNotSpecified, "The AddressTown not specified"); }
            if (string.IsNullOrEmpty(patient.AddressCountry)) { throw new ServiceKnownException(ResponseCode.PatientAddressCountryNotSpecified, "The AddressCountry not specified"); }
            if (string.IsNullOrEmpty(patient.CrmGPSurgeryId)) { throw new ServiceKnownException(ResponseCode.PatientCrmGPSurgeryIdNotSpecified, "The CrmGPSurgeryId not specified"); }
            // The discharge date has only a lower bound, so a future discharge date is accepted.
            if (patient.DischargeDate.Date < DateTime.Today.AddYears(-150)) { throw new ServiceKnownException(ResponseCode.BeginFeedDateTooInThePast, "The discharge date is too far behind: " + patient.DischargeDate.Date.ToString()); }
            if (string.IsNullOrEmpty(patient.CrmANAId)) { throw new ServiceKnownException(ResponseCode.PatientCrmAnaIdNotSpecified, "The CrmANAId not specified"); }
            if (string.IsNullOrEmpty(patient.CrmReferringHospitalId)) { throw new ServiceKnownException(ResponseCode.PatientCrmHospitalIdNotSpecified, "The CrmReferringHospitalId not specified"); }
            if (string.IsNullOrEmpty(patient.CrmReceivingDieticianContactId)) { throw new ServiceKnownException(ResponseCode.PatientCrmReceivingDieticianContactIdNotSpecified, "The CrmReceivingDieticianContactId not specified"); }
            if (string.IsNullOrEmpty(patient.CrmReceivingTrustId)) { throw new ServiceKnownException(ResponseCode.PatientCrmReceivingTrustIdNotSpecified, "The CrmReceivingTrustId not specified"); }
            if (string.IsNullOrEmpty(patient.CrmRefferingDieticianContactId)) { throw new ServiceKnownException(ResponseCode.PatientCrmReferringDieticianContactIdNotSpecified, "The CrmRefferingDieticianContactId not specified"); }
            if (string.IsNullOrEmpty(patient.IsBudgetHolderAgreedToPay)) { throw new ServiceKnownException(ResponseCode.PatientIsBudgetHolderAgreedToPayNotSpecified, "The IsBudgetHolderAgreedToPay not specified"); }
            if (string.IsNullOrEmpty(patient.IsRequestedPrescriptionFromGP)) { throw new ServiceKnownException(ResponseCode.PatientIsRequestedPrescriptionFromGPNotSpecified, "The IsRequestedPrescriptionFromGP not specified"); }

            // The duplicate check by hospital number runs only for a new patient. Success
            // continues; a matching-number result becomes PatientWithHospitalNumberAlreadyExists,
            // which PatientCreate turns into an update; any other result throws
            // ApplicationException and ends as a generic Failure.
            if (isNewPatient) {
                var patientExistencyCheck = PatientManagement.PatientExistenceCheck(patient.HospitalNumber, false);
                switch (patientExistencyCheck)
                {
                    case Enumeration.ResponseCode.Success:
                        break;
                    case Enumeration.ResponseCode.PatientRecordWithMatchingNhsNumberFound:
                    case Enumeration.ResponseCode.PatientRecordWithMatchingChiNumberFound:
                        throw new ServiceKnownException(ResponseCode.PatientWithHospitalNumberAlreadyExists, "This patient already exists in the system with the same NHS/CHI Number: " + patient.HospitalNumber);
                    default:
                        throw new ApplicationException("The system was unable to process your last request.");
                }
                


                // CrmReference and consent are set only for new records; an existing patient keeps
                // the values it was loaded with. With no default given, GetBooleanValue throws for
                // any value other than 1, 0, true or false.
                result.CrmReference = patient.CrmContactId;
                result.IsConsentObtained = GetBooleanValue("IsConsentObtained", patient.IsConsentObtained);

                // A new record gets an empty change audit table with PatientId, AuditNotes and
                // IsDisplayToHCP columns. An existing record keeps whatever PatientGet loaded.
                result.CurrentChangeAudits = new DataTable();
                result.CurrentChangeAudits.Columns.Add("PatientId");
                result.CurrentChangeAudits.Columns.Add("AuditNotes");
                result.CurrentChangeAudits.Columns.Add("IsDisplayToHCP");
            }
           
            // ConsentType accepts only "1" or "2". The reason for no consent is copied only when
            // given, so an empty value does not clear an existing reason.
            result.ConsentObtainedId = GetFieldConsentObtainedId(patient.ConsentType);
            if (!string.IsNullOrEmpty(patient.ReasonForNoPatientConsent))
            {
                result.PatientConsentNotObtainedReason = patient.ReasonForNoPatientConsent;
            }

            // The receiving trust must resolve to an id and also exist in the cached TrustList. A
            // blank CrmReceivingTrustId returns an empty id and stops here.
            string newTrustId = GetFieldTrustId("CrmReceivingTrustId", patient.CrmReceivingTrustId);
            if (string.IsNullOrEmpty(newTrustId)) { throw new ServiceKnownException(ResponseCode.TrustRecordCouldNotBeLoaded, "The patient's associated trust record could not be found."); }
            Common.Entity.Trust trust = ListManager.TrustList.ContainsKey(newTrustId) ? ListManager.TrustList[newTrustId] : null;
            if (trust == null) { throw new ServiceKnownException(ResponseCode.TrustRecordCouldNotBeLoaded, "The patient's associated Trust record could not be loaded."); }
            
            // The referring trust is set only for new records, while TrustId follows the receiving
            // trust on every call.
            if (isNewPatient){
                result.DischargeReferringTrustId = trust.TrustId;
            }
            result.TrustId = trust.TrustId;
            result.DischargeReferringHospitalId = GetFieldHospitalId("DischargeReferringHospitalId", patient.CrmReferringHospitalId);
            result.PatientHospitalNumber = patient.HospitalNumber;
            result.SalutationId = GetFieldTitleId(patient.CrmTitleId);
            result.FirstName = patient.FirstName;
            result.LastName = patient.LastName;
            result.DateOfBirth = patient.DateOfBirth;
            result.AdultPaediatric = GetFieldAdultPaediatric(patient.AdultPaediatric);
            result.Gender = GetFieldGender(patient.Gender);
            result.ContactNumber = patient.ContactNumber;
            result.MobileNumber = patient.MobileNumber;
            result.EmailAddress = patient.EmailAddress;
            result.AddressLine1 = patient.AddressLine1;
            result.AddressLine2 = patient.AddressLine2;
            result.AddressLine3 = patient.AddressLine3;
            result.AddressTown = patient.AddressTown;
            // The postcode is stored as the outer part, a space, then the inner part: outer "AB1"
            // and inner "2CD" give "AB1 2CD".
            result.AddressPostcode = patient.AddressPostcodeOuter + " " + patient.AddressPostcodeInner;
            result.AddressCountryId = GetFieldCountryId("AddressCountry", patient.AddressCountry);
            result.CarerName = patient.CarerName;
            result.CarerTelephoneNumber = patient.CarerTelephoneNumber;
            // Optional lookups such as carer relationship and language are resolved only when
            // supplied, so an empty value leaves the loaded field unchanged on an update.
            if (!string.IsNullOrEmpty(patient.CRMCarerRelationshipId))
            {
                result.CarerTypeId = GetFieldCareRelationshipTypeId(patient.CRMCarerRelationshipId);
            }
            // The contact flags default to false when the value is missing or unrecognised. The
            // consent, budget holder and GP prescription flags have no default and throw instead.
            result.IsContactableByEmail = GetBooleanValue("IsContactableByEmail", patient.IsContactableByEmail, false);
            result.IsContactableBySms = GetBooleanValue("IsContactableBySms", patient.IsContactableBySms, false);
            // An empty PrefferedContactMethod is not left unset: GetFieldContactMethodId replaces
            // it with "1", which must then match a cached contact method.
            result.ContactMethodId = GetFieldContactMethodId(patient.PrefferedContactMethod);            
            if (!string.IsNullOrEmpty(patient.PrefferedLanguage))
            {
                result.PrefferedLanguageId = GetFieldLanguageId(patient.PrefferedLanguage);
            }
            result.GPId = GetFieldGPId(patient.CrmGPSurgeryId);
            result.Comments = patient.AdditionalDetails;
            result.DischargeRegistrationDate = patient.DischargeDate;
            // HcpId and DischargeReceivingHcpId both come from the receiving dietitian contact id,
            // which is looked up as a user twice.
            result.HcpId = GetHcpId("CrmReceivingDieticianContactId", patient.CrmReceivingDieticianContactId);
            // A referring dietitian id that equals the configured unknown-HCP id, ignoring case
            // and surrounding spaces, clears DischargeReferringHcpId instead of being looked up.
            // Example: with the setting held as "abc", an input of " ABC " gives ""; any other id
            // goes through GetHcpId and must match a user.
            if (!string.IsNullOrEmpty(patient.CrmRefferingDieticianContactId) && !string.IsNullOrEmpty(AppSettingDynamicsCrmUnknownHcpId))
            {
                if (patient.CrmRefferingDieticianContactId.ToLower().Trim() == AppSettingDynamicsCrmUnknownHcpId)
                {
                    result.DischargeReferringHcpId = "";
                }
                else
                {
                    result.DischargeReferringHcpId = GetHcpId("[CrmRefferingDieticianContactId]", patient.CrmRefferingDieticianContactId);
                }
            }
            else
            {
                // The brackets or braces around the property name show in an error message which
                // branch made the lookup.
                result.DischargeReferringHcpId = GetHcpId("{CrmRefferingDieticianContactId}", patient.CrmRefferingDieticianContactId);
            }

            // This repeats the lookup already done for newTrustId, on the same input, so it yields
            // the same id.
            result.DischargeReceivingTrustId = GetFieldTrustId("CrmReceivingTrustId", patient.CrmReceivingTrustId);
            result.DischargeReceivingHcpId = GetHcpId("CrmReceivingDieticianContactId", patient.CrmReceivingDieticianContactId);
            result.DischargeANAId = GetFieldAnaId(patient.CrmANAId);

            // Sold-to ids are resolved only when supplied, and always within the receiving trust.
            // Only the feed lookup may fall back to the feed-only list.
            if (!string.IsNullOrEmpty(patient.CrmAncillarySoldToId))
            {
                result.DischargeAncillarySoldToId = GetFieldSoldToId("CrmAncillarySoldToId", patient.CrmAncillarySoldToId, trust.TrustId, false);
            }
            result.DischargeAncillaryInvoiceNumber = patient.AncillaryInvoiceNumber;
            
            if (!string.IsNullOrEmpty(patient.CrmPlasticSoldToId))
            {
                result.DischargePlasticsSoldToId =  GetFieldSoldToId("CrmPlasticSoldToId", patient.CrmPlasticSoldToId, trust.TrustId, false);
            }
            result.DischargePlasticsInvoiceNumber = patient.PlasticInvoiceNumber;

            if (!string.IsNullOrEmpty(patient.CrmFeedSoldToId))
            {
                result.DischargeFeedSoldToId = GetFieldSoldToId("CrmFeedSoldToId", patient.CrmFeedSoldToId, trust.TrustId, true);
            }

            result.DischargeFeedInvoiceNumber = patient.FeedInvoiceNumber;
            result.DischargeDaysFeedTTO = patient.DaysFeedTTO;
            result.DischargeDaysPlasticTTO = patient.DaysPlasticTTO;
            // Dispensing and delivery options map an empty value to an empty id instead of
            // throwing.
            result.DischargeDispensingOptionId = GetFieldDispensingOptionId(patient.DispensingOption);
            result.DischargeDeliveryInstructions = patient.DeliveryInstructions;
            result.DischargeIsBudgetHolderAgreedToPay = GetBooleanValue("IsBudgetHolderAgreedToPay", patient.IsBudgetHolderAgreedToPay);
            result.DischargeIsRequestedPrescriptionFromGP = GetBooleanValue("DischargeIsRequestedPrescriptionFromGP", patient.IsRequestedPrescriptionFromGP);
            result.DischargeDeliveryOptionId = GetFieldScheduleDeliveryOptionId(patient.ScheduleDeliveryOption);
            result.DischargeNonInventoryProducts = patient.NonInventoryProducts;
            // VAT exemption defaults to false when the value is missing or unrecognised.
            result.DischargeIsVatExemption = GetBooleanValue("IsVatExemption", patient.IsVatExemption, false);

            // An empty PatientStatus sets AWAITING_GP_REFERRAL rather than keeping the stored
            // status. A non-empty value must match a cached CRM reference.
            if (string.IsNullOrEmpty(patient.PatientStatus))
            {
                result.PatientStatusId = ListManager.PatientStatusList.Values.Where(p => p.PatientStatusShortcode == Enumeration.EnumPatientStatus.AWAITING_GP_REFERRAL.ToString()).FirstOrDefault().PatientStatusId;
            }
            else
            {
                result.PatientStatusId = GetFieldPatientStatusId(patient.PatientStatus);
            }

            // The four feeding method ids are looked up on each call, and each lookup expects an
            // entry with that shortcode in FeedingMethodList.
            string feedingMethodIdBolus = ListManager.FeedingMethodList.Values.Where(p => p.FeedingMethodShortCode == Enumeration.EnumFeedingMethod.BOLUS.ToString()).FirstOrDefault().FeedingMethodId;
            string feedingMethodIdGravity = ListManager.FeedingMethodList.Values.Where(p => p.FeedingMethodShortCode == Enumeration.EnumFeedingMethod.GRAVITY.ToString()).FirstOrDefault().FeedingMethodId;
            string feedingMethodIdPump = ListManager.FeedingMethodList.Values.Where(p => p.FeedingMethodShortCode == Enumeration.EnumFeedingMethod.PUMP.ToString()).FirstOrDefault().FeedingMethodId;
            string feedingMethodIdSip = ListManager.FeedingMethodList.Values.Where(p => p.FeedingMethodShortCode == Enumeration.EnumFeedingMethod.SIP.ToString()).FirstOrDefault().FeedingMethodId;

            List<string> feedingMethodCombination = new List<string>();

            // A flag counts only when it is exactly "1". Ids are added in the order bolus,
            // gravity, pump, sip and joined with ";": Bolus "1" and Pump "1" give the bolus id and
            // the pump id separated by ";". With no flags set, an empty list is passed to the
            // join.
            if (patient.Bolus == "1") { feedingMethodCombination.Add(feedingMethodIdBolus); }
            if (patient.Gravity == "1") { feedingMethodCombination.Add(feedingMethodIdGravity); }
            if (patient.Pump == "1") { feedingMethodCombination.Add(feedingMethodIdPump); }
            if (patient.Sip == "1") { feedingMethodCombination.Add(feedingMethodIdSip); }
            result.FeedingMethod = UtilityHelper.ConvertListToGenericDelimited(feedingMethodCombination, ";");
            return result;
        }

        /// <summary>
        /// Resolves the patient, product, address and any stored patient product for an incoming
        /// product line. Returns the stored entity when the CRM patient product id is known, or a
        /// new one for this patient and product. The patient state checks match those in
        /// ValidatePatientUpdate. Type-specific fields are filled only when the quantity is
        /// non-zero or the product is new.
        /// </summary>
        private static Common.Entity.PatientProduct ValidatePatientProductUpdate(PatientProduct patientProduct)
        {
            Common.Entity.PatientProduct result = null;

            if (string.IsNullOrEmpty(patientProduct.CrmContactId)){throw new ServiceKnownException(ResponseCode.PatientCrmContactIdNotSpecified, "The CRM Contact Id was not provided");}

            string patientId = PatientDataProvider.PatientSearchPatientId(patientProduct.CrmContactId, "");
            if (string.IsNullOrEmpty(patientId)) { throw new ServiceKnownException(ResponseCode.PatientWithCrmContactIdNotFound, "The patient with the specified CRM Contact Id not found: " + patientProduct.CrmContactId); }
            // The patient is loaded both to check its submission state and to search its
            // addresses.
            Common.Entity.Patient patientInfo = PatientDataProvider.PatientGet(patientId);


            if (patientInfo.IsHasPendingRegiment || ListManager.PatientSubmissionStatusList[patientInfo.PatientSubmissionStatusId].PatientSubmissionStatusShortcode == Enumeration.EnumPatientSubmissionStatus.SUBMITTED.ToString())
            {
                throw new ServiceKnownException(ResponseCode.PatientHasPendingAmendment, "The patient record has a pending amendment that needs to be processed first.");
            }

            if (ListManager.PatientSubmissionStatusList[patientInfo.PatientSubmissionStatusId].PatientSubmissionStatusShortcode == Enumeration.EnumPatientSubmissionStatus.IN_EDIT.ToString())
            {
                throw new ServiceKnownException(ResponseCode.PatientCurrentlyInEditMode, "The patient record is currently in edit mode.");
            }

            if (ListManager.PatientSubmissionStatusList[patientInfo.PatientSubmissionStatusId].PatientSubmissionStatusShortcode == Enumeration.EnumPatientSubmissionStatus.PATIENT_TRANSFERRED.ToString())
            {
                throw new ServiceKnownException(ResponseCode.PatientCurrentlyInTransferMode, "The patient record is currently in transfer mode.");
            }

            string productId = "";
            if (string.IsNullOrEmpty(patientProduct.CrmProductId)) { 
                throw new ServiceKnownException(ResponseCode.CrmProductIdNotSpecified, "The CRM Product Id not specified"); 
            }

            productId = GetFieldProductId(patientProduct.CrmProductId);
            if (string.IsNullOrEmpty(productId)) { throw new ServiceKnownException(ResponseCode.ProductWithCrmProductIdNotFound, "The product with the specified CRM Product Id not found: " + patientProduct.CrmProductId); }                      
            // This check comes after the product lookup, so an unknown product is reported before
            // a missing CRM patient product id.
            if (string.IsNullOrEmpty(patientProduct.CrmPatientProductId)){throw new ServiceKnownException(ResponseCode.CrmPatientProductIdNotSpecified, "The CRM Patient Product Id not specified");}


            string patientAddressId = "";
            // An empty address type, or "DEFAULT" in any letter case, leaves patientAddressId
            // empty. Any other type must match an address the patient already holds, and the first
            // match is used.
            if (!string.IsNullOrEmpty(patientProduct.AddressType) && patientProduct.AddressType.ToUpper() != "DEFAULT")
            {
                string addressTypeId = GetFieldAddressTypeId(patientProduct.AddressType);
                if (patientInfo.Addresses.Values.Where(p => p.AddressTypeId == addressTypeId).Count() > 0)
                {
                    patientAddressId = patientInfo.Addresses.Values.Where(p => p.AddressTypeId == addressTypeId).FirstOrDefault().PatientAddressId;
                }
                else
                {
                    throw new ServiceKnownException(ResponseCode.PatientNotHaveAnAddressWithSpecifiedType, "The patient does not have an address with the specified address type: " + patientProduct.AddressType);
                }
            }

            // A known CRM patient product id selects the stored record. Otherwise, a duplicate
            // check by patient, product, address and pump serial number must not report
            // AlreadyExists before a new entity is started.
            string patientProductId = PatientDataProvider.PatientProductSearchPatientProductId(patientId, patientProduct.CrmPatientProductId);
            bool isNewProduct = false;
            if (!string.IsNullOrEmpty(patientProductId))
            {
                result = PatientDataProvider.PatientProductGetWebService(patientProductId);
                if (result == null) { throw new ServiceKnownException(ResponseCode.PatientProductRecordNotFoundInSystem, "The patient product record was not found in the system"); }
                isNewProduct = false;
            }
            else
            {
                if (PatientDataProvider.PatientProductCheckExists(new PatientProductSearch(){ 
                    PatientId = patientId, 
                    ProductId = productId, 
                    PatientAddressId=patientAddressId, 
                    PumpSerialNumber = patientProduct.PumpSerialNumber 
                }) == Enumeration.ResponseCode.AlreadyExists)
                {
                    throw new ServiceKnownException(ResponseCode.PatientProductRecordAlreadyExistsInSystem, "The patient product record already exists for the patient.");
                }
                isNewProduct = true;
                result = new Common.Entity.PatientProduct();
                // Only a new entity takes its CRM reference, patient and product from the request.
                result.CrmReference = patientProduct.CrmPatientProductId;
                result.PatientId = patientId;
                result.ProductId = productId;
            }

            // The address, product type and product flag are set from the resolved incoming
            // values, for new and existing entities alike.
            result.PatientAddressId = patientAddressId;
            result.ProductTypeId = ListManager.ProductList[productId].ProductTypeId;
            result.ProductIsCytebexProduct = ListManager.ProductList[productId].IsCytebexProduct;

            // Example: a new product with Quantity 0 is refused. An existing product with Quantity
            // 0 skips the type fields below, and PatientProductUpdate then deletes it.
            if (patientProduct.Quantity == 0 & isNewProduct){throw new ServiceKnownException(ResponseCode.PatientProductQuantityCannotbeZero, "The new patient product quantity cannot be 0: " + patientProduct.CrmPatientProductId); }
            if (patientProduct.Quantity != 0 || isNewProduct)
            {
                // The product type shortcode is parsed into ProductTypeEnum. A shortcode that is
                // not an enum name makes Enum.Parse throw, which the callers turn into a generic
                // Failure. Types not listed in the switch keep only the fields set above.
                Enumeration.ProductTypeEnum productTypeEnum = (Enumeration.ProductTypeEnum)Enum.Parse(typeof(Enumeration.ProductTypeEnum), ListManager.ProductTypeList[result.ProductTypeId].ProductTypeShortcode);
                switch (productTypeEnum)
                {
                    case Enumeration.ProductTypeEnum.PLASTIC:
                    case Enumeration.ProductTypeEnum.ANCILLARY:
                        // Plastic and ancillary products need a frequency and store the quantity
                        // as PlasticQuantity.
                        if (string.IsNullOrEmpty(patientProduct.PlasticFrequency)) { throw new ServiceKnownException(ResponseCode.ProductPlasticFrequencyNotSpecified, "The frequency not specified for plastic/ancillary product"); }
                        result.PlasticProductFrequencyTypeId = GetFieldProductFrequencyTypeId(patientProduct.PlasticFrequency);
                        result.PlasticQuantity = patientProduct.Quantity;
                        result.IsProductOnHold = (patientProduct.ERegistrationOnHold == "1");
                        break;
                    case Enumeration.ProductTypeEnum.FEED:
                        // For feed, the quantity is stored as cases per month. A volume per 24
                        // hours of zero or less is refused after it has been assigned.
                        result.FeedCasesPerMonth = patientProduct.Quantity;                       
                        result.FeedVolumePer24Hours = patientProduct.FeedVolumePer24Hours;
                        if (patientProduct.FeedVolumePer24Hours <= 0) { throw new ServiceKnownException(ResponseCode.ProductFeedVolumePer24HoursMustBeGreaterThanZero, "The FeedVolumePer24Hours must be greater than 0 for feed product"); }
                        result.IsProductOnHold = (patientProduct.ERegistrationOnHold == "1");
                        break;
                    case Enumeration.ProductTypeEnum.PUMP:
                        result.PumpSerialNumber = patientProduct.PumpSerialNumber;
                        result.PumpDeliveryDate = patientProduct.PumpDeliveryDate;
                        // PumpIsDeliveryRequired starts as false and takes the incoming value only
                        // when one is supplied.
                        result.PumpIsDeliveryRequired = false;
                        if (patientProduct.PumpIsDeliveryRequired.HasValue){
                            result.PumpIsDeliveryRequired = patientProduct.PumpIsDeliveryRequired;
                        }
                        result.IsProductOnHold = (patientProduct.ERegistrationOnHold == "1");
                        result.AdditionalPumpDeliveryReason = patientProduct.AdditionalPumpReason;
                        break;
                }
            }
                        
            return result;
        }

        /// <summary>
        /// Loads an existing dietitian user by CRM contact id and overlays the incoming fields on
        /// it, so this path cannot create a dietitian. Required fields are checked before the
        /// lookup. A pending regiment or SUBMITTED status stops the update.
        /// </summary>
        private static Common.Entity.User ValidateDieticianUpdate(Dietician dietician)
        {
            Common.Entity.User result = new Common.Entity.User();

            if (string.IsNullOrEmpty(dietician.CrmContactId)) { throw new ServiceKnownException(ResponseCode.DieticianCrmContactIdNotSpecified, "The CRM Contact Id was not provided"); }
            if (string.IsNullOrEmpty(dietician.CrmTitleId)) { throw new ServiceKnownException(ResponseCode.DieticianCrmTitleIdNotSpecified, "The CrmTitleId not specified"); }
            if (string.IsNullOrEmpty(dietician.FirstName)) { throw new ServiceKnownException(ResponseCode.DieticianFirstNameNotSpecified, "The FirstName not specified"); }
            if (string.IsNullOrEmpty(dietician.LastName)) { throw new ServiceKnownException(ResponseCode.DieticianLastNameNotSpecified, "The LastName not specified"); }
            if (string.IsNullOrEmpty(dietician.AddressLine1)) { throw new ServiceKnownException(ResponseCode.DieticianAddressLine1NotSpecified, "The AddressLine1 not specified"); }
            if (string.IsNullOrEmpty(dietician.AddressPostcodeInner)) { throw new ServiceKnownException(ResponseCode.DieticianAddressPostcodeInnerNotSpecified, "The AddressPostcodeInner not specified"); }
            if (string.IsNullOrEmpty(dietician.AddressPostcodeOuter)) { throw new ServiceKnownException(ResponseCode.DieticianAddressPostcodeOuterNotSpecified, "The AddressPostcodeOuter not specified"); }
            if (string.IsNullOrEmpty(dietician.AddressTown)) { throw new ServiceKnownException(ResponseCode.DieticianAddressTownNotSpecified, "The AddressTown not specified"); }
            if (string.IsNullOrEmpty(dietician.AddressCountry)) { throw new ServiceKnownException(ResponseCode.DieticianAddressCountryNotSpecified, "The AddressCountry not specified"); }
            if (string.IsNullOrEmpty(dietician.CrmTrustId)) { throw new ServiceKnownException(ResponseCode.DieticianCrmTrustIdNotSpecified, "The CrmTrustId not specified"); }

            string userId = UserDataProvider.UserSearchUserId(dietician.CrmContactId, "");
            if (string.IsNullOrEmpty(userId)) { throw new ServiceKnownException(ResponseCode.DieticianRecordNotFoundInSystem, "The dietitian record was not found in the system"); }
            result = UserDataProvider.UserGet(userId, "");
            if (result == null) { throw new ServiceKnownException(ResponseCode.DieticianRecordNotFoundInSystem, "The dietitian record was not found in the system"); }
            if (result.IsHasPendingRegiment || ListManager.UserSubmissionStatusList[result.UserSubmissionStatusId].UserSubmissionStatusShortcode == Enumeration.EnumUserSubmissionStatus.SUBMITTED.ToString())
            {
                throw new ServiceKnownException(ResponseCode.DieticianHasPendingAmendment, "The dietitian record has a pending amendment that needs to be processed first.");
            }
            // Each update starts a fresh change audit table with UserId and AuditNotes columns.
            result.CurrentChangeAudits = new DataTable();
            result.CurrentChangeAudits.Columns.Add("UserId");
            result.CurrentChangeAudits.Columns.Add("AuditNotes");
                        
            string newTrustId = GetFieldTrustId("CrmTrustId", dietician.CrmTrustId);
            if (string.IsNullOrEmpty(newTrustId)) { throw new ServiceKnownException(ResponseCode.TrustRecordCouldNotBeLoaded, "The dietician's associated trust record could not be loaded."); }
            // Trust checks run only when the trust actually changes. The new trust must be in the
            // cached list, belong to the user's current contract, and already appear in the user's
            // trust access list; an unchanged trust skips all three checks.
            if (result.TrustId != newTrustId)
            {
                result.TrustId = newTrustId;
                Common.Entity.Trust trust = ListManager.TrustList.ContainsKey(result.TrustId) ? ListManager.TrustList[result.TrustId] : null;
                if (trust == null) { throw new ServiceKnownException(ResponseCode.TrustRecordCouldNotBeLoaded, "The dietician's associated trust record could not be loaded."); }
                if (trust.ContractId != result.ContractId) { throw new ServiceKnownException(ResponseCode.TrustAssociatedContractNotFound, "The dietician's trust doest not belong to the current dietician's contract."); }

                if (UserDataProvider.UserTrustAccessSearch(new UserTrustAccessSearch(){ UserId = result.UserId}).Where(p => p.TrustId == newTrustId).Count() == 0)
                {
                    throw new ServiceKnownException(ResponseCode.DieticianNotGrantedAccessToTrust, "The dietitian has not yet been granted access to the trust specified");
                }
            } 
            result.SalutationId = GetFieldTitleId(dietician.CrmTitleId);
            result.FirstName = dietician.FirstName;
            result.LastName = dietician.LastName;
            result.TelephoneNumber = dietician.TelephoneNumber;
            result.TelephoneExtension = dietician.TelephoneExtension;
            result.MobileNumber = dietician.MobileNumber;
            result.EmailAddress = dietician.EmailAddress;
            result.Department = dietician.Department;
            result.AddressLine1 = dietician.AddressLine1;
            result.AddressLine2 = dietician.AddressLine2;
            result.AddressLine3 = dietician.AddressLine3;
            result.AddressTown = dietician.AddressTown;
            // The postcode is built as outer, space, inner, as for patients. AddressCountry must
            // match a cached country reference.
            result.AddressPostcode = dietician.AddressPostcodeOuter + " " +  dietician.AddressPostcodeInner;
            result.AddressCountryId = GetFieldCountryId("AddressCountry", dietician.AddressCountry);
            result.IndividualEmailAddress = dietician.IndividualEmail;

            return result;
        }

        /// <summary>
        /// Accepts 1, 0, true and false after trimming and lower-casing. Example: " TRUE " gives
        /// true and "0" gives false; "yes" returns defaultValue when one is given, and otherwise
        /// throws PropertyValueNotRecognisedAsBoolean naming propertyName. A null or empty value
        /// skips normalisation and takes the same default-or-throw path.
        /// </summary>
        private static bool GetBooleanValue(string propertyName, string propertyValue, bool? defaultValue = null)
        {
            if (!string.IsNullOrEmpty(propertyValue)) { propertyValue = propertyValue.Trim().ToLower(); }
            if (propertyValue == "1" || propertyValue == "true") { return true; }
            if (propertyValue == "0" || propertyValue == "false") { return false; }
            if (defaultValue.HasValue){ return defaultValue.Value; }
            throw new ServiceKnownException(ResponseCode.PropertyValueNotRecognisedAsBoolean, "The property value is not recognised as boolean. Expecting 1 or 0 for: " + propertyName);
        }

        /// <summary>
        /// Only the exact strings "1" (the PATIENT shortcode) and "2" (the CARER shortcode) are
        /// accepted, with no trimming. " 1" or null throws PatientConsentTypeInvalid.
        /// </summary>
        private static string GetFieldConsentObtainedId(string propertyValue)
        {

            if (propertyValue == "1")
            {
                return ListManager.ConsentObtainedList.Values.Where(p => p.ConsentObtainedShortcode == "PATIENT").FirstOrDefault().ConsentObtainedId;
            }
            else if (propertyValue == "2")
            {
                return ListManager.ConsentObtainedList.Values.Where(p => p.ConsentObtainedShortcode == "CARER").FirstOrDefault().ConsentObtainedId;
            } 
            throw new ServiceKnownException(ResponseCode.PatientConsentTypeInvalid, "The ConsentType expects 1 (Patient) or 2 (Carer) ");
        }
        
        /// <summary>
        /// Maps "0" to "A" and "1" to "P" exactly, with no trimming; any other value throws.
        /// </summary>
        private static string GetFieldAdultPaediatric(string propertyValue)
        {
            if (propertyValue == "0")
            {
                return "A";
            }
            else if (propertyValue == "1")
            {
                return "P";
            }
            throw new ServiceKnownException(ResponseCode.PatientAdultPaediatricInvalid, "The AdultPaediatric expects 0 (Adult) or 1 (Paediatric) ");
        }

        /// <summary>
        /// Maps "1" to "M" and "2" to "F" exactly; any other value, including an empty one, throws
        /// PatientGenderInvalid.
        /// </summary>
        private static string GetFieldGender(string propertyValue)
        {
            if (propertyValue == "1")
            {
                return "M";
            }
            else if (propertyValue == "2")
            {
                return "F";
            }
            throw new ServiceKnownException(ResponseCode.PatientGenderInvalid, "The Gender expects 1 (Male) or 2 (Female) ");
        }
        
        /// <summary>
        /// Pattern shared by the CRM lookups below: empty input returns "". Otherwise the value is
        /// trimmed, lower-cased and compared with == against CrmReference in the cached list,
        /// taking the first match. Because only the input is lower-cased, a cached reference
        /// containing capitals never matches. An unmatched value throws the lookup's own code.
        /// </summary>
        private static string GetFieldTitleId(string propertyValue)
        {
            if(string.IsNullOrEmpty(propertyValue))
            {
                return "";
            }
            propertyValue = propertyValue.Trim().ToLower(); 
            if (ListManager.SalutationList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0)
            { 
                return ListManager.SalutationList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().SalutationId; 
            }
            throw new ServiceKnownException(ResponseCode.PatientCrmTitleIdInvalid, "The CrmTitleId could not be matched with a CRM reference in eReg: " + propertyValue);
        }

        private static string GetFieldCareRelationshipTypeId(string propertyValue)
        {
            if(string.IsNullOrEmpty(propertyValue))
            {
                return "";
            }
            propertyValue = propertyValue.Trim().ToLower(); 
            if (ListManager.CarerTypeList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0)
            { 
                return ListManager.CarerTypeList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().CarerTypeId; 
            }
            throw new ServiceKnownException(ResponseCode.PatientCrmCarerRelationshipTypeIdInvalid, "The CrmCarerRelationshipTypeId could not be matched with a CRM reference in eReg: " + propertyValue);
        }

        /// <summary>
        /// Unlike the other lookups, an empty value is replaced by "1" and looked up, so a missing
        /// preferred contact method still needs a cached entry with reference "1".
        /// </summary>
        private static string GetFieldContactMethodId(string propertyValue)
        {
            if(string.IsNullOrEmpty(propertyValue))
            {
                propertyValue = "1";
            }
            propertyValue = propertyValue.Trim().ToLower(); 
            if (ListManager.ContactMethodList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0)
            { 
                return ListManager.ContactMethodList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().ContactMethodId; 
            }
            throw new ServiceKnownException(ResponseCode.PatientPrefferedContactMethodInvalid, "The PrefferedContactMethod could not be matched with a CRM reference in eReg: " + propertyValue);
        }

        private static string GetFieldLanguageId(string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue)) { return ""; }
            propertyValue = propertyValue.Trim().ToLower(); 
            if (ListManager.LanguageList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0)
            { 
                return ListManager.LanguageList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().LanguageId; 
            }
            throw new ServiceKnownException(ResponseCode.PatientPrefferedLanguageInvalid, "The PrefferedLanguage could not be matched with a CRM reference in eReg: " + propertyValue);
        }
        
        /// <summary>
        /// Address types are matched by upper-cased shortcode, not by CRM reference: "home "
        /// becomes "HOME".
        /// </summary>
        private static string GetFieldAddressTypeId(string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue)) { return ""; }
            propertyValue = propertyValue.Trim().ToUpper();
            if (ListManager.AddressTypeList.Values.Where(p => p.AddressTypeShortcode == propertyValue).Count() > 0)
            { 
                return ListManager.AddressTypeList.Values.Where(p => p.AddressTypeShortcode == propertyValue).FirstOrDefault().AddressTypeId; 
            }
            throw new ServiceKnownException(ResponseCode.PatientAddressTypeNotFound, "The Address type could not be matched with a shortcode in eReg: " + propertyValue);
        }
        
        private static string GetFieldAnaId(string propertyValue)
        {
            if(string.IsNullOrEmpty(propertyValue))
            {
                return "";
            }
            propertyValue = propertyValue.Trim().ToLower(); 
            if (ListManager.ANAList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0)
            { 
                return ListManager.ANAList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().ANAId; 
            }
            throw new ServiceKnownException(ResponseCode.PatientCrmAnaIdInvalid, "The ANA could not be matched with a CRM reference in eReg: " + propertyValue);
        }
        
        private static string GetFieldDispensingOptionId(string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue)) { return ""; }
            propertyValue = propertyValue.Trim().ToLower();
            if (ListManager.DispensingOptionList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0){ 
                return ListManager.DispensingOptionList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().DispensingOptionId; 
            }
            throw new ServiceKnownException(ResponseCode.PatientDisensingOptionInvalid, "The Dispensing Option could not be matched with a CRM reference in eReg: " + propertyValue);
        }

        private static string GetFieldScheduleDeliveryOptionId(string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue)) { return ""; }
            propertyValue = propertyValue.Trim().ToLower();
            if (ListManager.DeliveryOptionList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0)
            {
                return ListManager.DeliveryOptionList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().DeliveryOptionId;
            }
            throw new ServiceKnownException(ResponseCode.PatientScheduleDeliveryOptionInvalid, "The Delivery Option could not be matched with a CRM reference in eReg: " + propertyValue);
        }

        private static string GetFieldPatientStatusId(string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue)) { return ""; }
            propertyValue = propertyValue.Trim().ToLower();
            if (ListManager.PatientStatusList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0)
            {
                return ListManager.PatientStatusList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().PatientStatusId;
            }
            throw new ServiceKnownException(ResponseCode.PatientStatusInvalid, "The Patient Status could not be matched with a CRM reference in eReg: " + propertyValue);
        }

        /// <summary>
        /// Used by patient product and order line validation. It returns "" only for empty input,
        /// since an unmatched reference throws here.
        /// </summary>
        private static string GetFieldProductId(string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue)) { return ""; }
            propertyValue = propertyValue.Trim().ToLower();
            if (ListManager.ProductList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0){ 
                return ListManager.ProductList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().ProductId; 
            }
            throw new ServiceKnownException(ResponseCode.ProductWithCrmProductIdNotFound, "The Product could not be matched with a CRM reference in eReg: " + propertyValue);
        }

        /// <summary>
        /// Used only for plastic and ancillary products, where ValidatePatientProductUpdate has
        /// already refused an empty frequency.
        /// </summary>
        private static string GetFieldProductFrequencyTypeId(string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue)) { return ""; }
            propertyValue = propertyValue.Trim().ToLower();
            if (ListManager.ProductFrequencyTypeList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0){ 
                return ListManager.ProductFrequencyTypeList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().ProductFrequencyTypeId; 
            }
            throw new ServiceKnownException(ResponseCode.ProductPlasticFrequencyInvalid, "The plastic frequency could not be matched with a CRM reference in eReg: " + propertyValue);
        }

        private static string GetFieldGPId(string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue)) { return ""; }
            propertyValue = propertyValue.Trim().ToLower();
            if (ListManager.GPList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0){ 
                return ListManager.GPList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().GPId; 
            }
            throw new ServiceKnownException(ResponseCode.PatientCrmGPSurgeryIdInvalid, "The CrmGPSurgeryId could not be matched with a CRM reference in eReg: " + propertyValue);
        }

        /// <summary>
        /// Looks up a user by the lower-cased CRM contact id. Empty input returns "", so an
        /// optional dietitian stays unset. A non-empty id with no user throws
        /// DieticianWithCrmContactIdNotFound, with propertyName in the message.
        /// </summary>
        private static string GetHcpId(string propertyName, string propertyValue)
        {
            if (string.IsNullOrEmpty(propertyValue)) { return ""; }            
            propertyValue = propertyValue.Trim().ToLower();
            string userId = UserDataProvider.UserSearchUserId(propertyValue, "");
            if (string.IsNullOrEmpty(userId)) { throw new ServiceKnownException(ResponseCode.DieticianWithCrmContactIdNotFound, "The dietitian specified for [" + propertyName + "] for Value: " + propertyValue + " could not be found in the eReg system."); }
            return userId;            
        }

        /// <summary>
        /// propertyName appears only in the error message, which also shows the normalised value.
        /// </summary>
        private static string GetFieldCountryId(string propertyName, string propertyValue)
        {
            if(string.IsNullOrEmpty(propertyValue))
            {
                return "";
            }
            propertyValue = propertyValue.Trim().ToLower(); 
            if (ListManager.CountryList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0)
            {
                return ListManager.CountryList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().CountryId;
            }
            throw new ServiceKnownException(ResponseCode.AddressCountryInvalid, "The country specified for [" + propertyName + "] for Value: " + propertyValue + " could not be found in the eReg system.");
        }

        /// <summary>
        /// Returns only the id; callers that need the Trust object read it from TrustList by that
        /// id.
        /// </summary>
        private static string GetFieldTrustId(string propertyName, string propertyValue)
        {
            if(string.IsNullOrEmpty(propertyValue))
            {
                return "";
            }
            propertyValue = propertyValue.Trim().ToLower(); 
            if (ListManager.TrustList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0)
            {
                return ListManager.TrustList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().TrustId;
            }
            throw new ServiceKnownException(ResponseCode.TrustWithCrmAccountIdNotFound, "The trust specified for [" + propertyName + "] for Value: " + propertyValue + " could not be found in the eReg system.");
        }

        private static string GetFieldHospitalId(string propertyName, string propertyValue)
        {
            if(string.IsNullOrEmpty(propertyValue))
            {
                return "";
            }
            propertyValue = propertyValue.Trim().ToLower(); 
            if (ListManager.HospitalList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0)
            {
                return ListManager.HospitalList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().HospitalId;
            }
            throw new ServiceKnownException(ResponseCode.HospitalWithCrmAccountIdNotFound, "The Hospital specified for [" + propertyName + "] for Value: " + propertyValue + " could not be found in the eReg system.");
        }

        /// <summary>
        /// First looks for a sold-to with this reference within the given trust. Only when isFeed
        /// is true does it fall back to the feed-only list, which is searched by reference with no
        /// trust filter. Example: a plastic sold-to belonging to another trust throws
        /// SoldToWithCrmAccountIdNotFound, while a feed reference found only in the feed-only list
        /// is accepted.
        /// </summary>
        private static string GetFieldSoldToId(string propertyName, string propertyValue, string trustId, bool isFeed)
        {
            if (string.IsNullOrEmpty(propertyValue))
            {
                return "";
            }
            propertyValue = propertyValue.Trim().ToLower();
            if (ListManager.SoldToList.Values.Where(p => p.CrmReference == propertyValue && p.TrustId == trustId).Count() > 0)
            {
                return ListManager.SoldToList.Values.Where(p => p.CrmReference == propertyValue && p.TrustId == trustId).FirstOrDefault().SoldToId;
            }
            if (isFeed && ListManager.CytebexFeedSoldToList.Values.Where(p => p.CrmReference == propertyValue).Count() > 0)
            {
                return ListManager.CytebexFeedSoldToList.Values.Where(p => p.CrmReference == propertyValue).FirstOrDefault().SoldToId;
            }
            throw new ServiceKnownException(ResponseCode.SoldToWithCrmAccountIdNotFound, "The sold to address specified for [" + propertyName + "] for Value: " + propertyValue + " could not be found in the eReg system.");
        }     
    }
}
