namespace Solvitra.AssetManager.Interfaces
{
    /// <summary>
    /// Handed on by the factory to the asset manager it creates.
    /// </summary>
    public interface ILogger
    {
    }
}
