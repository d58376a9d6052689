namespace ZenveRo.ViewModels
{
    /// <summary>
    /// A part whose settings are kept in the registry under RegConfigPath.
    /// </summary>
    internal interface IRegistryBase
    {
        string RegConfigPath { get; set; }

        /// <summary>
        /// Fills RegConfigPath. InitializeConfig and SaveConfig read and write under it, so it runs
        /// before them.
        /// </summary>
        void SetRegConfigPath();

        void InitializeConfig();

        void SaveConfig();
    }
}
