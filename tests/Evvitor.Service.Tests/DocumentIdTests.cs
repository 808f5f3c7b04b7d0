/*
 * Checks DocumentId in both directions: an id built from tenant, version and locale reads
 * tenant.version.locale and parses back into the same parts, while malformed ids stay raw and
 * invalid.
 */
using System;
using Evvitor.Service.EvrolixApi;
using Xunit;

namespace Evvitor.Service.Tests
{
    public class DocumentIdTests
    {
        private static readonly Guid Tenant = Guid.Parse("11111111-2222-3333-4444-555555555555");
        private static readonly Guid Version = Guid.Parse("66666666-7777-8888-9999-000000000000");

        [Fact]
        public void BuiltIdParsesBackIntoItsParts()
        {
            var built = new DocumentId(Tenant, Version, 1031);
            Assert.Equal($"{Tenant}.{Version}.1031", built.Id);
            Assert.True(built.IsValidEvvitorId);

            // Parsing the upper-case text still yields the lower-case built.Id, so a valid parsed
            // id is re-formed from its parts rather than kept as given.
            var parsed = new DocumentId(built.Id.ToUpperInvariant());
            Assert.True(parsed.IsValidEvvitorId);
            Assert.Equal(Tenant, parsed.EvvitorTenantId);
            Assert.Equal(Version, parsed.EvvitorVersionId);
            Assert.Equal(1031, parsed.LocaleId);
            Assert.Equal(built.Id, parsed.Id);
        }

        [Fact]
        public void MalformedIdsStayRawAndInvalid()
        {
            // The converter-access id carries an extra segment after the locale, which alone makes
            // it invalid.
            var converterId = MappedEvrolixDocument.GenerateDocumentIdForConverterAccess(Tenant, Version, 1033);
            Assert.False(converterId.IsValidEvvitorId);
            Assert.StartsWith($"{Tenant}.{Version}.1033.", converterId.Id);

            Assert.False(new DocumentId("not-a-guid.x.1033").IsValidEvvitorId);
            // An empty version Guid makes an otherwise well-formed id invalid.
            Assert.False(new DocumentId(Tenant, Guid.Empty, 1033).IsValidEvvitorId);
            Assert.Throws<ArgumentNullException>(() => new DocumentId(null));
        }
    }
}
