/*
 * Code-behind for the last-model prompt; setMessage writes the given text into its message block.
 */
using System.Windows.Controls;

namespace Speech2Text
{
    public partial class LoadLastModelView : UserControl
    {
        public LoadLastModelView()
        {
            InitializeComponent();
        }

        public void setMessage(string text)
        {
            message.Text = text;
        }
    }
}
