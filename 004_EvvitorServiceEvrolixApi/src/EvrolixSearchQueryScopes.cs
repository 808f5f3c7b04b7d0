namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// Access scope of a query. The default value is Viewer.
    /// </summary>
    public enum EvrolixSearchQueryScopes
    {
        Viewer,
        Editor
    }
}
