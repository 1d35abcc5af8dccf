// Stand-in for the maker's impersonation helper. Windows tokens can't be had here: the process
// counts as System and administrator when it runs as root, and impersonation never succeeds.
using System;

namespace Evritra.VantageService.Utilities.Impersonate
{
    public class ImpersonateHelper : IDisposable
    {
        public bool SuccefullyImpersonated => false;

        public static bool IsSystem() => Environment.UserName == "root";

        public static bool IsAdministrator() => Environment.UserName == "root";

        public void Dispose() { }
    }
}
