namespace MeldeBex.View
{
    using System;
    using System.Windows;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Animation class for animating GridLength
    /// </summary>
    public class GridLengthAnimation : AnimationTimeline
    {
        /// <summary>
        /// Specify what is "from". If not specified then use current value
        /// </summary>
        public static readonly DependencyProperty FromProperty;

        /// <summary>
        /// Specify what is "to".
        /// </summary>
        public static readonly DependencyProperty ToProperty;

        /// <summary>    Returns the type of the target property.   </summary>
        public override Type TargetPropertyType
        {
            get
            {
                return typeof(GridLength);
            }
        }

        /// <summary>
        /// The unit type of the animated GridLength.
        /// </summary>
        public static readonly DependencyProperty UnitTypeProperty;

        /// <summary>   Creates the instance core. </summary>
        ///
        /// <returns>   The new instance core. </returns>
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        /// <summary>   Static constructor. </summary>
        static GridLengthAnimation()
        {
            FromProperty = DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));
            ToProperty = DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));
            UnitTypeProperty = DependencyProperty.Register("UnitType", typeof(GridUnitType), typeof(GridLengthAnimation), new PropertyMetadata(GridUnitType.Pixel));
        }

        /// <summary>   Gets or sets from. </summary>
        ///
        /// <value> from. </value>
        public GridLength From
        {
            get { return (GridLength)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        /// <summary>   Gets or sets to. </summary>
        ///
        /// <value> to. </value>
        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        /// <summary>   Gets or sets the type of the unit. </summary>
        ///
        /// <value> The type of the unit. </value>
        public GridUnitType UnitType
        {
            get { return (GridUnitType)GetValue(UnitTypeProperty); }
            set { SetValue(UnitTypeProperty, value); }
        }

        /// <summary>   Gets current value. </summary>
        ///
        /// <param name="defaultOriginValue">       The default origin value. </param>
        /// <param name="defaultDestinationValue">  The default destination value. </param>
        /// <param name="animationClock">           The animation clock. </param>
        ///
        /// <returns>   The current value. </returns>
        public override object GetCurrentValue(object defaultOriginValue,
            object defaultDestinationValue, AnimationClock animationClock)
        {
            // From is read as a plain value and is never taken from the current animated value;
            // only the Value part of each length is used and their unit types are ignored.
            double fromVal = ((GridLength)GetValue(FromProperty)).Value;
            double toVal = ((GridLength)GetValue(ToProperty)).Value;
            GridUnitType unitType = (GridUnitType)GetValue(UnitTypeProperty);
            // Both branches interpolate linearly from From to To. Example: From 200, To 50 at
            // progress 0.4 gives 0.6 × 150 + 50 = 140.
            if (fromVal > toVal)
            {
                // The result takes the UnitType property, so a Star target needs UnitType set to
                // Star or it becomes pixels.
                return new GridLength(
                (1 - animationClock.CurrentProgress.Value) * (fromVal - toVal) + toVal, unitType);
            }
            else
            {
                return new GridLength(
                        animationClock.CurrentProgress.Value * (toVal - fromVal) + fromVal, unitType);
            }
        }
    }
}
