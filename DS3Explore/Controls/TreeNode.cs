using System.Collections.Generic;
using System.ComponentModel;

namespace DS3Explore.Controls
{
    /// <summary>
    /// One object of the tree's model as a row of a TreeList. Its children are asked of the model
    /// on the first expansion and kept, so a collapsed node keeps the expansion of its children.
    /// </summary>
    public class TreeNode : INotifyPropertyChanged
    {
        private bool _isExpanded;
        private bool _childrenLoaded;

        public TreeNode(TreeList tree, TreeNode parent, object tag)
        {
            Tree = tree;
            Parent = parent;
            Tag = tag;
            Children = new List<TreeNode>();
        }

        public TreeList Tree { get; private set; }

        public TreeNode Parent { get; private set; }

        /// <summary>
        /// The model's object that this row shows.
        /// </summary>
        public object Tag { get; private set; }

        public List<TreeNode> Children { get; private set; }

        /// <summary>
        /// Top-level rows are level 0; the hidden root is -1.
        /// </summary>
        public int Level
        {
            get { return Parent == null ? -1 : Parent.Level + 1; }
        }

        /// <summary>
        /// The hidden root can always expand; any other node when the model says it has children.
        /// </summary>
        public bool IsExpandable
        {
            get { return Parent == null || Tree.Model.HasChildren(Tag); }
        }

        /// <summary>
        /// Expanding loads the children once and inserts the rows below this one; collapsing
        /// removes them. Expanding a node that cannot expand does nothing.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (value == _isExpanded || (value && !IsExpandable))
                {
                    return;
                }

                if (value)
                {
                    if (!_childrenLoaded)
                    {
                        foreach (object child in Tree.Model.GetChildren(Tag))
                        {
                            Children.Add(new TreeNode(Tree, this, child));
                        }
                        _childrenLoaded = true;
                    }
                    _isExpanded = true;
                    Tree.InsertRows(this);
                }
                else
                {
                    Tree.RemoveRows(this);
                    _isExpanded = false;
                }
                OnPropertyChanged("IsExpanded");
                OnPropertyChanged("IsExpandable");
            }
        }

        /// <summary>
        /// The children, each followed by its own visible descendants when it is expanded: the
        /// rows shown below this node, in order.
        /// </summary>
        internal IEnumerable<TreeNode> VisibleDescendants()
        {
            foreach (TreeNode child in Children)
            {
                yield return child;
                if (child.IsExpanded)
                {
                    foreach (TreeNode descendant in child.VisibleDescendants())
                    {
                        yield return descendant;
                    }
                }
            }
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
