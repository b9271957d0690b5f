  /*
   * Places a toast window beside an owner window while keeping it inside the working area of the
   * owner's monitor. The working area is scaled from device pixels to WPF units, and the free
   * space on each side of the owner is reduced by the margin. The sides are then tried in this
   * order: below, right, left, above. On the other axis the toast is centered on the owner and
   * shifted to stay on screen; if no side has room, the toast is left where it is.
   */
  using ModelDownloader.Tray;
  using System.Windows;
  using System.Windows.Interop;
  using Whisper;

  namespace GameChat;

  static class ToastPosition
  {
    static Rect rect(this Window window)
    {
      Rect rect = new();
      rect.X = window.Left;
      rect.Y = window.Top;
      rect.Width = window.ActualWidth;
      rect.Height = window.ActualHeight;
      return rect;
    }

    static Rect rectMonitor(this Window window)
    {
      // WorkingArea is in device pixels and excludes the taskbar; TransformFromDevice converts it
      // to WPF units, so at 150% scaling M11 is about 0.667 and 1920 pixels become 1280 units.
      // Without a presentation source the scale stays 1.
      System.Drawing.Rectangle mon = System.Windows.Forms.Screen.FromHandle(window.handle()).WorkingArea;

      var winPresentation = PresentationSource.FromVisual(window);
      double scaleX = 1;
      double scaleY = 1;
      if (winPresentation?.CompositionTarget?.TransformFromDevice is System.Windows.Media.Matrix tform)
      {
        // transform device pixel -> WPF coordinate
        scaleX = tform.M11;
        scaleY = tform.M22;
      }

      Rect monitor = new();
      monitor.X = mon.X * scaleX;
      monitor.Y = mon.Y * scaleY;
      monitor.Width = mon.Width * scaleX;
      monitor.Height = mon.Height * scaleY;
      return monitor;
    }

    /// <summary>
    /// Each side is positive while inner lies inside outer and negative where inner sticks out past
    /// it.
    /// </summary>
    static Thickness freeSpace(Rect inner, Rect outer)
    {
      var t = new Thickness();
      t.Left = inner.Left - outer.Left;
      t.Top = inner.Top - outer.Top;
      t.Right = outer.Right - inner.Right;
      t.Bottom = outer.Bottom - inner.Bottom;
      return t;
    }

    static Thickness subtract(Thickness t, double v)
    {
      t.Left -= v;
      t.Top -= v;
      t.Right -= v;
      t.Bottom -= v;
      return t;
    }

    static Size size(this Window window)
    {
      Size s = new();
      s.Width = window.ActualWidth;
      s.Height = window.ActualHeight;
      return s;
    }

    static double multiplyAdd(double a, double b, double c) => a * b + c;

    /// <summary>
    /// Centers size on middle, then pushes it into the monitor range. With middle 500, size 200 and
    /// a 0 to 1920 range the result is 400; with middle 50 it is pushed to 0. A toast larger than
    /// the range is centered on it and overflows equally at both ends.
    /// </summary>
    static double computePosition(double middle, double monMin, double monMax, double size)
    {
      var monAvailable = monMax - monMin;

      double fallback() => multiplyAdd(size - monAvailable, -0.5, monMin);

      if (size >= monAvailable) return fallback();

      var pos = multiplyAdd(size, -0.5, middle);
      var off = 0;
      if (pos < monMin) off |= 1;
      if (pos + size > monMax) off |= 2;
      return off switch
      {
        0 => pos,
        1 => monMin,
        2 => monMax - size,
        _ => fallback(),
      };
    }
    static double computeLeft(in Rect indicator, in Rect monitor, in Size toast)
    {
      return computePosition(
        multiplyAdd(indicator.Width, 0.5, indicator.Left),
        monitor.Left,
        monitor.Right,
        toast.Width
        );
    }

    static double computeTop(in Rect indicator, in Rect monitor, in Size toast)
    {
      return computePosition(
        multiplyAdd(indicator.Height, 0.5, indicator.Top),
        monitor.Top,
        monitor.Bottom,
        toast.Height
        );
    }

    public static void moveNextTo(this Window toastWindow, Window ownerWindow, double margin = 6)
    {
      var indicator = rect(ownerWindow);
      var monitor = rectMonitor(ownerWindow);
      var free = subtract(freeSpace(indicator, monitor), margin);
      var toast = size(toastWindow);

      // Each side is checked against the toast's size along the axis it extends on; for below, an
      // owner bottom of 100 and a margin of 6 give Top 106.
      if (free.Bottom >= toast.Height)
      {
        toastWindow.Top = indicator.Bottom + margin;
        toastWindow.Left = computeLeft(indicator, monitor, toast);
      }
      else if (free.Right >= toast.Width)
      {
        toastWindow.Left = indicator.Right + margin;
        toastWindow.Top = computeTop(indicator, monitor, toast);
      }
      else if (free.Left >= toast.Width)
      {
        toastWindow.Left = indicator.Left - (margin + toast.Width);
        toastWindow.Top = computeTop(indicator, monitor, toast);
      }
      else if (free.Top >= toast.Height)
      {
        toastWindow.Top = indicator.Top - (margin + toast.Height);
        toastWindow.Left = computeLeft(indicator, monitor, toast);
      }
    }
  }
