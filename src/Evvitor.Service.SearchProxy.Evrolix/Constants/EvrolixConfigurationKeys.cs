/*
 * Defines the configuration key names for the Evrolix search proxy. Each name is the private
 * prefix followed by the setting name, so changing the prefix renames all of them together.
 */
namespace Evvitor.Service.SearchProxy.Evrolix.Constants
{
  public static class EvrolixConfigurationKeys
  {
    private const string UNIQUE_PREFIX = "9741E0CF4CD6480F9D3B2D72D95F5FB2_";

    public const string ID = UNIQUE_PREFIX + "ID";
    public const string EVROLIX_URL = UNIQUE_PREFIX + "EVROLIX_URL";
    public const string EVROLIX_LICENSEKEY = UNIQUE_PREFIX + "EVROLIX_LICENSEKEY";
    public const string SEARCH_FILTER_ATTRIBUTE_TYPES = UNIQUE_PREFIX + "SEARCH_FILTER_ATTRIBUTE_TYPES";
    public const string EVVITOR_TENANT_ID = UNIQUE_PREFIX + "EVVITOR_TENANT_ID";
  }
}
