/*
 * Criteria for finding a patient product by patient, product, address or pump serial number.
 */
namespace GalteTec.Client.Cytebex.ERegistration.Common.Search
{
    public class PatientProductSearch
    {
        public string PatientId { get; set; }
        public string ProductId { get; set; }
        public string PatientAddressId { get; set; }
        public string PumpSerialNumber { get; set; }
    }
}
