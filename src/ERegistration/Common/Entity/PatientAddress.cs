/*
 * Joins a patient to an address type under its own PatientAddressId.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Entity
{
    public class PatientAddress
    {
        public string PatientAddressId { get; set; }
        public string PatientId { get; set; }
        public string AddressTypeId { get; set; }
    }
}
