/*
 * Declares an empty class with only a public parameterless constructor.
 */
namespace PlugIn_Harmony.DependDlls
{
    public class MicroPhoneManager
    {
        public MicroPhoneManager()
        {
        }

    }
}
