namespace Evvitor.Service.Core.Data
{
    /// <summary>
    /// One entry of a link attribute: the absolute address of the linked file.
    /// </summary>
    public class Link
    {
        public string FullAddress { get; set; }
    }
}
