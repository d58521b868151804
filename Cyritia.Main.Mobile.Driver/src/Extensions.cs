using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;

namespace Cyritia.Main.Mobile.Driver.Extensions
{
    /// <summary>
    /// Extension methods the app's code calls on collections, exceptions, resource keys, commands and views.
    /// </summary>
    public static class Extensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source.ToList())
                action(item);
        }

        public static void LogError(this Exception ex, string message = null) => Util.LogError(ex, message);

        public static string GetLocalized(this string key, params string[] args) => Util.GetLocalized(key, args);

        public static string Localized(this string key, params string[] args) => Util.GetLocalized(key, args);

        public static Task ExecuteAsync(this ICommand command, object parameter)
        {
            if (command is IAsyncRelayCommand asyncCommand)
                return asyncCommand.ExecuteAsync(parameter);
            command.Execute(parameter);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The first element of type T below this one in the visual tree, or null.
        /// </summary>
        public static T FindInChildrenHierarchy<T>(this Element element) where T : Element =>
            element.GetVisualTreeDescendants().Skip(1).OfType<T>().FirstOrDefault();

        /// <summary>
        /// Animates HeightRequest from the current height to height; the result is true when the animation was cancelled.
        /// </summary>
        public static Task<bool> HeightTo(this VisualElement element, double height, uint length = 250, Easing easing = null)
        {
            var done = new TaskCompletionSource<bool>();
            element.Animate(nameof(HeightTo), new Animation(v => element.HeightRequest = v, element.Height, height),
                length: length, easing: easing, finished: (_, cancelled) => done.TrySetResult(cancelled));
            return done.Task;
        }
    }
}
