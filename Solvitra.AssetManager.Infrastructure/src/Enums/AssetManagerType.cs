/*
 * Three asset manager kinds, numbered 0 (Perforce) to 2 (P4Api).
 */
namespace Solvitra.AssetManager.Infrastructure.Enums
{
    public enum AssetManagerType
    {
        Perforce = 0,
        Local,
        P4Api,
    }
}
