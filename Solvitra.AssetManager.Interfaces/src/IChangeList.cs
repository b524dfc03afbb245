using System.Collections.Generic;
using Solvitra.AssetManager.Infrastructure.Data;

namespace Solvitra.AssetManager.Interfaces
{
    public interface IChangeList
    {
        string NumberAsString { get; }

        /// <summary>
        /// The files open in the changelist as of the last Refresh.
        /// </summary>
        IEnumerable<RevisionInfo> Assets { get; }

        void Refresh();

        bool Delete();

        bool Submit();
    }
}
