/*
 * Declares ContentModelCollection as an empty class with no fields, properties or methods.
 */
namespace Evvitor.Service.Core.Data
{
    public class ContentModelCollection
    {
    }
}
