/*
 * Answers GET on the root path with the service name followed by the current UTC time in ISO-8601
 * form.
 */
using System;
using System.Globalization;
using System.Net.Mime;
using Microsoft.AspNetCore.Mvc;

// ReSharper disable StringLiteralTypo

namespace Evvitor.Service.Evrolix.Controllers
{
    public class RootController : ControllerBase
    {
        [HttpGet("/")]
        public string Root() => "Evrolix Indexer " + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
    }
}
