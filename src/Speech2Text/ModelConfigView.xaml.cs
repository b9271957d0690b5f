/*
 * Code-behind for the model picker. The browse handler opens a file dialog and passes the chosen
 * file to the ModelConfigVM in DataContext to load. If loading throws, it shows the exception's
 * message and the picker stays open.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Speech2Text
{
    public partial class ModelConfigView : UserControl
    {
        public ModelConfigView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast throws InvalidCastException when DataContext holds anything other than a
        /// ModelConfigVM.
        /// </summary>
        private ModelConfigVM viewModel => (ModelConfigVM)DataContext;

        /// <summary>
        /// A model that fails to load shows why, and the picker stays.
        /// </summary>
        private async void browse_click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Speech models (*.bin, *.gguf)|*.bin;*.gguf|All files|*.*";
            // Both false and null from a cancelled or closed dialog end the handler.
            if (dialog.ShowDialog(Window.GetWindow(this)) != true)
                return;
            try
            {
                await viewModel.load(dialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(Window.GetWindow(this), ex.Message, "Unable to load the model", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
