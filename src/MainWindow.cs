  /*
   * Runs a step-by-step flow inside contentRoot: it loads a transcription model, gathers capture
   * settings, gathers chat settings, and then runs the chat session in a separate indicator
   * window. The nested loops in gameChatMain let the user go back: a null chat config returns to
   * capture config, and a null capture config disposes the engine and returns to model loading.
   * The flow has no normal exit and ends only when an exception escapes. The Loaded handler then
   * closes the window, and it shows a message unless the exception is a TaskCanceledException.
   */
  using Speech2Text;
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Threading.Tasks;
  using EngineCommon;
  using GameChat.ViewModels;
  using GameChat.Views;
  using System.Windows.Markup;
  using Whisper;
  using System.Windows.Threading;
  using Whisper.Views;
  using EngineCommon.ViewModels;

  namespace GameChat;

  public partial class MainWindow : Window
  {
    public MainWindow()
    {
      InitializeComponent();
      EngineCommon.Startup.setEvaluationTitle(this);
    }

    bool rootLoaded = false;
    private async void contentRoot_Loaded(Object sender, RoutedEventArgs e)
    {
      // Loaded can fire again when the window is reloaded, so the flag stops a second flow from
      // starting.
      if (rootLoaded) return;
      rootLoaded = true;

      Task task;

      // Catches failures raised before gameChatMain first awaits, such as building the view model;
      // later failures surface at the await below.
      try
      {
        var viewModelConfig = new MainWindowVM(this);
        task = gameChatMain(viewModelConfig);
      }
      catch (Exception ex)
      {
        var msg = "Unable to initialise the application.\n" + ex.Message;
        MessageBox.Show(this, msg, "Operation failed", MessageBoxButton.OK, MessageBoxImage.Warning);
        Close();
        return;
      }

      try
      {
        await task;
      }
      catch (TaskCanceledException) { Close(); }
      catch (Exception ex)
      {
        var msg = ex.Message;
        MessageBox.Show(this, msg, "Operation failed", MessageBoxButton.OK, MessageBoxImage.Warning);
        Close();
      }
    }

    async Task<TranscribeEngine> loadModel(ViewModels.MainWindowVM viewModel, bool loadLastModel)
    {
      using var vm = viewModel.modelConfig();
      // The stored model is tried only when the caller asks for it and one exists; any failure is
      // swallowed and the config screen below is shown instead.
      if (loadLastModel && vm.hasLastModel)
      {
        {
          var content = new LoadLastModelView();
          content.DataContext = vm;
          content.setMessage($"Loading {vm.lastModelName}…");
          contentRoot.Child = content;
        }

        // If it fails, ignore it.
        try
        {
          return await vm.loadLastModel();
        }
        catch { }
      }
      
      {
        var content = new ModelConfigView();
        content.DataContext = vm;
        contentRoot.Child = content;
        return await vm.task;
      }
    }

    async Task<EngineChatOptions?> captureConfig(ViewModels.MainWindowVM viewModel, TranscribeEngine transcribe, bool skip)
    {
      using var vm = viewModel.captureConfig(transcribe);
      // Returns the stored settings without showing the view only when the caller allows skipping,
      // the settings ask for it and canSkip agrees.
      if (skip) if (vm.skipCaptureConfig) if (vm.canSkip()) return vm.makeResult();
      var content = vm.createView();
      content.DataContext = vm;
      contentRoot.Child = content;
      // The backup is disposed when this method returns, after the await, so the resizable 800 by
      // 450 layout lasts only while this view is shown.
      using var backup = new WindowStateBackup(this);
      ResizeMode = ResizeMode.CanResize;
      SizeToContent = SizeToContent.Manual;
      MinWidth = 800;
      MinHeight = 450;
      Width = 800;
      Height = 450;
      return await vm.task;
    }

    async Task<GameChatConfig?> chatConfig(ViewModels.MainWindowVM viewModel)
    {
      using var vm = viewModel.chatConfig();
      var content = new ChatConfigView();
      content.DataContext = vm;
      contentRoot.Child = content;
      // Background priority runs below layout and render, so the view is laid out before the text
      // previews are shown.
      await Dispatcher.Yield(DispatcherPriority.Background);
      content.showTextPreviews();
      return await vm.task;
    }

    async Task gameChatImpl(ViewModels.MainWindowVM viewModel, TranscribeEngine transcribe, EngineChatOptions captureOptions, GameChatConfig chat)
    {
      using var window = await IndicatorWindow.create();
      using var vm = new GameChatVM(viewModel.registryKey, window, transcribe, captureOptions, in chat);
      // The finally shows the main window again even when the session fails; vm is then disposed
      // before the indicator window.
      viewModel.window.Hide();
      try { await vm.task; }
      finally { viewModel.window.Show(); }
    }

    async Task gameChatMain(MainWindowVM viewModel)
    {
      using var ac = viewModel;
      var loadLast = true;
      var skip = true;
      while (true)
      {
        using var transcribe = await loadModel(viewModel, loadLast);
        while (true)
        {
          var captureConfig = await this.captureConfig(viewModel, transcribe, skip);
          if (captureConfig == null)
            break;
          while (true)
          {
            var chatConfig = await this.chatConfig(viewModel);
            if (chatConfig == null) break;
            await gameChatImpl(viewModel, transcribe, captureConfig, chatConfig.Value);
          }
          // Auto-skipping here and auto-loading below apply only to the first pass, so after any
          // return to an earlier screen the user sees that screen.
          skip = false;
        }
        loadLast = false;
      }
    }

    private void window_Closed(object sender, EventArgs e)
    {
      PendingTask.cancel();
    }
  }
