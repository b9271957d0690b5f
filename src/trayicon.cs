  /*
   * Adds a notification area icon for a window and listens to that window's messages. A
   * right-button release on the icon opens the menu, and menu commands are passed to the handler
   * for restore, return to configuration or quit. Dispose removes the icon if it was added, stops
   * listening and releases the icon handle.
   */
  using ModelDownloader.Tray;
  using System;
  using System.Windows;
  using Whisper;

  namespace GameChat;

  internal sealed class TrayIcon : IDisposable, iWindowMessageHook
  {
    readonly Window window;
    readonly iTrayMenuHandler handler;
    IconHandle iconHandle;
    NotifyIconData iconData;
    public bool added { get; private set; }

    const string baseTooltip =
      "Game chat transcribe" +
        "\n" +
      "Right click for context menu";

    internal const int msgTrayIcon = 1025;
    const int msgRightButtonUp = 517;
    const int msgCommand = 273;
    internal const ushort idRestore = 1001;
    internal const ushort idReturnToConfig = 1002;
    internal const ushort idQuitApplication = 1003;

    public TrayIcon(Window window, iTrayMenuHandler handler)
    {
      this.window = window;
      this.handler = handler;
      window.subscribe(this);
      var hwnd = window.handle();
      iconData = NotifyIconData.CreateDefault(hwnd);
      iconHandle = IconHandle.getIconHandle(hwnd);
      iconData.IconHandle = iconHandle;
      iconData.IconState = IconState.Visible;
      // The state member must be marked valid or the shell ignores IconState.
      iconData.ValidMembers |= IconDataMembers.State;
      iconData.ToolTipText = baseTooltip;
      added = WinApi.Shell_NotifyIconW(NotifyCommand.Add, ref iconData);
    }

    public void Dispose()
    {
      // The icon is removed only if adding it succeeded, and the flag is cleared first so a second
      // Dispose does not remove it again.
      if (added)
      {
        added = false;
        WinApi.Shell_NotifyIconW(NotifyCommand.Delete, ref iconData);
      }
      window.unsubscribe(this);
      iconHandle.Dispose();
    }

    static ushort loword(nint i) => unchecked((ushort)(i & 0xffff));

    nint? iWindowMessageHook.windowMessageHook(nint hwnd, int message, nint wParam, nint lParam)
    {
      // For tray icon messages the mouse event is in the low word of lParam, and for commands the
      // menu id is in the low word of wParam; handled messages return 0 and all others return
      // null.
      if (message == msgTrayIcon && loword(lParam) == msgRightButtonUp)
      {
        WinApi.showMenu(hwnd);
        return 0;
      }
      if (message == msgCommand)
      {
        switch (loword(wParam))
        {
        case idRestore:
          handler.restoreMouse();
          return 0;
        case idReturnToConfig:
          handler.returnToConfig();
          return 0;
        case idQuitApplication:
          handler.quitApplication();
          return 0;
        }
      }
      return null;
    }
  }
