using System.Collections.Generic;

namespace Evvitor.Service.Core.Data
{
    /// <summary>
    /// The configuration of one element type of a facet-view: its key and its properties.
    /// </summary>
    public class ElementType
    {
        public string Key { get; set; }

        public List<ElementProperty> Properties { get; set; } = new List<ElementProperty>();
    }
}
