namespace Cyritia.Main.Mobile.Driver.Services
{
    /// <summary>
    /// The platform's soft keyboard watcher; resolved by the scan page, which calls no member.
    /// </summary>
    public interface IKeyboardService
    {
    }
}
