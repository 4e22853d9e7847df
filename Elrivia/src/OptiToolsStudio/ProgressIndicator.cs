using System.Windows;
using System.Windows.Controls;
using DriveSupport;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// A custom control to show a progress bar and text message.
    /// </summary>
    public class ProgressIndicator : IProgressFeedback
    {
        #region  Members
        /// <summary>
        /// Indicates the hidden state of the Progress bar.
        /// </summary>
        private bool hideProgressBar;

        /// <summary>
        /// A delegate used to raise an event with enable state changes.
        /// </summary>
        /// <param name="isEnabled"></param>
        public delegate void EnableStateChangedEventHandler(bool isEnabled);

        /// <summary>
        /// A delegate used to raise an event with hidden state changes.
        /// </summary>
        public delegate void HideProgressBarStateChangedEventHandler(bool hideProgressBar);

        /// <summary>
        /// Indicates if the Progress bar is enabled for use.
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// The progress bar control attached to this ProgressIndicator.
        /// </summary>
        private readonly ProgressBar progressBar;

        /// <summary>
        /// The text block used to show the % 
        /// </summary>
        private readonly TextBlock progressPercentageTextBlock;

        /// <summary>
        /// The text block control used to display messages attached to this progress bar.
        /// </summary>
        private readonly TextBlock progressTextBlock;

        #endregion

        /// <summary>
        /// Constructor for the Progress Indicator class.
        /// </summary>
        /// <param name="progressTextBlock">The text block that is used to display messages.</param>
        /// <param name="progressBar">The progress bar control.</param>
        /// <param name="progressPercentageTextBlock">The text block that displays the percentage progress done.</param>
        public ProgressIndicator(TextBlock progressTextBlock, ProgressBar progressBar,
            TextBlock progressPercentageTextBlock)
        {
            // Starts in the same state that disabling produces, since isEnabled starts false and
            // the first IsEnabled = true counts as a change.
            this.progressTextBlock = progressTextBlock;
            this.progressBar = progressBar;
            this.progressPercentageTextBlock = progressPercentageTextBlock;

            // Set defaults state.
            progressBar.Visibility = Visibility.Hidden;
            progressBar.Value = 0;
            progressPercentageTextBlock.Text = "";
            progressTextBlock.Text = "";
        }

        #region  Properties
        /// <summary>
        /// Indicates if the progress bar is enabled.
        /// </summary>
        public bool IsEnabled
        {
            // Setting the current value again returns early, so there is no redraw and no event.
            set
            {
                // Check if the value is already set.
                if (value == isEnabled)
                    return;

                // Set it the new value.
                isEnabled = value;
                if (isEnabled)
                {
                    progressBar.Visibility = Visibility.Visible;
                
                }
                else 
                {
                    progressBar.Visibility = Visibility.Hidden;
                    progressBar.Value = 0;
                    progressTextBlock.Text = "";
                    progressPercentageTextBlock.Text = "";
                    // Disabling also clears the hide flag, which raises
                    // HideProgressBarStateChanged before EnableStateChanged.
                    IsVisible = false;
                }

                // Pumps pending window messages so the new state is drawn even while the caller
                // keeps the UI thread busy; event handlers and user input may run re-entrantly
                // during this call.
                System.Windows.Forms.Application.DoEvents();

                // Raise an event indicating the state change.
                if (EnableStateChanged != null)
                {
                    EnableStateChanged(isEnabled);
                }
            }
            get { return isEnabled; }
        }

        /// <summary>
        /// Reads and writes the hideProgressBar flag; setting the value it already holds raises no
        /// event.
        /// </summary>
        public bool IsVisible
        {
            set
            {
                if (value == hideProgressBar)
                    return;

                hideProgressBar = value;
                if (HideProgressBarStateChanged != null)
                {
                    HideProgressBarStateChanged(hideProgressBar);
                }
            }
            get { return hideProgressBar; }
        }

        /// <summary>
        /// Minimum progress bar value.
        /// </summary>
        public int Minimum
        {
            set
            {
                // Keeps Minimum <= Current <= Maximum before the bar's own bound changes; the
                // nested setter receives the same value, so the adjustment stops after one step.
                if (value > Maximum)
                    Maximum = value;

                if (Current < value)
                    Current = value;

                progressBar.Minimum = value;
            }
            get { return (int) progressBar.Minimum; }
        }

        /// <summary>
        /// Maximum progress bar value.
        /// </summary>
        public int Maximum
        {
            set
            {
                // Mirror of Minimum: lowering Maximum below Minimum pulls Minimum and Current down
                // with it.
                if (value < Minimum)
                    Minimum = value;

                if (Current > value)
                    Current = value;

                progressBar.Maximum = value;
            }
            get { return (int) progressBar.Maximum; }
        }

        /// <summary>
        /// Gets and Sets the current progress bar level.
        /// </summary>
        public int Current
        {
            set
            {
                progressBar.Value = value;

                // A Maximum of zero or less shows no percentage, which also avoids dividing by
                // zero.
                if (Maximum > 0)
                {
                    // Percentage is relative to Maximum only and truncates, e.g. 50 of 200 gives
                    // 25% and 199 of 200 gives 99%; with a nonzero Minimum, a bar at Minimum does
                    // not show 0%.
                    int progressPercentage = (value*100)/Maximum;
                    progressPercentageTextBlock.Text = progressPercentage + "%";
                }
                else
                    progressPercentageTextBlock.Text = "";

                System.Windows.Forms.Application.DoEvents();
            }
            get { return (int) progressBar.Value; }
        }

        /// <summary>
        /// Sets the progress bar text message.
        /// </summary>
        public string Message
        {
            set
            {
                progressTextBlock.Text = value;
                System.Windows.Forms.Application.DoEvents();
            }
        }

        public string Title
        {
            set { }
        }
        #endregion

        public event EnableStateChangedEventHandler EnableStateChanged;
        
        public event HideProgressBarStateChangedEventHandler HideProgressBarStateChanged;

        /// <summary>
        /// This indicator never reports a cancellation request.
        /// </summary>
        public bool Cancel => false;
    }
}
