/*
 * Attaches a tap recognizer to the view and, on every tap, awaits the press animation on that same
 * view; detaching removes the recognizer again.
 */
using Cyritia.Main.Mobile.Driver.Animations;

namespace Cyritia.Main.Mobile.Driver.Behaviors
{
    /// <summary>
    /// Plays AnimationType on the view each time it is tapped.
    /// </summary>
    public class AnimatePress : Behavior<View>
    {
        private readonly TapGestureRecognizer _tap = new();

        public PressedAnimation AnimationType { get; set; } = new();

        protected override void OnAttachedTo(View view)
        {
            base.OnAttachedTo(view);
            // AnimationType is read when the tap fires, so replacing it after attaching takes
            // effect on the next tap.
            _tap.Tapped += async (_, _) => await AnimationType.Run(view);
            view.GestureRecognizers.Add(_tap);
        }

        protected override void OnDetachingFrom(View view)
        {
            view.GestureRecognizers.Remove(_tap);
            base.OnDetachingFrom(view);
        }
    }
}
