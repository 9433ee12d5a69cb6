/*
 * Turns a list view row holding a TreeNode into a tree row: arrow and plus/minus keys expand or
 * collapse the node or move focus to a child or parent. Each focus move goes through the node's
 * TreeList. When no row has been generated for the target node yet, the node is stored as the
 * list's PendingFocusNode instead of being focused.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DS3Explore.Controls
{
    public class TreeListItem : ListViewItem, INotifyPropertyChanged
    {
        TreeNode _node;
        public TreeNode Node
        {
            get { return _node; }
            // Raises a change notification on every assignment, even when the same node is set
            // again.
            set { _node = value; OnPropertyChanged("Node"); }
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (Node != null)
            {
                switch (e.Key)
                {
                    // The first press expands a collapsed node and keeps focus on it. Only a
                    // second press, on the now expanded node, steps into its first child, and a
                    // node with no children goes no further.
                    case System.Windows.Input.Key.Right:
                        e.Handled = true;
                        if (!Node.IsExpanded)
                        {
                            Node.IsExpanded = true;
                            ChangeFocus(Node);
                        }
                        else if(Node.Children.Count > 0)
                        {
                            ChangeFocus(Node.Children[0]);
                        }
                        break;
                    case System.Windows.Input.Key.Left:
                        e.Handled = true;
                        // Only an open, expandable node is collapsed. Otherwise focus climbs to
                        // the parent, so repeated presses walk up the tree.
                        if(Node.IsExpanded && Node.IsExpandable)
                        {
                            Node.IsExpanded = false;
                            ChangeFocus(Node);
                        }
                        else
                        {
                            ChangeFocus(Node.Parent);
                        }
                        break;
                    case System.Windows.Input.Key.Subtract:
                        e.Handled = true;
                        Node.IsExpanded = false;
                        ChangeFocus(Node);
                        break;
                    case System.Windows.Input.Key.Add:
                        e.Handled = true;
                        Node.IsExpanded = true;
                        ChangeFocus(Node);
                        break;
                }
            }

            // Base ListViewItem key handling runs only for keys not consumed above, so it cannot
            // also move the selection.
            if (!e.Handled)
            {
                base.OnKeyDown(e);
            }
        }

        private void ChangeFocus(TreeNode node)
        {
            TreeList tree = node.Tree;
            if (tree != null)
            {
                // ContainerFromItem returns null when no row has been generated for the node, as
                // can happen right after its parent expands.
                TreeListItem item = tree.ItemContainerGenerator.ContainerFromItem(node) as TreeListItem;
                if (item != null)
                {
                    item.Focus();
                }
                else
                {
                    tree.PendingFocusNode = node;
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
