/*
 * Holds a facet view's name and whether that view is hierarchical.
 */
namespace Evvitor.Service.Core.Data
{
    public class FacetView
    {
        public string Name { get; set; }

        public bool IsHierarchical { get; set; }
    }
}
