namespace PlugIn_Harmony.DependDlls
{
    /// <summary>
    /// Created by CContractInterface beside the other Vs managers; no member of it is called.
    /// </summary>
    class VsPerformanceManager
    {
    }
}
