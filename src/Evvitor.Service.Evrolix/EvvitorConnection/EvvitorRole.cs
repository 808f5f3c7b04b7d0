/*
 * Evvitor token roles: the real roles are powers of two, with Deactivated (-1) and Invalid
 * (int.MaxValue) as sentinels at either end.
 */
using System.Diagnostics.CodeAnalysis;

namespace Evvitor.Service.Evrolix.EvvitorConnection
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "IdentifierTypo")]
    [SuppressMessage("ReSharper", "CommentTypo")]
    public enum EvvitorRole
    {
        Deactivated = -1,
        Access = 0,
        Viewer = 1,
        Author = 2,
        Approver = 4,
        Analyst = 8,
        Architect = 16,
        Administrator = 32,
        Invalid = int.MaxValue
    }
}
