/*
 * Describes a hierarchy by parent object: its children and whether any exist.
 */
using System.Collections;
using System.Collections.Generic;

namespace DS3Explore.Controls
{
    public interface ITreeModel
    {
        IEnumerable GetChildren(object parent);
        bool HasChildren(object parent);
    }
}
