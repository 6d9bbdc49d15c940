/*
 * Reads and writes users, their regiments and their trust access. Users are found by CRM reference
 * and username, loaded with their trust's contract and a pending-amendment flag, and saved with
 * their change audits. Creating a user regiment also makes it the user's current one. Status
 * changes are written separately to the user row and to the regiment row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalteTec.Client.Cytebex.ERegistration.Common.Entity;
using GalteTec.Client.Cytebex.ERegistration.Common.Search;

namespace GalteTec.Client.Cytebex.ERegistration.DataAccess
{
    public class UserDataProvider : DataProviderBase
    {
        public static string UserSearchUserId(string crmContactId, string username)
        {
            return Search("User", "UserId", new { CrmReference = crmContactId, Username = username });
        }

        public static string UserSearchAmendmentId(string userId, string amendmentId)
        {
            return Search("UserRegiment", "UserRegimentId", new { UserId = userId, Reference = amendmentId });
        }

        //The user with the id or the username, with the contract of the user's trust
        public static User UserGet(string userId, string username)
        {
            // Matches on either the id or the username; if both are given and match different
            // users, FirstOrDefault takes whichever row the query returns first. The LEFT JOIN
            // leaves ContractId null for a user without a trust.
            return GetList<User>("SELECT u.*, t.ContractId, EXISTS(SELECT 1 FROM UserRegiment r JOIN UserSubmissionStatus s ON s.UserSubmissionStatusId = r.UserSubmissionStatusId "
                + "WHERE r.UserId = u.UserId AND s.UserSubmissionStatusShortcode = 'SUBMITTED') AS IsHasPendingRegiment "
                + "FROM User u LEFT JOIN Trust t ON t.TrustId = u.TrustId WHERE u.UserId = @UserId OR u.Username = @Username", new { UserId = userId, Username = username }).FirstOrDefault();
        }

        public static List<UserTrustAccess> UserTrustAccessSearch(UserTrustAccessSearch userTrustAccessSearch)
        {
            // A null or empty UserId in the search returns every access row; otherwise only that
            // user's rows come back.
            return GetList<UserTrustAccess>("SELECT * FROM UserTrustAccess WHERE IFNULL(@UserId, '') = '' OR UserId = @UserId", userTrustAccessSearch);
        }

        public static void UserSave(User user, string userId)
        {
            Save("User", user, userId);
            // Audits follow the user row and are linked by UserId and the acting userId.
            SaveChangeAudits("UserChangeAudit", user.CurrentChangeAudits, "UserId", user.UserId, userId);
        }

        public static void UserSubmissionStatusSave(string userId, string userSubmissionStatusId, string crmContactId, string rejectionReason, DateTime actionDate)
        {
            // IFNULL keeps the stored CrmReference when crmContactId is null, while the rejection
            // reason and action date are always overwritten; no acting user is recorded.
            Execute("UPDATE User SET UserSubmissionStatusId = @UserSubmissionStatusId, CrmReference = IFNULL(@CrmReference, CrmReference), SubmissionRejectionReason = @RejectionReason, "
                + "SubmissionActionDate = @ActionDate WHERE UserId = @UserId",
                new { UserId = userId, UserSubmissionStatusId = userSubmissionStatusId, CrmReference = crmContactId, RejectionReason = rejectionReason, ActionDate = actionDate });
        }

        //A pending amendment, which becomes the user's current one
        public static string UserRegimentCreate(string userId, string userSubmissionStatusId, string createdByUserId)
        {
            string userRegimentId = Guid.NewGuid().ToString();
            Insert("UserRegiment", GetValues(new { UserRegimentId = userRegimentId, UserId = userId, Reference = userRegimentId,
                UserSubmissionStatusId = userSubmissionStatusId, DateCreated = DateTime.Now, CreatedByUserId = createdByUserId }));
            // The pointer is set after the insert, so CurrentUserRegimentId names a regiment row
            // that already exists; Reference equals the new id, so UserSearchAmendmentId finds the
            // regiment by that id.
            Execute("UPDATE User SET CurrentUserRegimentId = @UserRegimentId WHERE UserId = @UserId", new { UserId = userId, UserRegimentId = userRegimentId });
            return userRegimentId;
        }

        public static void UserRegimentStatusSave(string userId, string userRegimentId, string userSubmissionStatusId, string rejectionReason, DateTime actionDate)
        {
            // The UserId condition stops a regiment id that belongs to another user from being
            // updated.
            Execute("UPDATE UserRegiment SET UserSubmissionStatusId = @UserSubmissionStatusId, RejectionReason = @RejectionReason, ActionDate = @ActionDate "
                + "WHERE UserRegimentId = @UserRegimentId AND UserId = @UserId",
                new { UserId = userId, UserRegimentId = userRegimentId, UserSubmissionStatusId = userSubmissionStatusId, RejectionReason = rejectionReason, ActionDate = actionDate });
        }
    }
}
