namespace Solvitra.AssetManager.Interfaces
{
    /// <summary>
    /// Marks a request that an IRequestHandler can action.
    /// </summary>
    public interface IRequest
    {
    }
}
