/*
 * Driver-side position record whose DailyCleanup ignores the date and allows removal once
 * SyncRequired is false.
 */
using Cyritia.Main.Mobile.SyncData;
using System;

namespace Cyritia.Main.Mobile.Driver.DataMobile
{
    public class Position : SyncData.Position
    {
        #region Public Methods

        public bool DailyCleanup(DateTime date)
        {
            return !SyncRequired;
        }

        #endregion Public Methods
    }
}
