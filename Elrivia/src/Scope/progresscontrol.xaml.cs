/*
 * Shows a progress bar with a text label in two modes. Continuous mode stops the timer and uses
 * the plain green style. The other mode starts a DispatcherTimer with the glow style; every 0.3 s,
 * while IsRunning is true, the timer moves the bar up by 10 and wraps it to 0. Setting Text or
 * IsRunning restarts the sweep from 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Elrivia.Scope
{
    /// <summary>
    /// Interaction logic for ProgressControl.xaml
    /// </summary>
    public partial class ProgressControl : UserControl
    {
        #region Fields

        private const double TimerInterval = 0.3; // seconds

        // A timer to update the progress bar where we don't know the progress percentage
        private readonly DispatcherTimer timer;

        // Whether we know the progress percentage with any certainty
        private bool isContinuousMode;

        // Whether the operation has been started
        private bool isRunning;

        // Progress bar size, between 0 and 100
        private double progressPercentage;

        #endregion


        #region Constructor

        public ProgressControl()
        {
            InitializeComponent();
            progressText.Text = "";

            // The timer starts only when IsContinuousMode is set to false; until then no ticks
            // occur.
            timer = new DispatcherTimer();
            timer.Tick += HandleTimer;
            timer.Interval = TimeSpan.FromSeconds(TimerInterval);
        }

        #endregion


        #region Public Properties

        public string Text
        {
            get
            {
                return progressText.Text;
            }

            set
            {
                progressText.Text = value;
                progressPercentage = 0.0;
            }
        }

        public bool IsContinuousMode
        {
            get
            {
                return isContinuousMode;
            }

            set
            {
                isContinuousMode = value;

                if (isContinuousMode)
                {
                    timer.Stop();
                    progressBar.Value = 0.0;
                    // FindResource throws if the style key is not found in the resource lookup.
                    progressBar.Style = (Style)FindResource("greenProgressBar");
                }
                else
                {
                    timer.Start();
                    progressBar.Value = 0.0;
                    progressBar.Style = (Style)FindResource("greenGlowProgressBar");
                }
            }
        }

        public bool IsRunning
        {
            get
            {
                return isRunning;
            }

            set
            {
                isRunning = value;
                progressPercentage = 0.0;
            }
        }

        #endregion


        #region Timer Handling

        private void HandleTimer(object sender, EventArgs eventArguments)
        {
            // The bar shows the value stored before this tick's increment, so it runs 0, 10, ...,
            // 100 and then back to 0, because 110 exceeds 100 and is reset. That is an 11-tick
            // cycle of about 3.3 s. While not running, the bar holds the last stored percentage.
            progressBar.Value = progressPercentage;

            if (!isRunning)
            {
                return;
            }

            progressPercentage += 10.0;

            if (progressPercentage > 100.0)
            {
                progressPercentage = 0.0;
            }
        }

        #endregion
    }
}
