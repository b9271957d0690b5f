  /*
   * Takes a snapshot of a window's sizing, style, topmost, taskbar and hit-test settings, plus its
   * native extended style, when it is constructed, and writes them back on Dispose. This lets a
   * using block change them for a limited time. The window must already have a handle when the
   * backup is created.
   */
  using System;
  using System.Windows;
  using Whisper;

  namespace GameChat;

  readonly struct WindowStateBackup : IDisposable
  {
    readonly Window window;
    readonly ResizeMode resizeMode;
    readonly SizeToContent sizeToContent;
    readonly object minWidth;
    readonly object minHeight;
    readonly WindowStyle windowStyle;
    readonly bool topmost;
    readonly bool showInTaskbar;
    readonly bool hitTestVisible;

    readonly nint hwnd;
    readonly int extendedStyle;

    public WindowStateBackup(Window window)
    {
      this.window = window;
      hwnd = window.handle();
      extendedStyle = getExtendedStyle(hwnd);

      resizeMode = window.ResizeMode;
      sizeToContent = window.SizeToContent;

      // These are read as raw property values rather than doubles, so Dispose writes back exactly
      // what was stored.
      minWidth = window.GetValue(FrameworkElement.MinWidthProperty);
      minHeight = window.GetValue(FrameworkElement.MinHeightProperty);
      windowStyle = window.WindowStyle;
      topmost = window.Topmost;
      showInTaskbar = window.ShowInTaskbar;
      hitTestVisible = window.IsHitTestVisible;
    }

    public void Dispose()
    {
      window.ResizeMode = resizeMode;
      window.SizeToContent = sizeToContent;
      window.SetValue(FrameworkElement.MinWidthProperty, minWidth);
      window.SetValue(FrameworkElement.MinHeightProperty, minHeight);
      window.WindowStyle = windowStyle;
      window.Topmost = topmost;
      window.ShowInTaskbar = showInTaskbar;
      window.IsHitTestVisible = hitTestVisible;
      // Applied after the WPF properties, whose setters can also change the native window style,
      // so the saved bits are what remain.
      setExtendedStyle(hwnd, extendedStyle);
    }

    const int GWL_EXSTYLE = -20;

    public static int getExtendedStyle(nint hwnd)
    {
      return InputUtils.GetWindowLongW(hwnd, GWL_EXSTYLE);
    }

    public static void setExtendedStyle(nint hwnd, int style)
    {
      InputUtils.SetWindowLongW(hwnd, GWL_EXSTYLE, style);
    }
  }
