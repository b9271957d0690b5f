/*
 * Runs a speech-to-text chat session behind a small indicator window, choosing the Voxtral or
 * Whisper session from the engine it is given, and sends each hotkey press to that session.
 * Session callbacks can arrive on any thread. State changes, toasts and new text are therefore
 * posted to the window's dispatcher. Each transcription goes to the clipboard and to a text window
 * that is created on first use. Closing the window, losing the hotkey device or quitting completes
 * the exposed task. The "disable mouse" mode makes the indicator click-through, adds a tray icon
 * to restore it, and is saved in the registry along with the dragged indicator position.
 */
using EngineCommon;
using GameChat.Views;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Voxtral;
using Whisper;
using Whisper.Views;

namespace GameChat.ViewModels
{
	public sealed class GameChatVM: INotifyPropertyChanged, IDisposable, iDictationHotkey, iGameChatSink, iVoxtralChatSink, iTrayMenuHandler
	{
		readonly RegistryKey registryKey;
		readonly IndicatorWindow window;
		IDisposable hotkeyRegistration;
		readonly iGameChatSession chatSession;
		readonly TaskCompletionSource<bool> tcsBack;
		readonly Dispatcher dispatcher;
		readonly IDisposable taskReg;
		readonly sbyte outputTextScale;
		readonly Action<string> pfnNewText;
		TranscribedTextWindow textWindow;
		volatile eGameChatState m_chatState;
		const string nameToolbarPosition = "indicatorPosition";
		readonly Action<string> toastAnimation;
		TrayIcon trayIcon;
		const string valDisableMouse = "disableMouseEvents";

		// WS_EX_NOACTIVATE | WS_EX_TRANSPARENT
		const int clickThroughStyles = 0x08000020;

		/// <summary>
		/// Completes with true when the window closes and false when the hotkey device is lost, and
		/// is canceled by quitApplication.
		/// </summary>
		internal Task task => tcsBack.Task;

		readonly Encoding encoding = Encoding.UTF8;
		readonly PropertyChangedEventArgs pceaState = new PropertyChangedEventArgs( nameof( chatState ) );

		internal GameChatVM( RegistryKey registryKey, IndicatorWindow window, TranscribeEngine transcribe, EngineChatOptions engineOptions, in GameChatConfig chat )
		{
			tcsBack = new TaskCompletionSource<bool>();
			this.registryKey = registryKey;
			this.window = window;
			dispatcher = window.Dispatcher;
			pfnNewText = handleNewText;
			outputTextScale = chat.outputTextScale;
			// Registered before the session is created, so the catch below can release it if
			// session creation throws or the engine kind is unsupported.
			hotkeyRegistration = chat.hotkey.register( window, this );

			try
			{
				if( transcribe.isVoxtral )
				{
					VoxtralChatOptions options = ( (VoxtralOptions)engineOptions ).options;
					chatSession = transcribe.voxtral.gameChatSession( this, ref options );
				}
				else if( transcribe.isWhisper )
				{
					GameChatOptions options = ( (WhisperOptions)engineOptions ).options;
					chatSession = WhisperTranscribeExt.gameChatSession( transcribe.whisper, this, ref options );
				}
				else
					throw new NotSupportedException( "Unsupported transcribe engine" );
			}
			catch
			{
				hotkeyRegistration.Dispose();
				throw;
			}

			// Subscribed only after the session exists, so a constructor that throws leaves no
			// handler on the window.
			window.Closing += window_Closing;

			if( chat.indicatorScale != 0 )
			{
				if( window.Content is FrameworkElement content )
					content.LayoutTransform = IndicatorScale.transform( chat.indicatorScale );
			}

			window.DataContext = this;
			loadIndicatorPosition();
			toastAnimation = window.toastAnimation();

			if( RegistryExt.getBool( registryKey, valDisableMouse ) )
				disableMouse( true );

			taskReg = EngineCommon.ViewModels.PendingTask.register( tcsBack );
		}

		void window_Closing( object sender, CancelEventArgs e )
		{
			( (IDisposable)chatSession ).Dispose();
			// TrySetResult is used so the task stays as it is if it was already completed or
			// canceled.
			tcsBack.TrySetResult( true );
		}

		public void Dispose()
		{
			taskReg.Dispose();
			trayIcon?.Dispose();
			trayIcon = null;
			window.Closing -= window_Closing;
			hotkeyRegistration.Dispose();
			( (IDisposable)chatSession ).Dispose();
			textWindow?.Dispose();
			textWindow = null;
		}

		void iDictationHotkey.handleHotKey()
		{
			chatSession.speechToText();
		}

		void iDictationHotkey.hotkeyDeviceLost()
		{
			// The message box and task completion are posted to the UI thread because this
			// callback may come from another thread.
			Action act = () =>
			{
				MessageBox.Show( window, "The hotkey device disconnected from the system", "Input device disconnected", MessageBoxButton.OK, MessageBoxImage.Exclamation );
				tcsBack.TrySetResult( false );
			};
			dispatcher.BeginInvoke( act );
		}

		void stateChanged( eGameChatState newState, string why )
		{
			// The field is written before notifying, so a binding that reads chatState sees the
			// new value; the why text is not used.
			m_chatState = newState;
			PropertyChangedEventHandler handler = PropertyChanged;
			if( null == handler )
				return;
			if( !dispatcher.CheckAccess() )
			{
				dispatcher.BeginInvoke( handler, this, pceaState );
				return;
			}
			handler( this, pceaState );
		}

		void iGameChatSink.stateChanged( eGameChatState newState, string why ) =>
			stateChanged( newState, why );

		void iVoxtralChatSink.stateChanged( eGameChatState newState, string why ) =>
			stateChanged( newState, why );

		void iGameChatSink.onNewText( in GameChatPointers pointers )
		{
			// A non-default status shows a status toast instead of text, and the method returns
			// without posting any text.
			if( pointers.textStatus != default( eGameChatTextStatus ) )
			{
				showToast( GameChatToastIcons.getIcon( pointers.textStatus ) );
				return;
			}
			GameChatSpans spans = pointers;
			// The UTF-8 bytes are decoded on the calling thread, so only the finished string is
			// posted to the dispatcher.
			string text = Net4Compat.GetString( encoding, spans.textBlob );
			dispatcher.BeginInvoke( pfnNewText, text );
		}

		void iVoxtralChatSink.onNewText( in GameChatWindowInterop metadata, string newText )
		{
			if( metadata.textStatus != default( eGameChatTextStatus ) )
			{
				showToast( GameChatToastIcons.getIcon( metadata.textStatus ) );
				return;
			}
			dispatcher.BeginInvoke( pfnNewText, newText );
		}

		void iVoxtralChatSink.onNewToken() { }

		void handleNewText( string text )
		{
			// Runs on the dispatcher thread because both callers post it through pfnNewText.
			Clipboard.SetText( text );
			showToast( GameChatToastIcons.pasteIcon );
			// The text window is created once with the configured scale and reused for every later
			// text.
			if( null == textWindow )
			{
				textWindow = new TranscribedTextWindow( window );
				textWindow.setTextScale( outputTextScale );
			}
			textWindow.showText( text );
		}

		public eGameChatState chatState => m_chatState;

		public event PropertyChangedEventHandler PropertyChanged;

		internal void mouseLeftDown()
		{
			// After dragging, the window is pulled back onto a screen, then the corrected position
			// is saved for loadIndicatorPosition on the next start.
			window.DragMove();
			WindowScreenHelper.moveIntoScreen( window );
			WindowPosition position = new WindowPosition( window );
			position.save( registryKey, nameToolbarPosition );
		}

		bool loadIndicatorPosition()
		{
			// When nothing is saved, the method returns false and the window keeps its own
			// placement.
			WindowPosition? position = WindowPosition.load( registryKey, nameToolbarPosition );
			if( position.HasValue )
			{
				position.Value.apply( window );
				return true;
			}
			return false;
		}

		void showToast( string icon )
		{
			if( !dispatcher.CheckAccess() )
			{
				dispatcher.BeginInvoke( toastAnimation, icon );
				return;
			}
			toastAnimation( icon );
		}

		void iTrayMenuHandler.returnToConfig()
		{
			window.Close();
		}

		internal void disableMouse( bool skipRegistry = false )
		{
			if( null == trayIcon )
				trayIcon = new TrayIcon( window, this );
			hitTestVisible = false;
			// The notification lets bound views stop taking mouse hits, and the extended style
			// then lets clicks pass through to windows underneath.
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( hitTestVisible ) ) );
			adjustWindowStyle( true );
			if( !skipRegistry )
				RegistryExt.setBool( registryKey, valDisableMouse, true );
		}

		void iTrayMenuHandler.restoreMouse()
		{
			RegistryExt.setBool( registryKey, valDisableMouse, false );
			trayIcon?.Dispose();
			trayIcon = null;
			hitTestVisible = true;
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( nameof( hitTestVisible ) ) );
			adjustWindowStyle( false );
		}

		void adjustWindowStyle( bool disableMouse )
		{
			IntPtr hwnd = WinAPI.handle( window );
			int style = WindowStateBackup.getExtendedStyle( hwnd );
			// With disableMouse true, OR sets both bits of 0x08000020; with false, AND with the
			// complement clears only those two bits and keeps the others.
			if( disableMouse )
				style |= clickThroughStyles;
			else
				style &= ~clickThroughStyles;
			WindowStateBackup.setExtendedStyle( hwnd, style );
		}

		public bool hitTestVisible { get; private set; } = true;

		public void quitApplication()
		{
			// Cancels the task instead of completing it, so awaiting code can tell quitting apart
			// from closing the window.
			tcsBack.TrySetCanceled();
		}
	}
}
