/*
 * Exposes subscriber administration over POST: adding a subscriber, removing one, and changing its
 * token. Every input arrives in request headers prefixed with "symbioid-", never in the body or
 * route, and that includes the SQL login credentials. Each action reads its headers through
 * TryGetHeader and stops at the first missing one. It then hands the values to the injected
 * IUniqueIdProvider, which returns false on known rejections, and any false becomes 400 Bad
 * Request.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Primitives;
using Evvitor.Service.UniqueIdService.ProviderContracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvitor.Service.UniqueIdService.Controllers {
    [ApiController]
    [Route("admin")]
    public class AdminController : ControllerBase {
        readonly IUniqueIdProvider _provider;

        public AdminController(IUniqueIdProvider provider) {
            _provider = provider;
        }

        [HttpPost("subscribers/add")]
        public ActionResult<Subscriber> Add() {
            // The && chain stops at the first missing or blank header, so the provider is called
            // only when every header is present. An unparsable subscriber header becomes
            // Guid.Empty, which the generic TryGetHeader treats as absent.
            if (TryGetHeader("username", out string username) && TryGetHeader("password", out string password) &&
                TryGetHeader("subscriber", out Guid subscriber, g => Guid.TryParse(g, out Guid id) ? id : Guid.Empty) &&
                TryGetHeader("token", out string token) && _provider.AddSubscriber(subscriber, token, username, password))
                return Ok(new Subscriber { Subsriber = subscriber, Token = token });
            // Missing headers and provider rejections all land here, and the response does not say
            // which one occurred.
            return BadRequest();
        }

        /// <summary>
        /// Removal needs no token header, only the credentials and the subscriber id.
        /// </summary>
        [HttpPost("subscribers/remove")]
        public ActionResult<Subscriber> Remove() {
            if (TryGetHeader("username", out string username) && TryGetHeader("password", out string password) &&
                TryGetHeader("subscriber", out Guid subscriber, g => Guid.TryParse(g, out Guid id) ? id : Guid.Empty) &&
                _provider.RemoveSubscriber(subscriber, username, password))
                return Ok(new Subscriber { Subsriber = subscriber });
            return BadRequest();
        }

        /// <summary>
        /// Replaces the stored token. The provider rejects an unknown subscriber or a token that is
        /// already stored.
        /// </summary>
        [HttpPost("subscribers/update")]
        public ActionResult<Subscriber> Update() {
            if (TryGetHeader("username", out string username) && TryGetHeader("password", out string password) &&
                TryGetHeader("subscriber", out Guid subscriber, g => Guid.TryParse(g, out Guid id) ? id : Guid.Empty) &&
                TryGetHeader("token", out string token) && _provider.UpdateToken(subscriber, token, username, password))
                return Ok(new Subscriber { Subsriber = subscriber, Token = token });
            return BadRequest();
        }

        bool TryGetHeader(string name, out string value) {
            // Only the first value of a repeated header is used, and a whitespace-only value
            // counts as missing.
            value = Request.Headers.TryGetValue($"symbioid-{name}", out StringValues values) ? values.FirstOrDefault() : null;
            return !string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Reports failure when the header is absent or when the conversion yields the type's
        /// default value, so converters signal bad input by returning default.
        /// </summary>
        bool TryGetHeader<T>(string name, out T value, Func<string, T> convert) {
            string text = Request.Headers.TryGetValue($"symbioid-{name}", out StringValues values) ? values.FirstOrDefault() : null;
            if (text == null) {
                value = default;
                return false;
            }     
            value = convert(text);
            // For Guid this means Guid.Empty is never accepted as a subscriber id.
            return !EqualityComparer<T>.Default.Equals(value, default);
        }

        /// <summary>
        /// Response body echoing the subscriber id and, for add and update, the token.
        /// </summary>
        public class Subscriber {
            public Guid Subsriber { get; set; }
            public string Token { get; set; }
        }
    }
}
