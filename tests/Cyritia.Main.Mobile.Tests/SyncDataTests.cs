/*
 * Exercises sync records end to end: each test builds shipments and related records through the
 * injected object creator, then either checks change tracking on a record directly or sends a
 * DataContainer through a temp file or through V2 bytes into a second container and inspects what
 * arrives. ServerShipment supplies a shipment that already carries one status, Bytes serialises a
 * container for a given direction, and ThroughTheFile saves and reloads one. Most tests call
 * ClearChanges after building data, so only edits made afterwards count as pending changes. The
 * device-to-server tests deserialise into a second, empty container and read the records it
 * receives.
 */
using Cyritia.Main.Mobile.SyncData;
using Xunit;
using static Cyritia.Main.Mobile.SyncData.SyncBase;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// Sync records as the app and the server use them: DataContainer, Shipment and its children,
/// serialised in the V2 binary format. Times go through Time, so these share the "Time" collection.
/// </summary>
[Collection("Time")]
public class SyncDataTests
{
    /// <summary>
    /// Passed to every serialise, save and load call in these tests, so both sides use the same
    /// Android profile.
    /// </summary>
    static readonly DeviceInformation Android = DeviceInformation.Android();
    /// <summary>
    /// An expression-bodied property, so it is evaluated on each access rather than cached in a
    /// field.
    /// </summary>
    static IObjectCreator Create => ObjectCreator.InjectedObjectOrDefault;

    /// <summary>A shipment as the server sends it: ids, a delivery id and one status.</summary>
    static Shipment ServerShipment(int id)
    {
        var shipment = Create.CreateShipmentObject();
        shipment.OFF_Id = 1;
        shipment.XXX_Id = id;
        shipment.SHI_DEL_Id = "D" + id;
        // A status is added because a shipment from the server without any status is dropped on
        // load, as ShipmentFromServerWithoutStatuses_IsDropped shows.
        var status = Create.CreateShipmentStatusObject();
        status.OFF_Id = 1;
        // Id 7 is the value the status log entries in these tests point at through SSL_SHS_Id.
        status.XXX_Id = 7;
        status.SHS_Pickup = true;
        shipment.ShipmentStatus.Add(status);
        return shipment;
    }

    /// <summary>
    /// Returns the raw bytes of SerializeV2 for the given direction; tests feed them into
    /// DeserializeV2 on another container.
    /// </summary>
    static byte[] Bytes(DataContainer container, SerializeMethod method) =>
        container.SerializeV2(method, Android).GetBinaryData();

    /// <summary>The container saved to a file and loaded back into a new one, as the app keeps its data.</summary>
    static DataContainer ThroughTheFile(DataContainer saved)
    {
        // A random file name under the temp folder keeps runs from reading each other's file.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dat");
        try
        {
            // Save and load return success flags, asserted so a failed write fails the test here
            // instead of showing up later as missing data.
            Assert.True(saved.SaveToFile(path, Android));
            var loaded = new DataContainer();
            Assert.True(loaded.LoadFromFile(path, Android));
            return loaded;
        }
        finally
        {
            // Runs whether or not the asserts passed; the loaded data is already in memory by
            // then.
            File.Delete(path);
        }
    }

    /// <summary>
    /// Builds a shipment with an origin address, two packages, a status log entry and a container
    /// item, then checks each one survives the file.
    /// </summary>
    [Fact]
    public void FileRoundTrip_RestoresShipmentWithAddressPackagesAndStatusLog()
    {
        var shipment = ServerShipment(42);
        shipment.SHI_Customer = "Acme";
        shipment.SHI_Weight = 12.5m;
        var from = Create.CreateAddressObject();
        from.OFF_Id = 1;
        from.XXX_Id = 5;
        from.ADR_City = "Lund";
        shipment.SHI_ADR_Id_From = 5;
        shipment.AddressFrom = from;
        foreach (var quantity in new[] { 2, 3 })
        {
            var package = Create.CreateShipmentPackageObject();
            package.OFF_Id = 1;
            package.XXX_Id = 100 + quantity;
            package.SPA_Quantity = quantity;
            shipment.ShipmentPackage.Add(package);
        }
        var log = Create.CreateShipmentStatusLogObject();
        log.OFF_Id = 1;
        log.XXX_Id = 9;
        log.SSL_SHS_Id = 7;
        // A Local-kind time, compared after reload against this same value to show the file keeps
        // it unchanged.
        log.SSL_LogTime = new DateTime(2025, 6, 1, 8, 30, 0, DateTimeKind.Local);
        shipment.ShipmentStatusLog.Add(log);
        shipment.ShipmentContainerItem.Add(new ContainerItem { OFF_Id = 1, XXX_Id = 6, CON_Name = "Dock 4" });
        var saved = new DataContainer();
        saved.Shipments.Add(shipment);
        // Clearing before the save means the reloaded container should report no pending changes,
        // as the last assert checks.
        saved.ClearChanges(TypeOfClearChanges.Default, true);
        var loaded = ThroughTheFile(saved);

        var back = Assert.Single(loaded.Shipments);
        Assert.Equal(42, back.XXX_Id);
        Assert.Equal("Acme", back.SHI_Customer);
        Assert.Equal(12.5m, back.SHI_Weight);
        Assert.Equal("Lund", back.AddressFrom.ADR_City);
        // Quantities are sorted so the assertion does not depend on the order the packages come
        // back in.
        Assert.Equal(new[] { 2, 3 }, back.ShipmentPackage.Select(p => p.SPA_Quantity).OrderBy(q => q));
        var backLog = Assert.Single(back.ShipmentStatusLog);
        Assert.Equal(7, backLog.SSL_SHS_Id);
        Assert.Equal(log.SSL_LogTime, backLog.SSL_LogTime);
        // The loaded log entry must point back at its own loaded shipment object, not only carry
        // its id.
        Assert.Same(back, backLog.Shipment);
        Assert.True(Assert.Single(back.ShipmentStatus).SHS_Pickup);
        Assert.Equal("Dock 4", Assert.Single(back.ShipmentContainerItem).CON_Name);
        Assert.Empty(loaded.GetChanges(TypeOfChanges.Default, true));
    }

    /// <summary>
    /// Sets one flag or count on each of six record types, some under the shipment and some
    /// directly in the container, and checks each reads back the same after the file round trip.
    /// </summary>
    [Fact]
    public void FileRoundTrip_KeepsValuesThatDifferFromTheirInitialValue()
    {
        var shipment = ServerShipment(42);
        var looseItem = Create.CreateLooseItemObject();
        looseItem.OFF_Id = 1;
        looseItem.XXX_Id = 77;
        looseItem.DLB_StartingQuantity = 0;
        shipment.ShipmentLooseItem.Add(looseItem);
        var attachment = Create.CreateAttachmentObject();
        attachment.OFF_Id = 1;
        attachment.XXX_Id = 78;
        attachment.DEA_Revoked = true;
        shipment.ShipmentAttachment.Add(attachment);
        var consignmentAddress = Create.CreateShipmentConsignmentAddress();
        consignmentAddress.OFF_Id = 1;
        consignmentAddress.XXX_Id = 79;
        consignmentAddress.CAR_Revoked = true;
        shipment.ShipmentConsignmentAddress.Add(consignmentAddress);
        var saved = new DataContainer();
        saved.Shipments.Add(shipment);
        var damageType = Create.CreateDefaultDamageTypeObject();
        damageType.OFF_Id = 1;
        damageType.XXX_Id = 80;
        damageType.DAT_AvailableInMobileDevice = false;
        saved.DefaultDamageTypes.Add(damageType);
        var query = Create.CreateQueryObject();
        query.OFF_Id = 1;
        query.XXX_Id = 81;
        query.QUE_AskOnOrderPickup = true;
        saved.Queries.Add(query);
        var statusType = Create.CreateDefaultStatusTypeObject();
        statusType.OFF_Id = 1;
        statusType.XXX_Id = 82;
        statusType.DLC_CascadePickup = true;
        saved.DefaultStatusTypes.Add(statusType);
        saved.ClearChanges(TypeOfClearChanges.Default, true);
        var loaded = ThroughTheFile(saved);

        var back = Assert.Single(loaded.Shipments);
        Assert.Equal(0, Assert.Single(back.ShipmentLooseItem).DLB_StartingQuantity);
        Assert.True(Assert.Single(back.ShipmentAttachment).DEA_Revoked);
        Assert.True(Assert.Single(back.ShipmentConsignmentAddress).CAR_Revoked);
        Assert.False(Assert.Single(loaded.DefaultDamageTypes).DAT_AvailableInMobileDevice);
        Assert.True(Assert.Single(loaded.Queries).QUE_AskOnOrderPickup);
        Assert.True(Assert.Single(loaded.DefaultStatusTypes).DLC_CascadePickup);
    }

    [Fact]
    public void PendingChange_SurvivesTheFile()
    {
        var saved = new DataContainer();
        var shipment = ServerShipment(42);
        saved.Shipments.Add(shipment);
        saved.ClearChanges(TypeOfClearChanges.Default, true);
        // Only this edit, made after ClearChanges, is pending when the file is written.
        shipment.SHI_Customer = "Acme";
        var loaded = ThroughTheFile(saved);

        // The change must survive the reload, tied to the Customer property number and to the
        // loaded shipment object rather than the saved one.
        var change = Assert.Single(loaded.GetChanges(TypeOfChanges.Default, true));
        Assert.Equal((int)Shipment.PropertyNumbers.SHI_Customer, change.PropertyNumber);
        Assert.Same(Assert.Single(loaded.Shipments), change.DataObject);
    }

    [Fact]
    public void ImageTakenAway_ReachesTheServerAsEmpty()
    {
        var device = new DataContainer();
        var shipment = ServerShipment(42);
        device.Shipments.Add(shipment);
        var damage = Create.CreateShipmentDamageObject();
        damage.OFF_Id = 1;
        damage.XXX_Id = 8;
        damage.DAM_Image = [1, 2];
        shipment.ShipmentDamage.Add(damage);
        device.ClearChanges(TypeOfClearChanges.Default, true);
        // Setting null after ClearChanges makes the image's removal the pending change that
        // ToServer serialisation carries.
        damage.DAM_Image = null;

        var server = new DataContainer();
        server.DeserializeV2(Bytes(device, SerializeMethod.ToServer), SerializeMethod.ToServer, new List<SyncBase>(), 1, 1, false, Android);
        // Assert.Empty fails on null, so the server must receive a non-null, zero-length image.
        Assert.Empty(Assert.Single(Assert.Single(server.Shipments).ShipmentDamage).DAM_Image);
    }

    [Fact]
    public void DeviceVersion_IsNewerWhenItsFirstDifferingPartIsHigher()
    {
        static DeviceInformation Version(int major, int minor, int build) => new() { Major = major, Minor = minor, Build = build };
        Assert.True(Version(2, 0, 0).IsVersionNewerThan(Version(1, 9, 9)));
        Assert.True(Version(1, 2, 0).IsVersionNewerThan(Version(1, 1, 9)));
        Assert.True(Version(1, 1, 2).IsVersionNewerThan(Version(1, 1, 1)));
        Assert.False(Version(1, 9, 9).IsVersionNewerThan(Version(2, 0, 0)));
        Assert.False(Version(1, 1, 1).IsVersionNewerThan(Version(1, 1, 1)));
    }

    [Fact]
    public void ChangedTrackedProperty_IsInGetChanges_UntilClearChanges()
    {
        var shipment = ServerShipment(42);
        // A cleared shipment reports nothing until a tracked property is set.
        shipment.ClearChanges(TypeOfClearChanges.Default, true);
        Assert.Empty(shipment.GetChanges(TypeOfChanges.Default, false));

        shipment.SHI_Customer = "Acme";

        var change = Assert.Single(shipment.GetChanges(TypeOfChanges.Default, false));
        Assert.Equal((int)Shipment.PropertyNumbers.SHI_Customer, change.PropertyNumber);
        // The change carries the new value, not the old one.
        Assert.Equal("Acme", change.Value);
        shipment.ClearChanges(TypeOfClearChanges.Default, false);
        Assert.Empty(shipment.GetChanges(TypeOfChanges.Default, false));
    }

    [Fact]
    public void NewRecord_TakesItsServerIdFromTheAcknowledgement()
    {
        var device = new DataContainer();
        var shipment = ServerShipment(42);
        device.Shipments.Add(shipment);
        // Clears only the shipment's changes, so the log entry added afterwards, with no ids set,
        // is the new record sent up.
        shipment.ClearChanges(TypeOfClearChanges.Default, true);
        var log = Create.CreateShipmentStatusLogObject();
        log.SSL_SHS_Id = 7;
        log.SSL_LogTime = new DateTime(2025, 6, 1, 8, 30, 0, DateTimeKind.Local);
        shipment.ShipmentStatusLog.Add(log);

        var server = new DataContainer();
        server.DeserializeV2(Bytes(device, SerializeMethod.ToServer), SerializeMethod.ToServer, new List<SyncBase>(), 1, 1, false, Android);
        var received = Assert.Single(Assert.Single(server.Shipments).ShipmentStatusLog);
        Assert.Equal(7, received.SSL_SHS_Id);
        // Assigns the server id that the acknowledgement should carry back to the device.
        received.XXX_Id = 900;
        // FromServer serialisation of the server container forms the acknowledgement read by the
        // device.
        var ack = server.SerializeV2(true, true, SerializeMethod.FromServer, DateTime.UtcNow, DateTime.UtcNow, Android).GetBinaryData();

        device.DeserializeV2(ack, SerializeMethod.FromServer, new List<SyncBase>(), 1, 1, true, Android);

        // Assert.Same checks the device kept its original log object and only updated its id,
        // rather than adding a second entry.
        Assert.Same(log, Assert.Single(shipment.ShipmentStatusLog));
        Assert.Equal(900, log.XXX_Id);
    }

    [Fact]
    public void AdjustTimes_MovesTheOrderDateByTheClockSkew_Once()
    {
        var shipment = Create.CreateShipmentObject();
        shipment.SHI_OrderDate = new DateTime(2025, 6, 1, 8, 0, 0);
        // Starts unadjusted so the first call applies the skew.
        shipment.AdjustedTimes = false;
        // The skew is passed in ticks.
        var skew = TimeSpan.FromMinutes(-5).Ticks;

        shipment.AdjustTimes(skew);
        shipment.AdjustTimes(skew);

        Assert.Equal(new DateTime(2025, 6, 1, 7, 55, 0), shipment.SHI_OrderDate);
        Assert.True(shipment.AdjustedTimes);
    }

    [Fact]
    public void ShipmentFromServerWithoutStatuses_IsDropped()
    {
        var server = new DataContainer();
        var shipment = ServerShipment(42);
        // Removing the one status ServerShipment added leaves a shipment the device drops on load.
        shipment.ShipmentStatus.Clear();
        server.Shipments.Add(shipment);

        var device = new DataContainer();
        device.DeserializeV2(Bytes(server, SerializeMethod.FromServer), SerializeMethod.FromServer, new List<SyncBase>(), 1, 1, true, Android);

        Assert.Empty(device.Shipments);
    }

    [Fact]
    public void AcknowledgementOnlyTable_NeverAddsARecord()
    {
        var server = new DataContainer();
        var position = Create.CreatePositionObject();
        position.ClearChanges(TypeOfClearChanges.Default, false);
        position.XXX_Id = 6000;
        server.Positions.Add(position);

        var device = new DataContainer();
        device.DeserializeV2(Bytes(server, SerializeMethod.FromServer), SerializeMethod.FromServer, new List<SyncBase>(), 1, 1, true, Android);

        Assert.Empty(device.Positions);
    }
}
