namespace MilaBex.Feature.Installation.Models
{
    /// <summary>
    /// Core names are passed as a single string, not a list.
    /// </summary>
    public class SyncRequestModel
    {
        public string IndexCoreNames { get; set; }

        public string Token { get; set; }
    }
}
