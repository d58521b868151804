/*
 * Plain data holder for a button: its grid row and column, caption text, a function string, an
 * owning Page and a default flag, each kept in a private field behind a get/set property that does
 * no checking.
 */
namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

public class Button
{

    private int _column;
    private int _row;
    private string _text;
    private string _function;
    private Page _page;
    private bool _default;

    public bool Default
    {
        get { return _default; }
        set { _default = value; }
    }

    public Page Page
    {
        get { return _page; }
        set { _page = value; }
    }

    public string Function
    {
        get { return _function; }
        set { _function = value; }
    }


    public string Text
    {
        get { return _text; }
        set { _text = value; }
    }


    public int Row
    {
        get { return _row; }
        set { _row = value; }
    }


    public int Column
    {
        get { return _column; }
        set { _column = value; }
    }

}
