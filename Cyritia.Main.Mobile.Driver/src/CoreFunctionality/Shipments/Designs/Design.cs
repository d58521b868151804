/*
 * Holds one layout design: box lists for the summary, expanded, POD, scan and consignment views, a
 * per-instance font table, and customer, service type and vehicle type codes. The constructor
 * gives each design a sequential id and fills the font table, and GetFont resolves font names with
 * a fallback. MatchConditions scores the design against three codes and returns -1 on any
 * mismatch. Dispose releases every box list.
 */
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs.Lists;

#pragma warning disable CA2211 // Non-constant fields should not be visible

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.Shipments.Designs;

public class Design : IDisposable
{
    /// <summary>
    /// Shared by all instances and bumped in the constructor, so ids run 1, 2, 3 in creation order
    /// and are not reused after Dispose.
    /// </summary>
    private static int _maxIdentityId = 0;
    /// <summary>
    /// Per-instance font table keyed by exact, case-sensitive name; LoadFonts fills it and AddFont
    /// can extend it.
    /// </summary>
    private Dictionary<string, FontData> _fonts = new Dictionary<string, FontData>();

    public String Name { get; set; }

    //Main lists
    public BoxList Summary { get; set; }
    public BoxList SummaryCompact { get; set; }
    public BoxList Expanded { get; set; }
    public BoxList Pods { get; set; }
    public BoxList ScanRows { get; set; }
    public BoxList ScanDetails { get; set; }
    public BoxList SummaryConsignment { get; set; }
    public BoxList ExpandedConsignment { get; set; }


    public bool Default { get; set; }
    public string[] CustomerCodes { get; set; }
    public string[] ServiceTypeCodes { get; set; }
    public string[] VehicleTypeCodes { get; set; }

    public enum DesignType
    {
        Any,
        Expanded,
        Summary,
        POD,
        ScanRows,
        ScanDetails,
        ExpandedConsignment,
        SummaryConsignment
    }

    /// <summary>
    /// Each Found property is true only when its list is set and holds at least one box, so all of
    /// them read false after Dispose; FoundScanSummary tests ScanRows and FoundScanExpanded tests
    /// ScanDetails.
    /// </summary>
    public bool FoundSummary
    {
        get
        {
            return Summary != null && Summary.Count > 0;
        }
    }

    public bool FoundSummaryCompact
    {
        get
        {
            return SummaryCompact != null && SummaryCompact.Count > 0;
        }
    }

    public bool FoundExpanded
    {
        get
        {
            return Expanded != null && Expanded.Count > 0;
        }
    }

    public bool FoundPods
    {
        get
        {
            return Pods != null && Pods.Count > 0;
        }
    }

    public bool FoundScanSummary
    {
        get
        {
            return this.ScanRows != null && this.ScanRows.Count > 0;
        }
    }

    public bool FoundScanExpanded
    {
        get
        {
            return this.ScanDetails != null && this.ScanDetails.Count > 0;
        }
    }

    public bool FoundSummaryConsignment
    {
        get
        {
            return this.SummaryConsignment != null && this.SummaryConsignment.Count > 0;
        }
    }

    public bool FoundExpandedConsignment
    {
        get
        {
            return this.ExpandedConsignment != null && this.ExpandedConsignment.Count > 0;
        }
    }

    public int IdentityId { get; set; }

    public Design()
    {
        IdentityId = ++_maxIdentityId;
        LoadFonts();
    }
    public void AddFont(FontData font, string name)
    {
        // Indexer assignment replaces an entry with the same name instead of throwing, so a caller
        // can override a preset such as BOLD.
        _fonts[name] = font;
    }

    public FontData GetFont(string name, int size = 16)
    {
        // A hit returns the stored object and ignores size, so GetFont("BOLD", 30) still gives 16
        // bold. A miss builds a new regular Roboto font of the given size: GetFont("HUGE") gives
        // 16 and GetFont("HUGE", 22) gives 22.
        return _fonts.TryGetValue(name, out FontData data) ? data : new FontData { FontSize = size, FontAttributes = FontAttributes.None, FontFamily = CyritiaFonts.Roboto };
    }

    private void LoadFonts()
    {
        // Entries that leave out FontAttributes get the enum default, None.
        AddFont(new FontData { FontSize = 10, FontFamily = CyritiaFonts.Roboto }, "SMALLEST");
        AddFont(new FontData { FontSize = 12, FontFamily = CyritiaFonts.Roboto }, "SMALLER");
        AddFont(new FontData { FontSize = 14, FontFamily = CyritiaFonts.Roboto }, "SMALL");
        AddFont(new FontData { FontSize = 14, FontAttributes = FontAttributes.Bold, FontFamily = CyritiaFonts.RobotoBold }, "SMALLBOLD");
        AddFont(new FontData { FontSize = 16, FontFamily = CyritiaFonts.Roboto }, "NORMAL");
        AddFont(new FontData { FontSize = 16, FontAttributes = FontAttributes.Bold, FontFamily = CyritiaFonts.RobotoBold }, "BOLD");
        AddFont(new FontData { FontSize = 18, FontFamily = CyritiaFonts.Roboto }, "NORMALLARGE");
        AddFont(new FontData { FontSize = 18, FontAttributes = FontAttributes.Bold, FontFamily = CyritiaFonts.RobotoBold }, "NORMALLARGEBOLD");
        AddFont(new FontData { FontSize = 20, FontFamily = CyritiaFonts.Roboto }, "LARGE");
        AddFont(new FontData { FontSize = 20, FontAttributes = FontAttributes.Bold, FontFamily = CyritiaFonts.RobotoBold }, "LARGEBOLD");
        AddFont(new FontData { FontSize = 24, FontFamily = CyritiaFonts.Roboto }, "LARGER");
        AddFont(new FontData { FontSize = 16, FontAttributes = FontAttributes.Bold, FontFamily = CyritiaFonts.Tahoma }, "TAHOMA_BOLD");
        AddFont(new FontData { FontSize = 20, FontAttributes = FontAttributes.Bold, FontFamily = CyritiaFonts.Tahoma }, "TAHOMA_BOLD_HEADER");
        AddFont(new FontData { FontSize = 13, FontFamily = "FASolid" }, "FA");
    }



    public override string ToString()
    {
        return Name;
    }

    public void Dispose()
    {
        // Each list is disposed and then set to null; the null-conditional calls make a second
        // Dispose, or a list that was never set, a no-op.
        Summary?.Dispose();
        Summary = null;

        SummaryCompact?.Dispose();
        SummaryCompact = null;

        Expanded?.Dispose();
        Expanded = null;

        Pods?.Dispose();
        Pods = null;

        ScanRows?.Dispose();
        ScanRows = null;

        ScanDetails?.Dispose();
        ScanDetails = null;

        SummaryConsignment?.Dispose();
        SummaryConsignment = null;

        ExpandedConsignment?.Dispose();
        ExpandedConsignment = null;
    }

    public int MatchConditions(string customerCode, string serviceTypeCode, string vehicleTypeCode)
    {
        int numMatches = 0;

        // A default design skips every criterion and scores 0, the same as a non-default design
        // with no criteria set.
        if (this.Default)
        {
            // Always match
            return 0;
        }

        // Each non-empty criteria list must contain the given code by exact Array.IndexOf
        // equality, or the design is rejected with -1; a null or empty list is skipped. Example:
        // customers {A,B}, no service codes, vehicles {V1}; (B, X, V1) scores 2 and (C, X, V1)
        // gives -1.
        if ((this.CustomerCodes != null && this.CustomerCodes.Length > 0))
        {
            if (Array.IndexOf(this.CustomerCodes, customerCode) < 0)
            {
                return -1;
            }

            numMatches++;
        }

        if (this.ServiceTypeCodes != null && this.ServiceTypeCodes.Length > 0)
        {
            if (Array.IndexOf(this.ServiceTypeCodes, serviceTypeCode) < 0)
            {
                return -1;
            }

            numMatches++;
        }

        if (this.VehicleTypeCodes != null && this.VehicleTypeCodes.Length > 0)
        {
            if (Array.IndexOf(this.VehicleTypeCodes, vehicleTypeCode) < 0)
            {
                return -1;
            }

            numMatches++;
        }

        // The score is the number of criteria lists that matched, from 0 to 3.
        return numMatches;
    }
}
