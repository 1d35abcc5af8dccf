namespace IMCSubReader
{
    /// <summary>
    /// One plugin of the ImController subscription. ContractName holds all of its contract names,
    /// joined by ','.
    /// </summary>
    public class PluginModel
    {
        public string PluginName { get; set; }

        public string ContractName { get; set; }

        public string PluginPath { get; set; }
    }
}
