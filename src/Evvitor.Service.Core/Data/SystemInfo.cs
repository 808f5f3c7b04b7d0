/*
 * Declares SystemInfo as an empty class without any members.
 */
namespace Evvitor.Service.Core.Data
{
    public class SystemInfo
    {
    }
}
