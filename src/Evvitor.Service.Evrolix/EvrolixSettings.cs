/*
 * Holds the Evrolix connector settings. A caller fills them one property at a time: it passes each
 * property's PropertyInfo and raw string value to OnInitializeProperty, then calls
 * OnAfterPropertyInitialization to learn whether the result is usable. The two filter lists are
 * parsed from JSON arrays, the three endpoints from absolute URIs, and the license key and tenant
 * are stored as trimmed strings. A value that fails to parse is logged or turned into null rather
 * than thrown. IsValid requires every setting except the tenant, which falls back to "public".
 */
using System;
using System.Reflection;

using Newtonsoft.Json.Linq;

using Serilog;

using Evvitor.Service.Evrolix.EvvitorConnection;

namespace Evvitor.Service.Evrolix
{
	public class EvrolixSettings : CustomSettingsBase
	{
		/// <summary>
		/// Backing field so the setter can substitute the default, and the constructor seeds
		/// "public" so a tenant that is never set still reads "public".
		/// </summary>
		private string _evrolixTenant;

		public EvrolixSettings()
		{
			_evrolixTenant = "public";
		}

		[EvvitorExternalSystemCustomType]
		public string[] FilterAttributeType { get; private set; }

		[EvvitorExternalSystemCustomType]
		public string[] FilterElementType { get; private set; }

		[EvvitorExternalSystemCustomType]
		public Uri EvrolixConverterUrl { get; private set; }

		/// <summary>
		/// Named as the configuration key of the result page size (EvrolixIndexer.Factory).
		/// </summary>
		public int EvrolixDefaultResultListSize { get; }

		[EvvitorExternalSystemCustomType]
		public Uri EvrolixIndexUrl { get; private set; }

		/// <summary>
		/// Named as the configuration key of the index name (EvrolixIndexer.Factory).
		/// </summary>
		public string EvrolixIndexName { get; }

		[EvvitorExternalSystemCustomType("EvrolixLicensekey")]
		public string EvrolixLicenseKey { get; private set; }

		[EvvitorExternalSystemCustomType]
		public Uri EvrolixSearchUrl { get; private set; }

		[EvvitorExternalSystemCustomType]
		public string EvrolixTenant
		{
			get => _evrolixTenant;

			// Null, empty or whitespace values become "public", so "  " or a null input is stored
			// as "public".
			private set => _evrolixTenant = string.IsNullOrWhiteSpace(value) ? "public" : value;
		}

		public override bool IsValid =>
			FilterElementType?.Length > 0 &&
			FilterAttributeType?.Length > 0 &&
			EvrolixIndexUrl?.IsAbsoluteUri == true && (EvrolixIndexUrl.Scheme.EqualsToOneOf(Uri.UriSchemeHttp, Uri.UriSchemeHttps)) &&
			EvrolixSearchUrl?.IsAbsoluteUri == true && (EvrolixSearchUrl.Scheme.EqualsToOneOf(Uri.UriSchemeHttp, Uri.UriSchemeHttps)) &&
			EvrolixConverterUrl?.IsAbsoluteUri == true && (EvrolixConverterUrl.Scheme.EqualsToOneOf(Uri.UriSchemeHttp, Uri.UriSchemeHttps)) &&
			!string.IsNullOrWhiteSpace(EvrolixLicenseKey);

		public override bool OnAfterPropertyInitialization() => IsValid;

		/// <summary>
		/// Returns true for a handled property name and false for any other name. Each value is
		/// assigned through the private setters.
		/// </summary>
		public override bool OnInitializeProperty(PropertyInfo info, string value)
		{
			switch (info.Name)
			{
				case nameof(FilterAttributeType):
					// Malformed JSON or a value that cannot become a string array is logged and
					// the previous value is kept, which is null at first and makes IsValid false.
					// The value ["a","b"] yields two entries.
					try
					{
						FilterAttributeType = JToken.Parse(value).ToObject<string[]>();
					}
					catch (Exception ex)
					{
						Log.Error(ex, $"Error on parsing FilterAttributeType, value is '{value}'");
					}

					break;

				case nameof(FilterElementType):
					try
					{
						FilterElementType = JToken.Parse(value).ToObject<string[]>();
					}
					catch (Exception ex)
					{
						Log.Error(ex, $"Error on parsing FilterElementType, value is '{value}'");
					}

					break;

				case nameof(EvrolixIndexUrl):
					// Relative or unparsable strings set null here, which IsValid then rejects.
					EvrolixIndexUrl = Uri.TryCreate(value, UriKind.Absolute, out var indexurl) ? indexurl : null;
					break;

				case nameof(EvrolixSearchUrl):
					EvrolixSearchUrl = Uri.TryCreate(value, UriKind.Absolute, out var searchurl) ? searchurl : null;
					break;

				case nameof(EvrolixConverterUrl):
					EvrolixConverterUrl = Uri.TryCreate(value, UriKind.Absolute, out var converterurl) ? converterurl : null;
					break;

				case nameof(EvrolixLicenseKey):
					EvrolixLicenseKey = value?.Trim();
					break;

				case nameof(EvrolixTenant):
					EvrolixTenant = value?.Trim();

					// This tests the raw value, while the setter has already stored "public" in
					// that case.
					if (string.IsNullOrWhiteSpace(value))
					{
						Log.Error("No tenant for Evrolix given, indexing may be bound to tenant 'public'");
					}
					break;

				default:
					return false;
			}

			return true;
		}
	}
}
