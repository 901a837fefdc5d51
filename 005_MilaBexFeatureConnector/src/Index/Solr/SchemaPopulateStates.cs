namespace MilaBex.Feature.Connector.Index.Solr
{
    /// <summary>
    /// Represents states of the schema populate.
    /// </summary>
    public static class SchemaPopulateStates
    {
        /// <summary>
        /// The value indicating that the schema populate is initializing. 
        /// </summary>
        public static string Initializing = nameof(Initializing);

        /// <summary>
        /// The value indicating that the schema populate is populating.
        /// </summary>
        public static string Populating = nameof(Populating);

        /// <summary>Reloading</summary>
        public static string Reloading = nameof(Reloading);

        /// <summary>Succeed</summary>
        public static string Succeed = nameof(Succeed);

        /// <summary>
        /// The value indicating that the schema populate is failed.
        /// </summary>
        public static string Failed = nameof(Failed);

        /// <summary>
        /// The value indicating that the schema populate is skipped. 
        /// </summary>
        public static string Skipped = nameof(Skipped);
    }
}
