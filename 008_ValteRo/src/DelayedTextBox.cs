using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ValteRo
{
	/// <summary>
	/// A TextBox whose TextChanged is raised once the user has stopped typing for a short delay,
	/// so that handlers storing or parsing the text do not run on every key stroke.
	/// </summary>
	public class DelayedTextBox : TextBox
	{
		private readonly DispatcherTimer _timer;
		private TextChangedEventArgs _pendingArgs;

		public DelayedTextBox()
		{
			_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
			_timer.Tick += (sender, e) =>
			{
				_timer.Stop();
				base.OnTextChanged(_pendingArgs);
			};
		}

		protected override void OnTextChanged(TextChangedEventArgs e)
		{
			_pendingArgs = e;
			_timer.Stop();
			_timer.Start();
		}
	}
}
