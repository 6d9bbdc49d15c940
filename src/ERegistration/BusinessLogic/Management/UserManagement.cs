/*
 * Static user operations that pass through to UserDataProvider, with the same status pattern as
 * patients. A submission is written as SUBMITTED and later moved to ACCEPTED or REJECTED. This
 * happens either on the user's own registration or on an amendment row made by UserRegimentCreate.
 * Status ids come from ListManager.UserSubmissionStatusList, so ListManager.RefreshAll must have
 * run first.
 */
using System;
using System.Linq;
using GalteTec.Client.Cytebex.ERegistration.BusinessLogic.Web;
using GalteTec.Client.Cytebex.ERegistration.Common;
using GalteTec.Client.Cytebex.ERegistration.Common.Entity;
using GalteTec.Client.Cytebex.ERegistration.DataAccess;

namespace GalteTec.Client.Cytebex.ERegistration.BusinessLogic.Management
{
    public class UserManagement
    {
        public static void UserSave(User user, string userId)
        {
            UserDataProvider.UserSave(user, userId);
        }

        public static User UserGet(string userId)
        {
            return UserDataProvider.UserGet(userId, "");
        }

        //An amendment becomes the user's pending CurrentUserRegimentId; otherwise the registration is submitted
        public static void UserRegistrationSubmit(string userId, bool isAmendment, string submittedByUserId)
        {
            // Looked up once because both branches write SUBMITTED.
            string submittedStatusId = GetUserSubmissionStatusId(Enumeration.EnumUserSubmissionStatus.SUBMITTED);
            if (isAmendment)
            {
                // The amendment gets its own row, recorded under the submitter's id; the user's
                // own submission status is not written on this branch.
                UserDataProvider.UserRegimentCreate(userId, submittedStatusId, submittedByUserId);
            }
            else
            {
                // A first registration has no CRM contact id or rejection reason yet, so both are
                // null, and the time is now.
                UserDataProvider.UserSubmissionStatusSave(userId, submittedStatusId, null, null, DateTime.Now);
            }
        }

        public static void UserSubmissionAccept(string userId, string crmContactId, DateTime dateTimeAccepted)
        {
            UserDataProvider.UserSubmissionStatusSave(userId, GetUserSubmissionStatusId(Enumeration.EnumUserSubmissionStatus.ACCEPTED), crmContactId, null, dateTimeAccepted);
        }

        public static void UserSubmissionReject(string userId, string rejectionReason, DateTime dateTimeRejected)
        {
            UserDataProvider.UserSubmissionStatusSave(userId, GetUserSubmissionStatusId(Enumeration.EnumUserSubmissionStatus.REJECTED), null, rejectionReason, dateTimeRejected);
        }

        public static void UserRegimentSubmissionAccept(string userId, string userRegimentId, DateTime dateTimeAccepted)
        {
            // Amendment accept and reject take no CRM id; accept passes null for the reason.
            UserDataProvider.UserRegimentStatusSave(userId, userRegimentId, GetUserSubmissionStatusId(Enumeration.EnumUserSubmissionStatus.ACCEPTED), null, dateTimeAccepted);
        }

        public static void UserRegimentSubmissionReject(string userId, string userRegimentId, string rejectionReason, DateTime dateTimeRejected)
        {
            UserDataProvider.UserRegimentStatusSave(userId, userRegimentId, GetUserSubmissionStatusId(Enumeration.EnumUserSubmissionStatus.REJECTED), rejectionReason, dateTimeRejected);
        }

        private static string GetUserSubmissionStatusId(Enumeration.EnumUserSubmissionStatus status)
        {
            // Same rule as the patient lookup: the enum name must equal a loaded shortcode, e.g.
            // REJECTED to "REJECTED". Otherwise the null from FirstOrDefault makes the id read
            // throw.
            return ListManager.UserSubmissionStatusList.Values.Where(p => p.UserSubmissionStatusShortcode == status.ToString()).FirstOrDefault().UserSubmissionStatusId;
        }
    }
}
