/*
 * Turns an XML design document into Design objects and picks which one a shipment view should use.
 * AddDesign runs LoadDesigns and LoadDesignNodes, which parse each design element through
 * ParseDesign, ParseBoxes, ParseItems and the attribute helpers. When no design parses, they fall
 * back to the packaged backup XML, and they fill any sections the default design lacks from that
 * same backup. The parsed list replaces Designs; Load, or the lazy DefaultDesign getter, then
 * chooses _defaultDesign from it. GetDesign scores designs by customer, service and vehicle codes
 * and falls back to that stored default, so it returns null until a default has been chosen unless
 * some design scores above zero.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs.Lists;
using System.ComponentModel;
using System.Xml;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs
{
    public class Loader
    {
        /// <summary>
        /// Replaced as a whole by AddDesign, never appended to; Load, DefaultDesign and GetDesign
        /// all read from it, and the finalizer sets it to null after disposing each design.
        /// </summary>
        public List<Design> Designs = [];

        public string DefaultDesignName => "CyritiaDriver2Master";

        /// <summary>
        /// Set only by Load; GetDesign returns it as its fallback, so it stays null until Load has
        /// run on a non-empty Designs list.
        /// </summary>
        private Design? _defaultDesign;
        private PersistentData? _persistentData;

        /// <summary>
        /// Resolved lazily from DependencyService and cached once non-null; a null result is looked
        /// up again on the next access. ParseDesign reads the major version through it.
        /// </summary>
        private PersistentData? PersistentData
        {
            get
            {
                if (_persistentData == null)
                {
                    _persistentData = DependencyService.Get<PersistentData>();
                }
                return _persistentData;
            }
        }

        ~Loader()
        {
            if (Designs != null)
            {
                foreach (var design in Designs)
                    design.Dispose();
                Designs = null;
            }
        }

        /// <summary>
        /// Runs Load with DefaultDesignName on first access; if Designs is empty the result is null
        /// and Load runs again on every later read until a design is found.
        /// </summary>
        public Design? DefaultDesign
        {
            get
            {
                if (_defaultDesign == null)
                {
                    Load(DefaultDesignName);
                }
                return _defaultDesign;
            }
        }

        /// <summary>
        /// Replaces Designs with the parsed result, which is empty when the document is null or
        /// parsing fails; Load is not re-run, so a default chosen earlier keeps pointing at a
        /// design from the old list.
        /// </summary>
        public async Task AddDesign(XmlDocument? designDoc = null)
        {
            Designs = await LoadDesigns(designDoc);
        }

        /// <summary>
        /// Starts from the first design, then scans in list order: an exact, case-sensitive name
        /// match wins at once, otherwise each design flagged Default takes over. With a name given,
        /// the scan also stops at the first Default design, so whichever comes first wins; with no
        /// name, the last Default design wins. Example: [A, B(Default), C named "X"] gives B for
        /// both "X" and null; [A, B(Default), C(Default)] with null gives C. An empty list leaves
        /// null.
        /// </summary>
        public void Load(string? defaultDesignName)
        {
            _defaultDesign = Designs.FirstOrDefault();
            foreach (var design in Designs)
            {
                if (!String.IsNullOrWhiteSpace(defaultDesignName) && defaultDesignName == design.Name)
                {
                    _defaultDesign = design;
                    break;
                }
                else if (design.Default)
                {
                    _defaultDesign = design;
                    if (!String.IsNullOrWhiteSpace(defaultDesignName))
                        break;
                }
            }

        }

        public async Task<List<Design>> LoadDesigns(XmlDocument? designDoc)
        {
            try
            {
                if (designDoc == null)
                {
                    ReportsManager.LogDebug("Design failed to load from both server and default structure!");
                    // Returns an empty list, so AddDesign leaves Designs empty in this case.
                    return [];
                }
                // A null result from LoadDesignNodes becomes an empty list, so callers never
                // receive null.
                return await LoadDesignNodes(designDoc) ?? [];
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
                return [];
            }
        }

        /// <summary>
        /// When design is supplied, every design element is parsed into that same object, so
        /// sections it already has are kept and only missing ones are parsed. Elements with no
        /// recognised section are dropped; if none remain, the packaged backup is parsed instead.
        /// Any exception, including those from a null document or from an empty result reaching the
        /// default-design checks, is logged and yields an empty list.
        /// </summary>
        public async Task<List<Design>?> LoadDesignNodes(XmlDocument xdoc, Design? design = null)
        {
            var designs = new List<Design>();
            try
            {
                // Only direct children of the root named exactly "design" are read; other elements
                // and text nodes are skipped.
                foreach (XmlNode n in xdoc?.DocumentElement?.ChildNodes)
                {
                    if (n.Name == "design")
                    {
                        Design? d = ParseDesign(n, design);
                        if (d != null)
                            designs.Add(d);
                    }
                }
                if (designs.Count == 0)
                {
                    XmlDocument? backupDoc = await LoadBackupDesign();
                    designs = await LoadDesignNodes(backupDoc);
                }
                // The first design flagged Default is completed and typed below; without one, the
                // first design in document order is used.
                Design defaultDesign = designs.FirstOrDefault(x => x.Default) ?? designs.FirstOrDefault();

                // If any of the seven sections other than SummaryCompact is still missing, the
                // backup is parsed into this same design object, so sections already found stay as
                // parsed and the missing ones are read from the backup.
                if (!defaultDesign.FoundSummary || !defaultDesign.FoundExpanded || !defaultDesign.FoundPods || !defaultDesign.FoundScanSummary || !defaultDesign.FoundScanExpanded || !defaultDesign.FoundSummaryConsignment || !defaultDesign.FoundExpandedConsignment)
                {
                    XmlDocument? backupDoc = await LoadBackupDesign();
                    var backupDesign = (await LoadDesignNodes(backupDoc, defaultDesign)).First();

                    defaultDesign.Summary = backupDesign.Summary;
                    defaultDesign.Expanded = backupDesign.Expanded;
                    defaultDesign.Pods = backupDesign.Pods;
                    defaultDesign.SummaryCompact = backupDesign.SummaryCompact;
                    defaultDesign.ScanRows = backupDesign.ScanRows;
                    defaultDesign.ScanDetails = backupDesign.ScanDetails;
                    defaultDesign.SummaryConsignment = backupDesign.SummaryConsignment;
                    defaultDesign.ExpandedConsignment = backupDesign.ExpandedConsignment;
                }

                // Only the default design's sections are tagged with their type here;
                // SummaryCompact is not among them.
                defaultDesign.Summary.DesignType = Design.DesignType.Summary;
                defaultDesign.Expanded.DesignType = Design.DesignType.Expanded;
                defaultDesign.Pods.DesignType = Design.DesignType.POD;
                defaultDesign.ScanRows.DesignType = Design.DesignType.ScanRows;
                defaultDesign.ScanDetails.DesignType = Design.DesignType.ScanDetails;
                defaultDesign.SummaryConsignment.DesignType = Design.DesignType.SummaryConsignment;
                defaultDesign.ExpandedConsignment.DesignType = Design.DesignType.ExpandedConsignment;
                return designs;
            }
            catch (Exception ex)
            {
                Util.LogError(ex);
                return [];
            }
        }

        /// <summary>
        /// Reads Design_Backup.xml from the app package; a missing file or malformed XML returns
        /// null instead of throwing, and the stream is disposed once loading finishes.
        /// </summary>
        public async Task<XmlDocument?> LoadBackupDesign()
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                await using Stream stream = await FileSystem.OpenAppPackageFileAsync("Design_Backup.xml");
                doc.Load(stream);
                return doc;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fills design, or a new Design when none is given, from one design element. An existing
        /// name is kept, and default falls back to the current Default flag when the attribute is
        /// absent or not a boolean. A section whose Found flag is already set is skipped, so later
        /// duplicate elements, or sections already on a passed-in design, are ignored. Returns null
        /// when no section was found, which makes LoadDesignNodes drop the element.
        /// </summary>
        private Design? ParseDesign(XmlNode n, Design? design = null)
        {
            Design d = design ?? new Design();
            if (String.IsNullOrWhiteSpace(d.Name))
            {
                d.Name = GetAttributeString(n, "designname");
            }
            d.Default = GetAttributeBool(n, "default", d.Default);

            // A missing attribute leaves the code list null; a present one is split on commas with
            // no trimming, so "A, B" yields "A" and " B".
            d.CustomerCodes = GetAttributeStringNullDefault(n, "customerCodes")?.Split(',');
            d.ServiceTypeCodes = GetAttributeStringNullDefault(n, "serviceTypeCodes")?.Split(',');
            d.VehicleTypeCodes = GetAttributeStringNullDefault(n, "vehicleTypeCodes")?.Split(',');

            // The summary-consignment merges below happen only when this version is at least
            // 20230600.
            int majorVersion = PersistentData.OFF_MajorVersion;

            bool foundSection = false;
            var childNodes = n.ChildNodes;
            foreach (XmlNode node in childNodes)
            {
                switch (node.Name)
                {
                    case "summary":
                    case "summaryrows":
                        if (d.FoundSummary)
                            break;
                        d.Summary = ParseBoxes(node, d);
                        if (!d.FoundSummaryConsignment || majorVersion < 20230600)
                            break;
                        // When both summary sections exist, the first consignment box gets the
                        // summary's first-box items followed by its own, with duplicates removed
                        // by Union. This runs in whichever case is parsed second, so element order
                        // in the XML gives the same result.
                        d.SummaryConsignment[0].Items = d.Summary[0].Items.Union(d.SummaryConsignment[0].Items).ToList();
                        break;
                    case "summarycompact":
                        if (d.FoundSummaryCompact)
                            break;
                        d.SummaryCompact = ParseBoxes(node, d);
                        break;
                    case "expanded":
                    case "expandedrows":
                        if (d.FoundExpanded)
                            break;
                        d.Expanded = ParseBoxes(node, d);
                        if (!d.FoundExpandedConsignment)
                            break;
                        // Appends every expanded box after the consignment's own boxes; the
                        // expandedconsignment case does the same when it comes second, giving the
                        // same order either way.
                        d.ExpandedConsignment.AddRange(d.Expanded);
                        break;
                    case "podrows":
                    case "pod":
                        if (d.FoundPods)
                            break;
                        d.Pods = ParseBoxes(node, d);
                        break;
                    case "scanrows":
                    case "scan":
                        if (d.FoundScanSummary)
                            break;
                        d.ScanRows = ParseBoxes(node, d);
                        break;
                    case "scandetailrows":
                    case "scandetail":
                        if (d.FoundScanExpanded)
                            break;
                        d.ScanDetails = ParseBoxes(node, d);
                        break;
                    case "summaryconsignment":
                        if (d.FoundSummaryConsignment)
                            break;
                        d.SummaryConsignment = ParseBoxes(node, d);
                        if (!d.FoundSummary || majorVersion < 20230600)
                            break;
                        d.SummaryConsignment[0].Items = d.Summary[0].Items.Union(d.SummaryConsignment[0].Items).ToList();
                        break;
                    case "expandedconsignment":
                        if (d.FoundExpandedConsignment)
                            break;
                        d.ExpandedConsignment = ParseBoxes(node, d);
                        if (d.FoundExpanded)
                            d.ExpandedConsignment.AddRange(d.Expanded);
                        break;
                    default:
                        break;
                }
                // Recomputed after every child, so it becomes true once any section,
                // SummaryCompact included, has been found.
                foundSection = d.FoundSummary || d.FoundSummaryCompact || d.FoundExpanded || d.FoundPods || d.FoundScanSummary || d.FoundScanExpanded || d.FoundSummaryConsignment || d.FoundExpandedConsignment;
            }
            if (!foundSection)
                return null;
            return d;
        }

        /// <summary>
        /// Builds one Box per child named box or scanrows. If there are none, it falls back to the
        /// row-based layout: a single unnamed Box, with 16 as the font size argument, holding one
        /// Row collection per row child. The section's sectionIsReplaced attribute is passed down
        /// through the item parsers.
        /// </summary>
        private static BoxList ParseBoxes(XmlNode root, Design parent)
        {
            var sectionIsReplaced = GetAttributeBool(root, "sectionIsReplaced", false);
            
            var boxelements = new BoxList(parent);
            bool foundBox = false;
            foreach (XmlNode bn in root.ChildNodes)
            {
                if (bn.Name == "box" || bn.Name == "scanrows")
                {
                    foundBox = true;
                    // Attribute names match case-insensitively; missing or unparseable colours
                    // become null, and 12 is the size argument given to parent.GetFont.
                    var b = new Box
                    {
                        HeaderName = GetAttributeString(bn, "headername"),
                        HeaderSpace = GetAttributeBool(bn, "headerSpace", false),
                        Color = GetColorFromName(GetAttributeString(bn, "color")),
                        BackgroundColor = GetColorFromName(GetAttributeString(bn, "bgcolor")),
                        Font = parent.GetFont(GetAttributeString(bn, "font"), 12),
                        Condition = GetAttributeString(bn, "condition"),
                        Items = ParseItems(bn, parent, sectionIsReplaced: sectionIsReplaced)
                    };
                    boxelements.Add(b);
                }
            }
            if (!foundBox)
            {
                // old style
                var b = new Box { Font = parent.GetFont("", 16), HeaderName = "" };
                foreach (XmlNode ri in root.ChildNodes)
                {
                    if (ri.Name == "row")
                    {
                        Color? rowColor = GetColorFromName(GetAttributeString(ri, "color"));
                        Color? bgColor = GetColorFromName(GetAttributeString(ri, "bgcolor"));
                        var r = ParseItemCollection(rowColor, bgColor, ri, parent, DesignItemCollection.CollectionType.Row, sectionIsReplaced: sectionIsReplaced);
                        b.Items.Add(r);
                    }
                }
                boxelements.Add(b);
            }
            return boxelements;
        }

        /// <summary>
        /// Resolves a colour string in three steps: a value starting with # is parsed as a hex
        /// colour, a key found in the application's resources is cast to Color, and anything else
        /// goes to ColorTypeConverter. Empty input gives null, and so does any exception, such as a
        /// resource of another type failing the cast.
        /// </summary>
        private static Color? GetColorFromName(string namedColor)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(namedColor))
                {
                    if (namedColor.StartsWith('#'))
                    {
                        return Color.FromArgb(namedColor);
                    }
                    else if (Microsoft.Maui.Controls.Application.Current.Resources.ContainsKey(namedColor))
                    {
                        return (Microsoft.Maui.Graphics.Color)Microsoft.Maui.Controls.Application.Current.Resources[namedColor];
                    }

                    // TypeConverter is the new .NET MAUI way of doing things.
                    var t = new Microsoft.Maui.Graphics.Converters.ColorTypeConverter();
                    var c = (Microsoft.Maui.Graphics.Color)t.ConvertFromInvariantString(namedColor);
                    return c;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Walks the direct children in order, turning each into an item and grouping plain items
        /// into Row collections according to newrow. Children with other names, including text and
        /// comment nodes, are recursed into with the same settings and their results flattened into
        /// this list. defaultNewRow is the value newrow falls back to when it is missing or not a
        /// boolean.
        /// </summary>
        private static List<ItemBase> ParseItems(XmlNode root, Design parent, bool defaultNewRow = true, bool sectionIsReplaced = false)
        {
            var itemlist = new List<ItemBase>();
            foreach (XmlNode n in root.ChildNodes)
            {
                bool newRow = GetAttributeBool(n, "newrow", defaultNewRow);
                Color? color = GetColorFromName(GetAttributeString(n, "color"));
                Color? bgColor = GetColorFromName(GetAttributeString(n, "bgcolor"));
                var condition = GetAttributeString(n, "condition");
                int? width = GetAttributeNullableInt(n, "width", null);
                int? height = GetAttributeNullableInt(n, "height", null);

                switch (n.Name)
                {
                    case "item":
                        // The first child node ignores its own newrow and uses defaultNewRow.
                        // Example with defaultNewRow true and items A, B (newrow=false), C: A
                        // starts Row [A], B joins it as [A, B], and C starts a new Row [C].
                        newRow = n.Equals(root.ChildNodes[0]) ? defaultNewRow : newRow;
                        var item = ParseTrueItem(n, false, color, bgColor, condition, parent);
                        if (newRow)
                        {
                            var ic = new DesignItemCollection { NewRow = true, ItemCollectionType = DesignItemCollection.CollectionType.Row };
                            ic.Items.Add(item);
                            itemlist.Add(ic);
                        }
                        else
                        {
                            // An item that does not start a row joins the preceding entry only if
                            // that entry is a collection; otherwise it stays bare, and only such
                            // bare items get NewRow and SectionIsReplaced set here.
                            if (itemlist.LastOrDefault() is DesignItemCollection ic)
                            {
                                ic.Items.Add(item);
                            }
                            else
                            {
                                item.NewRow = newRow;
                                item.SectionIsReplaced = sectionIsReplaced;
                                itemlist.Add(item);
                            }
                        }
                        break;
                    case "separator":
                    // Both spellings are accepted as a separator element.
                    case "seperator":
                        var s = new Separator { NewRow = newRow, Color = color, Condition = condition, Height = height, Width = width };
                        itemlist.Add(s);
                        break;
                    case "spacer":
                        var sp = new Spacer { Condition = condition, Height = height };
                        itemlist.Add(sp);
                        break;
                    case "row":
                        var row = ParseItemCollection(color, bgColor, n, parent, DesignItemCollection.CollectionType.Row, condition, sectionIsReplaced: sectionIsReplaced);
                        itemlist.Add(row);
                        break;
                    case "dynamicItems":
                        itemlist.Add(ParseDynamicItems(color, bgColor, n, parent, condition, sectionIsReplaced));
                        break;
                    case "scrollList":
                        var sl = ParseItemCollection(color, bgColor, n, parent, DesignItemCollection.CollectionType.ScrollList, condition, sectionIsReplaced: sectionIsReplaced);
                        itemlist.Add(sl);
                        break;
                    // A list's children are parsed with newrow defaulting to true rather than the
                    // caller's value; pathstart is empty when absent.
                    case "list":
                        var pathStart = GetAttributeString(n, "pathstart");
                        var il = new ItemList(pathStart);
                        il.Items = ParseItems(n, parent, sectionIsReplaced: sectionIsReplaced);
                        itemlist.Add(il);
                        break;
                    default:
                        itemlist.AddRange(ParseItems(n, parent, defaultNewRow, sectionIsReplaced));
                        break;
                }
            }
            return itemlist;
        }

        /// <summary>
        /// Creates a collection that always starts a new row and parses its children with newrow
        /// defaulting to false. With addPadding="true", a narrow blank Item that shares the
        /// preceding item's condition is put between neighbours, so [A, B, C] becomes [A, pad, B,
        /// pad, C]. When a consignment status button is present, every other Item in the
        /// collection, padding included, gets MinWidth 1.
        /// </summary>
        private static DesignItemCollection ParseItemCollection(Color? color, Color? bgcolor, XmlNode root, Design parent, DesignItemCollection.CollectionType collectionType, string? condition = null, bool sectionIsReplaced = false)
        {
            var ic = new DesignItemCollection() { NewRow = true, Color = color, Condition = condition, BackgroundColor = bgcolor, ItemCollectionType = collectionType };
            bool addPadding = GetAttributeBool(root, "addPadding", false);
            if (!addPadding)
            {
                ic.Items.AddRange(ParseItems(root, parent, false, sectionIsReplaced: sectionIsReplaced));
            }
            else
            {
                var items = ParseItems(root, parent, false, sectionIsReplaced: sectionIsReplaced);
                foreach (var item in items)
                {
                    ic.Items.Add(item);
                    // Compared with the last element through Equals, so no padding follows the
                    // final item.
                    if (!item.Equals(items.Last()))
                        ic.Items.Add(new Item()
                        {
                            Name = "' '",
                            Width = 2,
                            Height = -1,
                            Condition = item.Condition,
                            // This font will be masked by the first item's font, but is still required for some font methods to work
                            Font = new FontData { FontSize = 16, FontAttributes = FontAttributes.None, FontFamily = Util.CyritiaFonts.Roboto },
                        });
                }
            }

            if (ic.Items.Any(x => x is Item item && (item.Name == "STATUSBUTTONCONSIGNMENT" || item.Name == "STATUSBUTTONCONSIGNED")))
            {
                ic.Items.Where(x => x is Item item && item.Name != "STATUSBUTTONCONSIGNMENT" && item.Name != "STATUSBUTTONCONSIGNED").ToList()
                    .ForEach(x => x.MinWidth = 1);
            }
            return ic;
        }

        /// <summary>
        /// Only headers and values children are read, each with newrow defaulting to false;
        /// itemsPerRow defaults to 3 when it is missing or not an integer.
        /// </summary>
        private static DynamicItems ParseDynamicItems(Color? color, Color? bgcolor, XmlNode root, Design parent, string? condition = null, bool sectionIsReplaced = false)
        {
            //Set defaults
            DynamicItems ic = new DynamicItems
            {
                NewRow = true,
                Color = color,
                Condition = condition,
                BackgroundColor = bgcolor,
                ItemsPerRow = GetAttributeInt(root, "itemsPerRow", 3)
            };

            //Parse out Headers and Values
            foreach (XmlNode c in root.ChildNodes)
            {
                switch (c.Name)
                {
                    case "headers":
                        ic.Headers.AddRange(ParseItems(c, parent, false, sectionIsReplaced));
                        break;
                    case "values":
                        ic.Values.AddRange(ParseItems(c, parent, false, sectionIsReplaced));
                        break;
                }
            }
            return ic;
        }

        /// <summary>
        /// newRow is false when called from ParseItems, which sets it later for bare items.
        /// Alignments use case-sensitive Enum.TryParse, so an empty or unknown value leaves the
        /// default alignment; multiline stays null unless it is a boolean.
        /// </summary>
        private static Item ParseTrueItem(XmlNode node, bool newRow, Color? color, Color? bgcolor, string? condition, Design parent)
        {
            var item = new Item
            {
                Name = GetAttributeString(node, "itemname"),
                Font = parent.GetFont(GetAttributeString(node, "font"), 16),
                Condition = condition,
                NewRow = newRow,
                Width = GetAttributeNullableInt(node, "width", null),
                Height = GetAttributeNullableInt(node, "height", null),
                Color = color,
                BackgroundColor = bgcolor,
                SaveWidth = GetAttributeBool(node, "savewidth", false)
            };
            string ha = GetAttributeString(node, "horizontalalignment");
            if (Enum.TryParse(ha, out Item.Alignment a))
                item.HorizontalAlignment = a;

            ha = GetAttributeString(node, "verticalalignment");
            if (Enum.TryParse(ha, out a))
                item.VerticalAlignment = a;

            bool? multiline = GetAttributeNullableBool(node, "multiline");
            item.MultiLine = multiline;
            return item;
        }

        /// <summary>
        /// Considers only designs whose requested section is non-null and keeps the highest
        /// MatchConditions score, the earliest on ties because the comparison is strict. Example:
        /// scores 0, 2, 2 pick the second design. A best score of 0, or no candidate at all,
        /// returns the stored default field, which only Load sets; the DefaultDesign getter is not
        /// used.
        /// </summary>
        public Design? GetDesign(string customerCode, string serviceTypeCode, string vehicleTypeCode, DesignSection designSection)
        {
            var matches = -1;
            Design? bestMatch = null;
            foreach (var d in Designs)
            {
                BoxList? designSectionObject = designSection switch
                {
                    DesignSection.Summary => d.Summary,
                    DesignSection.SummaryCompact => d.SummaryCompact,
                    DesignSection.Expanded => d.Expanded,
                    DesignSection.Pods => d.Pods,
                    DesignSection.ScanRows => d.ScanRows,
                    DesignSection.ScanDetails => d.ScanDetails,
                    DesignSection.SummaryConsignment => d.SummaryConsignment,
                    DesignSection.ExpandedConsignment => d.ExpandedConsignment,
                    _ => null,
                };
                if (designSectionObject != null)
                {
                    var thismatch = d.MatchConditions(customerCode, serviceTypeCode, vehicleTypeCode);
                    if (thismatch > matches)
                    {
                        bestMatch = d;
                        matches = thismatch;
                    }
                }
            }
            if (matches > 0)
                return bestMatch;
            return _defaultDesign;
        }

        /// <summary>
        /// Boolean.TryParse accepts true or false in any case with surrounding whitespace; anything
        /// else, such as "1" or the empty string from a missing attribute, gives defaultValue.
        /// </summary>
        private static bool GetAttributeBool(XmlNode n, string attributeName, bool defaultValue)
        {
            var atts = GetAttributeString(n, attributeName);
            try
            {
                if (Boolean.TryParse(atts, out var returnValue))
                    return returnValue;
                return defaultValue;
            }
            catch { return defaultValue; }
        }
        /// <summary>
        /// Same parsing as GetAttributeBool, but a missing or non-boolean value can yield null.
        /// </summary>
        private static bool? GetAttributeNullableBool(XmlNode n, string attributeName, bool? defaultValue = null)
        {
            var atts = GetAttributeString(n, attributeName);
            try
            {
                if (Boolean.TryParse(atts, out var returnValue))
                    return returnValue;
                return defaultValue;
            }
            catch { return defaultValue; }
        }
        /// <summary>
        /// Unlike GetAttributeString, the attribute indexer matches the name case-sensitively; a
        /// missing attribute, or a value Int32.Parse rejects such as "12.5" or "12px", gives
        /// defaultValue.
        /// </summary>
        public static int? GetAttributeNullableInt(XmlNode n, string attributeName, int? defaultValue)
        {
            try
            {
                var att = n.Attributes?[attributeName];
                if (att == null)
                    return defaultValue;
                var returnValue = Int32.Parse(att.Value);
                return returnValue;
            }
            catch { return defaultValue; }
        }

        /// <summary>
        /// Non-nullable counterpart with the same case-sensitive lookup and the same fallback on
        /// missing or unparseable values.
        /// </summary>
        public static int GetAttributeInt(XmlNode n, string attributeName, int defaultValue)
        {
            try
            {
                var att = n.Attributes?[attributeName]?.Value;
                if (att != null)
                    return int.Parse(att);
                return defaultValue;
            }
            catch { return defaultValue; }
        }

        /// <summary>
        /// Returns the first attribute whose name matches ignoring case, or an empty string when
        /// absent, so callers cannot tell a missing attribute from an empty one.
        /// </summary>
        private static string GetAttributeString(XmlNode n, string attributeName)
        {
            try
            {
                if (n.Attributes != null)
                {
                    foreach (XmlAttribute a in n.Attributes)
                    {
                        if (string.Equals(a.Name, attributeName, StringComparison.OrdinalIgnoreCase))
                        {
                            return a.Value;
                        }
                    }
                }
                return String.Empty;
            }
            catch { return String.Empty; }
        }
        /// <summary>
        /// Same lookup, but null signals a missing attribute, letting ParseDesign leave code lists
        /// null instead of splitting an empty string into one empty code.
        /// </summary>
        private static string? GetAttributeStringNullDefault(XmlNode n, string attributeName)
        {
            try
            {
                if (n.Attributes != null)
                {
                    foreach (XmlAttribute a in n.Attributes)
                    {
                        if (string.Equals(a.Name, attributeName, StringComparison.OrdinalIgnoreCase))
                        {
                            return a.Value;
                        }
                    }
                }
                return null;
            }
            catch { return null; }
        }
        /// <summary>
        /// Selects which section GetDesign requires a design to have before it is scored.
        /// </summary>
        public enum DesignSection { Summary, SummaryCompact, Expanded, Pods, ScanRows, ScanDetails, SummaryConsignment, ExpandedConsignment }
    }
}
