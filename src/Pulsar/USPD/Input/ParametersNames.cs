namespace Pulsar.USPD.Input
{
    /// <summary>
    /// Holds constants for optional arguments.
    /// </summary>
    public static class ParametersNames
    {
        /// <summary>
        /// Show vendor specified properties.
        /// </summary>
        public const string SHOW_PROPERTIES = "Properties";

        /// <summary>
        /// Show supported resource parameters.
        /// </summary>
        public const string SHOW_RESOURCE_PARAMETERS = "ParameterTypes";

        /// <summary>
        /// Shows only the Title of the resource parameters.
        /// Must be used with
        /// <see cref="ParametersNames.SHOW_RESOURCE_PARAMETERS"/>.
        /// </summary>
        public const string SHOW_ONLY_RESOURCE_PARAMETERS_TITLE =
            "ParameterType";

        /// <summary>
        /// Show full information.
        /// </summary>
        public const string SHOW_FULL_PARAMETERS = "Full";
    }
}
