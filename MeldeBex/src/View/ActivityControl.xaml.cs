/*
 * Draws a busy indicator: a ring of small dots that sweep around the control's centre one after
 * another, fade out, and start again. The constructor sets default sizes and timing into
 * dependency properties, which markup may override. The first Loaded event reads those values once
 * and builds one Ellipse per dot on LayoutRoot. Each dot gets a rotation animation and an opacity
 * animation that repeat forever. Every dot runs the same key-frame path shifted by a small per-dot
 * delay, so all dots share one period of Cycle seconds and stay in step; changing the properties
 * after load does not rebuild the dots.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace MeldeBex.View
{
    /// <summary>
    /// Interaction logic for ActivityControl.xaml
    /// </summary>
    public partial class ActivityControl : UserControl
    {
        /// <summary>
        /// Registered without metadata, so there is no change callback and the default is false;
        /// the value matters only when Loaded reads it to choose rainbow brushes or Foreground.
        /// </summary>
        public static readonly DependencyProperty RainbowProperty
            = DependencyProperty.Register("Rainbow", typeof(Boolean), typeof(ActivityControl));

        /// <summary>
        /// Number of dots built at load; the type default is 0, and 0 or less builds no dots at
        /// all.
        /// </summary>
        public static readonly DependencyProperty DotsProperty
            = DependencyProperty.Register("Dots", typeof(Int32), typeof(ActivityControl));

        public static readonly DependencyProperty DotSizeProperty
            = DependencyProperty.Register("DotSize", typeof(Int32), typeof(ActivityControl));

        /// <summary>
        /// Gap in pixels between the control's top edge and the dots' path; it shrinks the orbit
        /// radius to Width / 2 - Border.
        /// </summary>
        public static readonly DependencyProperty BorderProperty
            = DependencyProperty.Register("Border", typeof(Int32), typeof(ActivityControl));

        /// <summary>
        /// Length in seconds of one full animation period; every key time is a fraction of it plus
        /// the dot's stagger delay.
        /// </summary>
        public static readonly DependencyProperty CycleProperty
            = DependencyProperty.Register("Cycle", typeof(Double), typeof(ActivityControl));

        public ActivityControl()
        {
            InitializeComponent();

            // Bindings inside LayoutRoot then resolve against this control's own properties.
            LayoutRoot.DataContext = this;
            Loaded += ActivityControl_Loaded;

            // Values given in markup are applied after the constructor runs, so they replace these
            // defaults before Loaded reads them.
            Dots = 5;
            DotSize = 5;
            Border = 2;
            Width = 48;
            Height = 48;
            Cycle = 5.5;

        }

        private void ActivityControl_Loaded(object sender, RoutedEventArgs args)
        {
            // The dots and their endless animations are built on the first Loaded only; a later
            // Loaded, when the control is put back into the tree, keeps them.
            Loaded -= ActivityControl_Loaded;

            // The dot geometry below uses Width for both axes, so the pivot lands at the centre
            // only when the control is square.
            Height = Width; // Enforce a 1:1 ratio

            // Create our animation easing characteristics - for our spinning dot animation.
            var ease_in = new CubicEase { EasingMode = EasingMode.EaseIn };
            var ease_out = new CubicEase { EasingMode = EasingMode.EaseOut };
            var ease = new CubicEase { EasingMode = EasingMode.EaseInOut };

            // Create our dots - and animate them.
            List<Ellipse> children = new List<Ellipse>();
            // Stagger between neighbouring dots: with Cycle 5.5 and 5 dots it is 0.11 s, so dot 4
            // starts 0.44 s late. The largest delay is under 0.1 × Cycle, which keeps every
            // staggered key time (at most 0.76 × Cycle plus the delay) before the shared end at
            // Cycle.
            double offset = 0.1 * Cycle / Dots;

            SolidColorBrush[]? rainbow_brushes = null;
            if (Rainbow)
                rainbow_brushes = new[]
                {
                    new SolidColorBrush(Colors.Red),
                    new SolidColorBrush(Colors.Orange),
                    new SolidColorBrush(Colors.Yellow),
                    new SolidColorBrush(Colors.Green),
                    new SolidColorBrush(Colors.Blue),
                    new SolidColorBrush(Colors.Indigo),
                    new SolidColorBrush(Colors.Violet),
                };

            for (int i = 0; i < Dots; i++)
            {
                Brush? brush = null;

                if (Rainbow == true)
                {
                    // Colours repeat every seven dots: dot 7 gets red again and dot 9 gets yellow.
                    brush = rainbow_brushes?[i % rainbow_brushes.Length];
                }
                else
                {
                    // The Foreground brush current at load is stored in the dot, so later changes
                    // to Foreground are not picked up.
                    brush = Foreground;
                }

                // Create our element.
                Ellipse e = new Ellipse
                {
                    Name = "c_" + (i + 1),
                    Width = DotSize,
                    Height = DotSize,
                    Stroke = brush,
                    Fill = brush,
                };

                // Places the dot at the top centre: with Width 48 and DotSize 5, DotSize / 2 is
                // integer 2, so Left = 24 - 2 = 22 and Top = Border = 2.
                Canvas.SetLeft(e, (Width / 2) - (DotSize / 2));
                Canvas.SetTop(e, Border);

                // Create Transform
                RotateTransform t = new RotateTransform
                {
                    CenterX = 0,
                    CenterY = (Width / 2) - Border,
                    Angle = 180
                };

                // The pivot is relative to the dot's top-left corner: CenterY 22 with Top 2 puts
                // it 24 px down, the middle of a 48 px square. The starting Angle of 180 swings
                // the dot from the top to the bottom of its orbit.
                e.RenderTransform = t;

                // Add Element To VIsual Tree (Must Be Done After Setting Top And Left As Some Animations Override Them).
                LayoutRoot.Children.Add(e);

                // Create the animation path.
                DoubleAnimationUsingKeyFrames anim_transform = new DoubleAnimationUsingKeyFrames();

                // No From value is given, so during the dot's delay the angle runs from the base
                // value 180 to 225; dot 0 has no delay and starts at 225.
                anim_transform.KeyFrames.Add(new EasingDoubleKeyFrame
                {
                    Value = 225,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * offset)),
                    EasingFunction = ease_out
                }); // Move To First Position

                anim_transform.KeyFrames.Add(new LinearDoubleKeyFrame
                {
                    Value = 345,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * offset + Cycle * 0.07)),
                }); // Ease From First To Second Position

                anim_transform.KeyFrames.Add(new EasingDoubleKeyFrame
                {
                    Value = 455,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * offset + Cycle * 0.30)),
                    EasingFunction = ease
                }); // Go To Second Position

                anim_transform.KeyFrames.Add(new LinearDoubleKeyFrame
                {
                    Value = 690,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * offset + Cycle * 0.39)),
                }); // Ease From Second To Third Position

                anim_transform.KeyFrames.Add(new EasingDoubleKeyFrame
                {
                    Value = 815,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * offset + Cycle * 0.70)),
                    EasingFunction = ease_out
                }); // Go To Third Position

                anim_transform.KeyFrames.Add(new EasingDoubleKeyFrame
                {
                    Value = 945,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * offset + Cycle * 0.75)),
                    EasingFunction = ease_out
                }); // Go Off Screen Third Position

                anim_transform.KeyFrames.Add(new EasingDoubleKeyFrame
                {
                    Value = 945,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * offset + Cycle * 0.76)),
                    EasingFunction = ease_out
                }); // Off screen

                anim_transform.KeyFrames.Add(new LinearDoubleKeyFrame
                {
                    Value = 945,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * offset + Cycle * 0.76)),
                }); // Static while loading

                // Fixing the last key time at Cycle makes each dot's animation last exactly Cycle
                // seconds whatever its delay, so the dots repeat together. 945 is 225 plus two
                // full turns, the same screen position as the first frame.
                anim_transform.KeyFrames.Add(new LinearDoubleKeyFrame
                {
                    Value = 945,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(Cycle)),
                }); // Static while loading

                anim_transform.RepeatBehavior = RepeatBehavior.Forever;

                // Create the opacity animation.
                DoubleAnimationUsingKeyFrames anim_opacity = new DoubleAnimationUsingKeyFrames();

                // Opacity follows the same stagger: the dot stays fully visible until 0.70 ×
                // Cycle, drops linearly to 0 by 0.76 × Cycle (when the rotation reaches its
                // resting angle), and stays hidden until the period ends.
                anim_opacity.KeyFrames.Add(new EasingDoubleKeyFrame
                {
                    Value = 1,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * offset)),
                    EasingFunction = ease_out
                }); // Visible At Start

                anim_opacity.KeyFrames.Add(new EasingDoubleKeyFrame
                {
                    Value = 1,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * offset + Cycle * 0.70)),
                    EasingFunction = ease_out
                }); // Remain visible for some time.

                anim_opacity.KeyFrames.Add(new LinearDoubleKeyFrame
                {
                    Value = 0,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(i * offset + Cycle * 0.76)),
                }); // Instantly invisible.

                anim_opacity.KeyFrames.Add(new LinearDoubleKeyFrame
                {
                    Value = 0,
                    KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(Cycle))
                }); // Remain invisible for the rest of the duration.

                anim_opacity.RepeatBehavior = RepeatBehavior.Forever;

                children.Add(e);
                // The rotation runs on the transform's Angle and the opacity on the ellipse. Both
                // start at once with the same period, so they stay aligned on every repeat.
                t.BeginAnimation(RotateTransform.AngleProperty, anim_transform); // Start The Animation
                e.BeginAnimation(OpacityProperty, anim_opacity); // Start The Animation


            }
        }

        public bool Rainbow
        {
            get { return (Boolean)GetValue(RainbowProperty); }
            set { SetValue(RainbowProperty, value); }
        }

        public Int32 Dots
        {
            get { return (Int32)GetValue(DotsProperty); }
            set { SetValue(DotsProperty, value); }
        }

        public Int32 DotSize
        {
            get { return (Int32)GetValue(DotSizeProperty); }
            set { SetValue(DotSizeProperty, value); }
        }

        public Int32 Border
        {
            get { return (Int32)GetValue(BorderProperty); }
            set { SetValue(BorderProperty, value); }
        }

        public Double Cycle
        {
            get { return (Double)GetValue(CycleProperty); }
            set { SetValue(CycleProperty, value); }
        }
    }
}
