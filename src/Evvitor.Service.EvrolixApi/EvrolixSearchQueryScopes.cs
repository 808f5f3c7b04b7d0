namespace Evvitor.Service.EvrolixApi
{
    /// <summary>
    /// Access scope of a query. The default value is Viewer; None leaves the scope out of the
    /// query, so documents of every scope match.
    /// </summary>
    public enum EvrolixSearchQueryScopes
    {
        Viewer,
        Editor,
        None
    }
}
