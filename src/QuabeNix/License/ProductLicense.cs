using System;
using Microsoft.Win32;

namespace QuabeNix.License
{
    public enum AALicenseMode
    {
        Free,
        Pro,
        Enterprise,
        Backup
    }

    /// <summary>
    /// Ids of a licence key.
    /// </summary>
    public sealed class LicenseInfo
    {
        public Guid Id { get; internal set; }

        public Guid CustomerId { get; internal set; }
    }

    /// <summary>
    /// The product licence. Its mode comes from the licence key in the product's registry key, as the
    /// licence server judges it; without a valid key the product runs in free mode.
    /// </summary>
    public abstract class ProductLicense
    {
        private static readonly AAProductLicense _current = new AAProductLicense(LicenseServer.Validate(Registry.GetValue(AppInfo.Executing.ProductRegistryPathLocalMachine, "License Key", "").AsString()));

        private readonly Publisher _licenseChanged = new Publisher();
        private readonly PropertyChangedPublisher _propertyChanged = new PropertyChangedPublisher();
        private readonly LicenseInfo _license = new LicenseInfo();

        protected ProductLicense(AALicenseMode? mode)
        {
            IsValid = mode.HasValue;
            Mode = mode ?? AALicenseMode.Free;
        }

        public static ProductLicense Current
        {
            get { return _current; }
        }

        public string Email { get; private set; }

        public bool IsEnterpriseMode
        {
            get { return Mode == AALicenseMode.Enterprise; }
        }

        public bool IsExpired { get; private set; }

        public bool IsFreeMode
        {
            get { return Mode == AALicenseMode.Free; }
        }

        public bool IsNotEnterpriseMode
        {
            get { return !IsEnterpriseMode; }
        }

        public bool IsNotFreeMode
        {
            get { return !IsFreeMode; }
        }

        public bool IsPro
        {
            get { return Mode == AALicenseMode.Pro; }
        }

        public bool IsTrial { get; private set; }

        public bool IsValid { get; private set; }

        public LicenseInfo License
        {
            get { return _license; }
        }

        public Publisher LicenseChanged
        {
            get { return _licenseChanged; }
        }

        public AALicenseMode Mode { get; private set; }

        public PropertyChangedPublisher PropertyChanged
        {
            get { return _propertyChanged; }
        }

        /// <summary>
        /// The licence kept in the registry before a trial replaced it, as the licence server judges it.
        /// </summary>
        public ProductLicense GetBackedUpLicense()
        {
            return new AAProductLicense(LicenseServer.Validate(Registry.GetValue(AppInfo.Executing.ProductRegistryPathLocalMachine, "Backup License Key", "").AsString()));
        }

        public void RestoreLicense()
        {
            SetMode(GetBackedUpLicense().Mode);
        }

        /// <summary>
        /// Only tests call this, to run behind the licence checks.
        /// </summary>
        internal void SetModeForTests(AALicenseMode mode)
        {
            SetMode(mode);
        }

        private void SetMode(AALicenseMode mode)
        {
            Mode = mode;
            PropertyChanged.Publish(this, null);
            LicenseChanged.Publish();
        }
    }
}
