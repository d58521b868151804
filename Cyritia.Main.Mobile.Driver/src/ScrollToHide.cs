/*
 * Turns scroll movement into a bar visibility fraction from 0 (hidden) to 1 (shown) and broadcasts
 * it through WeakReferenceMessenger as an UpdateBarsVisibilityMessage. Both OnScroll overloads
 * reduce their event to a vertical delta and a position fraction. CalculateAndNotify keeps
 * per-instance state across calls: the direction, the distance scrolled in that direction, and the
 * last fraction sent.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Cyritia.Main.Mobile.Driver.Messages;

namespace Cyritia.Main.Mobile.Driver;

public class ScrollToHide
{
    double _scrollAccumInDirection;
    double _lastY;
    bool _scrollingDown = true;
    double _showBarsFraction = 1;
    double _lastShowbarsFraction = 1;
    string _notificationTopic;

    public ScrollToHide(string notificationTopic)
    {
        _notificationTopic = notificationTopic;
    }

    private void CalculateAndNotify(double deltaY, double fracY = .5)
    {
        // Scrolling down, the first 50 units change nothing, and each unit beyond that lowers the
        // fraction by 1/75, so the bars are gone after 125 units. Example: an accumulated 40 plus
        // a delta of 20 gives 60, and min(20, 10)/75 ≈ 0.13 is taken off.
        if (deltaY > 0 && _scrollingDown && _showBarsFraction >= 0.0)
        {
            _scrollAccumInDirection += deltaY;
            if (_scrollAccumInDirection > 50)
            {
                _showBarsFraction = Math.Max(0, _showBarsFraction - (Math.Min(deltaY, _scrollAccumInDirection - 50) / 75));
            }
            if (_showBarsFraction < -1)
                _showBarsFraction = -1;
        }
        else if (deltaY < 0 && !_scrollingDown && _showBarsFraction <= 1.0)
        {
            // Scrolling up, after 25 units each further unit raises the fraction by 1/50, so the
            // bars are fully back after 75 units.
            _scrollAccumInDirection += deltaY;
            if (_scrollAccumInDirection < -25)
            {
                _showBarsFraction = Math.Min(1, _showBarsFraction + (Math.Min(-deltaY, -25 - _scrollAccumInDirection) / 50));
            }
            if (_showBarsFraction > 1)
                _showBarsFraction = 1;
        }
        else
        {
            // A change of direction, or a zero delta, resets the distance and records the new
            // direction. The delta of this step is not counted.
            _scrollAccumInDirection = 0;
            _scrollingDown = deltaY > 0;
        }

        // A position near the start forces the bars fully on, and one near the end forces them
        // off.
        if (fracY <= 0.05)
        {
            _showBarsFraction = 1;
        }
        else if (fracY >= 0.95)
        {
            _showBarsFraction = 0;
        }

        var sendBarsUpdateOnThread = DeviceInfo.Platform == DevicePlatform.Android;
        var fractionToProcess = sendBarsUpdateOnThread ? 0.05 : 0.02;  // non-main thread processing is slower.

        // Sends only when the change since the last send reaches the threshold, or on every call
        // while the fraction is 0.
        if (Math.Abs(_showBarsFraction - _lastShowbarsFraction) >= fractionToProcess || _showBarsFraction == 0) // always sent the final off signal
        {
            if (sendBarsUpdateOnThread)
            {
                // Thread based delivery of the bars visibility message, added for an Android issue
                // where the bottom shelf was sometimes visible when scrolling.
                Task.Run(async () =>
                {
                    // The closure reads _showBarsFraction after the delay, so it sends whatever
                    // value is current at that time.
                    await Task.Delay(17);
                    WeakReferenceMessenger.Default.Send(new UpdateBarsVisibilityMessage((float)_showBarsFraction));
                }).ConfigureAwait(false);
            }
            else
            {
                WeakReferenceMessenger.Default.Send(new UpdateBarsVisibilityMessage((float)_showBarsFraction));
            }
            _lastShowbarsFraction = _showBarsFraction;

        }
    }

    public void OnScroll(object sender, ItemsViewScrolledEventArgs e)
    {
        // An offset under 50 passes 0, which forces the bars on. Otherwise 0.5 leaves the fraction
        // to the delta logic alone.
        CalculateAndNotify(
            e.VerticalDelta,
            e.VerticalOffset < 50.0 ? 0.0 : 0.5
            );
    }
    public void OnScroll(object sender, ScrolledEventArgs e)
    {
        double deltaY = e.ScrollY - _lastY;
        _lastY = e.ScrollY;
        // The sender must be a ScrollView. The position fraction is the offset divided by the
        // content height.
        CalculateAndNotify(deltaY, e.ScrollY / (sender as ScrollView).ContentSize.Height);
    }
}
