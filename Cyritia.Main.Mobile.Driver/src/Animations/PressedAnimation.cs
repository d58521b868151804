namespace Cyritia.Main.Mobile.Driver.Animations
{
    /// <summary>
    /// Shrinks a pressed view to Scale and back.
    /// </summary>
    public class PressedAnimation
    {
        public double Scale { get; set; } = 0.95;

        public async Task Run(VisualElement view)
        {
            await view.ScaleTo(Scale, 50);
            await view.ScaleTo(1, 50);
        }
    }
}
