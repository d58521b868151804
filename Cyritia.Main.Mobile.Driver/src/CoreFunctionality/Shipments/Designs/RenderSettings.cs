using Microsoft.Maui.Controls.Shapes;

using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

public enum ConditionModifier { And, Or, None }

/// <summary>
/// Sub condition data.
/// </summary>
public class SubConditionData
{
    /// <summary>
    /// Is the condition on parent design
    /// ex Complete is condition, then the complete is parent and the box Pickup and Deliver is a child.
    /// </summary>
    public bool Parent = false;

    /// <summary>
    /// All children's conditions, each index corelates with main conditions children, saved in the rendered view.
    /// </summary>
    public List<SubConditionData> Children;

    /// <summary>
    /// <para>Condition choosen in the condition dropdown.</para>
    /// <para>e.g. %za%%zb%%zc% %or% %zd%.</para>
    /// </summary>
    public string Condition;

    /// <summary>
    /// <para>Condition that is linked to a existing design.</para>
    /// <para>e.g. I(False) gets suffixes I(False, "za") and I(False,"%zb%").</para>
    /// </summary>
    public ConditionModifier ConditionModifier;
}

/// <summary>
/// <para>
/// RenderSettings contains all the information that is needed to render a Design.
/// These settings must be distinguishable from DesignSettings since they are re-created per list.
/// </para>
/// </summary>
public class RenderSettings
{
    /// <summary>
    /// Every argument is optional, so a plain new RenderSettings() draws with a shadow, no status
    /// widget, bindings rooted at "ViewModel." and zero spacing.
    /// </summary>
    public RenderSettings(bool createStatusWidget = false, bool selectableText = false, bool includeShadow = true, string pathStart = "ViewModel.", object bindingContext = null, string boxBackgroundColorOverride = null, bool transparentBackground = false, Thickness spacing = default)
    {
        CreateStatusWidget = createStatusWidget;
        SelectableText = selectableText;
        IncludeShadow = includeShadow;
        PathStart = pathStart;
        BindingContext = bindingContext;
        BoxColorOverride = boxBackgroundColorOverride;
        TransparentBackground = transparentBackground;
        // Padding starts null rather than zero, so a caller who never sets it can be told apart
        // from one who asks for no padding.
        HorizontalPadding = null;
        VerticalPadding = null;
        // Thickness has no nullable default, so default stands for not given and is turned into
        // zero on every side.
        Spacing = spacing == default ? new Thickness(0, 0, 0, 0) : spacing;
    }

    public bool CreateStatusWidget { get; }

    public bool SelectableText { get; }

    public bool IncludeShadow { get; }

    public double? HorizontalPadding { get; set; }

    public double? VerticalPadding { get; set; }

    public string PathStart { get; set; }

    public object BindingContext { get; set; }

    public Color BoxBackgroundColor { get; set; } = CyritiaColors.GrayNegative3;

    public string BoxColorOverride { get; }

    public View RightSideExtra { get; set; }

    public bool TransparentBackground { get; set; }

    public View TableRowExtra { get; set; }

    public Color TableRowTintColor { get; set; } = CyritiaColors.Red.WithAlpha(0.2f);

    public LineBreakMode? LineBreakMode { get; set; } = null;

    public bool DynamicShadowColor { get; set; } = false;

    /// <summary>
    /// Read only together with DynamicShadowColor; it is the binding path the shadow colour is
    /// taken from.
    /// </summary>
    public string ShadowColorPath { get; set; } = "ShadowColor";

    public Thickness Spacing { get; set; }

    public double? BoxSpacing { get; set; }

    /// <summary>
    /// Multiplier on font sizes; 1 keeps them unchanged and 1.5 makes a 12 point label 18.
    /// </summary>
    public double FontSizeScaling { get; set; } = 1;

    /// <summary>
    /// Gets a value indicating whether it is a summary render. Certain properties like FontStyles are overriden to generate the summary view they are needed in.
    /// </summary>
    public bool IsSummary { get; set; }

    public bool IsScanRows { get; set; }
}
