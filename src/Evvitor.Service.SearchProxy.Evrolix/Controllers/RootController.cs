using Microsoft.AspNetCore.Mvc;
using System;
using System.Globalization;

namespace Evvitor.Service.SearchProxy.Evrolix.Controllers
{
    ///<summary>
    ///Controller for Root Services
    ///</summary>
    public class RootController : ControllerBase
    {
        /// <summary>
        /// Returns a message to check if service is running
        /// </summary>
        /// <returns></returns>
        [HttpGet("/")]
        public string Root()
        {
            // Uses UTC with invariant culture, so the output looks like "2000-01-31T13:05:09Z"
            // whatever the server locale.
            return $"SearchProxy for Evrolix {DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)}";
        }
    }
}
