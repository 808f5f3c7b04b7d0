/*
 * Builds a read-only status snapshot of one tenant for the crawl-state endpoints. It combines the
 * tenant's connection details, runtime tenant info, error state and elapsed crawl time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Evvitor.Service.Evrolix.EvvitorConnection;

namespace Evvitor.Service.Evrolix.Crawler
{
    public class CrawlingState
    {
        public const string UNSET_VALUE = "<unset>";
        private readonly int? _countElementsChangedCrawlsRunning;

        /// <summary>
        /// Text fields start as UNSET_VALUE and are filled only from valid tenant info. Errors are
        /// collected first, and State is derived from them at the end.
        /// </summary>
        public CrawlingState(EvvitorConnectionState state, int countElementsChangedCrawlsRunning, TimeSpan? runningSince = null)
        {
            var errors = new List<string>();
            _countElementsChangedCrawlsRunning = null;
            DefaultCulture = UNSET_VALUE;
            TenantDescription = UNSET_VALUE;
            TimeZone = UNSET_VALUE;

            EvvitorUrl = state.EvvitorUrl;
            ApiToken = state.ApiToken;
            Tenant = state.TenantId.ToString();

            var tenantInfo = state.RuntimeTenantInfo;
            // Missing tenant info adds no error and leaves the descriptive fields as "<unset>".
            // Only info that is present but invalid counts as an error.
            if (tenantInfo is not null)
            {
                if (tenantInfo.IsValid)
                {
                    TenantDescription = tenantInfo.Description;
                    DefaultCulture = GetCultureName(tenantInfo.DefaultDataCulture);
                    if (tenantInfo.TimeZone is not null)
                        TimeZone = tenantInfo.TimeZone.DisplayName;
                }
                else
                    errors.Add($"Runtime TenantInfo data is invalid");
            }

            if (state.ErrorState != EvvitorConnectionErrorStates.None)
                errors.Add("Evvitor connection error: " + state.ErrorState);

            if (errors.Count > 0)
            {
                State = "INVALID";
                Errors = errors.AsReadOnly();
            }
            else
            {
                State = string.Empty;
                Errors = null;
            }

            // A count of zero or less stays null, so idle tenants show no count rather than 0.
            if (countElementsChangedCrawlsRunning > 0)
            {
                _countElementsChangedCrawlsRunning = countElementsChangedCrawlsRunning;
            }

            RunningSince = runningSince;
            // State examples: errors plus a running crawl give "INVALID; Running", and no errors
            // without a crawl give just "Idle".
            if (State.Length > 0)
                State += "; ";
            State += RunningSince is not null ? "Running" : "Idle";
        }

        /// <summary>
        /// Kept for callers in code, but excluded from both System.Text.Json and Newtonsoft output
        /// so the token is not serialized.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string ApiToken { get; }

        public int? CountElementsChangedCrawlsRunning => _countElementsChangedCrawlsRunning;

        public string DefaultCulture { get; }

        public IReadOnlyCollection<string> Errors { get; }

        public TimeSpan? RunningSince { get; }

        public string State { get; }

        public string EvvitorUrl { get; }

        public string Tenant { get; }

        public string TenantDescription { get; }

        public string TimeZone { get; }

        /// <summary>
        /// An LCID that CultureInfo rejects yields a readable placeholder instead of an exception,
        /// so one bad value cannot break the whole status list.
        /// </summary>
        [ExcludeFromCodeCoverage]
        private static string GetCultureName(int lcid)
        {
            try
            {
                return CultureInfo.GetCultureInfo(lcid).Name;
            }
            catch (Exception)
            {
                return $"<LCID '{lcid}' not found>";
            }
        }
    }
}
