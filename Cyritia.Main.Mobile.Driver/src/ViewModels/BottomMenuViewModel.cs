/*
 * Holds the settings of a bottom menu as bindable properties and supplies a command that closes
 * it. The constructor sets every property once, with defaults for all but the menu lists, and each
 * settable property raises a change notice through SetProperty. The close command pops the top
 * modal page only when the main page has something on its modal stack.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Models;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class BottomMenuViewModel : BaseViewModel
{
    /// <summary>
    /// Copies each argument into its property, so the view sees the chosen layout from the start.
    /// Only the menu lists have no default: a call with just a list gives a modal menu with search,
    /// a close button, keyboard margin and tab space, no bottom padding and no closing on a parent
    /// tap. The close command is built last.
    /// </summary>
    public BottomMenuViewModel(List<MenuListModel> contentLists, string title = "", double? heightRatio = null, Color menuColor = null, bool showSearch = true, double bottomPaddingAmount = 0, bool hideClose = false, bool isModal = true, bool keyboardHeightMargin = true, bool tabSpace = true, bool closeOnParentTap = false)
    {
        MenuLists = contentLists;
        Title = title;
        HeightRatio = heightRatio;
        MenuColor = menuColor;
        ShowSearch = showSearch;
        BottomPaddingAmount = bottomPaddingAmount;
        HideClose = hideClose;
        IsModal = isModal;
        KeyboardHeightMargin = keyboardHeightMargin;
        TabSpace = tabSpace;
        CloseOnParentTap = closeOnParentTap;
        CloseCommand = new AsyncRelayCommand(OnCloseBottomMenuCommand);
    }
    private List<MenuListModel> _menuLists;
    private double? _heightRatio;
    private Color _menuColor;
    private bool _showSearch;

    private double _bottomPaddingAmount;
    private bool _hideClose;

    private bool _isModal;
    private bool _keyboardHeightMargin;
    private bool _tabSpace;

    /// <summary>
    /// Settable, so a caller can swap in its own close behaviour for the default popping command.
    /// </summary>
    public ICommand CloseCommand { get; set; }

    /// <summary>
    /// Whether a tap beside the menu closes it.
    /// </summary>
    public bool CloseOnParentTap { get; }

    public List<MenuListModel> MenuLists
    {
        get => _menuLists;
        set => SetProperty(ref _menuLists, value);
    }

    /// <summary>
    /// always use a value between 0 and 1.00
    /// </summary>
    public double? HeightRatio
    {
        get => _heightRatio;
        set => SetProperty(ref _heightRatio, value);
    }
    public Color MenuColor
    {
        get => _menuColor;
        set => SetProperty(ref _menuColor, value);
    }
    public bool ShowSearch
    {
        get => _showSearch;
        set => SetProperty(ref _showSearch, value);
    }

    public double BottomPaddingAmount
    {
        get => _bottomPaddingAmount;
        set => SetProperty(ref _bottomPaddingAmount, value);
    }

    public bool HideClose
    {
        get => _hideClose;
        set => SetProperty(ref _hideClose, value);
    }

    public bool IsModal
    {
        get => _isModal;
        set => SetProperty(ref _isModal, value);
    }

    public bool KeyboardHeightMargin
    {
        get => _keyboardHeightMargin;
        set => SetProperty(ref _keyboardHeightMargin, value);
    }

    public bool TabSpace
    {
        get => _tabSpace;
        set => SetProperty(ref _tabSpace, value);
    }

    async Task OnCloseBottomMenuCommand()
    {
        // The guard makes closing do nothing when no modal page is shown, so a menu opened without
        // modal navigation is not popped.
        if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
        {
            await Shell.Current.Navigation.PopModalAsync();
            
        }

    }
}
