/*
 * Drives the dietitian operations of DefaultService in process and checks their outcome by reading
 * the shared SQLite database through TestData.Query. Each test first inserts its own dietitian
 * with AddDietitian, whose fresh id ends both its CRM reference and its username, and then calls
 * DieticianUpdate, DieticianSubmissionAccept or DieticianSubmissionReject. The asserted rows show
 * the rules the service keeps: an update is refused while a registration or amendment waits at
 * status '2', a move to another trust needs both access and a matching contract, and accept and
 * reject find the dietitian by username and an amendment by its reference.
 */
using System;
using GalteTec.Client.Cytebex.ERegistration.WebService;
using Xunit;
using static LinkApp.Tests.TestData;

namespace LinkApp.Tests
{
    public class DieticianTests
    {
        /// <summary>
        /// Builds the request with the CRM contact id and username derived from the same user id
        /// that AddDietitian stored, so the service finds the existing row; title, postcode halves
        /// and country are checked after mapping in the first test.
        /// </summary>
        private static Dietician NewDietician(string userId)
        {
            return new Dietician() { CrmContactId = "CRM-" + userId, Username = "user-" + userId, CrmTrustId = "trust-north", CrmTitleId = "4", FirstName = "Deb", LastName = "Jones",
                AddressLine1 = "Ward 5", AddressTown = "York", AddressPostcodeOuter = "YO1", AddressPostcodeInner = "7HE", AddressCountry = "ie", IndividualEmail = "deb@example.org" };
        }

        [Fact]
        public void DieticianUpdateStoresTheDetailsWithAnAcceptedAmendment()
        {
            string userId = AddDietitian();
            Dietician dietician = NewDietician(userId);
            Assert.Equal(ResponseCode.Success, Service.DieticianUpdate(dietician).Code);
            dietician.LastName = "Brown";
            Assert.Equal(ResponseCode.Success, Service.DieticianUpdate(dietician).Code);

            // The stored row shows the mapping: title '4' kept as SalutationId, the two postcode
            // halves joined with a space, country 'ie' stored as id '2', and the second call's
            // last name replacing the first.
            Assert.Equal("4|Deb|Brown|YO1 7HE|2|deb@example.org", Query("SELECT SalutationId || '|' || FirstName || '|' || LastName || '|' || AddressPostcode || '|' || AddressCountryId || '|' || IndividualEmailAddress FROM User WHERE UserId = '" + userId + "'"));
            // The two updates give two amendment rows, with '3' as the highest status among them.
            Assert.Equal("2|3", Query("SELECT COUNT(*) || '|' || MAX(UserSubmissionStatusId) FROM UserRegiment WHERE UserId = '" + userId + "'"));
            // Newest log row of type '9' first by rowid, so this checks the name written by the
            // second update.
            Assert.Equal("Deb Brown", Query("SELECT EntityName FROM SystemApiCallLog WHERE SystemApiCallTypeId = '9' AND EntityId = '" + userId + "' ORDER BY rowid DESC"));
        }

        [Theory]
        [InlineData("trust-east", true, ResponseCode.Success)]
        [InlineData("trust-east", false, ResponseCode.DieticianNotGrantedAccessToTrust)]
        [InlineData("trust-south", true, ResponseCode.TrustAssociatedContractNotFound)]
        public void ADietitianMovesOnlyToATrustOfItsContractThatItHasAccessTo(string crmTrustId, bool isAccessGranted, ResponseCode expected)
        {
            string userId = AddDietitian();
            if (isAccessGranted)
            {
                // Grants access to trusts '2' and '3' besides trust '1' from AddDietitian.
                Query("INSERT INTO UserTrustAccess VALUES ('" + NewId() + "', '" + userId + "', '2'), ('" + NewId() + "', '" + userId + "', '3')");
            }
            Dietician dietician = NewDietician(userId);
            dietician.CrmTrustId = crmTrustId;
            Assert.Equal(expected, Service.DieticianUpdate(dietician).Code);
            // A refused move leaves TrustId at '1', the trust AddDietitian set; only the accepted
            // move to trust-east stores '2'.
            Assert.Equal(expected == ResponseCode.Success ? "2" : "1", Query("SELECT TrustId FROM User WHERE UserId = '" + userId + "'"));
        }

        [Fact]
        public void ADietitianWithAPendingAmendmentIsNotUpdatedUntilItIsAccepted()
        {
            string userId = AddDietitian();
            string reference = "UAMD-" + NewId();
            // A pending amendment at status '2' for this dietitian, which blocks the next update.
            Query("INSERT INTO UserRegiment (UserRegimentId, UserId, Reference, UserSubmissionStatusId) VALUES ('" + NewId() + "', '" + userId + "', '" + reference + "', '2')");
            Assert.Equal(ResponseCode.DieticianHasPendingAmendment, Service.DieticianUpdate(NewDietician(userId)).Code);

            // Username in upper case and reference in lower case still match, so both lookups
            // ignore case; accepting sets the amendment to '3' and lets the update through.
            Assert.Equal(ResponseCode.Success, Service.DieticianSubmissionAccept("crm-" + userId, "USER-" + userId, reference.ToLower(), "crm-amendment", DateTime.Now).Code);
            Assert.Equal("3", Query("SELECT UserSubmissionStatusId FROM UserRegiment WHERE Reference = '" + reference + "'"));
            Assert.Equal(ResponseCode.Success, Service.DieticianUpdate(NewDietician(userId)).Code);
        }

        [Fact]
        public void DieticianSubmissionAcceptAcceptsASubmittedRegistrationFoundByUsername()
        {
            // Status '2' on the user itself is a submitted registration, and the update is refused
            // with the pending amendment code too.
            string userId = AddDietitian("2");
            Assert.Equal(ResponseCode.DieticianHasPendingAmendment, Service.DieticianUpdate(NewDietician(userId)).Code);
            // An empty reference makes the answer apply to the registration, and the given CRM id
            // replaces 'crm-' + userId as CrmReference.
            Assert.Equal(ResponseCode.Success, Service.DieticianSubmissionAccept("crm-new-" + userId, "user-" + userId, "", "", new DateTime(2026, 1, 2)).Code);
            Assert.Equal("3|crm-new-" + userId + "|2026-01-02", Query("SELECT UserSubmissionStatusId || '|' || CrmReference || '|' || date(SubmissionActionDate) FROM User WHERE UserId = '" + userId + "'"));
            Assert.Equal("Dietitian Registration Accepted", Query("SELECT Details FROM SystemApiCallLog WHERE SystemApiCallTypeId = '10' AND EntityId = '" + userId + "'"));
        }

        [Fact]
        public void DieticianSubmissionRejectStoresTheReasonOnTheRegistrationOrTheAmendment()
        {
            string userId = AddDietitian("2");
            string reference = "UAMD-" + NewId();
            Query("INSERT INTO UserRegiment (UserRegimentId, UserId, Reference, UserSubmissionStatusId) VALUES ('" + NewId() + "', '" + userId + "', '" + reference + "', '2')");

            Assert.Equal(ResponseCode.Success, Service.DieticianSubmissionReject("crm-" + userId, "user-" + userId, reference, "", "Wrong trust", DateTime.Now).Code);
            Assert.Equal("4|Wrong trust", Query("SELECT UserSubmissionStatusId || '|' || RejectionReason FROM UserRegiment WHERE Reference = '" + reference + "'"));
            // Empty CRM id and reference: the registration is found by username alone and its
            // reason goes to the user row's SubmissionRejectionReason.
            Assert.Equal(ResponseCode.Success, Service.DieticianSubmissionReject("", "user-" + userId, "", "", "Not a dietitian", DateTime.Now).Code);
            Assert.Equal("4|Not a dietitian", Query("SELECT UserSubmissionStatusId || '|' || SubmissionRejectionReason FROM User WHERE UserId = '" + userId + "'"));
        }

        [Fact]
        public void ASubmissionAnswerNeedsAKnownUsername()
        {
            // An empty username is refused before any lookup, while a well-formed but unknown one
            // answers with the not-found code.
            Assert.Equal(ResponseCode.DieticianUsernameNotSpecified, Service.DieticianSubmissionAccept("crm-1", "", "", "", DateTime.Now).Code);
            Assert.Equal(ResponseCode.DieticianRecordNotFoundInSystem, Service.DieticianSubmissionReject("crm-1", "user-" + NewId(), "", "", "No", DateTime.Now).Code);
        }
    }
}
