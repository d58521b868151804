/*
 * Defines the values carried by one online scan, event arguments that hold a data allowance, and a
 * worker class that exposes a socket proxy and passes its initialization to its base class.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2;

/// <summary>
/// Being a struct, each assignment or call argument copies all these fields, so changing a copy
/// leaves the original unchanged.
/// </summary>
public struct OnlineScanInfo
{
    public Enums.ScanType ScanType { get; set; }
    public bool Departure { get; set; }
    public int HUB_OFF_Id { get; set; }
    public int HUB_Id { get; set; }
    public int VHC_OFF_Id { get; set; }
    public int VHC_Id { get; set; }
    public int RES_OFF_Id { get; set; }
    public int RES_Id { get; set; }
    public string ScanText { get; set; }
    public bool UndoScan { get; set; }
    public decimal Latitude { get; set; }
    public decimal Longitude { get; set; }
    public int Batch_Id { get; set; }
    public string ScanComment { get; set; }
    public int PAC_OFF_Id { get; set; }
    public int PAC_Id { get; set; }
    public int DEL_OFF_Id { get; set; }
    public string DEL_Id { get; set; }
    public int LCA_Id { get; set; }
}

public class RequestNewDataAllowanceEventArgs : EventArgs
{
    public int AllowedData { get; set; }
    /// <summary>
    /// Defaults to false, since the constructor sets only AllowedData.
    /// </summary>
    public bool AdditionalTransferAllowed { get; set; }
    public RequestNewDataAllowanceEventArgs(int allowedData) => AllowedData = allowedData;
}

public class ServerProxyWorker : MethodSocketProxyThreadWorker
{
    public MethodsSocketProxy MethodSocketProxy => _msp;

    /// <summary>
    /// Passes the server and the three version numbers to the base Initialize unchanged.
    /// </summary>
    public void Initialize(string server, int major, int minor, int build)
    {
        base.Initialize(server, major, minor, build);
    }
}
