  namespace GameChat;

  /// <summary>
  /// The commands of the tray icon's menu.
  /// </summary>
  interface iTrayMenuHandler
  {
    void restoreMouse();
    void returnToConfig();
    void quitApplication();
  }
