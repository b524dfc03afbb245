/*
 * Five request states; New is 0, the default for unassigned values.
 */
namespace Solvitra.AssetManager.Infrastructure.Enums
{
    public enum RequestStatus
    {
        New = 0,
        Pending,
        Completed,
        CompletedWithWarnings,
        Failed,
    }
}
