// Stand-in for the maker's app launcher contract types.
namespace Evritra.Modern.CoreTypes.Contracts.AppLauncher
{
    public class DesktopAppLaunchRequest
    {
        public DesktopAppLaunchDetails DesktopAppLaunchDetails { get; set; }
    }

    public class DesktopAppLaunchDetails
    {
        public string PathToLnkFile { get; set; }

        public string Arguments { get; set; }
    }
}
