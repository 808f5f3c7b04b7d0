/*
 * Failure reasons for a tenant's Evvitor connection. CrawlingState reports any value other than
 * None as an error.
 */
namespace Evvitor.Service.Evrolix.EvvitorConnection
{
    public enum EvvitorConnectionErrorStates
    {
        None,

        GivenEvvitorUrlOrApiTokenInvalid,

        EvvitorApiConnectionTestFailed,

        RuntimeTenantDoesNotMatchTenantFromLinking,

        CouldNotDeserializeFilterSettings,

        ExternalSystemIsNotLinked,

        CouldNotParseGivenEvrolixUrl,

        UnknownTokenRole,

        CouldNotParseOneOrMoreCustomAttribute
    }
}
