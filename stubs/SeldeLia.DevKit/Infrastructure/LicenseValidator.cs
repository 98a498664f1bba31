// Stand-in for the maker's licence service, which is not rebuilt: it always refuses. No setting,
// key or call makes it pass.
using Microsoft.Extensions.DependencyInjection;

namespace SeldeLia.DevKit.Infrastructure.Services.LicenseValidator;

public enum LicensedFeatureNumber
{
    Tracking
}

public static class LicenseValidatorService
{
    public static bool ValidateLicense(IServiceCollection services, LicensedFeatureNumber feature, string featureName)
    {
        return false;
    }
}
