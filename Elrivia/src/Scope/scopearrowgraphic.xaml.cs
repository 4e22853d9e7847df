/*
 * Shows one of four arrow shapes defined in the markup, chosen by ArrowDirection, and lets a
 * single brush colour all four.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Elrivia.Scope
{
    /// <summary>
    /// Interaction logic for ScopeArrowGraphic.xaml
    /// </summary>

    public partial class ScopeArrowGraphic : UserControl
    {
        #region Public Enumerations

        public enum Directions
        {
            Left,
            Right,
            Up,
            Down
        };

        #endregion


        #region Fields

        /// <summary>
        /// Right is only the stored default. The constructor does not run the setter, so the paths
        /// keep the opacities the markup gives them until ArrowDirection is set.
        /// </summary>
        private Directions direction = Directions.Right;

        #endregion


        #region Constructor

        public ScopeArrowGraphic()
        {
            InitializeComponent();
        }

        #endregion


        #region Public Properties

        public Directions ArrowDirection
        {
            get
            {
                return direction;
            }

            set
            {
                direction = value;

                // Exactly one path gets opacity 1 and the others 0, so all four stay in place and
                // only their visibility changes. A value outside the four named members matches no
                // case and leaves the opacities unchanged.
                switch (direction)
                {
                    case Directions.Left:
                    {
                        leftArrowPath.Opacity = 1.0;
                        rightArrowPath.Opacity = 0.0;
                        upArrowPath.Opacity = 0.0;
                        downArrowPath.Opacity = 0.0;
                        break;
                    }

                    case Directions.Right:
                    {
                        leftArrowPath.Opacity = 0.0;
                        rightArrowPath.Opacity = 1.0;
                        upArrowPath.Opacity = 0.0;
                        downArrowPath.Opacity = 0.0;
                        break;
                    }

                    case Directions.Up:
                    {
                        leftArrowPath.Opacity = 0.0;
                        rightArrowPath.Opacity = 0.0;
                        upArrowPath.Opacity = 1.0;
                        downArrowPath.Opacity = 0.0;
                        break;
                    }

                    case Directions.Down:
                    {
                        leftArrowPath.Opacity = 0.0;
                        rightArrowPath.Opacity = 0.0;
                        upArrowPath.Opacity = 0.0;
                        downArrowPath.Opacity = 1.0;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Write-only. Filling all four paths means a later change of direction keeps the same
        /// colour.
        /// </summary>
        public Brush Brush
        {
            set
            {
                leftArrowPath.Fill = value;
                rightArrowPath.Fill = value;
                upArrowPath.Fill = value;
                downArrowPath.Fill = value;
            }
        }

        #endregion
    }
}
