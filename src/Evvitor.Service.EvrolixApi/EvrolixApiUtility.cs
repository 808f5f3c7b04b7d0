using System;

namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// Evrolix API utility functions
    /// </summary>
    public static class EvrolixApiUtility
    {
        /// <summary>
        /// Name for default index managed by Evvitor.
        /// </summary>
        public const string EVROLIX_INDEXNAME_DEFAULT = "evvitorIndex";

        /// <summary>
        /// Identifier for Evvitor-owned Evrolix contents.
        /// </summary>
        public const string EVVITOR_CONNECTOR_IDENTIFIER = "evvitor";

        /// <summary>
        /// Convert a custom Evvitor indexer field name into an Evrolix compatible one.
        /// </summary>
        /// <param name="evvitorAttributeName"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public static string GetPrefixedEvrolixFieldName(string evvitorAttributeName)
        {
            if (evvitorAttributeName is null)
            {
                throw new ArgumentNullException(nameof(evvitorAttributeName));
            }

            // Lower-cased so "Title" and "title" map to the same index field "_str.evvitor.title".
            return $"_str.evvitor.{evvitorAttributeName.ToLowerInvariant()}";
        }


        /// <summary>
        /// Convert a custom Evvitor indexer field alias into an Evrolix compatible one for the teaser.
        /// </summary>
        /// <param name="evvitorAttributeName"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public static string GetPrefixedEvrolixTeaserFieldName(string evvitorAttributeName)
        {
            if (evvitorAttributeName is null)
            {
                throw new ArgumentNullException(nameof(evvitorAttributeName));
            }

            // Must stay in step with GetPrefixedEvrolixFieldName so teaser names match the
            // stored field.
            return $"hit.teaser._str.evvitor.{evvitorAttributeName.ToLowerInvariant()}";
        }
    }
}
