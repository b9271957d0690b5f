/*
 * Code-behind for the chat indicator view. It forwards mouse and context-menu actions to
 * GameChatVM and can briefly show an icon using the "animToast" storyboard from its resources.
 */
using GameChat.ViewModels;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace GameChat.Views
{
    public partial class GameChatView
    {
        private readonly StoryboardAnimation animation;

        public GameChatView()
        {
            InitializeComponent();
            animation = new StoryboardAnimation(this);
        }

        private GameChatVM viewModel => this.DataContext as GameChatVM;

        private void ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel?.mouseLeftDown();
        }

        private sealed class StoryboardAnimation
        {
            private readonly GameChatView view;
            private readonly Storyboard storyboard;

            public StoryboardAnimation(GameChatView view)
            {
                this.view = view;
                // The cast throws if the resource is missing or is not a Storyboard.
                this.storyboard = (Storyboard)view.Resources["animToast"];
            }

            public void stop()
            {
                storyboard.Stop(view);
            }

            public void start()
            {
                // Stopping first makes a repeated toast restart from the beginning. Passing true
                // to Begin makes the storyboard controllable, which Stop(view) needs.
                storyboard.Stop(view);
                storyboard.Begin(view, true);
            }
        }

        internal void showToastIcon(string icon)
        {
            // The storyboard is stopped before the text changes, so the new icon appears only in a
            // restarted animation.
            animation.stop();
            tempIcon.Text = icon;
            animation.start();
        }

        private void contextMenuDisableMouse(object sender, RoutedEventArgs e)
        {
            viewModel?.disableMouse(false);
        }

        private void contextMenuClose(object sender, RoutedEventArgs e)
        {
            // This closes the hosting window directly instead of going through the view model.
            Window w = Window.GetWindow(this);
            w.Close();
        }

        private void contextMenuQuit(object sender, RoutedEventArgs e)
        {
            viewModel?.quitApplication();
        }
    }
}
