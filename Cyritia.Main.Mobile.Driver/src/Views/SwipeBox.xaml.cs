/*
 * Wraps a row template in a swipe view: taps and long presses reach TappedCommand or
 * LongPressCommand with the current BindingContext, and swipes animate the revealed items.
 * CreateContextMenus attaches the swipe event handlers. The CreateSwipeItems callback rebuilds the
 * swipe items when the context changes, after each swipe ends and after a 2.5 s timer. The static
 * IsDisabled flag is shared by every instance: the scroll handlers set it and clear it 0.15 s
 * after the last scroll event, and while it is set, swipe changes and swipe ends are ignored.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls.Shapes;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using static Cyritia.Main.Mobile.Driver.CoreFunctionality.Util;
using Cyritia.Main.Mobile.Driver.Models;
using Color = Microsoft.Maui.Graphics.Color;
using Point = Microsoft.Maui.Graphics.Point;
using System.Diagnostics;
using System.Windows.Input;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class SwipeBox : SwipeView
{
    /// <summary>
    /// Static, so one scroll event disables swipe handling on every SwipeBox at once.
    /// </summary>
    public static bool IsDisabled { get; set; } = false;

    /// <summary>
    /// Offsets beyond plus or minus 90 at swipe end count as a completed swipe; the negative bound
    /// is written as the literal -90.
    /// </summary>
    private const double _actualThreshold = 90;
    /// <summary>
    /// Swipes ending with an offset strictly between -10 and 10 are treated as a tap or long press,
    /// not a swipe.
    /// </summary>
    private const double _tapThreshold = 10;

    /// <summary>
    /// Invoked without a null check, so it must be assigned before a non-null BindingContext is
    /// set.
    /// </summary>
    public Action<SwipeBox> CreateSwipeItems { get; set; }
    public ICommand TappedCommand { get; set; }
    public ICommand LongPressCommand { get; set; }

    /// <summary>
    /// Holds the 2.5 s auto-close timer; each swipe start cancels the previous timer and replaces
    /// it.
    /// </summary>
    private CancellationTokenSource _isSwipingDisablerToken;
    /// <summary>
    /// Static, so all instances share one scroll debounce timer.
    /// </summary>
    private static CancellationTokenSource _isScrollingDisablerToken;
    /// <summary>
    /// Checked only when a swipe starts, where it closes the view at once.
    /// </summary>
    public static bool PauseSwipe { get; set; }
    /// <summary>
    /// Last offset reported by SwipeChanging, read at SwipeEnded to classify the gesture and then
    /// reset to 0.
    /// </summary>
    private double _swipeOffset = 0;
    /// <summary>
    /// Times the swipe from start to end so that a nearly motionless hold can be recognised as a
    /// long press.
    /// </summary>
    private Stopwatch _swipeStopwatch = new Stopwatch();

    public SwipeBox(Grid template)
    {
        InitializeComponent();
        SwipeBorder.Content = template;
        
        // The command lambdas read TappedCommand and LongPressCommand when they run, so setting
        // those properties after construction still takes effect.
        template.Behaviors.Add(new TouchBehavior()
            {
                Command = new Command(() =>
                {
                    TappedCommand?.Execute(BindingContext);
                }), 
                LongPressCommand = new Command(() =>
                {
                    LongPressCommand?.Execute(BindingContext);
                })
            }
        );
    }

    private void SwipeBox_OnBindingContextChanged(object sender, EventArgs e)
    {
        if (BindingContext != null)
        {
            // Rebuilds the items so their bindings follow the new context.
            CreateSwipeItems(this);
        }
    }

    /// <summary>
    /// Each call subscribes another full set of handlers, so it is meant to be called once per
    /// instance; it returns this for chaining.
    /// </summary>
    public SwipeView CreateContextMenus()
    {
        SwipeStarted += async (s, ev) =>
        {
			// A blocked swipe, or a read-only Item, is closed immediately, so no items stay
			// revealed.
			if (!IsEnabled || IsDisabled || PauseSwipe || BindingContext is Item { IsReadOnly: true })
			{
				Close();
			}   
            else
            {
                SoundManager.HapticOrVibrate();

                _swipeStopwatch.Restart();
                // Swiping left reveals RightItems and swiping right reveals LeftItems.
                var isLeft = ev.SwipeDirection == SwipeDirection.Left;
                var siwList = (isLeft ? RightItems : LeftItems).OfType<SwipeItemView>().ToList();

                // Items animate one after another: a left-swipe item moves to -10 then settles at
                // -15, a right-swipe item moves to -5 then back to 0.
                foreach (var siw in siwList)
                {
                    await siw.TranslateTo(isLeft ? -10 : -5, 0, 250, Easing.BounceOut);
                    await siw.TranslateTo(isLeft? -15 : 0, 0, 430, Easing.SinInOut);
                }
            }
        };
        
        SwipeStarted += async (s, ev) =>
        {
            try
            {
                _isSwipingDisablerToken?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }

            // The using block disposes the source when the wait ends, which is why the Cancel
            // above can throw ObjectDisposedException.
            using (_isSwipingDisablerToken = new CancellationTokenSource())
            {
                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(2.5), _isSwipingDisablerToken.Token);
                    Close();
                    CreateSwipeItems(this);
                }
                catch (TaskCanceledException)
                {
                }
            }
        };

        SwipeChanging += (s, ev) =>
        {
            if (!IsEnabled || IsDisabled)
            {
                return;
            }
                    
            _swipeOffset = ev.Offset;

            // Scales the revealed items as the finger moves.
            var siwList = ev.SwipeDirection == SwipeDirection.Left ? RightItems : LeftItems;
            
            foreach (var swipeItemView in siwList.OfType<SwipeItemView>().ToList())
            {
                // Offset 45 gives factor 0.125 and scale 0.875; from offset 90 onward the scale
                // stays at the 0.75 floor.
                var factor = Math.Abs(ev.Offset / 360);
                var scale = Math.Max(0.75, 1 - factor);
                    
                swipeItemView.ScaleY = scale;

                // Off Android the Border is scaled too; the inner content gets the inverse, so
                // scale 0.8 gives 1.25 and the label keeps its size.
                if (DeviceInfo.Platform != DevicePlatform.Android)
                {
                    ((swipeItemView.Content as Border))!.ScaleY = scale;
                }
                (swipeItemView.Content as Border)!.Content.ScaleY = 1 / scale;

                // Radius is compact*10 + max(compact*15, |offset|/35). Normal view at offset 350
                // gives 10+max(15,10)=25; at 700 it gives 10+20=30.
                var compactFactor = Preferences.Get("CompactDisplayView", false) ? 0.5 : 1;
                var cornerRadiusBase = 10;
                var cornerRadiusAdditionalFactor = 15;

                ((swipeItemView.Content as Border).StrokeShape as RoundRectangle).CornerRadius = new CornerRadius((float) (compactFactor * cornerRadiusBase + Math.Max(compactFactor * cornerRadiusAdditionalFactor, Math.Abs(ev.Offset / 35))));
            }
        };
                
        SwipeEnded += async (s, ev) =>
        {
            _swipeStopwatch.Stop();

            if (!IsEnabled || IsDisabled)
            {
                _swipeOffset = 0;
                return;
            }

            // Only a held gesture longer than 750 ms counts as a long press; anything shorter is a
            // tap.
            if (_swipeOffset is < _tapThreshold and > -10)
            {
                if (_swipeStopwatch.ElapsedMilliseconds > 750)
                {
                    LongPressCommand?.Execute(BindingContext);
                }
                else
                {
                    TappedCommand?.Execute(BindingContext);
                }
                return;
            }

            var siwList = ev.SwipeDirection == SwipeDirection.Left ? RightItems : LeftItems;

            foreach (var siw in siwList.OfType<SwipeItemView>().ToList())
            {
                // Stops the bounce animations started at swipe start before setting the final
                // scale.
                siw.CancelAnimations();
                // Past the threshold the item fades its label and collapses; otherwise it springs
                // back to full height.
                if (_swipeOffset is > _actualThreshold or < -90)
                {
                    SoundManager.HapticOrVibrate(true);
                    await (siw.Content as Border).Content.FadeTo(0, 50);
                    await siw.Content.ScaleYTo(0, 150, Easing.CubicOut);
                }
                else
                {
                    await siw.Content.ScaleYTo(1, 150, Easing.CubicInOut);
                }
            
                (siw.Content as Border).Content.Opacity = 1;
                // Opacity and translation are reset in both branches so the item looks normal
                // again.
                siw.TranslationX = 0;
            }

            _swipeOffset = 0;
            // Fresh items replace those that were collapsed or translated during this swipe.
            CreateSwipeItems(this);
        };

        MinimumHeightRequest = 70;

        return this;
    }

    private static Border GetSwipeFrame(Color color, bool isLeft)
    {
        // A null color falls back to orange, so the gradient below always has a base color.
        if (color == null)
            color = CyritiaColors.Orange;

        // Left items get a 40-unit extra right padding; right items get a margin of 10-40*2=-70 on
        // the left and 60 units of left padding.
        var baseIndent = isLeft ? 0 : 40;
        var additionalIndent = isLeft ? 40 : 0;
        var _bottomIndent = DeviceInfo.Platform == DevicePlatform.iOS ? 18 : 10;
        var _topTapIndent = DeviceInfo.Platform == DevicePlatform.iOS ? 13 : 1;

        // The gradient runs from a more saturated, darker shade through the base color at 0.4 to a
        // less saturated, lighter shade.
        var border = new Border
        {
            Margin = new Thickness(10 - baseIndent * 2, isLeft ? _topTapIndent : _topTapIndent + 5, 12, _bottomIndent),
            Padding = new Thickness(20 + baseIndent, 6, 20 + additionalIndent, 6),
            Background = new LinearGradientBrush(
                new GradientStopCollection()
                {
                    new GradientStop(
                        color
                            .WithSaturation(color.GetSaturation() + 0.07f)
                            .WithLuminosity(color.GetLuminosity() - 0.05f), 0),
                    new GradientStop(color, 0.4f),
                    new GradientStop(
                        color
                            .WithSaturation(color.GetSaturation() - 0.105f)
                            .WithLuminosity(color.GetLuminosity() + 0.05f), 1)
                },
                startPoint: new Point(isLeft ? 1 : 0.5, isLeft ? 0.8 : 0.2 ),
                endPoint: new Point(isLeft ? 0 : 1, isLeft ? 0 : 1)
            ),
            Stroke = CyritiaColors.White,
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle()
            {
                CornerRadius = new CornerRadius(20)
            },
            Shadow = new Shadow()
            {
                Brush = CyritiaColors.Black,
                Opacity = 0.11f,
                Radius = 9
            }
        };
        
        
        return border;
    }

    /// <summary>
    /// shadowColor is also the frame's fill color. The label shows text if given, otherwise it
    /// binds textPropertyName on textPropertySource. The command binds commandBindingName on
    /// commandBindingContext.
    /// </summary>
    public static SwipeItemView CreateSwipeItem(
        object commandBindingContext,
        string commandBindingName,
        object commandParameter = null,
        string textPropertyName = "",
        object textPropertySource = null,
        string text = null,
        Color shadowColor = null,
        Color textColor = null,
        bool isLeft = true)
    {
        try
        {
            var swipeBorder = GetSwipeFrame(shadowColor, isLeft);
            

            var siw = new SwipeItemView
            {
                Content = swipeBorder,
                Shadow = new Shadow()
                {
                    Brush = shadowColor ?? CyritiaColors.Black,
                    Opacity = 0.25f,
                    Radius = 9
                }
            };

            // CommandParameter is left unchanged when none is passed.
            if (commandParameter != null)
            {
                siw.CommandParameter = commandParameter;
            }
            
            var buttonContentLabel = new Label
            {
                HorizontalTextAlignment = isLeft ? TextAlignment.Start : TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                TextColor = textColor ?? CyritiaColors.Black,
            };

            swipeBorder.Content = buttonContentLabel;

            if (text == null)
            {
                buttonContentLabel.SetBinding(Label.TextProperty,
                    new Binding(textPropertyName, source: textPropertySource));
            }
            else
            {
                buttonContentLabel.Text = text;
            }

            siw.SetBinding(SwipeItemView.CommandProperty,
                new Binding(commandBindingName, BindingMode.Default, null, null, null,
                    commandBindingContext));

            return siw;
        }
        catch (Exception exception)
        {
            // Any failure is logged and null is returned, so callers receive null instead of an
            // item.
            Util.LogError(exception);
            return null;
        }
    }

    /// <summary>
    /// Debounce: every call disables swiping, cancels the pending re-enable and schedules a new one
    /// 0.15 s later, so swiping resumes only once scrolling pauses.
    /// </summary>
    public static async Task OnScrollSetIsScrolling()
    {
        IsDisabled = true;
        
        try
        {
            // Before the first scroll the token is null, and the null-conditional call awaits a
            // completed task instead.
            await (_isScrollingDisablerToken?.CancelAsync() ?? Task.CompletedTask);
        }
        catch (ObjectDisposedException) {}
        catch (NullReferenceException) {}
        
        using (_isScrollingDisablerToken = new CancellationTokenSource()) 
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(0.15), _isScrollingDisablerToken.Token);
                IsDisabled = false;
            }
            catch(TaskCanceledException) { }
        }
    }

    /// <summary>
    /// These overloads match the Scrolled event signatures of ScrollView and of ItemsView, so they
    /// can be attached directly as handlers.
    /// </summary>
    public static async void OnScrollSetIsScrolling(object sender, ScrolledEventArgs e)
    {
        await OnScrollSetIsScrolling();
    }
    public static async void OnScrollSetIsScrolling(object sender, ItemsViewScrolledEventArgs e)
    {
        await OnScrollSetIsScrolling();
    }
}
