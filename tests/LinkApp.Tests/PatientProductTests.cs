/*
 * Exercises PatientProductCreate and PatientProductUpdate for feeds, plastics and pumps against
 * one patient per test. The constructor creates that patient and gives it an address of type '1',
 * which the feed requests reach with AddressType 'delivery'; Stored then reads a product row back
 * by its CRM reference. The tests show which columns each product type fills, that a refused
 * request stores nothing, that quantity zero on update deletes the row and that a patient in
 * transfer mode is refused.
 */
using GalteTec.Client.Cytebex.ERegistration.WebService;
using Xunit;
using static LinkApp.Tests.TestData;

namespace LinkApp.Tests
{
    public class PatientProductTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own new patient and
        /// address.
        /// </summary>
        private readonly Patient Patient = NewPatient();
        private readonly string PatientId;

        public PatientProductTests()
        {
            PatientId = AddPatient(Patient);
            // The address id embeds the patient id so the feed test can expect it as
            // PatientAddressId.
            Query("INSERT INTO PatientAddress (PatientAddressId, PatientId, AddressTypeId) VALUES ('delivery-" + PatientId + "', '" + PatientId + "', '1')");
        }

        private PatientProduct NewFeed()
        {
            // Upper-case 'PROD-FEED' still resolves to ProductId '1', as the feed test checks, so
            // the product lookup ignores case.
            return new PatientProduct() { CrmContactId = Patient.CrmContactId, CrmPatientProductId = "pp-" + NewId(), CrmProductId = "PROD-FEED", Quantity = 4, FeedVolumePer24Hours = 1000, AddressType = "delivery", ERegistrationOnHold = "1" };
        }

        private string Stored(string columns, PatientProduct patientProduct)
        {
            // Returns null when no row has that CRM reference.
            return Query("SELECT " + columns + " FROM PatientProduct WHERE CrmReference = '" + patientProduct.CrmPatientProductId + "'");
        }

        [Fact]
        public void PatientProductCreateAddsTheFeedAtTheAddressOfTheTypeWithAnAcceptedAmendment()
        {
            PatientProduct feed = NewFeed();
            Assert.Equal(ResponseCode.Success, Service.PatientProductCreate(feed).Code);

            // Quantity goes to FeedCasesPerMonth and ERegistrationOnHold '1' to IsProductOnHold 1.
            Assert.Equal("1|4|1000|1|delivery-" + PatientId, Stored("ProductId || '|' || FeedCasesPerMonth || '|' || FeedVolumePer24Hours || '|' || IsProductOnHold || '|' || PatientAddressId", feed));
            // Creating the product also leaves one amendment row at status '3' for the patient.
            Assert.Equal("1", Query("SELECT COUNT(*) FROM PatientRegiment WHERE PatientSubmissionStatusId = '3' AND PatientId = '" + PatientId + "'"));
            Assert.Equal("Patient Product Created", Query("SELECT Details FROM SystemApiCallLog WHERE SystemApiCallTypeId = '5' AND EntityId = '" + PatientId + "'"));

            feed.CrmPatientProductId = "pp-" + NewId();
            // A new CRM id with everything else unchanged is still refused as existing, so the
            // duplicate check does not rest on that id alone.
            Assert.Equal(ResponseCode.PatientProductRecordAlreadyExistsInSystem, Service.PatientProductCreate(feed).Code);
        }

        [Fact]
        public void PlasticsAndPumpsKeepWhatTheirTypeTakes()
        {
            PatientProduct plastic = new PatientProduct() { CrmContactId = Patient.CrmContactId, CrmPatientProductId = "pp-" + NewId(), CrmProductId = "prod-plastic", PlasticFrequency = "2", Quantity = 3 };
            PatientProduct pump = new PatientProduct() { CrmContactId = Patient.CrmContactId, CrmPatientProductId = "pp-" + NewId(), CrmProductId = "prod-pump", IsPump = true, Quantity = 1,
                PumpSerialNumber = "SN-1", PumpDeliveryDate = new System.DateTime(2026, 12, 24), PumpIsDeliveryRequired = true, AdditionalPumpReason = "New patient" };
            Assert.Equal(ResponseCode.Success, Service.PatientProductCreate(plastic).Code);
            Assert.Equal(ResponseCode.Success, Service.PatientProductCreate(pump).Code);

            // Frequency and quantity land in the plastic columns, and with no ERegistrationOnHold
            // sent the product is stored as not on hold.
            Assert.Equal("2|3|0", Stored("PlasticProductFrequencyTypeId || '|' || PlasticQuantity || '|' || IsProductOnHold", plastic));
            // Pump details are kept as sent, the delivery flag as 1.
            Assert.Equal("SN-1|2026-12-24|1|New patient", Stored("PumpSerialNumber || '|' || date(PumpDeliveryDate) || '|' || PumpIsDeliveryRequired || '|' || AdditionalPumpDeliveryReason", pump));
        }

        [Fact]
        public void PatientProductCreateRefusesWhatItCannotStore()
        {
            PatientProduct noVolume = NewFeed();
            noVolume.FeedVolumePer24Hours = 0;
            PatientProduct unknownProduct = NewFeed();
            unknownProduct.CrmProductId = "prod-unknown";
            PatientProduct noSuchAddress = NewFeed();
            noSuchAddress.AddressType = "HOLIDAY";

            Assert.Equal(ResponseCode.ProductFeedVolumePer24HoursMustBeGreaterThanZero, Service.PatientProductCreate(noVolume).Code);
            Assert.Equal(ResponseCode.ProductWithCrmProductIdNotFound, Service.PatientProductCreate(unknownProduct).Code);
            Assert.Equal(ResponseCode.PatientNotHaveAnAddressWithSpecifiedType, Service.PatientProductCreate(noSuchAddress).Code);
            // None of the three refused requests stored a row.
            Assert.Equal("0", Query("SELECT COUNT(*) FROM PatientProduct WHERE PatientId = '" + PatientId + "'"));
        }

        [Fact]
        public void PatientProductUpdateStoresTheChangeAndDeletesAtQuantityZero()
        {
            PatientProduct feed = NewFeed();
            Service.PatientProductCreate(feed);
            feed.Quantity = 6;
            feed.ERegistrationOnHold = "0";
            Assert.Equal(ResponseCode.Success, Service.PatientProductUpdate(feed).Code);
            // The update overwrote both the quantity and the hold flag.
            Assert.Equal("6|0", Stored("FeedCasesPerMonth || '|' || IsProductOnHold", feed));

            feed.Quantity = 0;
            Assert.Equal(ResponseCode.Success, Service.PatientProductUpdate(feed).Code);
            // Quantity zero deletes the row instead of storing 0.
            Assert.Null(Stored("PatientProductId", feed));
            Assert.Equal("Patient Product Updated", Query("SELECT Details FROM SystemApiCallLog WHERE SystemApiCallTypeId = '6' AND EntityId = '" + PatientId + "' ORDER BY rowid DESC"));
        }

        [Fact]
        public void APumpUpdateStoresItsNewDetails()
        {
            PatientProduct pump = new PatientProduct() { CrmContactId = Patient.CrmContactId, CrmPatientProductId = "pp-" + NewId(), CrmProductId = "prod-pump", IsPump = true, Quantity = 1, PumpSerialNumber = "SN-1" };
            Service.PatientProductCreate(pump);
            pump.PumpSerialNumber = "SN-2";
            pump.ERegistrationOnHold = "1";
            Assert.Equal(ResponseCode.Success, Service.PatientProductUpdate(pump).Code);
            // The update sent no PumpIsDeliveryRequired, and the stored flag is 0.
            Assert.Equal("SN-2|0|1", Stored("PumpSerialNumber || '|' || PumpIsDeliveryRequired || '|' || IsProductOnHold", pump));
        }

        [Fact]
        public void AProductOfAPatientInTransferModeIsAnsweredWithTheTransferCode()
        {
            // Status '5' puts the patient in transfer mode, which refuses product creation.
            Query("UPDATE Patient SET PatientSubmissionStatusId = '5' WHERE PatientId = '" + PatientId + "'");
            Assert.Equal(ResponseCode.PatientCurrentlyInTransferMode, Service.PatientProductCreate(NewFeed()).Code);
        }
    }
}
