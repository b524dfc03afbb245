/*
 * Contract for carrying out an IRequest; the method returns nothing, so any result has to come
 * back through the request itself.
 */
namespace Solvitra.AssetManager.Interfaces
{
    public interface IRequestHandler
    {
        void ActionRequest(IRequest request);
    }
}
