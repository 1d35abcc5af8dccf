// Stand-in for the Windows Runtime's globalization preferences: the home region is the value
// Name under HKCU\Control Panel\International\Geo, where Windows keeps it.
using Microsoft.Win32;

namespace Windows.System.UserProfile
{
    public static class GlobalizationPreferences
    {
        public static string HomeGeographicRegion
        {
            get
            {
                using (var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\International\Geo"))
                {
                    return key?.GetValue("Name") as string ?? "";
                }
            }
        }
    }
}
