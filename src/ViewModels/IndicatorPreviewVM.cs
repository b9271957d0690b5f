/*
 * Previews the indicator by stepping through four chat states once a second on a dispatcher timer
 * and raising chatState change on every tick. The timer starts in the constructor and can be
 * stopped and restarted.
 */
using EngineCommon;
using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace GameChat.ViewModels
{
	public sealed class IndicatorPreviewVM: INotifyPropertyChanged
	{
		byte stateIndex;

		public eGameChatState chatState => states[ stateIndex ];

		public event PropertyChangedEventHandler PropertyChanged;

		readonly eGameChatState[] states = new eGameChatState[]
		{
			eGameChatState.Idle,
			eGameChatState.Recording,
			eGameChatState.Transcribing,
			eGameChatState.Error,
		};

		readonly DispatcherTimer timer = new DispatcherTimer();
		readonly PropertyChangedEventArgs pceaChatState = new PropertyChangedEventArgs( nameof( chatState ) );

		public IndicatorPreviewVM()
		{
			timer.Interval = TimeSpan.FromSeconds( 1 );
			timer.Tick += timer_Tick;
			timer.Start();
		}

		void timer_Tick( object sender, EventArgs e )
		{
			stateIndex++;
			// Masking with 3 wraps the index within the four-entry array: 3 becomes 4, which masks
			// to 0.
			stateIndex &= 3;
			PropertyChanged?.Invoke( this, pceaChatState );
		}

		internal void startTimer()
		{
			timer.Start();
		}

		internal void stopTimer()
		{
			timer.Stop();
		}
	}
}
