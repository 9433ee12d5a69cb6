using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DS3Explore.Controls
{
    /// <summary>
    /// A ListView that shows the objects of an ITreeModel as a tree: each visible node is one row
    /// in Rows, and expanding a node inserts the rows of its visible descendants below its own.
    /// </summary>
    public class TreeList : ListView
    {
        private ITreeModel _model;

        /// <summary>
        /// Setting the model drops every row and shows the model's top-level objects.
        /// </summary>
        public ITreeModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                Rows.Clear();
                Root = new TreeNode(this, null, null);
                if (_model != null)
                {
                    Root.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// The hidden node above the top-level rows; its Tag is null, which the model reads as its root.
        /// </summary>
        internal TreeNode Root { get; private set; }

        internal ObservableCollectionAdv<TreeNode> Rows { get; private set; }

        /// <summary>
        /// A node that should get the keyboard focus once its row has a container.
        /// </summary>
        internal TreeNode PendingFocusNode { get; set; }

        public TreeList()
        {
            Rows = new ObservableCollectionAdv<TreeNode>();
            Root = new TreeNode(this, null, null);
            ItemsSource = Rows;
            ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
        }

        /// <summary>
        /// The root has no row, so its index is -1 and its descendants start at row 0.
        /// </summary>
        internal void InsertRows(TreeNode node)
        {
            Rows.InsertRange(Rows.IndexOf(node) + 1, node.VisibleDescendants().ToList());
        }

        internal void RemoveRows(TreeNode node)
        {
            Rows.RemoveRange(Rows.IndexOf(node) + 1, node.VisibleDescendants().Count());
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TreeListItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is TreeListItem;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            (element as TreeListItem).Node = item as TreeNode;
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated && PendingFocusNode != null)
            {
                TreeListItem item = ItemContainerGenerator.ContainerFromItem(PendingFocusNode) as TreeListItem;
                if (item != null)
                {
                    item.Focus();
                    PendingFocusNode = null;
                }
            }
        }
    }
}
