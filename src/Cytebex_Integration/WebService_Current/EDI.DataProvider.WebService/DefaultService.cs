/*
 * Declares the WCF service contract: twelve operations covering patient submissions and records,
 * patient products, delivery lines, dietician records, nurse forms and a status query. Each
 * returns a ResponseMessage whose Code and Message report the outcome. Operations take either one
 * data-contract object or loose parameters, and parameter names become message element names, so
 * renaming a parameter changes the contract.
 */
using System;
using System.ServiceModel;
using GalteTec.Client.Cytebex.ERegistration.BusinessLogic;

namespace GalteTec.Client.Cytebex.ERegistration.WebService
{
    [ServiceContract]
    public interface IDefaultService
    {
        //Patient
        [OperationContract]
        ResponseMessage PatientSubmissionAccept(string crmContactId, string patientHospitalNumber, string amendmentId, string crmAmendmentId, DateTime dateTimeAccepted);

        /// <summary>
        /// Takes the accept operation's parameters and adds rejectionReason before the timestamp.
        /// The dietician pair follows the same pattern, with username in place of
        /// patientHospitalNumber.
        /// </summary>
        [OperationContract]
        ResponseMessage PatientSubmissionReject(string crmContactId, string patientHospitalNumber, string amendmentId, string crmAmendmentId, string rejectionReason, DateTime dateTimeRejected);

        [OperationContract]
        ResponseMessage PatientCreate(Patient patient);

        [OperationContract]
        ResponseMessage PatientUpdate(Patient patient);

        [OperationContract]
        ResponseMessage PatientProductCreate(PatientProduct patientProduct);

        [OperationContract]
        ResponseMessage PatientProductUpdate(PatientProduct patientProduct);        

        [OperationContract]
        ResponseMessage OrderDeliveryLineCreate(OrderDeliveryLine orderDeliveryLine); 

        //Dietician
        [OperationContract]
        ResponseMessage DieticianUpdate(Dietician dietician);

        [OperationContract]
        ResponseMessage DieticianSubmissionAccept(string crmContactId, string username, string amendmentId, string crmAmendmentId, DateTime dateTimeAccepted);

        [OperationContract]
        ResponseMessage DieticianSubmissionReject(string crmContactId, string username, string amendmentId, string crmAmendmentId, string rejectionReason, DateTime dateTimeRejected);

        //Nurse Form
        [OperationContract]
        ResponseMessage PatientNurseFormCreate(string nurseFormReference, string patientHospitalNumber, string formType, DateTime dateScanned);

        /// <summary>
        /// The status has no return type of its own, so it comes back inside the ResponseMessage.
        /// </summary>
        [OperationContract]
        ResponseMessage GetPatientStatus(string crmContactId);
    }
}
