// Stand-in for the maker's signature check. Windows' signature check can't be had: a file is
// trusted when its SHA-256 is listed in CommonApplicationData\Evritra\TrustCatalog.txt.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Evritra.Stubs;

namespace Evritra.CertificateValidation
{
    /// <summary>The callers test four names for the one trusted answer.</summary>
    public enum TrustStatus
    {
        NotTrusted = 0,
        Trusted = 1,
        TrustStatus_OK = Trusted,
        SIGNED_CATALOG = Trusted,
        Normal = Trusted
    }

    public static class FileValidator
    {
        public static TrustStatus GetTrustStatus(string path)
        {
            string catalog = StubPaths.CommonData("Evritra", "TrustCatalog.txt");
            if (!File.Exists(path) || !File.Exists(catalog))
            {
                return TrustStatus.NotTrusted;
            }

            string hash;
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "");
            }

            bool listed = File.ReadAllLines(catalog).Any(line => line.Trim().StartsWith(hash, StringComparison.OrdinalIgnoreCase));
            return listed ? TrustStatus.Trusted : TrustStatus.NotTrusted;
        }
    }
}
