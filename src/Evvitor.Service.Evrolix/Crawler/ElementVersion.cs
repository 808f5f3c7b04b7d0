/*
 * Reads a major.minor version from an element's invariant-culture attributes and exposes it as a
 * value object with equality, hashing and text output. A version that cannot be read stays invalid
 * and compares as 0.0.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using Evvitor.Service.Core.Data;

namespace Evvitor.Service.Evrolix.Crawler
{
    public class ElementVersion
    {
        private static readonly int InvariantLCID = CultureInfo.InvariantCulture.LCID;

        public ElementVersion(Element element) : this()
        {
            if (element is null)
                throw new ArgumentNullException(nameof(element));

            string major = null;
            string minor = null;

            // The combined "version" attribute takes precedence and must contain exactly one dot.
            // "1.2" gives 1 and 2, while "1.2.3" stays invalid without consulting majorVersion and
            // minorVersion.
            var versionAsString = element.GetAttributeValue<string>("version", InvariantLCID);
            if (versionAsString is not null)
            {
                var values = versionAsString.Split('.');
                if (values.Length == 2)
                {
                    major = values[0];
                    minor = values[1];
                }
            }
            else
            {
                major = element.GetAttributeValue<string>("majorVersion", InvariantLCID);
                minor = element.GetAttributeValue<string>("minorVersion", InvariantLCID);
            }

            // Both parts must parse as integers; otherwise the defaults from the private
            // constructor remain: invalid, 0.0.
            if (int.TryParse(major, out var majorValue) && int.TryParse(minor, out var minorValue))
            {
                MajorVersion = majorValue;
                MinorVersion = minorValue;
                IsValid = true;
            }
        }

        private ElementVersion()
        {
            IsValid = false;
            MinorVersion = 0;
            MajorVersion = 0;
        }

        public bool IsValid { get; }

        public int MajorVersion { get; }

        public int MinorVersion { get; }

        /// <summary>
        /// All invalid instances are equal to each other, because their numbers are always 0.0.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ElementVersion version && IsValid == version.IsValid && MajorVersion == version.MajorVersion && MinorVersion == version.MinorVersion;
        }

        public override int GetHashCode()
        {
            // Valid 1.2 gives 17×23=391, then 391×23+1=8994, then 8994×23+2=206864. Invalid skips
            // the first step: 17×23+0=391, then 391×23+0=8993.
            var hash = 17;
            if (IsValid)
                hash *= 23;
            hash = hash * 23 + MajorVersion;
            hash = hash * 23 + MinorVersion;
            return hash;
        }

        public override string ToString()
        {
            if (!IsValid)
                return "invalid";
            return $"{MajorVersion}.{MinorVersion}";
        }
    }
}
