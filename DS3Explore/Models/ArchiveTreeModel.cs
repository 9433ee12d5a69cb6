/*
 * Presents archives to a tree control through ITreeModel and loads nested levels only on demand.
 * CreateTreeNodes adds one node for each non-null archive under an unnamed root and fills it with
 * entries from GenerateEntriesTree, sorted by name. A node whose only child is a placeholder has
 * not been expanded yet. GetChildren swaps that placeholder for the real entries of the archive
 * opened from the node's entry, so a nested archive is read only when its node is first expanded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DS3Explore.Controls;
using DarkSouls3.FileTypes;
using DS3Explore.Extensions;
using System.Linq;
using System.IO;
using DarkSouls3.IO;
namespace DS3Explore.Models
{
    public partial class ArchiveTreeModel : ITreeModel
    {
        internal static ITreeModel CreateTreeNodes(IEnumerable<ArchiveBase> archives)
        {
            ArchiveTreeModel tree = new ArchiveTreeModel();
            foreach (ArchiveBase archive in archives)
            {
                if (archive != null)
                {
                    ArchiveModel archiveNode = new ArchiveModel(Path.GetFileNameWithoutExtension(archive.Name), -1, -1, -1);
                    tree.Root.Children.Add(archiveNode);
                    foreach (var model in GenerateEntriesTree(archive, new AccessPath(null)).OrderBy(e => e.Name))
                    {
                        archiveNode.Children.Add(model);
                    }
                }
            }

            return tree;
        }

        private ArchiveTreeModel()
        {
            Root = new ArchiveModel(string.Empty, -1, -1, -1);
        }

        /// <summary>
        /// The placeholder takes the parent's root archive and the type None, and its presence
        /// alone makes HasChildren report true before anything is loaded.
        /// </summary>
        private static void CreatePlaceholderChild(ArchiveModel underEntry)
        {
            ArchiveModel placeHolder = new ArchiveModel(underEntry.DataAccessPath.RootArchive, "Placeholder", -1, -1, -1, VMDataType.None);
            placeHolder.IsPlaceholderEntry = true;
            underEntry.Children.Add(placeHolder);
        }

        public IEnumerable GetChildren(object parent)
        {
            if(parent == null)
            {
                // A null parent is the control asking for the top-level items.
                parent = Root;
            }

            ArchiveModel current = parent as ArchiveModel;
            if (current.Children.Count == 1 && current.Children[0].IsPlaceholderEntry)
            {
                current.Children.Clear();

                // The placeholder is already cleared here, so if this throws, the node is left
                // with no children.
                if (!current.DataAccessPath.GetEntry(out ArchiveEntryBase entry))
                    throw new AccessViolationException();

                var childEntryArchive = ArchiveBase.GetArchiveFromEntry(entry);
                // The node's own access path is passed as the base path for the generated entries.
                foreach (var model in GenerateEntriesTree(childEntryArchive, current.DataAccessPath).OrderBy(en => en.Name))
                {
                    current.Children.Add(model);
                }
            }

            return current.Children;
        }

        public bool HasChildren(object parent)
        {
            // The placeholder is counted as well, so unexpanded nodes still show as expandable.
            return (parent as ArchiveModel).Children.Count > 0;
        }

        internal ArchiveModel Root { get; private set; }
    }
}
