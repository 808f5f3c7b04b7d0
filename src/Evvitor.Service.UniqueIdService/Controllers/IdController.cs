/*
 * Issues IDs: the route token is resolved to a subscriber, and the provider returns that
 * subscriber's number for the prefix, returning the same number again for a repeated requestId.
 */
using Microsoft.AspNetCore.Mvc;
using Evvitor.Service.UniqueIdService.ProviderContracts;
using System;

namespace Evvitor.Service.UniqueIdService.Controllers {
    [ApiController]
    [Route("id")]
    public class IdController : ControllerBase {
        readonly IUniqueIdProvider _provider;

        public IdController(IUniqueIdProvider provider) {
            _provider = provider;
        }

        [HttpGet("{token}/{prefix}/{requestId}")]
        public ActionResult<IUniqueIdResult> CreateId(string token, string prefix, Guid requestId) {
            // An unknown token never reaches GetId and yields 403.
            if (_provider.TryGetSubscriber(token, out Guid subscriber))
                return Ok(_provider.GetId(subscriber, prefix, requestId));
            return StatusCode(403);
        }
    }
}
