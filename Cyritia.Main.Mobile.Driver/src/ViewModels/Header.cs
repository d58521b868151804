/*
 * Header row view model whose text is a localized string, looked up once from a resource key at
 * construction; later changes notify bindings.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class Header : BaseViewModel
{
    private string _headerText;
    public string HeaderText
    {
        get => _headerText;
        set => SetProperty(ref _headerText, value);
    }

    public int ListSourceOrder { get; set; }

    public Header(string headerTextResource)
    {
        HeaderText = Util.GetLocalized(headerTextResource);
    }
}
