/*
 * Plain mutable data describing one revision of a depot file: the action taken on it, the
 * changelist, user and client behind it, when it happened, its size and digest. It holds no
 * behaviour or validation, so each property is simply whatever the code filling it sets.
 */
using System;

namespace Solvitra.AssetManager.Infrastructure.Data
{
    public class RevisionInfo
    {
        public FileAction Action { get; set; }

        public int ChangelistId { get; set; }

        public string ClientName { get; set; }

        public DateTime Date { get; set; }

        public string DepotPath { get; set; }

        public string Description { get; set; }

        public string Digest { get; set; }

        public long FileSize { get; set; }

        public int Revision { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// Backed by long; None is 0 and each later member is one more than the one before, so Add
        /// is 1 and Reverted is 33. Inserting or reordering members shifts the numbers of all that
        /// follow.
        /// </summary>
        public enum FileAction : long
        {
            None = 0,
            Add,
            Branch,
            Edit,
            Integrate,
            Delete,
            DeleteFrom,
            DeleteInto,
            Sync,
            Updated,
            Added,
            AddInto,
            Refreshed,
            Ignored,
            IgnoredBy,
            Abandoned,
            EditIgnored,
            Move,
            MoveAdd,
            MoveDelete,
            MovedFrom,
            MovedInto,
            Unresolved,
            CopyFrom,
            CopyInto,
            MergeFrom,
            MergeInto,
            EditFrom,
            EditInto,
            Purge,
            Import,
            BranchFrom,
            BranchInto,
            Reverted,
        }
    }
}
