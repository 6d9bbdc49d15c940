/*
 * A status row whose shortcode must equal an EnumPatientSubmissionStatus member name to be found.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class PatientSubmissionStatus
    {
        public string PatientSubmissionStatusId { get; set; }
        public string PatientSubmissionStatusShortcode { get; set; }
    }
}
