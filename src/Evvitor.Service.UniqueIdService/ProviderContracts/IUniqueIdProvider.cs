/*
 * Contract between the controllers and storage: token lookup and ID issuing for callers, plus
 * subscriber changes that take SQL credentials and return false on rejection.
 */
using System;

namespace Evvitor.Service.UniqueIdService.ProviderContracts {
    public interface IUniqueIdProvider {
        bool TryGetSubscriber(string token, out Guid subscriber);
        /// <summary>
        /// The ID controller passes its route prefix as format.
        /// </summary>
        IUniqueIdResult GetId(Guid subscriber, string format, Guid requestId);

        bool AddSubscriber(Guid subscriber, string token, string username, string password);
        bool RemoveSubscriber(Guid subscriber, string username, string password);
        bool UpdateToken(Guid subscriber, string token, string username, string password);
    }
}
