/*
 * Defines a Windows Forms user control with no content of its own, which scales by font and owns a
 * component container created in InitializeComponent.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace DS3Explore.Controls
{
    public class SelectablePanel : UserControl
    {
        private IContainer components;

        public SelectablePanel()
        {
            this.InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on explicit disposal, not during finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
