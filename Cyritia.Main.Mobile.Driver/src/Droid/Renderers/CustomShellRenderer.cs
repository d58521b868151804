/*
 * Customizes the MAUI Shell on Android by swapping in its own item renderer, bottom navigation
 * appearance tracker and top tab layout appearance tracker through the factory methods that the
 * base ShellRenderer calls. The bottom tracker themes the bar background and slides the bar
 * vertically whenever an UpdateBarsVisibilityMessage arrives. It also keeps badges on the first
 * four tabs, driven by the (index, count) pairs raised by
 * ShellTabbarBadgeManager.BadgeCountChanged. The item renderer publishes the fixed tabBarHeight to
 * App.TabHeight when its view is created, and the tab layout tracker moves the top tabs up by that
 * same constant.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Google.Android.Material.BottomNavigation;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform;
using Microsoft.Maui.Controls.Platform.Compatibility;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Messages;
using System.Collections.Concurrent;
using Drawable = Android.Graphics.Drawables.Drawable;
using Color = Microsoft.Maui.Graphics.Color;
using CommunityToolkit.Mvvm.Messaging;
using Intent = Android.Content.Intent;
using Android.OS;
using Android.Net;
using Android.Content.Res;
using Google.Android.Material.Badge;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls.Compatibility;

namespace Cyritia.Main.Mobile.Driver.Droid.Renderers
{
    public class CustomShellRenderer : ShellRenderer
    {
        private Context _context;

        public CustomShellRenderer(Context context) : base(context)
        {
            _context = context;
        }

        public CustomShellRenderer()
        {
        }

        protected override IShellTabLayoutAppearanceTracker CreateTabLayoutAppearanceTracker(ShellSection shellSection)
        {
            // Each shell section gets a tab layout tracker built with this renderer as its shell
            // context.
            return new CustomTabLayoutAppearanceTracker(this);
        }

        /// <summary>
        /// Shared by CustomShellItemRenderer, which stores it in App.TabHeight, and
        /// CustomTabLayoutAppearanceTracker, which uses it as the upward offset of the top tabs.
        /// </summary>
        private const int tabBarHeight = 56;
        public class CustomShellItemRenderer : ShellItemRenderer
        {
            public CustomShellItemRenderer(IShellContext context) : base(context)
            {
            }

            public override global::Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
            {
                var view = base.OnCreateView(inflater, container, savedInstanceState);

                // Set after the base view exists, so App.TabHeight holds the constant once any
                // shell item has been shown.
                App.TabHeight = tabBarHeight;

                return view;
            }
        }

        protected override IShellSectionRenderer CreateShellSectionRenderer(ShellSection shellSection)
        {
            var renderer = base.CreateShellSectionRenderer(shellSection);

            return renderer;
        }
        public class CustomShellBottomNavViewAppearanceTracker : ShellBottomNavViewAppearanceTracker
        {
            /// <summary>
            /// Maps tab index 0 to 3 to its badge; stays null until the first SetAppearance call,
            /// which also serves as the run-once marker below.
            /// </summary>
            Dictionary<int, BadgeDrawable> _tabBarItems;
            private readonly IShellContext _shellContext;
            private ShellTabbarBadgeManager _shellTabbarBadgeManager;

            /// <summary>
            /// Resolved lazily from DependencyService on first use and cached in the backing field.
            /// </summary>
            private ShellTabbarBadgeManager ShellTabbarBadgeManager => _shellTabbarBadgeManager ??= DependencyService.Get<ShellTabbarBadgeManager>();

            public CustomShellBottomNavViewAppearanceTracker(IShellContext context, ShellItem shellItem) : base(context, shellItem)
            {
                _shellContext = context;
            }

            public override void SetAppearance(BottomNavigationView bottomView, IShellAppearanceElement appearance)
            {
                base.SetAppearance(bottomView, appearance);

                // Picks the background from the app theme each time appearance is applied, after
                // the base styling so it overrides the base background.
                var backgroundResource = App.CurrentTheme == AppTheme.Dark ? Resource.Color.BackgroundDarkCyritia : Resource.Color.BackgroundLightCyritia;
                var backgroundColor = _shellContext.AndroidContext.GetDrawable(backgroundResource);
                bottomView.SetBackground(backgroundColor);

                var displayMetrics = _shellContext.AndroidContext.Resources?.DisplayMetrics;
                // Falls back to 0 when no display metrics exist, which makes every translation 0
                // so the bar never moves.
                var height = displayMetrics?.Density ?? 0;

                // WeakReferenceMessenger throws if one recipient registers the same message type
                // twice, and SetAppearance can run repeatedly, so the old handler is removed
                // first; the new lambda then captures the current bottomView.
                WeakReferenceMessenger.Default.Unregister<UpdateBarsVisibilityMessage>(this);
                WeakReferenceMessenger.Default.Register<UpdateBarsVisibilityMessage>(this, (r, m) =>
                {
                    // A value of 1 gives 0 (bar in place); with density 2.0, a value of 0 gives
                    // 2.0 and 0.5 gives 1.0.
                    var translateYValue = (1 - m.Value) * height;

                    try
                    {
                        // Assigns only on change, so repeated messages with the same value leave
                        // the view untouched.
                        if (bottomView.TranslationY != translateYValue)
                        {
                            bottomView.TranslationY = translateYValue;
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        //View is already disposed
                    }
                });

                // Badges and the event subscription are created only on the first call, so later
                // calls do not add a second BadgeCountChanged handler.
                if (_tabBarItems != null)
                    return;

                _tabBarItems = new Dictionary<int, BadgeDrawable>();
                for (int i = 0; i < 4; i++)
                {
                    //When BadgeDrawable is not found, OrCreateBadge creates a new BadgeDrawable & attaches it to the NavigationBarItemView
                    var badgeDrawable = bottomView.GetOrCreateBadge(i);
                    // Starts hidden; a badge appears only after UpdateBadge receives a positive
                    // count.
                    badgeDrawable.SetVisible(false);

                    _tabBarItems.TryAdd(i, badgeDrawable);
                }

                ShellTabbarBadgeManager.BadgeCountChanged += OnCountChanged;
            }

            /// <summary>
            /// The tuple is (tab index, count), passed on unchanged.
            /// </summary>
            private void OnCountChanged(object sender, (int, int) badgeCount)
            {
                UpdateBadge(badgeCount.Item1, badgeCount.Item2);
            }

            /// <summary>
            /// Indexes with no badge (outside 0 to 3) are ignored; a count of 0 or less hides the
            /// badge, and a count such as 5 on index 2 shows "5" in white on red on the third tab.
            /// </summary>
            private void UpdateBadge(int index, int count)
            {
                if (!_tabBarItems.TryGetValue(index, out var badgeDrawable))
                {
                    return;
                }

                if (count <= 0)
                {
                    badgeDrawable.SetVisible(false);
                    return;
                }

                badgeDrawable.Number = count;
                badgeDrawable.BackgroundColor = Colors.Red.ToPlatform();
                badgeDrawable.BadgeTextColor = Colors.White.ToPlatform();
                badgeDrawable.SetVisible(true);


            }
        }
        protected override IShellBottomNavViewAppearanceTracker CreateBottomNavViewAppearanceTracker(ShellItem shellItem)
        {
            return new CustomShellBottomNavViewAppearanceTracker(this, shellItem);
        }

        protected override IShellItemRenderer CreateShellItemRenderer(ShellItem shellItem)
        {
            return new CustomShellItemRenderer(this);
        }

        public class CustomTabLayoutAppearanceTracker : ShellTabLayoutAppearanceTracker
        {
            private ShellAppearance _shellAppearance;

            public CustomTabLayoutAppearanceTracker(IShellContext context) : base(context)
            {
            }

            public override void SetAppearance(Google.Android.Material.Tabs.TabLayout tabLayout, ShellAppearance appearance)
            {
                // Applied before base styling on every call; the value is the raw tabBarHeight
                // constant, not scaled by display density.
                tabLayout.TranslationY = -CustomShellRenderer.tabBarHeight;

                _shellAppearance = appearance;

                base.SetAppearance(tabLayout, appearance);
            }
        }
    }
}
