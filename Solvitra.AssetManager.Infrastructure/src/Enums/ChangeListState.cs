/*
 * Four changelist states, numbered 0 (Pending) through 3 (Unknown).
 */
namespace Solvitra.AssetManager.Infrastructure.Enums
{
    public enum ChangeListState
    {
        Pending = 0,
        Submitted,
        Shelved,
        Unknown
    }
}
