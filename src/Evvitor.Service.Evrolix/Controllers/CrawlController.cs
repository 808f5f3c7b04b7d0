/*
 * Exposes HTTP GET endpoints that report the crawl state of every known tenant and start a bulk
 * crawl for one tenant. All work is passed to the shared CrawlersService, and both endpoints
 * answer with its current state list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Evvitor.Service.Core.Data;
using Evvitor.Service.Evrolix.Crawler;

namespace Evvitor.Service.Evrolix.Controllers
{
    [ApiController]
    public class CrawlController : ControllerBase
    {
        private readonly CrawlersService _crawlersService;

        public CrawlController(CrawlersService crawlersService) => _crawlersService = crawlersService;

        [HttpGet("[controller]")]
        public ActionResult<IEnumerable<CrawlingState>> GetCrawlState()
        {
            return new ActionResult<IEnumerable<CrawlingState>>(_crawlersService.GetCrawlState());
        }

        [HttpGet("[controller]/[action]/{tenantId}")]
        public ActionResult<IEnumerable<CrawlingState>> Start(string tenantId)
        {
            // A crawl starts only when the route value parses as a non-empty GUID. Any other input
            // skips the start and just returns the current state.
            if (Guid.TryParse(tenantId, out var parsed) && !parsed.Equals(Guid.Empty))
            {
                // no await for starting crawl session
                Task.Factory.StartNew(async () =>
                {
                    // StartNew with an async lambda returns a task that completes once the lambda
                    // reaches its first incomplete await. Wait(500) therefore blocks for at most
                    // half a second, and the crawl keeps running in the background after the
                    // response is sent.
                    return await _crawlersService.TryStartBulkCrawlAsync(parsed);
                }).Wait(500); // but wait 500ms, to start processing, so next GetCrawlState-call have a better value...
            }

            return new ActionResult<IEnumerable<CrawlingState>>(_crawlersService.GetCrawlState());
        }
    }
}
