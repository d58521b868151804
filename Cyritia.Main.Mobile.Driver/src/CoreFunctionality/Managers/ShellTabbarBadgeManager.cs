/*
 * Keeps a badge count per tab index and raises BadgeCountChanged with the index and count on every
 * set, even when the count is unchanged.
 */
namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
public class ShellTabbarBadgeManager
{
    Dictionary<int, int> _badgeCounts = new Dictionary<int, int>();

    public enum TabIndex
    {
        Items,
        Map,
        Scan,
        Chat
    }

    public event EventHandler<(int index, int count)> BadgeCountChanged;

    /// <summary>
    /// Adds the index on first use and overwrites it afterwards; there is no range check, so any
    /// int is accepted.
    /// </summary>
    public void SetBadgeCount(int index, int count)
    {
        if (_badgeCounts.ContainsKey(index))
        {
            _badgeCounts[index] = count;
        }
        else
        {
            _badgeCounts.Add(index, count);
        }

        BadgeCountChanged?.Invoke(this, new ValueTuple<int, int>(index, count));
    }
}
