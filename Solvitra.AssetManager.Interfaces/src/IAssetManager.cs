namespace Solvitra.AssetManager.Interfaces
{
    public interface IAssetManager
    {
        void Connect();

        /// <summary>
        /// Returns null when the changelist could not be created.
        /// </summary>
        IChangeList CreateChangeList(string description);

        IRequestHandler RequestHandler { get; }
    }
}
