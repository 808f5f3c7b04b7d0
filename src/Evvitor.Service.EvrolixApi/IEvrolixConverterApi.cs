using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;

namespace Evvitor.Service.EvrolixApi
{
    /**
     * Evrolix Converter API refit definition.
     */
    public interface IEvrolixConverterApi
    {
        /// <summary>
        /// EVROLIXLICENSEKEY is part of the route path as written. The method is chosen by the
        /// query string, and the body is form-encoded with positional params.
        /// </summary>
        [Post("/converter/json/converter.EVROLIXLICENSEKEY?method=convertLocation")]
        Task<List<ConvertedEvrolixDocument>> ConvertLocationAsync([Body(BodySerializationMethod.UrlEncoded)] Body.Converter converter);
    }
}
