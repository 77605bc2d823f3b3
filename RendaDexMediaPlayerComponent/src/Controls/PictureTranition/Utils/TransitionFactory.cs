/*
 * Turns a transition choice, given as an enum value or its name, into a Transition object for the
 * picture control. Each constructor picks a host element, either WalkInTransition or
 * WalkoffTransition, and every later call looks up its styles and storyboards by key through that
 * element, so both hosts must supply those keys. The string overload parses the name and hands it
 * to the enum overload, which dispatches to one creator method. Results can be null: for blank,
 * and for spread when the factory was not built for EmTransitionType.Transition.
 */
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Elements;
using RendaDex.Media.PlayerComponent.Controls.PictureTranition.Transitions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RendaDex.Media.PlayerComponent.Controls.PictureTranition.Utils
{
    /// <summary>
    /// Factory class for Transitions.
    /// </summary>
    public class TransitionFactory
    {
        /// <summary>
        /// Default ctor, using WalkInTransition.
        /// </summary>
        public TransitionFactory()
        {
            // The field initializer already leaves mType at EmTransitionType.Transition, so this
            // constructor behaves like the other one called with that type, including allowing the
            // spread effect.
            frameworkElement = new WalkInTransition();
        }

        /// <summary>
        /// Alternative ctor, taking the type of transition to be used.
        /// </summary>
        /// <param name="type"></param>
        public TransitionFactory(EmTransitionType type)
        {
            // Any type other than Transition, whatever its value, selects the WalkoffTransition
            // host. This choice decides which resource set every creator method reads from.
            if (type == EmTransitionType.Transition)
            {
                frameworkElement = new WalkInTransition();
            }
            else
            {
                frameworkElement = new WalkoffTransition();
            }
            // Stored so that CreateSpreadWipeTransition can refuse to build the spread effect for
            // a non-Transition factory.
            mType = type;
        }

        /// <summary>
        /// Creates the transition with top slide in.
        /// </summary>
        /// <returns></returns>
        public Transition CreateTopWipeTransition()
        {
            // All eight wipe creators share the one storyboard key and differ only in the style
            // key, so the style is what sets the direction. FindResource throws if a key cannot be
            // found from the host element, and the casts throw if the resource has another type.
            return new StoryboardTransition
            {
                NewContentStyle = (Style)frameworkElement.FindResource("TopWipeTransitionStyle"),
                NewContentStoryboard = (Storyboard)frameworkElement.FindResource("WipeTransitionStoryboard")
            };
        }

        /// <summary>
        /// Creates the transition with right slide in.
        /// </summary>
        /// <returns></returns>
        public Transition CreateRightWipeTransition()
        {
            return new StoryboardTransition
            {
                NewContentStyle = (Style)frameworkElement.FindResource("RightWipeTransitionStyle"),
                NewContentStoryboard = (Storyboard)frameworkElement.FindResource("WipeTransitionStoryboard")
            };
        }

        /// <summary>
        /// Creates the transition with bottom slide in.
        /// </summary>
        /// <returns></returns>
        public Transition CreateBottomWipeTransition()
        {
            return new StoryboardTransition
            {
                NewContentStyle = (Style)frameworkElement.FindResource("BottomWipeTransitionStyle"),
                NewContentStoryboard = (Storyboard)frameworkElement.FindResource("WipeTransitionStoryboard")
            };
        }

        /// <summary>
        /// Creates the transition with left slide in.
        /// </summary>
        /// <returns></returns>
        public Transition CreateLeftWipeTransition()
        {
            return new StoryboardTransition
            {
                NewContentStyle = (Style)frameworkElement.FindResource("LeftWipeTransitionStyle"),
                NewContentStoryboard = (Storyboard)frameworkElement.FindResource("WipeTransitionStoryboard")
            };
        }

        /// <summary>
        /// Creates the transition with LT to RB slide in.
        /// </summary>
        /// <returns></returns>
        public Transition CreateLT2RBWipeTransition()
        {
            return new StoryboardTransition
            {
                NewContentStyle = (Style)frameworkElement.FindResource("LT2RBWipeTransitionStyle"),
                NewContentStoryboard = (Storyboard)frameworkElement.FindResource("WipeTransitionStoryboard")
            };
        }

        /// <summary>
        /// Creates the transition with RB to LT slide in.
        /// </summary>
        /// <returns></returns>
        public Transition CreateRB2LTWipeTransition()
        {
            return new StoryboardTransition
            {
                NewContentStyle = (Style)frameworkElement.FindResource("RB2LTWipeTransitionStyle"),
                NewContentStoryboard = (Storyboard)frameworkElement.FindResource("WipeTransitionStoryboard")
            };
        }

        /// <summary>
        /// Creates the transition with RT to LB slide in.
        /// </summary>
        /// <returns></returns>
        public Transition CreateRT2LBWipeTransition()
        {
            return new StoryboardTransition
            {
                NewContentStyle = (Style)frameworkElement.FindResource("RT2LBWipeTransitionStyle"),
                NewContentStoryboard = (Storyboard)frameworkElement.FindResource("WipeTransitionStoryboard")
            };
        }

        /// <summary>
        /// Creates the transition with LB to RT slide in.
        /// </summary>
        /// <returns></returns>
        public Transition CreateLB2RTWipeTransition()
        {
            return new StoryboardTransition
            {
                NewContentStyle = (Style)frameworkElement.FindResource("LB2RTWipeTransitionStyle"),
                NewContentStoryboard = (Storyboard)frameworkElement.FindResource("WipeTransitionStoryboard")
            };
        }

        /// <summary>
        /// Creates the transition with horizontal shutter slide in.
        /// </summary>
        /// <returns></returns>
        public Transition CreateShutterHWipeTransition()
        {
            // Both shutter directions reuse ShutterTransitionStoryboard; the horizontal or
            // vertical look comes only from the style.
            return new StoryboardTransition
            {
                NewContentStyle = (Style)frameworkElement.FindResource("HorizontalShutterTransitionStyle"),
                NewContentStoryboard = (Storyboard)frameworkElement.FindResource("ShutterTransitionStoryboard")
            };
        }

        /// <summary>
        /// Creates the transition with vertical shutter slide in.
        /// </summary>
        /// <returns></returns>
        public Transition CreateShutterVWipeTransition()
        {
            return new StoryboardTransition
            {
                NewContentStyle = (Style)frameworkElement.FindResource("VerticalShutterTransitionStyle"),
                NewContentStoryboard = (Storyboard)frameworkElement.FindResource("ShutterTransitionStoryboard")
            };
        }

        /// <summary>
        ///Creates the transition with spread  slide in.
        /// </summary>
        /// <returns></returns>
        public Transition CreateSpreadWipeTransition()
        {
            // Spread is the only effect that also styles and animates the old content, so it needs
            // four resources. It is built only for a Transition-type factory.
            if (mType == EmTransitionType.Transition)
            {
                return new StoryboardTransition
                {
                    OldContentStyle = (Style)frameworkElement.FindResource("SpreadTransitionOldStyle"),
                    OldContentStoryboard = (Storyboard)frameworkElement.FindResource("SpreadTransitionOldStoryboard"),
                    NewContentStyle = (Style)frameworkElement.FindResource("SpreadTransitionNewStyle"),
                    NewContentStoryboard = (Storyboard)frameworkElement.FindResource("SpreadTransitionNewStoryboard")
                };
            }
            else
            {
                // Callers of CreateTransition get this null for spread on a Walkoff factory, the
                // same as for blank.
                return null;
            }
        }

        /// <summary>
        /// Creates a transition randomly.
        /// </summary>
        /// <returns></returns>
        public Transition CreateRandomTransition()
        {
            // A new time-seeded Random is made on each call rather than kept in a field.
            Random random = new Random();
            // Next(n - 2) returns 0 to n - 3, so the two highest ordinals are never picked; with
            // 15 names the index falls in 0 to 12. This relies on the enum values running 0, 1, 2
            // and so on in declaration order.
            int index = random.Next(Enum.GetNames(typeof(EmTransition)).Length - 2);

            // The index is sent back through the enum dispatch, so whatever that value maps to
            // there, including the null cases, is also what a random pick can return.
            return CreateTransition((EmTransition)index);
        }

        /// <summary>
        /// Creates the fade transition.
        /// </summary>
        /// <returns></returns>
        public Transition CreateFadeTransition()
        {
            return new FadeTransition();
        }

        /// <summary>
        /// Maps a transition name, for example one read from settings, to a Transition by way of
        /// the enum overload.
        /// </summary>
        public Transition CreateTransition(string type)
        {
            // Null or empty is treated as blank, so it yields a null transition rather than an
            // exception.
            if (string.IsNullOrEmpty(type))
            {
                type = EmTransition.blank.ToString();
            }
            // Enum.Parse is case-sensitive here, so "Fade" throws ArgumentException while "fade"
            // works. A numeric string such as "3" parses as that value, even one with no named
            // member, and then reaches the default case.
            EmTransition em = (EmTransition)Enum.Parse(typeof(EmTransition), type);
            return CreateTransition(em);
        }

        /// <summary>
        /// Creates the transition.
        /// </summary>
        /// <param name="em">The enum transition type.</param>
        /// <returns></returns>
        public Transition CreateTransition(EmTransition em)
        {
            // Stays null for blank and for any creator that returns null.
            Transition transition = null;
            switch (em)
            {
                case EmTransition.b2t:
                    transition = CreateBottomWipeTransition();
                    break;

                case EmTransition.fade:
                    transition = CreateFadeTransition();
                    break;

                case EmTransition.l2r:
                    transition = CreateLeftWipeTransition();
                    break;

                case EmTransition.lb2rt:
                    transition = CreateLB2RTWipeTransition();
                    break;

                case EmTransition.lt2rb:
                    transition = CreateLT2RBWipeTransition();
                    break;

                case EmTransition.r2l:
                    transition = CreateRightWipeTransition();
                    break;

                case EmTransition.rb2lt:
                    transition = CreateRB2LTWipeTransition();
                    break;

                case EmTransition.rt2lb:
                    transition = CreateRT2LBWipeTransition();
                    break;

                case EmTransition.shutterh:
                    transition = CreateShutterHWipeTransition();
                    break;

                case EmTransition.shutterv:
                    transition = CreateShutterVWipeTransition();
                    break;

                case EmTransition.t2b:
                    transition = CreateTopWipeTransition();
                    break;

                case EmTransition.spread:
                    transition = CreateSpreadWipeTransition();
                    break;

                case EmTransition.random:
                    transition = CreateRandomTransition();
                    break;

                // Blank deliberately leaves transition null, meaning no transition.
                case EmTransition.blank:
                    break;

                // Values with no case, such as an undefined number cast to EmTransition, fall back
                // to a random effect instead of failing.
                default:
                    transition = CreateRandomTransition();
                    break;
            }

            return transition;
        }

        /// <summary>
        /// The resource host chosen by the constructor; every FindResource lookup starts here.
        /// </summary>
        private FrameworkElement frameworkElement;
        /// <summary>
        /// Only read by CreateSpreadWipeTransition.
        /// </summary>
        private EmTransitionType mType = EmTransitionType.Transition;
    }
}
