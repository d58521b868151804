/*
 * Event arguments carrying one SynchronizeWorker.SyncStatuses value, which the constructor sets
 * and which stays publicly settable afterwards.
 */
using System;
using MvvmHelpers;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.Data;

namespace Cyritia.Main.Mobile.Driver.CoreFunctionality.SyncData.SocketV2
{
    public class SyncStatusEventArgs : EventArgs
    {

        public SynchronizeWorker.SyncStatuses SyncStatus { get; set; }

        public SyncStatusEventArgs(SynchronizeWorker.SyncStatuses syncStatus)
        {
            this.SyncStatus = syncStatus;
        }
    }
}
