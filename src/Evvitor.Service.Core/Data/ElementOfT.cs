namespace Evvitor.Service.Core.Data
{
    /// <summary>
    /// An element whose content is read as the given content shape.
    /// </summary>
    public class Element<T> : Element
    {
    }
}
