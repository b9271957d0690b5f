/*
 * Routes the buttons of a capture view to the view model held in its DataContext. The capture
 * button works as a toggle: it stops a running session, or starts one and awaits its task, showing
 * a warning dialog if that task throws. The other buttons call speech-to-text or the cancel, next
 * and back actions.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GameChat.Views {
    public partial class CaptureConfigView : UserControl {
        public CaptureConfigView() {
            InitializeComponent();
        }

        /// <summary>
        /// The cast runs again on each access and gives null when no DataContext is set.
        /// </summary>
        GameChat.ViewModels.CaptureConfigBase viewModel { get => (GameChat.ViewModels.CaptureConfigBase) DataContext; }

        private async void capture_click(object sender, RoutedEventArgs e) {
            // if started, stop the current session
            if (viewModel.session != null) {
                viewModel.stopCapture();
                return;
            }
            // start capture, get task, return on fail
            var task = viewModel.startCapture()?.task;
            // Null when startCapture returns null or its result has no task.
            if (task == null) {
                return;
            }
            try {
                await task;
            }
            catch (Exception e1) {
                // No dialog once the view model is null or disposed, because the null case falls
                // back to true.
                if (viewModel?.disposed ?? true) {
                    return;
                }
                var msg = e1.Message.Trim();
                msg = "Game chat session stopped due to an exception\n" + msg;
                MessageBox.Show(viewModel.window, msg, "Game chat session stopped", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        private void record_click(object sender, RoutedEventArgs e) {
            // Does nothing when there is no running session.
            viewModel?.session?.speechToText();
        }
        private void scrollViewer_Loaded(object sender, RoutedEventArgs e) {
            EngineCommon.Views.SegmentAutoScroll.setupView(
                (System.Windows.Controls.ScrollViewer)sender, this.Dispatcher);
        }

        private void cancel_click(object sender, RoutedEventArgs e) {
            viewModel.actCancel();
        }

        private void next_click(object sender, RoutedEventArgs e) {
            viewModel.actNext();
        }

        private void back_click(object sender, RoutedEventArgs e) {
            viewModel.actBack();
        }
    }
}
