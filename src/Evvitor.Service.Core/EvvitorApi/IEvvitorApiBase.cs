namespace Evvitor.Service.Core.EvvitorApi
{
    /// <summary>
    /// Common base of the platform's API interfaces that EvvitorApiService builds clients for.
    /// </summary>
    public interface IEvvitorApiBase
    {
    }
}
