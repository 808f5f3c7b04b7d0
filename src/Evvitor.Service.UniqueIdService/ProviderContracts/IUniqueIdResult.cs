/*
 * Result of one ID request: the prefix, the request id, and the issued ID.
 */
using System;

namespace Evvitor.Service.UniqueIdService.ProviderContracts {
    public interface IUniqueIdResult {
        string Format { get; }
        Guid RequestId { get; }
        string UniqueId { get; }
    }
}
