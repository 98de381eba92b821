// Stand-in for Syncfusion.Licensing: no licence key is validated or accepted here, so the charts always show the
// notice an unlicensed build shows.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
