namespace Evvitor.Service.Core.Data
{
    /// <summary>
    /// One property of an element type: the attribute name and how the attribute is typed.
    /// </summary>
    public class ElementProperty
    {
        public string Key { get; set; }

        public ElementAttribute Attribute { get; set; }
    }
}
