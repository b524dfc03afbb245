/*
 * Five resolve choices; Unknown is 0, the default when unassigned.
 */
namespace Solvitra.AssetManager.Infrastructure.Enums
{
    public enum ResolveAction
    {
        Unknown = 0,
        AcceptYours,
        AcceptTheirs,
        AcceptMerged,
        AcceptAuto,
    }
}
