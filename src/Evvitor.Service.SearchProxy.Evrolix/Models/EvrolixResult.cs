namespace Evvitor.Service.SearchProxy.Evrolix.Models
{
    /// <summary>
    /// Evrolix Result.
    /// </summary>
    public class EvrolixResult
    {
        /// <summary>
        /// Association snippet.
        /// </summary>
        public string AssociationSnippet { get; set; }

        /// <summary>
        /// Hit score.
        /// </summary>
        public float HitScore { get; set; }

        /// <summary>
        /// Key of entry.
        /// </summary>
        public string MainKey { get; set; }
    }
}
