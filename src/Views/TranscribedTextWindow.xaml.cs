/*
 * Small floating window that shows text and fades it with an opacity animation. When the animation
 * completes, it clears the text and hides itself. Once the native handle exists it is made
 * non-activating, topmost and click-through. setTextScale multiplies the font size, margin and
 * maximum width that were read from the XAML layout.
 */
using ModelDownloader.Tray;
using System;
using System.Windows;
using System.Windows.Media.Animation;
using Whisper;

namespace GameChat.Views
{
    public partial class TranscribedTextWindow : Window, IDisposable
    {
        private readonly OpacityAnimation animation;
        private readonly Window owner;
        /// <summary>
        /// These defaults serve the parameterless constructor. The owner constructor replaces them
        /// with the values set in XAML.
        /// </summary>
        private readonly double defaultFont = 16;
        private readonly double defaultMargin = 12;
        private readonly double defaultMaxWidth = 320;
        private double currentMultiplier = 1;
        /// <summary>
        /// Stays default until OnSourceInitialized stores the native handle.
        /// </summary>
        private IntPtr hwnd;

        public TranscribedTextWindow()
        {
            InitializeComponent();
            animation = new OpacityAnimation(this);
        }

        internal TranscribedTextWindow(Window owner)
        {
            InitializeComponent();
            animation = new OpacityAnimation(this);
            this.owner = owner;
            defaultFont = textBlock.FontSize;
            defaultMargin = textBlock.Margin.Left;
            defaultMaxWidth = textBlock.MaxWidth;
        }

        /// <summary>
        /// Clearing the text and hiding the window after the fade leaves nothing to show until
        /// showText runs again.
        /// </summary>
        private void animation_Completed(object sender, EventArgs e)
        {
            textBlock.Text = string.Empty;
            this.Hide();
        }

        internal void showText(string text)
        {
            // Stopping the animation and zeroing the opacity keeps old text from flashing.
            // UpdateLayout measures the new text before the window is shown and placed next to its
            // owner.
            animation.stop();
            contentRoot.Opacity = 0;
            textBlock.Text = text;
            this.UpdateLayout();
            this.Show();
            if (owner != null)
            {
                ToastPosition.moveNextTo(this, owner, 6);
            }
            animation.start();
            // Raising the window to the top is skipped while the native handle is still unset.
            if (hwnd != default)
            {
                WinApi.moveToTop(hwnd, true);
            }
        }

        internal void setTextScale(sbyte scale)
        {
            // For example, a multiplier of 1.5 with defaults of 16, 12 and 320 gives a font size
            // of 24, a margin of 18 and a maximum width of 480.
            double multiplier = IndicatorScale.multiplier(scale);
            currentMultiplier = multiplier;
            textBlock.FontSize = multiplier * defaultFont;
            textBlock.Margin = new Thickness(multiplier * defaultMargin);
            textBlock.MaxWidth = multiplier * defaultMaxWidth;
        }

        public void Dispose()
        {
            animation.stop();
            this.Close();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.hwnd = WinAPI.handle(this);
            // The added flags stop the window from taking focus, keep it above other windows and
            // let mouse input pass through to what lies beneath.
            int style = WindowStateBackup.getExtendedStyle(hwnd);
            const int WS_EX_NOACTIVATE = 0x08000000;
            const int WS_EX_TOPMOST = 0x00000008;
            const int WS_EX_TRANSPARENT = 0x00000020;
            style |= WS_EX_NOACTIVATE | WS_EX_TOPMOST | WS_EX_TRANSPARENT;
            WindowStateBackup.setExtendedStyle(hwnd, style);
        }

        private sealed class OpacityAnimation
        {
            private readonly AnimationTimeline timeline;
            private readonly AnimationClock clock;
            private ClockController controller => clock.Controller;

            public OpacityAnimation(TranscribedTextWindow window)
            {
                timeline = (AnimationTimeline)window.Resources["opacityAnimation"];
                // One clock is created and bound to contentRoot's opacity. start rewinds and
                // replays that same clock instead of creating a new one.
                clock = timeline.CreateClock();
                window.contentRoot.ApplyAnimationClock(UIElement.OpacityProperty, this.clock);
            }

            public void stop()
            {
                this.controller.Stop();
            }

            public void start()
            {
                this.controller.Seek(TimeSpan.Zero, TimeSeekOrigin.BeginTime);
                this.controller.Begin();
            }
        }
    }
}
