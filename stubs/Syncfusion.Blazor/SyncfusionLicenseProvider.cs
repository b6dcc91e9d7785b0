// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider (package not served). It has no licence
// check of its own, so it accepts no key: after RegisterLicense the licence is recorded as not valid.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    public static bool IsLicenseValid { get; private set; }

    public static void RegisterLicense(string licenseKey)
    {
        IsLicenseValid = false;
    }
}
