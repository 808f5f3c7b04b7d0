/*
 * Declares the generic class ModelCollection over T with an empty body.
 */
namespace Evvitor.Service.Core.Data
{
    public class ModelCollection<T>
    {
    }
}
