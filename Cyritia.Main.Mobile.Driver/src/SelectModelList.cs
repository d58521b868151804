/*
 * An observable list of models that can hold a placeholder first entry with id 0, such as a
 * localized "None" or "Select" row, and puts that entry back after Clear.
 */
using System.Collections.ObjectModel;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Res = Cyritia.Main.Mobile.Driver.AppResources;

namespace Cyritia.Main.Mobile.Driver;

public class SelectModelList<T> : ObservableCollection<T> where T : ModelBase, new()
{
    private T _header;

    public enum HeaderTypes
    {
        NoHeader,
        HeaderNone,
        HeaderSelect,
        BlankLine
    }

    public SelectModelList(HeaderTypes header)
    {
        LoadHeader(header);
    }

    private void LoadHeader(HeaderTypes header)
    {
        string text = "";
        // BlankLine has no case, so it gets a header with empty text. NoHeader returns without
        // adding a header.
        switch (header)
        {
            case HeaderTypes.NoHeader:
                return;
            case HeaderTypes.HeaderNone:
                text = Util.GetLocalized(nameof(Res.Common_None));
                break;
            case HeaderTypes.HeaderSelect:
                text = Util.GetLocalized(nameof(Res.Common_Select));
                break;
        }
        _header = new T
        {
            XXX_Id = 0,
            ModelName = text,
            Active = true,
            Default = false
        };
        this.Add(_header);
    }

    /// <summary>
    /// This hides the base Clear rather than overriding it, so calls through a Collection&lt;T&gt;
    /// or IList reference clear the list without re-adding the header.
    /// </summary>
    public new void Clear()
    {
        base.Clear();
        if (_header != null)
            this.Add(_header);
    }
}
