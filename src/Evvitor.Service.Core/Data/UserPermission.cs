/*
 * Declares UserPermission as an empty class without any members.
 */
namespace Evvitor.Service.Core.Data
{
    public class UserPermission
    {
    }
}
