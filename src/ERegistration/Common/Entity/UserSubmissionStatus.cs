/*
 * A status row whose shortcode must equal an EnumUserSubmissionStatus member name to be found.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class UserSubmissionStatus
    {
        public string UserSubmissionStatusId { get; set; }
        public string UserSubmissionStatusShortcode { get; set; }
    }
}
