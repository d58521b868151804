/*
 * Builds a MAUI view tree for a shipment design. RenderDesign turns each box of a Lists.BoxList
 * into a bordered Grid, and LoopItems walks each box's items, sending separators, spacers, labels,
 * rows, scroll lists, dynamic item grids and item lists to their builders; those builders call
 * back into LoopItems. The code works in two modes. With a null binding context, text and
 * visibility become bindings that resolve later against the inherited BindingContext. With a
 * context object, values and conditions are read once by reflection and items whose conditions
 * fail are left out. Conditions are parsed into a SubConditionData tree, which is either evaluated
 * directly or turned into nested MultiBindings. RenderDesign sets the _design field, and
 * GetBoxView and GetItemView read it during the same render.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Cyritia.Main.Mobile.Driver.Controls;
using Cyritia.Main.Mobile.Driver.Converters;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData;
using Cyritia.Main.Mobile.Driver.DataMobile;
using Cyritia.Main.Mobile.Driver.ViewModels;
using Cyritia.Main.Mobile.Driver.Views;
using Cyritia.Main.Mobile.SyncData;
using Binding = Microsoft.Maui.Controls.Binding;
using Grid = Microsoft.Maui.Controls.Grid;
using Label = Microsoft.Maui.Controls.Label;
using StackLayout = Microsoft.Maui.Controls.StackLayout;
using TextAlignment = Microsoft.Maui.TextAlignment;
using DataContainer = Cyritia.Main.Mobile.Driver.DataMobile.DataContainer;
using Address = Cyritia.Main.Mobile.SyncData.Address;
using Image = Microsoft.Maui.Controls.Image;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs {
    public partial class Render {
        /// <summary>
        /// Maps quoted $-placeholders in item names to setting keys. GetLocalizedText returns the
        /// setting's value when it is not empty and otherwise localizes the placeholder, so
        /// '$Design_EXTRAID1' first reads the SHI_ExtraId1Name setting.
        /// </summary>
        private static readonly Dictionary<string, string> mobileDataSettingsTerminologyMap = new() {
            ["$Design_EXTRADIMENSION1"] = "SHI_ExtraDimension1Name",
            ["$Design_EXTRADIMENSION2"] = "SHI_ExtraDimension2Name",
            ["$Design_EXTRADIMENSION3"] = "SHI_ExtraDimension3Name",
            ["$Design_EXTRADIMENSION4"] = "SHI_ExtraDimension4Name",
            ["$Design_EXTRADIMENSION5"] = "SHI_ExtraDimension5Name",
            ["$Design_EXTRAID1"] = "SHI_ExtraId1Name",
            ["$Design_EXTRAID2"] = "SHI_ExtraId2Name",
            ["$Design_EXTRAID3"] = "SHI_ExtraId3Name",
            ["$Design_EXTRAID4"] = "SHI_ExtraId4Name",
            ["$Design_EXTRAID5"] = "SHI_ExtraId5Name"
        };

        /// <summary>
        /// When the first item name is in this list, CreateLabel takes its binding branch even when
        /// a context object is given. Their text then comes from a binding rather than a one-time
        /// reflection read.
        /// </summary>
        private readonly string[] BindingProperties = {
            "CURRENTSTATUS", "NEXTSTATUS", "STATUSCONSIGNMENT", "STATUSCONSIGNED", "ADDRESSCURRENTSTATUS",
            "HANDLEDCONSIGNED", "HANDLEDCONSIGNMENT", "CURRENTSTATUSTIME"
        };

        /// <summary>
        /// These name prefixes mark a row as a list. GetRowView checks the first item's name with
        /// Util.ContainsAny and, on a match, builds the row from a data template over the
        /// collection named before the first dot, such as PACKAGE for PACKAGE.WEIGHT.
        /// </summary>
        public string[] LoopProperties = {
            "PACKAGE.", "LOOSEITEM.", "PRICEITEM.", "POD.", 
            "DAMAGE.", "ADDSERVICE.", "CONSIGNMENTADDRESS.", "ADDRESS."
        };

        /// <summary>
        /// CreateLabel renders these first item names, matched without regard to case, as a
        /// SuperLabel instead of a plain Label.
        /// </summary>
        private readonly string[] _selectableLabels = {
            "DRIVERMESSAGE", "SENDERINSTRUCTION", "MESSAGE", "EXTERNALMESSAGE", "DELIVERYDRIVERMESSAGEFROM",
            "DELIVERYDRIVERMESSAGETO", "MESSAGEEXTRA"
        };

        private PersistentData _persistentData;

        /// <summary>
        /// Resolved through DependencyService on first read and kept in _persistentData. A null
        /// result is not kept, so the lookup runs again on the next read. CreateLabel reads its
        /// DesignPropertySettings and OFF_MajorVersion.
        /// </summary>
        private PersistentData PersistentData {
            get {
                if (_persistentData == null) {
                    _persistentData = DependencyService.Get<PersistentData>();
                }

                return _persistentData;
            }
        }

        private LocationManager _locationManager;

        /// <summary>
        /// Uses the same lazy lookup as PersistentData. It is used only to turn a shipment address
        /// into the string passed to the maps launcher.
        /// </summary>
        private LocationManager LocationManager {
            get {
                if (_locationManager == null) {
                    _locationManager = DependencyService.Get<LocationManager>();
                }

                return _locationManager;
            }
        }

        private ServerProxy _serverProxy;

        /// <summary>
        /// Uses the same lazy lookup. Its DataContainer supplies the settings for the logo name
        /// fallback and the terminology overrides in GetLocalizedText.
        /// </summary>
        private ServerProxy ServerProxy {
            get {
                if (_serverProxy == null) {
                    _serverProxy = DependencyService.Get<ServerProxy>();
                }

                return _serverProxy;
            }
        }

        /// <summary>
        /// Holds the list passed to the latest RenderDesign call. GetBoxView reads its DesignType
        /// and GetItemView reads its Design name, so both depend on RenderDesign having set it
        /// first.
        /// </summary>
        private Lists.BoxList _design;

        /// <summary>
        /// Builds one Grid that has a row of height boxSize for each box whose condition passes.
        /// Each row holds a bordered frame, optionally with a shadow frame behind it, and the frame
        /// contains the box's header and items.
        /// </summary>
        public Grid RenderDesign(Lists.BoxList boxList, GridLength boxSize, RenderSettings settings) {
            // With no list or no design there is nothing to lay out, so an empty Grid is returned
            // instead of null.
            if (boxList?.Design == null) {
                Grid grid = new();
                return grid;
            }

            // This must be set before the box loop, because GetBoxView and GetItemView read it
            // while the rows are built.
            _design = boxList;

            // Main box grid
            Grid boxGrid = new() {
                RowSpacing = 0,
                ColumnSpacing = 0,
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new() {
                        Width = GridLength.Star,
                    }
                },
                RowDefinitions = new RowDefinitionCollection() { },
                IsClippedToBounds = false,
                Padding = new Thickness(4, 1.33, 4, 2.67),
                Shadow = new Shadow {
                    Brush = Util.CyritiaColors.Black,
                    Opacity = 0.08f,
                    Radius = DeviceInfo.Platform == DevicePlatform.Android ? 7 : 3,
                    Offset = new Point(2, 2)
                }
            };

            // Counts only the boxes actually placed. It gives the row for each frame and decides
            // which box gets RightSideExtra.
            int boxIndex = 0;
            // AsParallel with AsOrdered lets HandleConditions run on worker threads but yields the
            // passing boxes in design order, and the loop body runs on the calling thread. With a
            // null BindingContext every box passes here, and GetBoxView binds visibility instead.
            foreach (var box in boxList.AsParallel().AsOrdered().Where(box => HandleConditions(box.Condition, settings.BindingContext, settings.PathStart))) {
                // One row is added for each passing box, in step with boxIndex, so boxIndex always
                // names the newest row.
                boxGrid.RowDefinitions.Add(new RowDefinition {
                    Height = boxSize
                });

                Grid boxContentGrid = new() {
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    IsClippedToBounds = false,
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new() {
                            Width = GridLength.Star,
                        }
                    },
                    Padding = new Thickness(8, 2, 8, 4)
                };

                // On iOS the inner padding grid is made headless, which removes it from the native
                // view tree. This works because the grid has no background of its own.
                if (DeviceInfo.Platform == DevicePlatform.iOS) {
                    CompressedLayout.SetIsHeadless(boxContentGrid, true);
                }
                
                // Receives the header and all item rows. LoopItems and GetRowView add rows and
                // columns to it as items are placed.
                Grid mainGrid = new() {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions = new RowDefinitionCollection { },
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new() {
                            Width = GridLength.Star
                        }
                    },
                    IsClippedToBounds = false,
                };
            
                bool headerExists = !string.IsNullOrWhiteSpace(box.HeaderName);

                if (headerExists) {
                    // The header label is added without a row, so it lands in row 0.
                    GetHeaderView(box, mainGrid, settings);

                    // HeaderSpace reserves a row as tall as the font size for the header. Without
                    // it no row is reserved, and the right-aligned header shares row 0 with the
                    // first item row.
                    if (box.HeaderSpace) {
                        mainGrid.RowDefinitions.Add(new RowDefinition {
                            Height = box.Font.FontSize,
                        });
                    }
                }
               
                // Items are laid out into mainGrid itself, and the grid that comes back is
                // mainGrid.
                var items = LoopItems(box.Items, settings.BindingContext, mainGrid, settings);
                
                if (items.Item3 != null) {

                    // GetBoxView adds the shadow frame to boxGrid itself. The main frame is added
                    // further down, after its content is set up.
                    Border boxFrame = GetBoxView(box, boxIndex, boxGrid, settings);
                    boxFrame.Content = boxContentGrid;

                    // With a status widget, mainGrid goes into an ItemWidget at column 1, spanning
                    // two rows. In summaries an AddressIndexBadge is added beside it. Making
                    // mainGrid headless keeps this extra nesting out of the native tree.
                    if (settings.CreateStatusWidget) {
                        CompressedLayout.SetIsHeadless(mainGrid, true);
                        var statusIndicator = new ItemWidget {
                            IsClippedToBounds = false,
                        };
                        
                        statusIndicator.Children.Add(mainGrid);
                        Grid.SetColumn(mainGrid, 1);
                        Grid.SetRowSpan(mainGrid, 2);
                        
                        if (settings.IsSummary) {
                            statusIndicator.Children.Add(new AddressIndexBadge());
                        }
                        
                        boxContentGrid.Children.Add(statusIndicator);
                    } else {
                        boxContentGrid.Children.Add(mainGrid);    
                    }

                    // The right-side view gets an Auto column after the content. MAUI lets a view
                    // have only one parent, so only the first box gets it.
                    if (settings.RightSideExtra != null && boxIndex == 0) {
                        boxContentGrid.ColumnDefinitions.Add(new ColumnDefinition() {
                            Width = GridLength.Auto
                        });
                        boxContentGrid.Children.Add(settings.RightSideExtra);
                        Grid.SetColumn(settings.RightSideExtra, 1);
                    }
                    
                    // The frame is added after any shadow frame in the same row, so it is drawn
                    // over it.
                    boxGrid.Children.Add(boxFrame);
                    Grid.SetRow(boxFrame, boxIndex);
                    boxIndex++;
                }
            }
            
            return boxGrid;
        }

        /// <summary>
        /// Creates the box frame. When shadows are on and the background is not transparent, it
        /// first adds a separate shadow Border to the same grid row. In binding mode both frames
        /// get the box's condition as an IsVisible binding.
        /// </summary>
        private Border GetBoxView(Box box, int boxIndex, Grid grid, RenderSettings settings) {
            Border boxSettings;
            if (settings.IncludeShadow && !settings.TransparentBackground) {
                // The shadow is inset 6 at the left and top, while the main frame leaves 4 free at
                // the right and bottom, so the shadow shows along the lower-right edge. BoxSpacing
                // is added to both bottom margins.
                var shadowBoxFrame = new Border() {
                    Margin = new Thickness(6, 6, 0, settings.BoxSpacing ?? 0),
                    StrokeShape = new RoundRectangle {
                        CornerRadius = new CornerRadius(10),
                    }
                };

                // A fixed box background colour wins. Otherwise DynamicShadowColor binds the
                // colour to PathStart + ShadowColorPath. With neither set, the Border keeps its
                // default background.
                if (box.BackgroundColor != null) {
                    shadowBoxFrame.BackgroundColor = box.BackgroundColor;
                }
                else if (settings.DynamicShadowColor) {
                    shadowBoxFrame.SetBinding(VisualElement.BackgroundColorProperty,
                        new Binding(settings.PathStart + settings.ShadowColorPath));
                }

                grid.Children.Add(shadowBoxFrame);
                Grid.SetRow(shadowBoxFrame, boxIndex);

                //Check if conditions are available regarding visibility binding
                AddConditionBinding(box.Condition, shadowBoxFrame, settings.BindingContext, settings);
            }

            Border boxFrame = new Border() {
                Margin = new Thickness(0, 0, 4, 4 + (settings.BoxSpacing ?? 0)),
                BackgroundColor = settings.BoxBackgroundColor,
                Stroke = Util.CyritiaColors.GrayNegative4,
                StrokeThickness = 1,
                Padding = new Thickness(0, 0, 0, 0),
                AutomationId = "ItemFrame"
            };

            boxSettings = boxFrame;
            
            // POD designs keep the Border's default stroke shape, and every other design type gets
            // corners rounded by 10.
            if (_design.DesignType != Design.DesignType.POD) {
                boxSettings.StrokeShape = new RoundRectangle() {
                    CornerRadius = new CornerRadius(10),
                };
            }

            // The frame padding was set to zero above, so a missing setting means zero. For
            // example, VerticalPadding 5 with no HorizontalPadding gives Thickness(0, 5, 0, 5), or
            // 0, 5, 0, 7 on Android, which adds 2 at the bottom.
            double padding = settings.VerticalPadding ?? boxSettings.Padding.Top;
            double horizontalPadding = settings.HorizontalPadding ?? boxSettings.Padding.Right;
            boxSettings.Padding = new Thickness(horizontalPadding, padding, horizontalPadding, padding
                                                                                               + (DeviceInfo.Platform == DevicePlatform.Android ? 2 : 0));

            // A fixed box colour wins over BoxColorOverride, which is a binding path appended to
            // PathStart. With neither, the BoxBackgroundColor from the settings stays.
            if (box.Color != null) {
                boxSettings.BackgroundColor = box.Color;
            }
            else if (!string.IsNullOrWhiteSpace(settings.BoxColorOverride)) {
                var binding = new Binding(settings.PathStart + settings.BoxColorOverride);
                boxSettings.SetBinding(VisualElement.BackgroundColorProperty, binding);
            }
            
            //Check if conditions are available regarding visibility binding
            AddConditionBinding(box.Condition, boxSettings, settings.BindingContext, settings);

            // Applied last, so a transparent background replaces any colour set above and also
            // hides the stroke.
            if (settings.TransparentBackground) {
                boxSettings.BackgroundColor = Colors.Transparent;
                boxSettings.Stroke = Colors.Transparent;
            }

            return boxSettings;
        }

        /// <summary>
        /// Adds a right-aligned SuperLabel with the box's header text and font to itemsGrid and
        /// returns it. The caller decides whether a row is reserved for it.
        /// </summary>
        private Label GetHeaderView(Box box, Grid itemsGrid, RenderSettings settings) {
            Label header = new SuperLabel() {
                Text = box.HeaderName,
                TextColor = Util.CyritiaColors.Gray2,
                FontSize = box.Font.FontSize,
                FontAttributes = box.Font.FontAttributes,
                FontFamily = box.Font.FontFamily,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                Selectable = settings.SelectableText
            };

            // A leading $ marks a localization key, and the text after the $ is looked up. If the
            // lookup throws, the raw header name is shown.
            if (box.HeaderName.StartsWith('$')) {
                try {
                    header.Text =
                        Util.GetLocalized(
                            header.Text.Substring(1));
                }
                catch {
                    header.Text = box.HeaderName;
                }
            }

            itemsGrid.Children.Add(header);
            return header;
        }

        //For rows, with multiple items
        private View GetItemView(Item item, object bindingContext, Grid itemsGrid, RenderSettings rs,
                                 BindingBase binding, Grid insideRowGrid, string propertyStart, int index) {
            // Builds the item's view through CreateLabel and places it either in an alignment
            // stack of insideRowGrid or in a column of itemsGrid. A null from CreateLabel means
            // the item shows nothing, and null is passed on.
            View label = CreateLabel(bindingContext, item, rs, binding, propertyStart);

            if (label == null) {
                return null;
            }

            // rs.Spacing replaces any margin the builders set.
            label.Margin = rs.Spacing;

            // Aligned items are placed in the start, center or end stack of the row container
            if (insideRowGrid != null) {
                // Inside the alignment container, Height and Width become size requests. When they
                // are unset, the view keeps its own request.
                label.HeightRequest = item.Height ?? label.HeightRequest;
                label.WidthRequest = item.Width ?? label.WidthRequest;

                // The stack index follows the child order that LoopItems creates: 0 for start, 1
                // for center and 2 for end. START and a null alignment both use the start stack.
                int stackIndex = item.HorizontalAlignment switch {
                    Item.Alignment.CENTER => 1,
                    Item.Alignment.END => 2,
                    _ => 0
                };
                ((HorizontalStackLayout)insideRowGrid.Children[stackIndex]).Children.Add(label);

                // The whole container is returned, so every aligned item of the row yields the
                // same Grid, and LoopItems adds it to its list only once.
                return insideRowGrid;
            }

            //Get grid unit type with some alteration to look like normal cyritia
            GridUnitType gridUnitType = _design.Design.Name == "CyritiaDriver2Master" && !item.SectionIsReplaced
                                            ? item.SaveWidth ? GridUnitType.Absolute : GridUnitType.Star
                                            : GridUnitType.Auto;

            //Get column width
            GridLength columnWidth = (item.Width is not null && item.Width > 1) 
                                         ? new GridLength((double)item.Width, gridUnitType) 
                                         : (item.MultiLine ?? false) 
                                             ? GridLength.Star 
                                             : GridLength.Auto;

            //create column if it's not defined.
            if (itemsGrid.ColumnDefinitions.Count <= index) {
                // Only the CyritiaDriver2Master design, for items whose section is not replaced,
                // uses proportional or absolute widths. For example, Width 2 gives 2* or, with
                // SaveWidth, 2 units, while other designs use Auto. A Width of 1 or less gives
                // Star for MultiLine items and Auto otherwise. A column is added only when the
                // grid has none at this index, so an existing column keeps its width.
                itemsGrid.ColumnDefinitions.Add(new ColumnDefinition() {
                    Width = columnWidth
                });
            }

            // index is the item's position among the Item entries counted by LoopItems, so item n
            // lands in column n.
            Grid.SetColumn(label, index);

            return label;
        }

        /// <summary>
        /// Lays out one row collection. Simple rows (one plain item, no condition, no lists, no
        /// coloured items) place their views straight into boxGrid and return null. Complex rows
        /// get their own Grid, which is added to boxGrid in a new last row and returned.
        /// </summary>
        private Grid GetRowView(DesignItemCollection row, Grid boxGrid, object bindingContext,
                                RenderSettings rs, string propertyStart, Color rowBackgroundColor) {
            Grid rowGrid = boxGrid;

            // When we have complex sections, create new Grid for them
            if (row.Items.Count > 1 || !string.IsNullOrWhiteSpace(row.Condition) || row.Items.FirstOrDefault() is ItemList || row.Items.Any(x => x.BackgroundColor != null)) {
                // A separate Grid lets a conditional, multi-item, list or coloured row be hidden,
                // tinted and split into columns as one unit.
                rowGrid = new Grid {
                    ColumnSpacing = 0, RowSpacing = 0, IsClippedToBounds = false,
                };

                // Used to make Lists (DynamicItems) work with grids
                if (row.Items.FirstOrDefault() is ItemList) {
                    // An ItemList row gets one star column, so the list spans the full width.
                    rowGrid.ColumnDefinitions.Add(new ColumnDefinition() {
                        Width = GridLength.Star
                    });
                }

                // Set background if customized
                if (rowBackgroundColor != null) {
                    // The tint is applied directly and is also bound to the row's Flagged value
                    // through PassthroughParamIfTrueConverter, with TableRowTintColor as the
                    // parameter. When the binding cannot resolve or yields null, the plain tint
                    // stays.
                    var tint = rowBackgroundColor;
                    rowGrid.BackgroundColor = tint;
                    rowGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding() {
                        Path = "Flagged",
                        FallbackValue = tint, TargetNullValue = tint,
                        Converter = new PassthroughParamIfTrueConverter(),
                        ConverterParameter = rs.TableRowTintColor
                    });
                }
                else if (string.IsNullOrWhiteSpace(row.Condition) || bindingContext != null) {
                    // Headless layouts leave the native tree and cannot show a background. So only
                    // rows without a tint and without a bound condition are flattened, and scan
                    // rows are kept as real views.
                    if (!rs.IsScanRows) {
                        CompressedLayout.SetIsHeadless(rowGrid, true);
                    }
                }
            }

            // Holds the views this row must place itself. LoopItems adds only separators, spacers,
            // nested rows and direct lists to the grid on its own.
            List<View> rowvb = new List<View>();

            //Check if the first item of the row is a list item, which is rendered from a data template
            double firstItemHeight = 0;
            // A first item whose name contains a loop prefix turns the whole row into a repeated
            // list. With PACKAGE.WEIGHT the source is PACKAGE.
            var singleItem = row.Items.FirstOrDefault() as Item;
            
            if (singleItem != null && Util.ContainsAny(singleItem.Name, LoopProperties.ToList())) {

                rowvb.Add(CreateListWithDataTemplate(row, singleItem.Name.Split('.')[0],
                              rs.PathStart, bindingContext, rs));
                Grid.SetColumn(rowvb[0], 0);
            }
            // Main workhorse to loop items and add them to this row
            else {
                (rowvb, firstItemHeight, _) = LoopItems(row.Items, bindingContext, rowGrid,
                    rs, propertyStart, rowBackgroundColor);

                // Any line break mode other than NoWrap, whether from the settings or the row,
                // sets the height to -1, so the rows below use Auto instead of a fixed height.
                if ((rs.LineBreakMode != null && rs.LineBreakMode != LineBreakMode.NoWrap) || row.MultiLine == true) {
                    firstItemHeight = -1;
                }
            }

            //Check for bindingContext HERE, to handle conditions, and not display anything, if design should be hidden
            MultiBinding isVisibleBinding = null;

            // An empty row is dropped unless it is an ItemList, whose direct rendering adds rows
            // to the grid without returning views.
            if (rowvb.Count == 0 && !(row.Items.FirstOrDefault() is ItemList)) {
                return null;
            }

            if (rowvb.Count != 0) {
                // All returned views share one new row. Its height is fixed only when LoopItems
                // produced a positive height.
                rowGrid.RowDefinitions.Add(new RowDefinition {
                    Height = firstItemHeight > 0 ? firstItemHeight : GridLength.Auto
                });

                var bindings = new List<BindingBase>();

                // Each view's IsVisible is collected so the row can be hidden when all of its
                // views are.
                foreach (var bindableObject in rowvb) {
                    bindings.Add(new Binding("IsVisible", source: bindableObject));
                    rowGrid.Children.Add(bindableObject);
                    Grid.SetRow(bindableObject, rowGrid.RowDefinitions.Count - 1);
                }

                // This happens only in binding mode. With a context object, hidden items were
                // never created, so no row visibility binding is needed.
                if (bindingContext == null) {
                    //if any child is visible - set local grid IsVisible to true
                    isVisibleBinding = new MultiBinding {
                        Bindings = bindings,
                        Converter = new OneTrueMultiConverter()
                    };
                }
            }

            // Determine if these items have their "own" grid, or if they are put in the parent grid
            if (rowGrid != boxGrid) {
                if (isVisibleBinding != null) {
                    rowGrid?.SetBinding(VisualElement.IsVisibleProperty, isVisibleBinding);
                }

                if (boxGrid != null) {
                    // A fixed-height row definition is bound to the row grid's IsVisible through
                    // VisibleToHeight, with the fixed height as the parameter. The height of the
                    // boxGrid row therefore depends on whether the row grid is visible.
                    var rowDef = new RowDefinition {
                        Height = firstItemHeight > 0 ? firstItemHeight : GridLength.Auto
                    };
                    if (firstItemHeight > 0) {
                        rowDef.SetBinding(RowDefinition.HeightProperty, new Binding() {
                            Path = "IsVisible", Source = rowGrid,
                            Converter = new VisibleToHeight(), ConverterParameter = new GridLength(firstItemHeight)
                        });
                    }

                    boxGrid.RowDefinitions.Add(rowDef);
                    // The row grid goes into the newest boxGrid row, in column 0.
                    boxGrid.Children.Add(rowGrid);
                    Grid.SetRow(rowGrid, boxGrid.RowDefinitions.Count - 1);

                    Grid.SetColumn(rowGrid, 0);
                }

                // Returned so that LoopItems can apply the collection's own condition binding to
                // it.
                return rowGrid;
            }

            // For a simple row placed in boxGrid, the last row definition (the one added above)
            // takes its height from the children's combined visibility through
            // MultiVisibleToHeight.
            if (firstItemHeight > 0 && isVisibleBinding != null && isVisibleBinding.Bindings.Count > 0 && boxGrid != null) {
                boxGrid.RowDefinitions.LastOrDefault()?.SetBinding(RowDefinition.HeightProperty,
                    new MultiBinding {
                        Bindings = new List<BindingBase>() { isVisibleBinding },
                        Converter = new MultiVisibleToHeight(), ConverterParameter = new GridLength(firstItemHeight)
                    });
            }

            // Simple rows return null, because their views already sit in boxGrid.
            return null;
        }

        // Creates a row, or rows if there are headers
        private (List<View>, double, Grid) LoopItems(List<ItemBase> itemBases, object bindingContext,
                                                     Grid itemsGrid, RenderSettings renderSettings,
                                                     string propertyStart = "", Color rowBackgroundColor = null) {
            // Walks itemBases in order. It returns the views the caller must still place, the
            // fixed row height they need (0 or less means Auto), and the grid it used. A null grid
            // is replaced here, so GetScrollView and CreateListWithDataTemplate pass null and read
            // the grid from the result.
            itemsGrid ??= new Grid();

            Grid rowContainerGrid = null;
            // If any item has a horizontal alignment, the whole list switches to a single-cell
            // Grid holding start, center and end stacks. GetItemView then adds every label to one
            // of these stacks, including unaligned labels, which go to the start stack.
            if (itemBases.Any(x => (x as Item)?.HorizontalAlignment != null)) {
                // This grid is needed for HorizontalAlignment to work
                rowContainerGrid = new Grid {
                    RowDefinitions = new RowDefinitionCollection {
                        new() {
                            Height = GridLength.Auto,
                        }
                    },
                    IsClippedToBounds = false
                };

                var startStack = new HorizontalStackLayout() {
                    Spacing = 0, IsClippedToBounds = false
                };
                
                // Added first, so it is child 0, the stack GetItemView uses for START and
                // unaligned items.
                rowContainerGrid.Children.Add(startStack);

                // The center stack takes the box background unless BoxColorOverride supplies a
                // bound colour, in which case it stays transparent. It is not made headless,
                // because a headless layout cannot show a background.
                var centerStack = new HorizontalStackLayout() {
                    HorizontalOptions = LayoutOptions.Center, 
                    BackgroundColor = string.IsNullOrWhiteSpace(renderSettings.BoxColorOverride) ? renderSettings.BoxBackgroundColor : Colors.Transparent,
                    Spacing = 0, IsClippedToBounds = false
                };
                
                rowContainerGrid.Children.Add(centerStack);

                var endStack = new HorizontalStackLayout() {
                    HorizontalOptions = LayoutOptions.End, Spacing = 0, IsClippedToBounds = false, Margin = new Thickness(0, 0, 2, 0)
                };
                rowContainerGrid.Children.Add(endStack);
                
                // The container is flattened only on Android. The start stack, which has no
                // background or margin, is flattened on every platform.
                if (DeviceInfo.Platform == DevicePlatform.Android) {
                    CompressedLayout.SetIsHeadless(rowContainerGrid, true);
                }
                
                CompressedLayout.SetIsHeadless(startStack, true);
            }

            var vb = new List<View>();
            double firstItemHeight = 0; // Used to set proper heights when there are alternative sections
            
            // index counts only Item entries, including those CreateLabel skips, and GetItemView
            // uses it as the column number.
            int index = 0;
            // With no operator after AsOrdered, the items arrive in source order and the loop body
            // runs on the calling thread.
            foreach (var itemBase in itemBases.AsParallel().AsOrdered()) {
                //Check if conditions are met
                if (HandleConditions(itemBase.Condition, bindingContext, renderSettings.PathStart)) {
                    View boxView = null;
                    // minHeight is the vertical spacing (top plus bottom) that is added to
                    // computed item heights.
                    double minHeight = renderSettings.Spacing.VerticalThickness;

                    // Types of items on Box view
                    if (itemBase is Separator separatorItem) {
                        // A separator row takes the line height plus at least 3. With no Height
                        // and a Spacing of 2 at top and bottom, that is 1 + 4 = 5. AddRow places
                        // the view itself.
                        firstItemHeight = (separatorItem.Height ?? 1) + Math.Max(3, minHeight);
                        boxView = GetSeparatorView(separatorItem);
                        AddRow(boxView, itemsGrid, firstItemHeight);
                    }
                    else if (itemBase is Spacer spacerItem) {
                        // A spacer without a Height is 3 high, or as high as the vertical spacing
                        // if that is larger.
                        firstItemHeight = spacerItem.Height ?? Math.Max(3, minHeight);
                        boxView = GetSpacerView(spacerItem);
                        AddRow(boxView, itemsGrid, firstItemHeight);
                    }
                    else if (itemBase is Item item) {
                        // Single-line items keep the tallest height seen so far. An item with font
                        // size 14 and 4 of spacing gives 14 + 4 + 4 = 22 unless Height is set. A
                        // MultiLine item resets the height to 0, which means Auto.
                        firstItemHeight = itemBase.MultiLine != true
                                              ? Math.Max(firstItemHeight,
                                                  item.Height ?? item.Font.FontSize + 4 + minHeight)
                                              : 0;

                        BindingBase binding = null;
                        // In binding mode, the condition becomes a binding without being set on
                        // anything, because no view exists yet. CreateLabel uses it as an input to
                        // the label's IsVisible.
                        if (bindingContext == null) {
                            //Handle BindingCondition for Visibility
                            binding = AddConditionBinding(itemBase.Condition, boxView, bindingContext, renderSettings, false);
                        }

                        boxView = GetItemView(item, bindingContext, itemsGrid, renderSettings, binding, rowContainerGrid, propertyStart, index);

                        // Incremented before the null check, so a skipped item still uses up its
                        // column number.
                        index += 1;
                        
                        //All items are returned in GetItemView for bindingContext IF it is valid - keeping this to support future bindable types.
                        if (boxView == null) {
                            continue;
                        }

                        // Wrapping text resets the height to 0, so the row is sized Auto.
                        if (item.MultiLine == true || renderSettings.LineBreakMode == LineBreakMode.WordWrap) {
                            firstItemHeight = 0;
                        }

                        // A Grid comes back both for aligned items (the shared container) and for
                        // logos. When this is the last item, the Grid's IsVisible is bound to
                        // every view inside it, looking through the three stacks. An aligned row
                        // therefore hides once every label in it hides.
                        if (boxView is Grid boardGroup) {
                            //AUTO-Hiding the last grid - if all children are also hidden.
                            if (item.Equals(itemBases.Last())) {
                                boxView.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding() {
                                    Bindings = new List<BindingBase>(boardGroup.Children.SelectMany(
                                        v => v is HorizontalStackLayout horizontalStackLayout
                                                 ? horizontalStackLayout.Children
                                                 : new List<IView>() { v },
                                        (v, view)
                                            => new Binding("IsVisible", source: view))),
                                    Converter = new OneTrueMultiConverter()
                                });
                            }

                            // The shared container arrives once for each aligned item, and it must
                            // be added only once.
                            if (!vb.Contains(boxView)) {
                                vb.Add(boxView);
                            }
                        }
                        else {
                            vb.Add(boxView);
                        }
                    }
                    else if (itemBase is DesignItemCollection itemCollection) {
                        // GetRowView lays a nested row out into itemsGrid itself. Its returned
                        // grid, or null for a simple row, only receives the condition binding
                        // below.
                        if (itemCollection.ItemCollectionType == DesignItemCollection.CollectionType.Row) {
                            var rowView =
                                GetRowView(itemCollection, itemsGrid,
                                    bindingContext, renderSettings, propertyStart, rowBackgroundColor);

                            itemsGrid ??= rowView;

                            boxView = rowView;
                        }
                        else if (itemCollection.ItemCollectionType == DesignItemCollection.CollectionType.ScrollList) {
                            // A scroll list is put into a new row of itemsGrid with an arrow glyph
                            // overlaid.
                            boxView = AddNewRowAndContent(itemsGrid,
                                GetScrollView(itemCollection, bindingContext, renderSettings));
                        }
                    }
                    else if (itemBase is DynamicItems dynamicItems) {
                        // A null result means there were no values. Otherwise the FlexLayout's
                        // HeightRequest becomes the row height.
                        var scrollView = AddDynamicItems(dynamicItems, bindingContext, itemsGrid, renderSettings);
                        if (scrollView == null) {
                            continue;
                        }

                        firstItemHeight = scrollView.HeightRequest;
                        vb.Add(scrollView);
                    }
                    else if (itemBase is ItemList itemList) {
                        // In binding mode, a bindable list is returned for the caller to place.
                        // With a context object, the rows are added straight into itemsGrid and
                        // nothing is returned.
                        if (bindingContext == null) {
                            vb.Add(CreateItemListWithBindings(itemList, itemList.PathStart));
                        }
                        else {
                            CreateItemListDirectly(itemList, itemList.PathStart, bindingContext,
                                itemsGrid);
                        }
                    }

                    //Handle BindingCondition for Visibility
                    if (boxView != null && !(itemBase is Item)) {
                        // Items handle their condition inside CreateLabel. The other views
                        // assigned to boxView (separators, spacers, row grids and scroll lists)
                        // get it here, in binding mode only.
                        AddConditionBinding(itemBase.Condition, boxView, bindingContext, renderSettings);
                    }
                }
            }
            
            // With a context object, a Border left as the grid's last child, such as a separator
            // from GetSeparatorView, is removed along with the last row definition.
            if (bindingContext != null) {
                //Remove last item (spacer) if all other items are not visible
                if (itemsGrid.Children.LastOrDefault() is Border boardGroup) {
                    itemsGrid.Children.Remove(boardGroup);
                    itemsGrid.RowDefinitions.Remove(itemsGrid.RowDefinitions.Last());
                }
            }

            // The alignment container takes the fixed height when one was computed. Otherwise it
            // sizes to its content.
            if (firstItemHeight > 0 && rowContainerGrid != null) {
                rowContainerGrid.RowDefinitions[0].Height = firstItemHeight;
                rowContainerGrid.HeightRequest = firstItemHeight;
            }

            return (vb, firstItemHeight, itemsGrid);
        }   

        // Add items to match items per row
        private View AddDynamicItems(DynamicItems dynamicItems, object bindingContext,
                                     Grid itemsGrid, RenderSettings settings) {
            // Places value views in a wrapping FlexLayout, with header views ahead of each line,
            // and returns null when there are no values. For example, with 5 values, 3 headers and
            // ItemsPerRow 3: columns is 3, lines are ceil(8 / 3) = 3, and the last line holds 5 %
            // 3 = 2 values. Line one gets headers 0 to 2 and values 0 to 2, each with a basis of
            // 0.3. Line two gets no headers, since all are used, and values 3 and 4 at 0.45 each.
            // The partial line adds one, so the height is 4 times the item height.
            FlexLayout rvbL = new FlexLayout() {
                JustifyContent = FlexJustify.SpaceBetween, Wrap = FlexWrap.Wrap, Direction = FlexDirection.Row,
                AlignItems = FlexAlignItems.Center, AlignContent = FlexAlignContent.SpaceBetween,
                Padding = 0, Margin = 0,
            };

            // Values and headers are built with the same settings. LoopItems adds any separators
            // and spacers among them to itemsGrid, while the returned views are moved into the
            // FlexLayout below.
            var valueResult = LoopItems(dynamicItems.Values, bindingContext, itemsGrid, settings);
            var headerResult = LoopItems(dynamicItems.Headers, bindingContext, itemsGrid, settings);

            if (valueResult.Item1.Count == 0) {
                return null;
            }

            // When there are fewer values than ItemsPerRow, the line width shrinks to the number
            // of values.
            var columns = valueResult.Item1.Count < dynamicItems.ItemsPerRow
                              ? valueResult.Item1.Count
                              : dynamicItems.ItemsPerRow;
            //how many rows we need
            decimal itemCount = Math.Ceiling((decimal)(valueResult.Item1.Count + headerResult.Item1.Count) /
                                             columns);
            //how many items in last row
            int lastItemsCount = valueResult.Item1.Count % columns;
            int lastHeaderIndex = 0;

            for (int i = 0; i < valueResult.Item1.Count; i++) {
                int itemsCount = columns;
                //if last row - Must make fake left padding
                if (lastItemsCount > 0 && valueResult.Item1.Count - i <= lastItemsCount) {
                    // Values on the last, partial line share the width among fewer items, so each
                    // gets a larger basis.
                    itemsCount = lastItemsCount;
                }

                // Headers are added at the start of each line, one per column, continuing from
                // where the previous line stopped. Once they run out, later lines get none.
                if (headerResult.Item1.Count > 0 && i % columns == 0) {
                    //addheader
                    for (int j = 0; j < columns; j++) {
                        if (headerResult.Item1.Count > lastHeaderIndex + j) {
                            headerResult.Item1[lastHeaderIndex + j].Margin = 0;
                            // The basis is a relative fraction of the line. The 10 percent left
                            // over is spread as gaps by SpaceBetween.
                            FlexLayout.SetBasis(headerResult.Item1[lastHeaderIndex + j],
                                new FlexBasis(0.9f / itemsCount, true));
                            rvbL.Children.Add(headerResult.Item1[lastHeaderIndex + j]);
                        }
                    }

                    lastHeaderIndex += columns;
                }

                valueResult.Item1[i].Margin = 0;
                FlexLayout.SetBasis(valueResult.Item1[i], new FlexBasis(0.9f / itemsCount, true));
                rvbL.Children.Add(valueResult.Item1[i]);
            }

            // To fill fake padding above if only a few remain on the last line
            if (lastItemsCount > 0) {
                // itemCount is a decimal from Math.Ceiling, and it is cast to double when the
                // height is computed.
                itemCount += 1;
            }

            //item + header rows 
            if (rvbL.Children.Count > 0) {
                rvbL.HeightRequest = Math.Max(valueResult.Item2, headerResult.Item2) * (double)itemCount;
            }

            return rvbL;
        }

        /// <summary>
        /// Adds rowContent in a new last row of targetGrid, fixed to its HeightRequest when that is
        /// positive, and overlays a large arrow glyph at the top end. The glyph gets no row or
        /// column of its own, so it takes the grid's default cell.
        /// </summary>
        private View AddNewRowAndContent(Grid targetGrid, View rowContent) {
            var label = new Label() {
                Text = "⇄",
                FontSize = 26,
                TextColor = Util.CyritiaColors.Gray1,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 0, 50)
            };

            targetGrid.RowDefinitions.Add(new RowDefinition {
                Height = rowContent.HeightRequest > 0 ? rowContent.HeightRequest : GridLength.Auto
            });
            Grid.SetRow(rowContent, targetGrid.RowDefinitions.Count - 1);
            Grid.SetColumn(rowContent, 0);

            targetGrid.Children.Add(rowContent);
            targetGrid.Children.Add(label);

            return rowContent;
        }

        /// <summary>
        /// Lays the collection's items into a new grid and wraps it in a horizontal ScrollView
        /// without a scroll bar, inside a headless Grid. Only what LoopItems places into the grid
        /// itself is shown, because the view list it returns is not used here.
        /// </summary>
        public Grid GetScrollView(DesignItemCollection itemCollection, object bindingContext,
                                  RenderSettings renderSettings) {
            var (_, _, itemsGrid) = LoopItems(itemCollection.Items, bindingContext, null,
                renderSettings);

            var scrollView = new ScrollView {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                Content = itemsGrid
            };

            var scrollInRowGrid = new Grid {
                Children = { scrollView }
            };
            CompressedLayout.SetIsHeadless(scrollInRowGrid, true);
                
            return scrollInRowGrid;
        }

        /// <summary>
        /// Places element in a new last row of grid. The row's height is bound to the element's
        /// IsVisible through VisibleToHeight, with the given height as the parameter.
        /// </summary>
        private void AddRow(View element, Grid grid, double height) {
            grid.Children.Add(element);

            var rowDef = new RowDefinition {
                Height = height
            };

            rowDef.SetBinding(RowDefinition.HeightProperty, new Binding {
                Path = "IsVisible", Source = element,
                Converter = new VisibleToHeight(), ConverterParameter = new GridLength(height)
            });
            
            grid.RowDefinitions.Add(rowDef);
            Grid.SetRow(element, grid.RowDefinitions.Count - 1);
        }

        /// <summary>
        /// Views.Separator is returned as a Border, which is what the trailing-Border check at the
        /// end of LoopItems matches. Its Content is cast to Border to colour the line.
        /// </summary>
        private Border GetSeparatorView(Separator separatorItem) {
            var sepView = new Views.Separator();
            if (separatorItem.Color != null) {
                (sepView.Content as Border).BackgroundColor = separatorItem.Color;
            }

            // 4 is added to the design height, or to the control's own HeightRequest when the
            // design sets none.
            sepView.HeightRequest = 4 + (separatorItem.Height ?? sepView.HeightRequest);
            sepView.WidthRequest = separatorItem.Width ?? sepView.WidthRequest;

            return sepView;
        }

        private BoxView GetSpacerView(Spacer spacerItem) {
            var spacerView = new BoxView();
            if (spacerItem.Color != null) {
                spacerView.BackgroundColor = spacerItem.Color;
            }

            spacerView.HeightRequest = spacerItem.Height ?? spacerView.HeightRequest;
            spacerView.WidthRequest = spacerItem.Width ?? spacerView.WidthRequest;
            return spacerView;
        }

        /// <summary>
        /// Styles the label as an underlined black link and runs action on a tap. A SuperLabel is
        /// also made non-selectable.
        /// </summary>
        private Label GetLinkedLabel(Label label, EventHandler<TappedEventArgs> action) {
            label.TextColor = Util.CyritiaColors.Black;
            label.TextDecorations = TextDecorations.Underline;
            var tgr = new TapGestureRecognizer();
            tgr.Tapped += action;
            label.GestureRecognizers.Add(tgr);
            if (label is SuperLabel superLabel) {
                superLabel.Selectable = false;
            }

            return label;
        }

        /// <summary>
        /// Gets the ViewModel from bindingContext through ReflectionUtil. When it is a
        /// ShipmentViewModel, the label is made to open maps for the matching shipment address.
        /// CreateLabel calls this only for names matching ISADDRESS, which are exactly the four
        /// cases below. The address string is computed once here, so a tap uses the address as it
        /// was when the label was built.
        /// </summary>
        private Label TurnLabelIntoLinkIfNeeded(object bindingContext, Label label, string path) {
            if (ReflectionUtil.GetObjectData(bindingContext, "ViewModel", true) is ShipmentViewModel svm) {
                Address address = path switch {
                    "ADDRESSFROM" => svm.Shipment.AddressFrom,
                    "ADDRESSTO" => svm.Shipment.AddressTo,
                    "DELIVERYADDRESSFROM" => svm.Shipment.DeliveryAddressFrom,
                    "DELIVERYADDRESSTO" => svm.Shipment.DeliveryAddressTo,
                    _ => null
                };

                string addressString = LocationManager.GetAddressOrLatLng(address);

                label = GetLinkedLabel(label, async (s, e) => {
                    await Util.LaunchMapsFromAddress(addressString);
                });
            }

            return label;
        }

        /// <summary>
        /// Builds a headless Grid holding the logo image and a fallback text label, both scaled by
        /// FontSizeScaling; the image is 40 by 40 before scaling when the item sets no size. In
        /// binding mode, the image binds to pathStart + name and shows only when its source is not
        /// empty, while the label binds to pathStart + fallback and shows only when the source is
        /// empty. With a context object, the values are read once, and null is returned when there
        /// is neither an image nor fallback text.
        /// </summary>
        private View GetLogoImageView(Item item, string pathStart, string name, string fallback, RenderSettings rs) {
            Grid container = new();
            CompressedLayout.SetIsHeadless(container, true);

            var image = new Image {
                Aspect = Aspect.AspectFit,
                WidthRequest = (item.Width ?? 40) * rs.FontSizeScaling,
                HeightRequest = (item.Height ?? 40) * rs.FontSizeScaling,
            };

            container.Children.Add(image);

            var label = new Label {
                FontSize = 12 * rs.FontSizeScaling,
                FontFamily = item.Font.FontFamily,
                LineBreakMode = LineBreakMode.TailTruncation,
                Padding = 0,
                Margin = 0,
                TextColor = item.Color ?? Util.CyritiaColors.Black
            };

            // Horizontal alignment affects only the fallback text. END also turns off wrapping, so
            // the text stays on one line.
            if (item.HorizontalAlignment != null) {
                switch (item.HorizontalAlignment) {
                    case Item.Alignment.START:
                        label.HorizontalOptions = LayoutOptions.StartAndExpand;
                        break;
                    case Item.Alignment.CENTER:
                        label.HorizontalOptions = LayoutOptions.CenterAndExpand;
                        label.HorizontalTextAlignment = TextAlignment.Center;
                        break;
                    case Item.Alignment.END:
                        label.HorizontalOptions = LayoutOptions.End;
                        label.LineBreakMode = LineBreakMode.NoWrap;
                        label.HorizontalTextAlignment = TextAlignment.End;
                        break;
                }
            }

            // A missing or CENTER vertical alignment centers the text.
            switch (item.VerticalAlignment) {
                case Item.Alignment.END:
                    label.VerticalOptions = LayoutOptions.End;
                    label.VerticalTextAlignment = TextAlignment.End;
                    break;
                case Item.Alignment.START:
                    label.VerticalOptions = LayoutOptions.Start;
                    label.VerticalTextAlignment = TextAlignment.Start;
                    break;
                default:
                    label.VerticalOptions = LayoutOptions.Center;
                    label.VerticalTextAlignment = TextAlignment.Center;
                    break;
            }
            
            if (rs.BindingContext == null) {
                image.SetBinding(Image.SourceProperty, pathStart + name);
                image.SetBinding(VisualElement.IsVisibleProperty, new Binding("Source", 
                    converter: new ImageSourceNotEmptyConverter(), source: image));
                label.SetBinding(Label.TextProperty, pathStart + fallback);
                label.SetBinding(VisualElement.IsVisibleProperty, new Binding("Source", 
                    converter: new ImageSourceEmptyConverter(), source: image));
            }
            else {
                object source = rs.BindingContext;
                var type = source.GetType();

                // Only the first segment of pathStart is followed, so a path of A.B reads only
                // property A.
                if (!string.IsNullOrWhiteSpace(pathStart)) {
                    try {
                        PropertyInfo prop = type.GetProperty(pathStart.Split('.')[0]);
                        source = prop?.GetValue(source);
                        type = source.GetType();
                    }
                    catch (Exception e) {
                        Util.LogError(e);
                    }
                }

                object imageData = null;
                try {
                    PropertyInfo prop = type.GetProperty(name);
                    imageData = prop?.GetValue(source);
                }
                catch (Exception e) {
                    Util.LogError(e);
                }

                // Any value that is not an ImageSource, including null, falls back to the text
                // property.
                if (imageData is ImageSource imageSource) {
                    image.Source = imageSource;
                } else {
                    string fallbackValue = "";
                    try {
                        PropertyInfo prop = type.GetProperty(fallback);
                        fallbackValue = prop?.GetValue(source)?.ToString();
                    }
                    catch (Exception e) {
                        Util.LogError(e);
                    }

                    if (!string.IsNullOrWhiteSpace(fallbackValue)) {
                        label.Text = fallbackValue;
                    }
                    else {
                        // With neither an image nor text, null tells CreateLabel to show nothing
                        // for this item.
                        return null;
                    }
                }
            }

            // The fallback label is added only when the CustomerLogoNameFallback setting is on.
            // Otherwise it is built and bound but never shown.
            if (ServerProxy.DataContainer.GetSetting("CustomerLogoNameFallback", false)) {
                container.Children.Add(label);
            }

            return container;
        }

        /// <summary>
        /// For the names 'ADDRESSTOTEXT', CITY and ZIP, the format is the literal ADDRESSTOTEXT
        /// followed by {0}{1}, bound to pathStart + CITY and pathStart + ZIP. GetLocalizedText
        /// returns names without a $ unchanged.
        /// </summary>
        private MultiBinding CreateLabelTextMultiBinding(object bindingContext, Label label, string pathStart, List<string> itemNames) {
            IList<BindingBase> bindings = new Collection<BindingBase>();

            // Format example: {0}: {1}, {2} - quoted item names are added as localized text
            // Then combined with a series of Bindings
            string formatString = string.Empty;
            
            var indexCounter = 0;
            foreach (var itemName in itemNames) {
                var trimmedName = itemName.Trim();

                if (trimmedName.StartsWith('\'') && trimmedName.EndsWith('\'')) {
                    formatString += GetLocalizedText(trimmedName, ServerProxy.DataContainer);
                }
                else {
                    // A blank name still takes a placeholder number but adds no binding.
                    formatString += "{" + (indexCounter++) + "}";
                   
                    if (!string.IsNullOrWhiteSpace(trimmedName)) {
                        // CreateLabel passes a null context, so the source is the label's
                        // BindingContext at this moment. When that is also null, the binding uses
                        // the inherited BindingContext.
                        bindings.Add(new Binding(pathStart + trimmedName, source: bindingContext ?? label.BindingContext));
                    }
                }
            }
            
            return new MultiBinding {Bindings = bindings, StringFormat = formatString};
        }

        /// <summary>
        /// Starts a label's IsVisible MultiBinding with AllTrueMultiConverter, seeded with the
        /// condition binding when there is one.
        /// </summary>
        private MultiBinding GetVisibleMultiBinding(BindingBase binding) {
            MultiBinding multiBinding = new() {
                Converter = new AllTrueMultiConverter(),
                Bindings = new Collection<BindingBase>()
            };
            if (binding != null) {
                multiBinding.Bindings.Add(binding);
            }

            return multiBinding;
        }

        /// <summary>
        /// Builds the view for one Item: a Label, SuperLabel, address link, logo or status button,
        /// with its text either bound or read once by reflection. It returns null when no names
        /// survive, when direct reading yields empty text, or when the logo has nothing to show.
        /// The caller then treats the item as absent.
        /// </summary>
        private View CreateLabel(object bindingContext, Item item, RenderSettings rs,
                                         BindingBase binding, string propertyStart)
        {
            // DesignPropertySettings maps propertyStart + name to whether that property may be
            // shown. propertyStart is used only for this key, while text bindings use
            // rs.PathStart.
            var dps = this.PersistentData.DesignPropertySettings;
            bool skipDps = dps == null || dps.Count == 0;

            List<string> itemNames = new();
            // Below the OFF_MajorVersion threshold, names are filtered. With no settings, every
            // non-blank name stays. With settings, quoted literals stay, and other names stay only
            // when their entry is true. For example, with CITY true and ZIP false,
            // 'ADDRESSTOTEXT', CITY, ZIP keeps the literal and CITY. Otherwise every name is kept,
            // only trimmed.
            if (this.PersistentData.OFF_MajorVersion < 20230600 && !item.SectionIsReplaced)
            {
                itemNames = item.Name.Split(',')
                    .Select(x => x.Trim())
                    .Where(name => !string.IsNullOrWhiteSpace(name) && skipDps
                                                                    || QuotedLiteralRegex().IsMatch(name)
                                                                    || ((dps?.ContainsKey(propertyStart + name) ?? false) && (dps?[propertyStart + name] ?? false)))
                    .ToList();
            }
            else
            {
                itemNames = item.Name.Split(',').Select(x => x.Trim()).ToList();
            }

            // With no names left, the item is dropped.
            if (itemNames.Count == 0)
            {
                return null;
            }

            View boxView = null;

            // If MultiLine is set, it decides the wrapping.
            LineBreakMode? lineBreakMode = item.MultiLine switch {
                true => LineBreakMode.WordWrap,
                false => LineBreakMode.TailTruncation,
                null => rs.LineBreakMode
            };
            // Only the first name decides the label type, the link handling and the special views.
            var isAddress = ISADDRESS().IsMatch(itemNames[0]);

            Label label = null;
            // With a context object and SelectableText, address names and names containing PHONE,
            // CODE or REFERENCE get a selectable SuperLabel. In summaries, InputTransparent lets
            // touches pass through the label.
            if (bindingContext != null && rs.SelectableText && (isAddress || ISPHONE().IsMatch(itemNames[0])))
            {
                label = new SuperLabel()
                {
                    Selectable = true,
                    FontSize = item.Font.FontSize * rs.FontSizeScaling,
                    LineHeight = rs.FontSizeScaling, // quickfix for ios, which messes with lineheigh in full screen view and scanning
                    FontAttributes = item.Font.FontAttributes,
                    FontFamily = item.Font.FontFamily,
                    LineBreakMode = lineBreakMode ?? LineBreakMode.TailTruncation,
                    TextColor = item.Color ?? Util.CyritiaColors.Black,
                    InputTransparent = rs.IsSummary
                };
            }
            else if (_selectableLabels.Any(str => string.Equals(str, itemNames[0], StringComparison.InvariantCultureIgnoreCase)))
            {
                // Message-like names get a SuperLabel, and Selectable is not set here.
                label = new SuperLabel()
                {
                    FontSize = item.Font.FontSize * rs.FontSizeScaling,
                    LineHeight = rs.FontSizeScaling, // quickfix for ios, which messes with lineheigh in full screen view and scanning
                    FontAttributes = item.Font.FontAttributes,
                    FontFamily = item.Font.FontFamily,
                    LineBreakMode = lineBreakMode ?? LineBreakMode.TailTruncation,
                    TextColor = item.Color ?? Util.CyritiaColors.Black,
                    InputTransparent = rs.IsSummary
                };
            }
            else
            {
                label = new Label()
                {
                    FontSize = item.Font.FontSize * rs.FontSizeScaling,
                    LineHeight = rs.FontSizeScaling, // quickfix for ios, which messes with lineheigh in full screen view and scanning
                    FontAttributes = item.Font.FontAttributes,
                    FontFamily = item.Font.FontFamily,
                    LineBreakMode = lineBreakMode ?? LineBreakMode.TailTruncation,
                    TextColor = item.Color ?? Util.CyritiaColors.Black,
                    InputTransparent = rs.IsSummary
                };
            }

            // MinWidth, and Width when SaveWidth is set, are applied as integer requests, so any
            // fraction is dropped.
            if (item.MinWidth != null) {
                label.MinimumWidthRequest = (int)item.MinWidth;
            }

            if (item.Width > 0 && item.SaveWidth) {
                label.WidthRequest = (int)item.Width;
            }
            
            if (item.BackgroundColor != null) {
                label.BackgroundColor = item.BackgroundColor;
            }

            label = isAddress ? TurnLabelIntoLinkIfNeeded(bindingContext, label, itemNames[0]) : label;

            boxView = label;

            // CUSTOMERLOGOTYPE replaces the label with the logo view, using CUSTOMER as the
            // fallback text. A failure shows a red box in place of the logo, and a null result
            // drops the item.
            bool isLogoRequest = itemNames[0] == "CUSTOMERLOGOTYPE";
            if (isLogoRequest) {
                try {
                    boxView = this.GetLogoImageView(item, rs.PathStart, itemNames[0], "CUSTOMER", rs);
                }
                catch {
                    boxView = new BoxView {
                        BackgroundColor = Util.CyritiaColors.Red
                    };
                }
            }
            //Check if Consignment Button has been requested from the [AddressViewModel.ConsignmentButtonDesignObject]
            else if (itemNames[0] == "STATUSBUTTONCONSIGNMENT" || itemNames[0] == "STATUSBUTTONCONSIGNED") {
                //Selecting Consignment [SEND] button
                if (itemNames[0] == "STATUSBUTTONCONSIGNMENT") {
                    // The button is used only when the context is a ConsignmentAddressViewModel.
                    // Otherwise boxView stays the empty label created above.
                    var button = new ConsignmentButton();
                    if (bindingContext is ConsignmentAddressViewModel viewModel) {
                        button.BindingContext = viewModel;    
                        boxView = button;
                    }
                }
                else {
                    var button = new ConsignedButton();
                    if (bindingContext is ConsignmentAddressViewModel viewModel) {
                        button.BindingContext = viewModel;    
                        boxView = button;
                    }
                }
            }
            // Get the properly formatted bindings, for use with items in an itemdetailpage/listview
            else if (bindingContext == null || itemNames.Any(x =>
                         BindingProperties.Contains(x))) {
                // This binding branch runs in binding mode, and also for status names in
                // BindingProperties even when a context object is given. The text is a
                // MultiBinding, and visibility combines the condition binding with, for some
                // items, a non-empty-text check.
                MultiBinding multiBinding = GetVisibleMultiBinding(binding);
                
                    try {
                        if (boxView is Label labelView) {
                            // On Android, INDICATOR names get tighter character spacing.
                            if (itemNames[0].StartsWith("INDICATOR") && DeviceInfo.Platform == DevicePlatform.Android) {
                                labelView.CharacterSpacing = -1.5;
                            }
                            labelView.SetBinding(Label.TextProperty,
                                CreateLabelTextMultiBinding(null, labelView, rs.PathStart, itemNames));
                            // Items with a condition or a saved width keep showing when their text
                            // is empty. Others hide when their bound text is empty.
                            if (string.IsNullOrWhiteSpace(item.Condition) && !item.SaveWidth) {
                                //Hide label, if "TEXT" is empty
                                multiBinding.Bindings.Add(new Binding(
                                    "Text",
                                    source: labelView,
                                    converter: new StringNotNullOrEmptyConverter()));
                            }
                        }
                    }
                    catch (Exception e) {
                        Util.LogError(e);
                        // A failed text binding shows the raw item name in white on red.
                        if (boxView is Label labelView) {
                            labelView.Text = item.Name;
                            labelView.TextColor = Util.CyritiaColors.White;
                            labelView.BackgroundColor = Util.CyritiaColors.Red;
                        }
                    }

                    try {
                        if (boxView != null) {
                            var view = boxView;
                            // Only bind visibility to "trackable" data attributes. There's no need to evaluate empty
                            // multibinding and some design properties such as PACKAGESNAME i2 and BILLTO
                            if (multiBinding.Bindings.Any()) {
                                view.SetBinding(VisualElement.IsVisibleProperty, multiBinding);
                            }
                        }
                    }
                    catch (Exception e) {
                        Util.LogError(e);
                        if (boxView != null) {
                            var view = boxView;
                            view.IsVisible = true;
                        }
                    }
            }
            else if (bindingContext != null) {
                // In this direct branch, the label text is built once by reflection from the
                // context object, following the first non-blank segment of PathStart. If that step
                // fails, the error is logged and source may be left null. The lookups below then
                // also fail, are logged and leave the label empty.
                var source = bindingContext;
                var type = bindingContext.GetType();
                
                if (!string.IsNullOrWhiteSpace(rs.PathStart)) {
                    try {
                        var pathStart = rs.PathStart.Split('.')
                            .Where(x => !string.IsNullOrWhiteSpace(x));

                        PropertyInfo prop = type.GetProperty(pathStart.First());
                        source = prop?.GetValue(source);
                        type = source.GetType();
                    }
                    catch (Exception e) {
                        Util.LogError(e);
                    }
                }

                // Texts are joined with no separator. For example, 'ADDRESSTOTEXT' and CITY, with
                // CITY = Springfield, give ADDRESSTOTEXTSpringfield. Missing properties or null
                // values add nothing.
                foreach (var name in itemNames) {
                    string text = "";
                    if (name.StartsWith('\'') && name.EndsWith('\'')) {
                        text = GetLocalizedText(name, ServerProxy.DataContainer);
                    }
                    else if (!string.IsNullOrWhiteSpace(name)) {
                        try {
                            PropertyInfo prop = type.GetProperty(name);
                            text = prop?.GetValue(source)?.ToString();
                        }
                        catch (Exception e) {
                            Util.LogError(e);
                        }
                    }

                    label.Text += text;
                }

                // Empty text drops the item. This is the direct counterpart of hiding a bound
                // label whose text is empty.
                if (string.IsNullOrEmpty(label.Text)) {
                    return null;
                }
            }

            // Should only be true for dynamic bindings
            if (boxView == null) {
                return null;
            }

            // START leaves the horizontal options as they are. END also turns off wrapping on a
            // label.
            if (item.HorizontalAlignment != null) {
                switch (item.HorizontalAlignment) {
                    case Item.Alignment.CENTER:
                        boxView.HorizontalOptions = LayoutOptions.Center;
                        break;
                    case Item.Alignment.END:
                        boxView.HorizontalOptions = LayoutOptions.End;
                        if (boxView is Label endLabel) {
                            endLabel.LineBreakMode = LineBreakMode.NoWrap;
                        }

                        break;
                }
            }

            // If it's occupying more than one row, then align to start
            if (item.VerticalAlignment != null) {
                switch (item.VerticalAlignment) {
                    case Item.Alignment.START:
                        boxView.VerticalOptions = LayoutOptions.Start;
                        break;
                    case Item.Alignment.CENTER:
                        boxView.VerticalOptions = LayoutOptions.Center;
                        break;
                    case Item.Alignment.END:
                        boxView.VerticalOptions = LayoutOptions.End;
                        break;
                }
            }
            else {
                // Without an explicit vertical alignment, WordWrap items start at the top and all
                // others are centered, including those whose line break mode resolved to null.
                if (lineBreakMode == LineBreakMode.WordWrap) {
                    boxView.VerticalOptions = LayoutOptions.Start;
                }
                else {
                    boxView.VerticalOptions = LayoutOptions.Center;
                }
            }

            return boxView;
        }

        /// <summary>
        /// Removes the surrounding quotes from tag; callers pass text that starts and ends with a
        /// quote. A name without a leading $ comes back as it is, so 'PCS' gives PCS. A $ name is
        /// first looked up in the terminology map, and a non-empty setting value is returned.
        /// Otherwise the text after the $ is localized, and any exception gives an empty string.
        /// </summary>
        private static string GetLocalizedText(string tag, DataContainer dataContainer) {
            // Create a localized pickup or delivery text item - ex: 'ADDRESSTOTEXT'
            string placeholderName = tag.Substring(1, tag.Length - 2);
            if (placeholderName.StartsWith('$')) {
                try {
                    if (mobileDataSettingsTerminologyMap.TryGetValue(placeholderName, out var settingKey)) {
                        string term = dataContainer.GetSetting(settingKey, ""); 
                        if (string.IsNullOrEmpty(term) == false) {
                            return term;
                        }
                    }
                    placeholderName = Util.GetLocalized(placeholderName.Substring(1));
                }
                catch {
                    return string.Empty;
                }
            }

            return placeholderName;
        }

        /// <summary>
        /// Reads the collection at pathStart from bindingContext by reflection, following at most
        /// two segments (A or A.B). It renders every item of baseItem once per element, with that
        /// element as the context, and stacks all rows into innerLoopGrid. A failed lookup is
        /// logged, and a missing or non-enumerable collection renders nothing.
        /// </summary>
        private void CreateItemListDirectly(ItemBase baseItem, string pathStart, object bindingContext, Grid innerLoopGrid) {
            var renderSettings = new RenderSettings(false, false, true);

            IEnumerable items = null;
            try {
                string[] paths = pathStart.Split('.');
                if (paths.Length > 1) {
                    string mainListName = paths[0];
                    string childListName = paths[1];
                    
                    var parentCollection = bindingContext?.GetType()?.GetProperty(mainListName)?.GetValue(bindingContext);
                    items = parentCollection?.GetType()?.GetProperty(childListName)?.GetValue(parentCollection) as IEnumerable;
                }
                else {
                    items = bindingContext?.GetType().GetProperty(paths.First())?.GetValue(bindingContext) as IEnumerable; 
                }
                
            }
            catch (Exception e) {
                Util.LogError(e);
            }

            if (items == null) {
                return;
            }

            foreach (var o in items) {
                foreach (var item in baseItem.Items) {
                    // Each item goes through LoopItems on its own, so conditions are checked for
                    // each element and item separately.
                    LoopItems(new List<ItemBase>() { item }, o, innerLoopGrid, renderSettings);
                }
            }
        }

        //returns VerticalStackLayout
        private View CreateItemListWithBindings(ItemBase baseItem, string pathStart) {
            // This is the binding-mode counterpart of CreateItemListDirectly. The stack's
            // ItemsSource is bound to pathStart, and the template builds one Grid per element by
            // running each item through LoopItems with a null context. Each element becomes a
            // row's BindingContext, and conditions turn into bindings.
            var rowvbLayout = new VerticalStackLayout() {
                VerticalOptions = LayoutOptions.Fill,
            };
            var itemsSourceBinding = new Binding(pathStart);
            rowvbLayout.SetBinding(BindableLayout.ItemsSourceProperty, itemsSourceBinding);

            var sl = new RenderSettings(false, false, true);
            var dataTemplate = new DataTemplate(() => {
                var dataRow = new Grid {
                    ColumnSpacing = 0, RowSpacing = 0,
                    ColumnDefinitions = new ColumnDefinitionCollection {
                        new() {
                            Width = GridLength.Star,
                        }
                    },
                };
                
                if (DeviceInfo.Platform == DevicePlatform.iOS) {
                    CompressedLayout.SetIsHeadless(dataRow, true);
                }
                
                foreach (var item in baseItem.Items) {
                    LoopItems(new List<ItemBase> { item }, null, dataRow, sl);
                }

                return dataRow;
            });
            BindableLayout.SetItemTemplate(rowvbLayout, dataTemplate);
            return rowvbLayout;
        }

        /// <summary>
        /// Returns the property named by the first segment of sourcePath, such as A for A.B. A
        /// missing property or a null source is logged and gives null.
        /// </summary>
        private object GetSourceProperty(string sourcePath, object source) {
            try {
                var paths = sourcePath.Split('.');
                return source.GetType().GetProperty(paths[0]).GetValue(source);
            }
            catch (Exception e) {
                Util.LogError(e);
            }

            return null;
        }

        /// <summary>
        /// Repeats a row once for each element of the list named listSourcePath. In binding mode,
        /// the ItemsSource is bound to pathStart + listSourcePath. With a context object, the
        /// collection is read once through GetSourceProperty, and anything that is not enumerable
        /// leaves the stack empty.
        /// </summary>
        private View CreateListWithDataTemplate(DesignItemCollection row,
                                                        string listSourcePath, string pathStart, object bindingContext, RenderSettings rs) {
            var rowvbLayout = new VerticalStackLayout();
            var itemsSourceBinding = new Binding(pathStart + listSourcePath);

            // Bindingcontext is the Item(Detail) we are showing.
            // its single Items list should be populated on the ViewModel.load()
            if (bindingContext == null) {
                rowvbLayout.SetBinding(BindableLayout.ItemsSourceProperty, itemsSourceBinding);
            }
            else {
                var itemBindingContext =
                    !string.IsNullOrWhiteSpace(pathStart)
                        ? GetSourceProperty(pathStart, bindingContext)
                        : bindingContext;

                var source = GetSourceProperty(listSourcePath, itemBindingContext);
                if (source is IEnumerable enumerable) {
                    BindableLayout.SetItemsSource(rowvbLayout, enumerable);
                }
            }
            
            // The row tint is chosen from the app theme when the list is built, not for each row.
            var backgroundColor = App.CurrentTheme == AppTheme.Light
                                      ? Util.CyritiaColors.GrayNegative2_5
                                      : Util.CyritiaColors.GrayNegative2;
            var dataTemplate = new DataTemplate(() => {
                // Each template call works on a copy of the row whose item names lose the list
                // prefix, so PACKAGE.WEIGHT becomes WEIGHT and the row binds to the element
                // itself. Entries other than Item are left out. Without the prefix, the copy also
                // no longer matches that loop prefix in GetRowView.
                var nrow = row.Copy();
                nrow.Items.Clear();

                foreach (var ritem in row.Items) {
                    if (ritem is Item item) {
                        var itemName = item.Name.Replace(listSourcePath + ".", "");
                        Item itemCopy = item.Copy();
                        itemCopy.Name = itemName;
                            
                        nrow.Items.Add(itemCopy);
                    }
                }

                // Each row gets fresh settings, carrying over only TableRowExtra from the caller.
                var settings = new RenderSettings(false, false, true) {
                    TableRowExtra = rs.TableRowExtra,
                };
                
                // Pass on the binding path since Items list is being populated from collection directly.
                var (_, _, itemsGrid) = LoopItems(new List<ItemBase> { nrow },
                    null, null, settings, listSourcePath + "_", backgroundColor);
                
                // LoopItems received listSourcePath plus an underscore as propertyStart, so
                // CreateLabel checks DesignPropertySettings keys such as PACKAGE_WEIGHT. The
                // 1-unit bottom margin leaves a gap between rows.
                if (itemsGrid != null) {
                    itemsGrid.Margin = new Thickness(0, 0, 0, 1);
                }

                return itemsGrid;
            });

            BindableLayout.SetItemTemplate(rowvbLayout, dataTemplate);
            return rowvbLayout;
        }

        /// <summary>
        /// Acts as the direct-mode filter. With a context object and a non-blank condition, the
        /// condition is parsed and evaluated against the object. Otherwise it returns true, and in
        /// binding mode AddConditionBinding handles the condition instead.
        /// </summary>
        private bool HandleConditions(string condition, object bindingContext, string pathStart) {            
            //Check if [bindingContext] exists -> meaning we are likely going through items directly,
            //and REQUIRED to check evaluate properties.
            if (bindingContext != null && !string.IsNullOrWhiteSpace(condition)) {
                var subConditions = GetSubConditions(condition);
                if (!LoopConditionEvaluations(subConditions, bindingContext, pathStart)) {
                    return false;
                }
            }

            return true;
        }

        //Adds a binding if try is set -> This is caused by view[s] cannot be "deleted"
        private BindingBase AddConditionBinding(string condition, View view, object bindingContext, RenderSettings renderSettings, bool setBinding = true) {
            // Works in binding mode only: a non-blank condition becomes an IsVisible binding. With
            // setBinding false the view is not touched, which lets LoopItems pass a null view and
            // hand the binding on to CreateLabel. It returns null in direct mode or when there is
            // no condition.
            BindingBase binding = null;
            if (!string.IsNullOrWhiteSpace(condition) && bindingContext == null) {
                binding = HandleBindingConditions(condition, renderSettings.PathStart);
                if (setBinding && binding != null) {
                    view.SetBinding(VisualElement.IsVisibleProperty, binding);
                }
            }

            return binding;
        }

        //Condition rules are within brackets - ()
        //This splits the brackets of values - finding subconditions.
        private List<string> SplitOnParentheses(string conditionGroup) {
            // For example, (A) | (B) splits into A, | and B. The separator entries are how
            // GetSubConditions learns the modifier between groups.
            return conditionGroup.Split('(', ')').Where(x => !string.IsNullOrWhiteSpace(x)).Select(p => p.Trim())
                .ToList();
        }

        //Split conditions based on the type of conditions available.
        private SubConditionData GetSubConditions(string root) {
            // Parses a condition into a SubConditionData tree. Bracket groups are parsed
            // recursively, and within a group the text is split at | and , into leaf conditions.
            // Each child carries the modifier written before it, and the first child is rewritten
            // to the modifier that follows it, so for A | B both children are Or. A tree with a
            // single child is returned as that child.
            var activeConditions = new List<string>();

            SubConditionData ranking = new SubConditionData() {
                Parent = true,
                Children = new List<SubConditionData>()
            };

            //Split based on () brackets
            var splitRoot = new List<string>();
            // Without brackets, the whole text is one group.
            if (root.Contains('(')) {
                splitRoot = SplitOnParentheses(root);
            }
            else {
                splitRoot.Add(root);
            }

            //Default as normal conditions is preceeding AND conditions
            ConditionModifier grandparentConditionModifier = ConditionModifier.And;

            // With several bracket groups, each non-separator entry is parsed as its own subtree,
            // and separator entries set the modifier for the next group. For (A) | (B), A is added
            // with And, the | switches to Or and rewrites A to Or, and B is added with Or.
            if (splitRoot.Count > 1) {
                foreach (var parentCondition in splitRoot) {
                    //When modifier splits: '&&' ',' '|"
                    if (!Util.StringEqualsList(parentCondition, new string[] { "&", ",", "|", "||" })) {
                        ranking.Children.Add(GetSubConditions(parentCondition));
                        ranking.Children.LastOrDefault().ConditionModifier = grandparentConditionModifier;
                    }
                    //When condition value e.g. 'CURRENTSTATUS', is matched
                    else {
                        grandparentConditionModifier = CheckModifier(parentCondition);
                        //Attaches [ConditionModifier] to the first SubCondition.
                        //This is for ParentBindings - which uses the grandparentCondition to bundle conditions
                        if (ranking.Children.Count == 1) {
                            ranking.Children[0].ConditionModifier = grandparentConditionModifier;
                        }
                    }
                }
            }
            else {
                // A single group has its surrounding brackets and spaces trimmed and is split
                // below.
                activeConditions.Add(root.Trim('(', ')', ' '));
            }

            //Creates sub-conditions
            foreach (string cond in activeConditions) {
                // The capturing groups keep the | and , separators in the result so they can set
                // the modifier. Empty pieces are removed next.
                var splitConditions = Regex.Split(cond, @"(\|)|(\,)").ToList();
                splitConditions.RemoveAll(x => string.IsNullOrWhiteSpace(x));

                ConditionModifier modifier = ConditionModifier.None;

                for (int i = 0; i < splitConditions.Count; i++) {
                    var currentValue = splitConditions[i];
                    if (string.IsNullOrWhiteSpace(currentValue)) {
                        break;
                    }

                    //Split modifier regex: '&&' ',' '|"
                    if (!Util.ContainsAny(currentValue, new string[] { "&", ",", "|", "||" })) {
                        // For A, B | C: A and B are added with And, the | switches the modifier to
                        // Or, and C gets Or. The evaluators read this left to right as (A and B)
                        // or C.
                        var child = new SubConditionData() {
                            Condition = currentValue,
                            ConditionModifier = modifier,
                        };
                        ranking.Children.Add(child);
                        //Attach [ConditionModifier] to when more then 1 child available.
                        //grandparentCondition is set for the root of the children
                        ranking.Children.LastOrDefault().ConditionModifier = grandparentConditionModifier;
                    }
                    //When condition value e.g. 'CURRENTSTATUS', is matched
                    else if (ranking.Children.Count > 0) {
                        grandparentConditionModifier = CheckModifier(currentValue);
                        //Attaches [ConditionModifier] to the first [SubCondition]
                        //This is for ParentBindings and ParentSubBindings - which uses the grandparentCondition to bundle conditions
                        if (ranking.Children.Count == 1) {
                            ranking.Children[0].ConditionModifier = grandparentConditionModifier;
                        }
                    }
                }
            }

            //If only one child available - there is no need for the main parent object (root)
            return ranking.Children.Count <= 1 ? ranking.Children[0] : ranking;
        }

        /// <summary>
        /// An ampersand, comma or plus means And. Failing that, a pipe means Or, and anything else
        /// defaults to And.
        /// </summary>
        private static ConditionModifier CheckModifier(string currentValue) {
            //Split modifier regex: '&&' ',' '|"
            if (Util.ContainsAny(currentValue, new string[] { "&", ",", "+" })) {
                return ConditionModifier.And;
            }

            if (currentValue.Contains('|')) {
                return ConditionModifier.Or;
            }

            return ConditionModifier.And;
        }

        //Loops nested subconditions - and determine IsVisible state for element regarding parent and children of conditionGroup
        private bool LoopConditionEvaluations(SubConditionData conditionGroup, object bindingContext, string pathStart) {
            // Folds the children left to right, with no precedence. The first child's result
            // starts the value, and each later child is combined by its own modifier: Or with ||,
            // anything else with &&. With children A (Or), B (Or) and C (And), the result is (A ||
            // B) && C, and the first child's modifier is not used. Nested groups recurse.
            var evaluator = new List<SubConditionData>();

            if (conditionGroup.Children != null) {
                evaluator = conditionGroup.Children;
            }
            else {
                evaluator.Add(conditionGroup);
            }

            bool evaluation = true;
            foreach (var condition in evaluator) {
                bool outCondition = condition.Parent
                    ? LoopConditionEvaluations(condition, bindingContext, pathStart)
                    : EvaluateCondition(condition, bindingContext, pathStart);

                //Sets the evaluation default for the first condition
                if (condition == evaluator.First()) {
                    evaluation = outCondition;
                    continue;
                }

                if (condition.ConditionModifier == ConditionModifier.Or) {
                    evaluation = evaluation || outCondition;
                }
                else {
                    evaluation = evaluation && outCondition;
                }
            }

            return evaluation;
        }

        //Check condition if possible - using the bindingcontext of an [Address]
        //The condition value is determined by the [property] value of the [Address] - could be any property.
        public bool EvaluateCondition(SubConditionData conditionData, object bindingContext, string pathStart) {
            (string conditionValueName, object[] conditionValues) =
                GetConditionComponents(conditionData, bindingContext);

            //Get object property
            var source = bindingContext;
            // Reads the named property from the context object, or from its property named by the
            // first PathStart segment. It passes that value, together with the operator data from
            // GetConditionComponents, to ConditionCheck.CheckCondition. Any exception is logged
            // and counts as false, which leaves the item out.
            var type = bindingContext.GetType();
            if (!string.IsNullOrWhiteSpace(pathStart)) {
                try {
                    PropertyInfo prop = type.GetProperty(pathStart.Split('.')[0]);
                    source = prop?.GetValue(bindingContext);
                    type = source.GetType();
                }
                catch (Exception e) {
                    Util.LogError(e);
                }
            }

            try {
                object value = type.GetProperty(conditionValueName)?.GetValue(source);
                bool result = ConditionCheck.CheckCondition(value, conditionValues);
                return result;
            }
            catch (Exception exception) {
                Util.LogError(exception);
            }

            return false;
        }

        //Creates the ground base for the bindable conditions
        private BindingBase HandleBindingConditions(string condition, string pathStart) {
            //Create the subcondition tree
            var subConditions = GetSubConditions(condition);

            // This is the binding-mode counterpart of the evaluation above: the same parse tree is
            // turned into nested MultiBindings.
            return LoopBindingConditions(subConditions, pathStart);
        }

        //Loops subconditions - trying to create conditionbindings for correct visibility binding
        private BindingBase LoopBindingConditions(SubConditionData conditionGroup, string pathStart) {
            // Builds from bindings the same left-to-right logic as LoopConditionEvaluations. The
            // first binding sets the converter by its modifier, bindings with a matching modifier
            // are appended to the current MultiBinding, and a change of modifier wraps the current
            // one in a new MultiBinding with the new converter. For A (Or), B (Or) and C (And),
            // that gives AllTrue(OneTrue(A, B), C). It returns null when no child gave a binding.
            var grandparentCondition = ConditionModifier.None;

            //If children exists - Binding is for a nested sub condition set
            //If not - Use the current subconditionset.
            var getConditions = new List<SubConditionData>();
            if (conditionGroup.Children != null) {
                getConditions = conditionGroup.Children;
            }
            else {
                getConditions.Add(conditionGroup);
            }

            MultiBinding multiBinding = new() { Mode = BindingMode.TwoWay };
            foreach (var condition in getConditions) {
                var conditionBinding = condition.Parent
                                           ? LoopBindingConditions(condition, pathStart)
                                           : CreateConditionBinding(condition, pathStart);

                if (conditionBinding != null) {
                    if (grandparentCondition == ConditionModifier.None) {
                        multiBinding.Converter = condition.ConditionModifier == ConditionModifier.Or 
                                                     ? new OneTrueMultiConverter() 
                                                     : new AllTrueMultiConverter();
                        grandparentCondition = condition.ConditionModifier == ConditionModifier.Or
                                                   ? ConditionModifier.Or
                                                   : ConditionModifier.And;
                        multiBinding.Bindings = new List<BindingBase>() { conditionBinding };
                    }
                    else {
                        if (grandparentCondition != condition.ConditionModifier) {
                            if (condition.ConditionModifier == ConditionModifier.Or) {
                                multiBinding = new MultiBinding {
                                    Converter = new OneTrueMultiConverter(),
                                    Bindings = new List<BindingBase>() { multiBinding, conditionBinding }
                                };
                            }
                            else {
                                multiBinding = new MultiBinding {
                                    Converter = new AllTrueMultiConverter(),
                                    Bindings = new List<BindingBase>() { multiBinding, conditionBinding }
                                };
                            }
                        }
                        else {
                            multiBinding.Bindings.Add(conditionBinding);
                        }

                        grandparentCondition = condition.ConditionModifier;
                    }
                }
            }

            return multiBinding.Bindings.Count > 0 ? multiBinding : null;
        }

        //Gets the different condition types and split values, ex. "CURRENTSTATUS LOADED, DELIVERED" equals:
        //"CURRENTSTATUS" "LOADED, DELIVERED"
        public (string, object[]) GetConditionComponents(SubConditionData conditionData, object bindingContext) {
            // Splits one leaf condition into a property name and an array of compare value,
            // operator and negation flag, which are passed to ConditionCheck and
            // ConditionConverter. A null condition gives a null name and null values.
            if (conditionData == null || conditionData.Condition == null) {
                return (null, null);
            }
            
            string conditionText = conditionData.Condition.Trim();

            //trim exclamation marks for value binding - we don't need them for evaluation.
            bool notModifier = false;
            // A leading ! is stored as a flag and removed, so !A = 1 is read as A = 1 with
            // negation set.
            if (conditionText.StartsWith('!')) {
                notModifier = true;
                conditionText = conditionText.Substring(1, conditionText.Length - 1);
            }
            
            //CONDITION VALUE is typically retrieved from Object class - typically "Address"
            string compareValue = ""; //eg. "2"
            object conditionOperator = ""; // struct: {>,=,<, !, ~-between, ~-contains}
            char[] inTrim = { ';', ' ' };

            // Two-character operators are tested first, so >= is not read as = or >. == is stored
            // as =. For CURRENTSTATUS >= 2, the compare value is 2 and the operator is >=.
            if (conditionText.Contains(">=")) {
                compareValue = conditionText.Substring(conditionText.IndexOf(">=") + 2);
                conditionOperator = ">=";
            }
            else if (conditionText.Contains("<=")) {
                compareValue = conditionText.Substring(conditionText.IndexOf("<=") + 2);
                conditionOperator = "<=";
            }
            else if (conditionText.Contains("!=")) {
                compareValue = conditionText.Substring(conditionText.IndexOf("!=") + 2);
                conditionOperator = "!=";
            }
            else if (conditionText.Contains("==")) {
                compareValue = conditionText.Substring(conditionText.IndexOf("==") + 2);
                conditionOperator = "=";
            }
            else if (conditionText.Contains('=')) {
                int i = conditionText.IndexOf('=');
                compareValue = conditionText.Substring(i + 1, conditionText.Length - i - 1);
                conditionOperator = "=";
            }
            else if (conditionText.Contains('>')) {
                int i = conditionText.IndexOf('>');
                compareValue = conditionText.Substring(i + 1, conditionText.Length - i - 1);
                conditionOperator = ">";
            }
            else if (conditionText.Contains('<')) {
                int i = conditionText.IndexOf('<');
                compareValue = conditionText.Substring(i + 1, conditionText.Length - i - 1);
                conditionOperator = "<";
            }
            else if (conditionText.Contains(':')) {
                int i = conditionText.IndexOf(':');
                compareValue = conditionText.Substring(i + 1, conditionText.Length - i - 1);
                conditionOperator = ":";
            }
            else if (Regex.IsMatch(conditionText, @"[;\s]in[;\s]", RegexOptions.IgnoreCase)) {
                // in must be surrounded by a space or semicolon. Skipping three characters from
                // the start of the match leaves the trailing delimiter, which the trim below
                // removes. For STATUS in A;B, the compare value is A;B.
                compareValue = conditionText.Substring(Regex.Match(conditionText, @"[;\s]in[;\s]", RegexOptions.IgnoreCase).Index + 3);
                conditionOperator = "in";
            }

            //CONDITION VALUENAME is the value we need to a) retrieve from condition equation and b) from object value
            var comparerChars = new List<string> { "=", "<", ">", "<=", ">=", ":", "in" };

            // For CURRENTSTATUS >= 2, the pieces are CURRENTSTATUS, >= and 2, and the name is
            // CURRENTSTATUS. Pieces such as = or in are skipped because an operator string
            // contains them.
            string conditionValueName = conditionText.Split(inTrim)
                .FirstOrDefault(x => !comparerChars.Any(s => s.Contains(x)) && !string.IsNullOrWhiteSpace(x));
            compareValue = compareValue.Trim(inTrim);

            //If conditionvalue is a string: Check for additional property checks:
            //Possibly a td-freighttype?
            if (!string.IsNullOrWhiteSpace(compareValue) &&
                !Util.IsNumericDouble(compareValue).isNumeric) {
                // Under an ItemDetailViewModel, a non-numeric compare value may name a property of
                // its ShipmentViewModel. If that property exists and the name is not
                // EnabledProperties, its current value, converted to a string, replaces the
                // compare value.
                if (bindingContext is ItemDetailViewModel idVM) {
                    ShipmentViewModel baseProperty = idVM.ViewModel;
                    PropertyInfo prop = baseProperty.GetType()?.GetProperty(compareValue);

                    if (conditionValueName != "EnabledProperties"
                        && prop != null) {
                        compareValue = Convert.ToString(prop.GetValue(baseProperty, null));
                    }
                }
            }

            var conditionDataArray = new object[] {
                compareValue,
                conditionOperator,
                notModifier,
            };

            return (conditionValueName, conditionDataArray);
        }

        //Create value bindings for conditions - used for IsVisibile, regarding items, views, individually.
        public MultiBinding
            CreateConditionBinding(SubConditionData conditionData, string pathStart) {
            (string conditionValueName, object[] conditionValues) =
                GetConditionComponents(conditionData, null);

            //TypeArguments, {">", "!", "1", TRUE}
            MultiBinding multiBinding = new MultiBinding() {
                Bindings = new List<BindingBase>()
                {
                    new Binding(pathStart + conditionValueName, mode: BindingMode.OneWay,
                        converter: new ConditionConverter(),
                        converterParameter: conditionValues)
                },
                Converter = new AllTrueMultiConverter()
            };

            // Each leaf is a OneWay binding to pathStart + name whose ConditionConverter receives
            // the component array. It is wrapped in an AllTrueMultiConverter MultiBinding, which
            // LoopBindingConditions nests.
            return multiBinding;
        }

        /// <summary>
        /// Matches exactly ADDRESSFROM, ADDRESSTO, DELIVERYADDRESSFROM and DELIVERYADDRESSTO.
        /// </summary>
        [GeneratedRegex("^(DELIVERY)?ADDRESS(FROM|TO)$")]
        private static partial Regex ISADDRESS();

        /// <summary>
        /// Matches any name containing PHONE, CODE or REFERENCE, case-sensitive, such as ZIPCODE.
        /// </summary>
        [GeneratedRegex("(.*PHONE.*)|(.*CODE.*)|(.*REFERENCE.*)")]
        private static partial Regex ISPHONE();

        /// <summary>
        /// Matches any text with two quotes, not only a fully quoted name, such as A'B'C.
        /// </summary>
        [GeneratedRegex("'.*'")]
        private static partial Regex QuotedLiteralRegex();
    }
}
