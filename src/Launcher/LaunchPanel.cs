using System.Text;
using System.Security.Cryptography;

namespace Launcher {
    public sealed class LaunchPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        internal System.Windows.Controls.StackPanel ActionPanel;
        private bool contentLoaded;
        public LaunchPanel()
        {
            InitializeComponent();
        }
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.0.0")]
        public void InitializeComponent()
        {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.GetString(-489438935), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "10.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCode]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 1) {
                ActionPanel = (System.Windows.Controls.StackPanel)target;
            }
            else {
                contentLoaded = true;
            }
        }
    }
}
