/*
 * Code-behind for the chat settings page. It forwards button clicks to GameChatConfigVM and scales
 * an indicator preview from the slider and from the initial data context. Once showTextPreviews
 * has been called, text slider changes display sample text in a floating TranscribedTextWindow at
 * the chosen scale. Loaded starts the preview timer, and Unloaded stops it and disposes the text
 * window.
 */
using GameChat.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GameChat.Views
{
    public partial class ChatConfigView : UserControl
    {
        /// <summary>
        /// The preview indicator gets its own view model so it can animate without a running chat
        /// session; its timer is stopped on unload and started again on load.
        /// </summary>
        private readonly IndicatorPreviewVM indicatorPreviewVM;
        /// <summary>
        /// Created on the first scale change and reused for later changes.
        /// </summary>
        private ScaleTransform previewTransform;
        /// <summary>
        /// Stays false until showTextPreviews is called, and until then text slider changes are
        /// ignored.
        /// </summary>
        private bool textPreviews;
        /// <summary>
        /// Created on the first text preview and disposed and cleared on unload, so reloading the
        /// page makes a new one.
        /// </summary>
        private TranscribedTextWindow textWindow;

        public ChatConfigView()
        {
            InitializeComponent();
            indicatorPreviewVM = new IndicatorPreviewVM();
            indicatorPreview.DataContext = indicatorPreviewVM;
            this.DataContextChanged += control_DataContextChanged;
            this.Loaded += control_Loaded;
            this.Unloaded += control_Unloaded;
        }

        private GameChatConfigVM viewModel => this.DataContext as GameChatConfigVM;

        private void cancel_click(object sender, RoutedEventArgs e)
        {
            viewModel?.actCancel();
        }

        private void next_click(object sender, RoutedEventArgs e)
        {
            viewModel?.actNext();
        }

        private void back_click(object sender, RoutedEventArgs e)
        {
            viewModel?.actBack();
        }

        private void hotkey_click(object sender, RoutedEventArgs e)
        {
            viewModel?.hotkey.capture();
        }

        private void setIndicatorScale(int discrete)
        {
            if (previewTransform == null)
            {
                previewTransform = new ScaleTransform();
                indicatorPreview.RenderTransform = previewTransform;
            }
            IndicatorScale.preview(previewTransform, discrete);
        }

        private void control_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            GameChatConfigVM dataContext = e.NewValue as GameChatConfigVM;
            // A scale of 0 creates no transform, so the preview keeps its unscaled layout.
            if (dataContext != null && dataContext.indicatorScale != 0)
            {
                setIndicatorScale(dataContext.indicatorScale);
            }
        }

        private void indicatorScale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider snaps to whole ticks between -3 and 4, so the cast never overflows.
            setIndicatorScale(checked((int)e.NewValue));
        }

        internal void showTextPreviews()
        {
            textPreviews = true;
        }

        private void textScale_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!textPreviews)
                return;

            if (textWindow == null)
            {
                // The preview window is owned by whichever window contains this control, and it is
                // placed next to that window.
                Window owner = Window.GetWindow(this);
                textWindow = new TranscribedTextWindow(owner);
            }
            // The checked cast throws OverflowException if the slider value is outside the sbyte
            // range.
            textWindow.setTextScale(checked((sbyte)e.NewValue));
            textWindow.showText("Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat.");
        }

        private void control_Loaded(object sender, RoutedEventArgs e)
        {
            indicatorPreviewVM.startTimer();
        }

        private void control_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the field after disposal lets a later text preview create a fresh window.
            textWindow?.Dispose();
            textWindow = null;
            indicatorPreviewVM?.stopTimer();
        }
    }
}
