/*
 * Holds a facet's name as its only, settable property.
 */
namespace Evvitor.Service.Core.Data
{
    public class Facet
    {
        public string Name { get; set; }
    }
}
