/*
 * Drives a round indicator whose fill colour shows one of five states. Setting State either paints
 * a steady colour or starts a DispatcherTimer whose ticks switch between a bright and a dim shade
 * of red or green. The setter and the tick handler share the state field and the isOn phase flag.
 * The timer is stopped whenever a steady state is chosen, so no later tick can overwrite that
 * colour.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Elrivia.OptiToolsStudio
{
    /// <summary>
    /// Interaction logic for LedControl.xaml
    /// </summary>
    public partial class LedControl
    {
        #region Fields
        /// <summary>
        /// Half period of a blink in milliseconds: the fill changes every 500 ms, so one
        /// bright-plus-dim cycle lasts 1 s.
        /// </summary>
        private const double FlashInterval = 500.0;

        private readonly Brush greenOffFillBrush;

        private readonly Brush greenOnFillBrush;

        private readonly Brush greyOffFillBrush;

        private readonly Brush redOffFillBrush;

        private readonly Brush redOnFillBrush;

        private readonly DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// Blink phase that the tick handler flips on every tick; true means the bright brush was
        /// drawn last.
        /// </summary>
        private bool isOn = true;

        private States state;
        #endregion //Fields

        #region Constructors
        public LedControl()
        {
            InitializeComponent();

            timer.Interval = TimeSpan.FromMilliseconds(FlashInterval);
            // DispatcherTimer raises Tick on the dispatcher thread that created it, so the handler
            // can set the ellipse Fill directly.
            timer.Tick += OnTimerTick;

            // Each colour has a bright on brush with channel 0xFF and a dim off brush at 0x80;
            // grey is used only for Off.
            greyOffFillBrush = new SolidColorBrush(Color.FromRgb(0x80, 0x80, 0x80));
            redOnFillBrush = new SolidColorBrush(Color.FromRgb(0xFF, 0x00, 0x00));
            redOffFillBrush = new SolidColorBrush(Color.FromRgb(0x80, 0x00, 0x00));
            greenOnFillBrush = new SolidColorBrush(Color.FromRgb(0x00, 0xFF, 0x00));
            greenOffFillBrush = new SolidColorBrush(Color.FromRgb(0x00, 0x80, 0x00));
        }
        #endregion //Constructors

        #region Enumerations
        public enum States
        {
            /// <summary>
            /// The LED is off.
            /// </summary>
            Off = 0,

            /// <summary>
            /// The LED is red.
            /// </summary>
            Red = 1,

            /// <summary>
            /// The LED is green.
            /// </summary>
            Green = 2,

            /// <summary>
            /// The LED is flashing red.
            /// </summary>
            FlashingRed = 3,

            /// <summary>
            /// The LED is flashing green.
            /// </summary>
            FlashingGreen = 4
        }
        #endregion

        #region Setters

        public States State
        {
            get => state;
            set
            {
                state = value;

                // Steady states stop the timer before painting. Flashing states start it and paint
                // the bright shade first, and the tick handler then supplies the dim one.
                switch (state)
                {
                    case States.Off:
                        timer.Stop();
                        ledEllipse.Fill = greyOffFillBrush;
                        break;
                    case States.Red:
                        timer.Stop();
                        ledEllipse.Fill = redOnFillBrush;
                        break;
                    case States.Green:
                        timer.Stop();
                        ledEllipse.Fill = greenOnFillBrush;
                        break;
                    case States.FlashingRed:
                        timer.Start();
                        ledEllipse.Fill = redOnFillBrush;
                        break;
                    case States.FlashingGreen:
                        timer.Start();
                        ledEllipse.Fill = greenOnFillBrush;
                        break;
                    // Reached only by a value cast from an integer outside 0 to 4, such as
                    // (States)7.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
        #endregion //Setters

        #region Callbacks

        private void OnTimerTick(object sender, EventArgs eventArguments)
        {
            if (isOn)
            {
                isOn = false;
                // Any state other than FlashingGreen takes the red shades here, which covers
                // FlashingRed, the only other state that runs the timer.
                ledEllipse.Fill = state == States.FlashingGreen ? greenOffFillBrush : redOffFillBrush;
            }
            else
            {
                isOn = true;
                ledEllipse.Fill = state == States.FlashingGreen ? greenOnFillBrush : redOnFillBrush;
            }
        }
        #endregion //Callbacks
    }
}
