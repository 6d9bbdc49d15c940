-- eRegistration database: the lists, the system configuration and the tables that the service writes.
-- The program creates the database file from this script when the file does not exist yet.

CREATE TABLE SystemApiCallType (SystemApiCallTypeId TEXT PRIMARY KEY, SystemApiCallTypeShortcode TEXT NOT NULL);
INSERT INTO SystemApiCallType VALUES
 ('1', 'CREATE_PATIENT'), ('2', 'RECEIVED_PATIENT_UPDATE'), ('3', 'UPDATE_PATIENT'), ('4', 'REJECT_PATIENT'),
 ('5', 'CREATE_PATIENT_PRODUCT'), ('6', 'RECEIVED_PATIENT_PRODUCT_UPDATE'), ('7', 'RECEIVED_PATIENT_ORDER_LINE_CREATE'),
 ('8', 'RECEIVED_PATIENT_ORDER_LINE_UPDATE'), ('9', 'RECEIVED_DIETICIAN_UPDATE'), ('10', 'ACCEPT_DIETICIAN'), ('11', 'REJECT_DIETICIAN');

CREATE TABLE SystemApiCallEntityType (SystemApiCallEntityTypeId TEXT PRIMARY KEY, SystemApiCallEntityTypeShortcode TEXT NOT NULL);
INSERT INTO SystemApiCallEntityType VALUES ('1', 'PATIENT'), ('2', 'USER');

CREATE TABLE PatientSubmissionStatus (PatientSubmissionStatusId TEXT PRIMARY KEY, PatientSubmissionStatusShortcode TEXT NOT NULL);
INSERT INTO PatientSubmissionStatus VALUES ('1', 'IN_EDIT'), ('2', 'SUBMITTED'), ('3', 'ACCEPTED'), ('4', 'REJECTED'), ('5', 'PATIENT_TRANSFERRED');

CREATE TABLE UserSubmissionStatus (UserSubmissionStatusId TEXT PRIMARY KEY, UserSubmissionStatusShortcode TEXT NOT NULL);
INSERT INTO UserSubmissionStatus VALUES ('1', 'IN_EDIT'), ('2', 'SUBMITTED'), ('3', 'ACCEPTED'), ('4', 'REJECTED');

CREATE TABLE PatientType (PatientTypeId TEXT PRIMARY KEY, PatientTypeShortcode TEXT NOT NULL);
INSERT INTO PatientType VALUES ('1', 'PATIENT');

CREATE TABLE PatientStatus (PatientStatusId TEXT PRIMARY KEY, PatientStatusShortcode TEXT NOT NULL, CrmReference TEXT COLLATE NOCASE);
INSERT INTO PatientStatus VALUES ('1', 'AWAITING_GP_REFERRAL', '1'), ('2', 'ACTIVE', '2'), ('3', 'INACTIVE', '3');

CREATE TABLE FeedingMethod (FeedingMethodId TEXT PRIMARY KEY, FeedingMethodShortCode TEXT NOT NULL);
INSERT INTO FeedingMethod VALUES ('1', 'BOLUS'), ('2', 'GRAVITY'), ('3', 'PUMP'), ('4', 'SIP');

CREATE TABLE ConsentObtained (ConsentObtainedId TEXT PRIMARY KEY, ConsentObtainedShortcode TEXT NOT NULL);
INSERT INTO ConsentObtained VALUES ('1', 'PATIENT'), ('2', 'CARER');

CREATE TABLE AddressType (AddressTypeId TEXT PRIMARY KEY, AddressTypeShortcode TEXT NOT NULL);
INSERT INTO AddressType VALUES ('1', 'DELIVERY'), ('2', 'HOLIDAY');

CREATE TABLE ProductType (ProductTypeId TEXT PRIMARY KEY, ProductTypeShortcode TEXT NOT NULL);
INSERT INTO ProductType VALUES ('1', 'FEED'), ('2', 'PLASTIC'), ('3', 'ANCILLARY'), ('4', 'PUMP');

-- Lists matched on the CRM's references, which the code lower-cases
CREATE TABLE Salutation (SalutationId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Name TEXT);
INSERT INTO Salutation VALUES ('1', '1', 'Mr'), ('2', '2', 'Mrs'), ('3', '3', 'Ms'), ('4', '4', 'Dr');

CREATE TABLE CarerType (CarerTypeId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Name TEXT);
INSERT INTO CarerType VALUES ('1', '1', 'Parent'), ('2', '2', 'Spouse');

CREATE TABLE ContactMethod (ContactMethodId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Name TEXT);
INSERT INTO ContactMethod VALUES ('1', '1', 'Telephone'), ('2', '2', 'Email'), ('3', '3', 'SMS');

CREATE TABLE Language (LanguageId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Name TEXT);
INSERT INTO Language VALUES ('1', '1', 'English'), ('2', '2', 'Welsh');

CREATE TABLE ANA (ANAId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Name TEXT);
INSERT INTO ANA VALUES ('1', 'ana-north', 'North ANA'), ('2', 'ana-south', 'South ANA');

CREATE TABLE DispensingOption (DispensingOptionId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Name TEXT);
INSERT INTO DispensingOption VALUES ('1', '1', 'Homecare'), ('2', '2', 'Pharmacy');

CREATE TABLE DeliveryOption (DeliveryOptionId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Name TEXT);
INSERT INTO DeliveryOption VALUES ('1', '1', 'Monthly'), ('2', '2', 'Fortnightly');

CREATE TABLE ProductFrequencyType (ProductFrequencyTypeId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Name TEXT);
INSERT INTO ProductFrequencyType VALUES ('1', '1', 'Daily'), ('2', '2', 'Weekly'), ('3', '3', 'Monthly');

CREATE TABLE Product (ProductId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, ProductTypeId TEXT, IsCytebexProduct BOOLEAN, Name TEXT);
INSERT INTO Product VALUES
 ('1', 'prod-feed', '1', 1, 'Feed 500ml'), ('2', 'prod-plastic', '2', 1, 'Giving set'),
 ('3', 'prod-ancillary', '3', 0, 'Syringe'), ('4', 'prod-pump', '4', 1, 'Feed pump');

CREATE TABLE GP (GPId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Name TEXT);
INSERT INTO GP VALUES ('1', 'gp-high-street', 'High Street Surgery'), ('2', 'gp-park-road', 'Park Road Surgery');

CREATE TABLE Country (CountryId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Name TEXT);
INSERT INTO Country VALUES ('1', 'gb', 'United Kingdom'), ('2', 'ie', 'Ireland');

CREATE TABLE Trust (TrustId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, ContractId TEXT, Name TEXT);
INSERT INTO Trust VALUES
 ('1', 'trust-north', 'contract-1', 'North Trust'), ('2', 'trust-east', 'contract-1', 'East Trust'),
 ('3', 'trust-south', 'contract-2', 'South Trust');

CREATE TABLE Hospital (HospitalId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Name TEXT);
INSERT INTO Hospital VALUES ('1', 'hosp-general', 'General Hospital'), ('2', 'hosp-royal', 'Royal Infirmary');

-- A sold-to account with no trust is one of Cytebex's own feed accounts
CREATE TABLE SoldTo (SoldToId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, TrustId TEXT, Name TEXT);
INSERT INTO SoldTo VALUES
 ('1', 'soldto-north', '1', 'North Trust Pharmacy'), ('2', 'soldto-south', '3', 'South Trust Pharmacy'),
 ('3', 'soldto-cytebex-feed', NULL, 'Cytebex Feed');

CREATE TABLE SystemConfiguration (SystemConfigurationId TEXT PRIMARY KEY, CrmUnknownHcpId TEXT);
INSERT INTO SystemConfiguration VALUES ('1', 'unknown-hcp');

-- People and what happens to them
CREATE TABLE User (
 UserId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, Username TEXT COLLATE NOCASE, UserSubmissionStatusId TEXT,
 TrustId TEXT, SalutationId TEXT, FirstName TEXT, LastName TEXT, Department TEXT, TelephoneNumber TEXT,
 TelephoneExtension TEXT, MobileNumber TEXT, EmailAddress TEXT, IndividualEmailAddress TEXT, AddressLine1 TEXT,
 AddressLine2 TEXT, AddressLine3 TEXT, AddressTown TEXT, AddressPostcode TEXT, AddressCountryId TEXT,
 CurrentUserRegimentId TEXT, SubmissionActionDate DATETIME, SubmissionRejectionReason TEXT,
 LastModifiedByUserId TEXT, DateLastModified DATETIME);

CREATE TABLE UserTrustAccess (UserTrustAccessId TEXT PRIMARY KEY, UserId TEXT NOT NULL, TrustId TEXT NOT NULL);

-- An amendment ("regiment"): pending while SUBMITTED, then ACCEPTED or REJECTED
CREATE TABLE UserRegiment (
 UserRegimentId TEXT PRIMARY KEY, UserId TEXT NOT NULL, Reference TEXT COLLATE NOCASE, UserSubmissionStatusId TEXT,
 RejectionReason TEXT, ActionDate DATETIME, DateCreated DATETIME, CreatedByUserId TEXT);

CREATE TABLE UserChangeAudit (UserId TEXT, AuditNotes TEXT, DateCreated DATETIME, CreatedByUserId TEXT);

CREATE TABLE Patient (
 PatientId TEXT PRIMARY KEY, CrmReference TEXT COLLATE NOCASE, PatientHospitalNumber TEXT COLLATE NOCASE,
 PatientSubmissionStatusId TEXT, PatientTypeId TEXT, PatientStatusId TEXT, IsConsentObtained BOOLEAN,
 ConsentObtainedId TEXT, PatientConsentNotObtainedReason TEXT, TrustId TEXT, SalutationId TEXT, FirstName TEXT,
 LastName TEXT, DateOfBirth DATETIME, AdultPaediatric TEXT, Gender TEXT, ContactNumber TEXT, MobileNumber TEXT,
 EmailAddress TEXT, AddressLine1 TEXT, AddressLine2 TEXT, AddressLine3 TEXT, AddressTown TEXT, AddressPostcode TEXT,
 AddressCountryId TEXT, CarerName TEXT, CarerTelephoneNumber TEXT, CarerTypeId TEXT, IsContactableByEmail BOOLEAN,
 IsContactableBySms BOOLEAN, ContactMethodId TEXT, PrefferedLanguageId TEXT, GPId TEXT, Comments TEXT, HcpId TEXT,
 FeedingMethod TEXT, DischargeRegistrationDate DATETIME, DischargeReferringTrustId TEXT,
 DischargeReferringHospitalId TEXT, DischargeReferringHcpId TEXT, DischargeReceivingTrustId TEXT,
 DischargeReceivingHcpId TEXT, DischargeANAId TEXT, DischargeAncillarySoldToId TEXT,
 DischargeAncillaryInvoiceNumber TEXT, DischargePlasticsSoldToId TEXT, DischargePlasticsInvoiceNumber TEXT,
 DischargeFeedSoldToId TEXT, DischargeFeedInvoiceNumber TEXT, DischargeDaysFeedTTO INTEGER,
 DischargeDaysPlasticTTO INTEGER, DischargeDispensingOptionId TEXT, DischargeDeliveryInstructions TEXT,
 DischargeIsBudgetHolderAgreedToPay BOOLEAN, DischargeIsRequestedPrescriptionFromGP BOOLEAN,
 DischargeDeliveryOptionId TEXT, DischargeNonInventoryProducts TEXT, DischargeIsVatExemption BOOLEAN,
 SubmissionActionDate DATETIME, SubmissionActionUserId TEXT, SubmissionRejectionReason TEXT,
 LastModifiedByUserId TEXT, DateLastModified DATETIME);

CREATE TABLE PatientAddress (
 PatientAddressId TEXT PRIMARY KEY, PatientId TEXT NOT NULL, AddressTypeId TEXT, AddressLine1 TEXT, AddressTown TEXT,
 AddressPostcode TEXT);

CREATE TABLE PatientRegiment (
 PatientRegimentId TEXT PRIMARY KEY, PatientId TEXT NOT NULL, Reference TEXT COLLATE NOCASE,
 PatientSubmissionStatusId TEXT, CrmAmendmentId TEXT, RejectionReason TEXT, ActionDate DATETIME,
 ActionUserId TEXT, DateCreated DATETIME, CreatedByUserId TEXT);

CREATE TABLE PatientChangeAudit (PatientId TEXT, AuditNotes TEXT, IsDisplayToHCP TEXT, DateCreated DATETIME, CreatedByUserId TEXT);

CREATE TABLE PatientProduct (
 PatientProductId TEXT PRIMARY KEY, PatientId TEXT NOT NULL, ProductId TEXT, CrmReference TEXT COLLATE NOCASE,
 PatientAddressId TEXT, PlasticProductFrequencyTypeId TEXT, PlasticQuantity INTEGER, FeedCasesPerMonth INTEGER,
 FeedVolumePer24Hours INTEGER, PumpSerialNumber TEXT, PumpDeliveryDate DATETIME, PumpIsDeliveryRequired BOOLEAN,
 AdditionalPumpDeliveryReason TEXT, IsProductOnHold BOOLEAN, LastModifiedByUserId TEXT, DateLastModified DATETIME);

CREATE TABLE "Order" (
 OrderId TEXT PRIMARY KEY, PatientId TEXT NOT NULL, OrderNumber TEXT COLLATE NOCASE, DispatchDate DATETIME,
 OrderPostCode TEXT, StandardMonthlyOrder TEXT, CrmCourierId TEXT);

CREATE TABLE OrderLine (
 OrderLineId TEXT PRIMARY KEY, OrderId TEXT NOT NULL, ProductId TEXT, CrmDeliveryLineId TEXT COLLATE NOCASE,
 DispatchDate DATETIME, CostPerProduct DECIMAL, CostPerLine DECIMAL, DeliveryReferenceNumber TEXT, Quantity INTEGER);

CREATE TABLE SystemApiCallLog (
 SystemApiCallLogId TEXT PRIMARY KEY, SystemApiCallTypeId TEXT, SystemApiCallEntityTypeId TEXT, EntityId TEXT,
 EntityName TEXT, Details TEXT, AttemptsCount INTEGER, DateProcessed DATETIME, DateProcessLastAttempted DATETIME);
