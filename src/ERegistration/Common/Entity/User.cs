/*
 * A user account as passed between UserManagement and the database: contact details, a submission
 * status id and the current amendment row's id. ContractId comes from the user's trust when
 * loaded. Name has no setter, so GetList never fills it.
 */
using System.Data;

namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class User
    {
        public string UserId { get; set; }
        public string CrmReference { get; set; }
        public string Username { get; set; }
        public string UserSubmissionStatusId { get; set; }
        public string TrustId { get; set; }
        public string SalutationId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Department { get; set; }
        public string TelephoneNumber { get; set; }
        public string TelephoneExtension { get; set; }
        public string MobileNumber { get; set; }
        public string EmailAddress { get; set; }
        public string IndividualEmailAddress { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressTown { get; set; }
        public string AddressPostcode { get; set; }
        public string AddressCountryId { get; set; }
        public string CurrentUserRegimentId { get; set; }

        //The contract of the user's trust, as loaded
        public string ContractId { get; set; }
        public bool IsHasPendingRegiment { get; set; }
        public DataTable CurrentChangeAudits { get; set; }

        public string Name
        {
            // Null parts concatenate as empty and Trim drops the spare space. So a first name with
            // a null last name yields the first name alone, and both null yield an empty string.
            get { return (FirstName + " " + LastName).Trim(); }
        }
    }
}
