/*
 * A ProductLicense made only inside its assembly from an optional mode; IsEnterpriseModeProperty
 * looks up ProductLicense's IsEnterpriseMode by reflection on each call.
 */
using System.Reflection;

namespace QuabeNix.License
{
    /// <summary>
    /// The licence of this product.
    /// </summary>
    public sealed class AAProductLicense : ProductLicense
    {
        internal AAProductLicense(AALicenseMode? mode)
            : base(mode)
        {
        }

        public static PropertyInfo IsEnterpriseModeProperty
        {
            get { return typeof(ProductLicense).GetProperty("IsEnterpriseMode"); }
        }
    }
}
