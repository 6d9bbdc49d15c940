/*
 * A process-wide cache of lookup tables and of the system configuration, held in static
 * properties. RefreshAll fills them from LookupDataProvider, and other layers read them directly,
 * e.g. the management classes resolve status ids from the two submission status lists. Every list
 * is null until RefreshAll first runs, so it must be called before any reader. A refresh replaces
 * each dictionary with a new one rather than changing it, so code holding an earlier reference
 * keeps the old contents. NotifyAdmin sends a notification mail and swallows its failures.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Mail;
using GalteTec.Client.Cytebex.ERegistration.Common.CustomException;
using GalteTec.Client.Cytebex.ERegistration.Common.Entity;
using GalteTec.Client.Cytebex.ERegistration.Common.Helper;
using GalteTec.Client.Cytebex.ERegistration.DataAccess;

namespace GalteTec.Client.Cytebex.ERegistration.BusinessLogic.Web
{
    public class ListManager
    {
        //Shortcode to id
        public static Dictionary<string, string> SystemApiCallTypeIdList { get; private set; }
        /// <summary>
        /// Same shortcode-to-id shape as the list above.
        /// </summary>
        public static Dictionary<string, string> SystemApiCallEntityTypeIdList { get; private set; }

        /// <summary>
        /// Full rows, keyed as LookupDataProvider.ListGet returns them; the management classes scan
        /// Values by shortcode rather than using the key.
        /// </summary>
        public static Dictionary<string, PatientSubmissionStatus> PatientSubmissionStatusList { get; private set; }
        public static Dictionary<string, UserSubmissionStatus> UserSubmissionStatusList { get; private set; }
        public static Dictionary<string, PatientType> PatientTypeList { get; private set; }
        public static Dictionary<string, PatientStatus> PatientStatusList { get; private set; }
        public static Dictionary<string, FeedingMethod> FeedingMethodList { get; private set; }
        public static Dictionary<string, ConsentObtained> ConsentObtainedList { get; private set; }
        public static Dictionary<string, AddressType> AddressTypeList { get; private set; }
        public static Dictionary<string, ProductType> ProductTypeList { get; private set; }
        public static Dictionary<string, Salutation> SalutationList { get; private set; }
        public static Dictionary<string, CarerType> CarerTypeList { get; private set; }
        public static Dictionary<string, ContactMethod> ContactMethodList { get; private set; }
        public static Dictionary<string, Language> LanguageList { get; private set; }
        public static Dictionary<string, ANA> ANAList { get; private set; }
        public static Dictionary<string, DispensingOption> DispensingOptionList { get; private set; }
        public static Dictionary<string, DeliveryOption> DeliveryOptionList { get; private set; }
        public static Dictionary<string, ProductFrequencyType> ProductFrequencyTypeList { get; private set; }
        public static Dictionary<string, Product> ProductList { get; private set; }
        public static Dictionary<string, GP> GPList { get; private set; }
        public static Dictionary<string, Country> CountryList { get; private set; }
        public static Dictionary<string, Trust> TrustList { get; private set; }
        public static Dictionary<string, Hospital> HospitalList { get; private set; }
        public static Dictionary<string, SoldTo> SoldToList { get; private set; }
        //The sold-to accounts for feed that belong to no trust
        public static Dictionary<string, SoldTo> CytebexFeedSoldToList { get; private set; }

        public static void RefreshAll()
        {
            // Duplicate shortcodes make ToDictionary throw ArgumentException. Because the
            // properties are assigned one at a time, lists assigned before a failure are already
            // replaced. Later ones keep their previous values, or stay null on the first run.
            SystemApiCallTypeIdList = LookupDataProvider.ListGet<SystemApiCallType>().Values.ToDictionary(p => p.SystemApiCallTypeShortcode, p => p.SystemApiCallTypeId);
            SystemApiCallEntityTypeIdList = LookupDataProvider.ListGet<SystemApiCallEntityType>().Values.ToDictionary(p => p.SystemApiCallEntityTypeShortcode, p => p.SystemApiCallEntityTypeId);
            PatientSubmissionStatusList = LookupDataProvider.ListGet<PatientSubmissionStatus>();
            UserSubmissionStatusList = LookupDataProvider.ListGet<UserSubmissionStatus>();
            PatientTypeList = LookupDataProvider.ListGet<PatientType>();
            PatientStatusList = LookupDataProvider.ListGet<PatientStatus>();
            FeedingMethodList = LookupDataProvider.ListGet<FeedingMethod>();
            ConsentObtainedList = LookupDataProvider.ListGet<ConsentObtained>();
            AddressTypeList = LookupDataProvider.ListGet<AddressType>();
            ProductTypeList = LookupDataProvider.ListGet<ProductType>();
            SalutationList = LookupDataProvider.ListGet<Salutation>();
            CarerTypeList = LookupDataProvider.ListGet<CarerType>();
            ContactMethodList = LookupDataProvider.ListGet<ContactMethod>();
            LanguageList = LookupDataProvider.ListGet<Language>();
            ANAList = LookupDataProvider.ListGet<ANA>();
            DispensingOptionList = LookupDataProvider.ListGet<DispensingOption>();
            DeliveryOptionList = LookupDataProvider.ListGet<DeliveryOption>();
            ProductFrequencyTypeList = LookupDataProvider.ListGet<ProductFrequencyType>();
            ProductList = LookupDataProvider.ListGet<Product>();
            GPList = LookupDataProvider.ListGet<GP>();
            CountryList = LookupDataProvider.ListGet<Country>();
            TrustList = LookupDataProvider.ListGet<Trust>();
            HospitalList = LookupDataProvider.ListGet<Hospital>();
            SoldToList = LookupDataProvider.ListGet<SoldTo>();
            // Built from SoldToList, so it must come after it. A TrustId that is null or empty
            // counts as no trust, and rows are keyed by SoldToId. E.g. of three rows with TrustId
            // "t1", null and empty, the last two are kept.
            CytebexFeedSoldToList = SoldToList.Values.Where(p => string.IsNullOrEmpty(p.TrustId)).ToDictionary(p => p.SoldToId);
            // Set last, so a refresh that fails on any list leaves the earlier configuration in
            // place.
            ConfigurationHelper.CurrentSystemConfiguration = LookupDataProvider.SystemConfigurationGet();
        }

        //Mails the message to the admin address through the SMTP server that the configuration names; a failure to send is only logged
        public static void NotifyAdmin(string message)
        {
            try
            {
                // The parameterless SmtpClient takes host, port and credentials from the mail
                // settings in the application config. From is not set here, so the sender also
                // comes from those settings.
                using (SmtpClient smtpClient = new SmtpClient())
                using (MailMessage mailMessage = new MailMessage())
                {
                    // MailAddressCollection.Add accepts a comma-separated list, so the setting may
                    // hold several addresses. A missing or empty setting throws here and is logged
                    // by the catch like a send failure.
                    mailMessage.To.Add(ConfigurationManager.AppSettings["AdminEmailAddress"]);
                    mailMessage.Subject = "eRegistration web service notification";
                    mailMessage.Body = message;
                    smtpClient.Send(mailMessage);
                }
            }
            catch (Exception ex)
            {
                // Any failure, from configuration to delivery, is only traced and not rethrown, so
                // callers cannot tell whether the mail went.
                ExceptionHandler.ProcessException(ex);
            }
        }
    }
}
