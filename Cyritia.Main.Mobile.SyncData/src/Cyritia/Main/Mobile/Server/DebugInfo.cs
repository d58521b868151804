/*
 * Filters debug console output by source category. A process-wide static bit mask holds the
 * enabled sources: SetOutputLevel rebuilds it from a comma- or semicolon-separated option string,
 * and WriteLine prints a message only when its source passes the mask. Until SetOutputLevel runs,
 * the mask holds only General, so only General messages appear.
 */
using System;
using System.Linq;

namespace Cyritia.Main.Mobile.Server;

public class DebugInfo {

    /// <summary>
    /// Each member is a distinct power of two so that several can be OR-ed into the mask. A new
    /// source needs the next unused bit (4096) and a matching case in SetOutputLevel, or it can
    /// never be enabled by name.
    /// </summary>
    public enum Sources {
        General = 1,
        ApplyChanges = 2,
        App = 4,
        AppDetailed = 8,
        Routing = 16,
        Transics = 32,
        SMS = 64,
        DataContainer = 128,
        SyncBase = 256,
        DispatchDataToSyncDataLoader = 512,
        BinarySerializer = 1024,
        DataDeserialization = 2048
    }

    /// <summary>
    /// Null means every source is written; otherwise only sources whose bit is set are.
    /// </summary>
    private static int? _logSources = (int?)Sources.General;
    private static readonly char[] separator = [',', ';'];

    /// <summary>
    /// The help text is written through the General source, so it is silent once SetOutputLevel has
    /// built a mask without the General bit.
    /// </summary>
    public static void WriteArgumentInfo() {
        WriteLine(Sources.General, "");
        WriteLine(Sources.General, "Debug information");
        WriteLine(Sources.General,
            "Only General messages are shown. Add more debug output using /debug=All,General,ApplyChanges,App,AppDetailed,Routing,Transics,SMS,DataContainer,SyncBase,DispatchDataToSyncDataLoader,BinarySerializer,DataDeserialization");
    }

    public static void SetOutputLevel(string str) {
        // A null or empty option enables every source, the same as "All".
        if (string.IsNullOrEmpty(str)) {
            _logSources = null;
            return;
        }

        var arr = str.Split(separator);
        // Starting from zero means an option listing only unknown names silences even General
        // output.
        _logSources = 0;
        // Names are trimmed and lowercased, so " SMS; Routing" enables SMS (64) and Routing (16),
        // giving a mask of 80. Unknown names are skipped without an error.
        foreach (var src in arr.Select(x => x.Trim().ToLower()))
            switch (src) {
                // "All" anywhere in the list wins and ends parsing, so later names are ignored.
                case "all":
                    _logSources = null;
                    return;
                case "general":
                    _logSources |= (int)Sources.General;
                    break;
                case "applychanges":
                    _logSources |= (int)Sources.ApplyChanges;
                    break;
                case "app":
                    _logSources |= (int)Sources.App;
                    break;
                case "appdetailed":
                    _logSources |= (int)Sources.AppDetailed;
                    break;
                case "routing":
                    _logSources |= (int)Sources.Routing;
                    break;
                case "transics":
                    _logSources |= (int)Sources.Transics;
                    break;
                case "sms":
                    _logSources |= (int)Sources.SMS;
                    break;
                case "datacontainer":
                    _logSources |= (int)Sources.DataContainer;
                    break;
                case "syncbase":
                    _logSources |= (int)Sources.SyncBase;
                    break;
                case "dispatchdatatosyncdataloader":
                    _logSources |= (int)Sources.DispatchDataToSyncDataLoader;
                    break;
                case "binaryserializer":
                    _logSources |= (int)Sources.BinarySerializer;
                    break;
                case "datadeserialization":
                    _logSources |= (int)Sources.DataDeserialization;
                    break;
            }
    }

    /// <summary>
    /// With a mask of 80, a Routing message passes because 16 &amp; 80 is 16, while a General
    /// message is dropped because 1 &amp; 80 is 0.
    /// </summary>
    public static void WriteLine(Sources source, string value) {
        // A combined flag passes only when all of its bits are enabled.
        if (_logSources == null || ((source & (Sources)_logSources) ==
                                    source))
            Console.WriteLine(value);
    }
}
