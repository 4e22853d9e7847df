/*
 * Adapts a ProgressControl's bar and text label to IScopeProgressControl so a download poller can
 * show progress. The bound setters keep Minimum ≤ Current ≤ Maximum by moving the other values
 * along. Each change to Current or Message, and each real change to IsEnabled, pumps the message
 * loop so the form repaints during long work.
 */
using System.Windows.Forms;
using DriveSupport;
using Elrivia.Scope;

namespace Elrivia.OptiToolsStudio
{
	/// <summary>
	/// Class implements the necessary Polling interface to display progress of 
	/// a parameter download in the Progress control.
	/// </summary>
	internal class PollerProgressIndicator : IScopeProgressControl
	{
		private readonly ProgressControl progressControl;
		private bool isEnabled;

		public PollerProgressIndicator(ProgressControl progressControl)
		{
			this.progressControl = progressControl;
			progressControl.progressBar.Value = 0;
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set
			{
				if (value != isEnabled)
				{
					isEnabled = value;

					Application.DoEvents();
				}
			}
		}

		public int Minimum
		{
			get { return (int) progressControl.progressBar.Minimum; }
			set
			{
				if (value > Maximum)
				{
					Maximum = value;
				}

				if (Current < value)
				{
					Current = value;
				}

				progressControl.progressBar.Minimum = value;
			}
		}

		public int Maximum
		{
			get { return (int) progressControl.progressBar.Maximum; }
			set
			{
				if (value < Minimum)
				{
					Minimum = value;
				}

				if (Current > value)
				{
					Current = value;
				}

				progressControl.progressBar.Maximum = value;
			}
		}

		public int Current
		{
			get { return (int) progressControl.progressBar.Value; }
			set
			{
				progressControl.progressBar.Value = value;

				// A Maximum of zero or less blanks the text and avoids dividing by zero.
				if (Maximum > 0)
				{
					// Percent uses Maximum alone with integer division, e.g. Current 30, Maximum
					// 120 gives 25%.
					int indicatorValue = value*100/Maximum;
					progressControl.progressText.Text = indicatorValue + "%";
				}
				else
				{
					progressControl.progressText.Text = "";
				}

				Application.DoEvents();
			}
		}


		public string Message 
		{
			set
			{
				// Shares the label with Current's percentage, so the next Current update replaces
				// this message.
				progressControl.progressText.Text = value;

				Application.DoEvents();
			}
		}
	}
}
