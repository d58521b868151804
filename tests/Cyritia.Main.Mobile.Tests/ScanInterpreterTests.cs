/*
 * These tests check ScanInterpreter.InterpretData, which reads a reply string and the message type
 * it answers, returning a typed result or null. JSON replies are checked field by field. Legacy
 * replies are built with the app's own framing writer and then base64-encoded, so they go through
 * the same reading path as a real reply. Blank or empty replies, message types the scan code does
 * not read, and corrupt frames each give null.
 */
using Cyritia.Main.Mobile.Driver;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Scanning;
using Xunit;
using MessageTypes = Cyritia.Main.Mobile.Driver.BinaryMessage.MessageTypes;

namespace Cyritia.Main.Mobile.Tests;

/// <summary>
/// A server's reply to an online scan, as ScanHandler and ActiveScanViewModel hand it to
/// ScanInterpreter: JSON first, else a base64 framed legacy message of tab-separated rows.
/// </summary>
public class ScanInterpreterTests
{
    /// <summary>A legacy reply: the rows framed by the app's own writer, then base64 as it travels.</summary>
    static string Framed(MessageTypes type, params string[] rows) =>
        Convert.ToBase64String(new BinaryMessageExtensions().WriteMessageWithBinaryHeader(type, string.Join("\r\n", rows)));

    [Fact]
    public void JsonFindAndUpdateReply_GivesTheScanResult()
    {
        const string json = """
            {"Result":"FoundOne","k2UPS_Id":5,"PackageScanIds":[11,12],"FreightBillScanIds":[13],
             "Deliveries":[{"k2OFF_Id":1,"k2DEL_Id":20,"k2SHI_Id":30,"SHI_Id":30,"Result":"FoundOne",
               "Packages":[{"PAC_Id":7,"IsScannedHere":true}]}]}
            """;

        // The result type is checked and cast in one step.
        var result = Assert.IsType<ScanResult>(ScanInterpreter.InterpretData(json, MessageTypes.OnlineScanFindAndUpdate));

        Assert.Equal(Util.Enums.ScanResult.FoundOne, result.Result);
        Assert.Equal(5, result.UPS_Id);
        Assert.Equal(new[] { 11, 12 }, result.PackageScanIds);
        Assert.Equal(new[] { 13 }, result.FreightBillScanIds);
        var delivery = Assert.Single(result.Deliveries);
        // DEL_Id comes from k2DEL_Id, and K2SHI_Id from k2SHI_Id.
        Assert.Equal((20, 30), (delivery.DEL_Id, delivery.K2SHI_Id));
        Assert.True(Assert.Single(delivery.Packages).IsScannedHere);
    }

    /// <summary>
    /// The message type, not the JSON's shape, decides the result: a list of ints for a package
    /// update, and a LoadCarrier for an active-carrier request.
    /// </summary>
    [Theory]
    [InlineData(MessageTypes.OnlineScanUpdateSpecificPackage, "[4,5]", typeof(List<int>))]
    [InlineData(MessageTypes.GetActiveLoadCarrier, """{"OFF_Id":1,"LCA_Id":2,"LCA_ReferenceId":"LC9","PAC_Count":3}""", typeof(LoadCarrier))]
    public void JsonReply_IsReadAsTheTypeItsMessageTypeNames(MessageTypes type, string json, Type expected)
    {
        var result = ScanInterpreter.InterpretData(json, type);

        Assert.IsType(expected, result);
        if (result is LoadCarrier carrier)
            Assert.Equal(("LC9", 3), (carrier.LCA_ReferenceId, carrier.PAC_Count));
        else
            Assert.Equal(new[] { 4, 5 }, (List<int>)result);
    }

    /// <summary>
    /// A blank string, an empty array, and an empty object under a type the scan code does not read
    /// each give null.
    /// </summary>
    [Theory]
    [InlineData(" ", MessageTypes.OnlineScanFindAndUpdate)]
    [InlineData("[]", MessageTypes.OnlineScanUpdateSpecificDelivery)]
    [InlineData("{}", MessageTypes.GetDesign)]
    public void EmptyReplyOrUnscannedMessageType_GivesNoResult(string data, MessageTypes type)
    {
        Assert.Null(ScanInterpreter.InterpretData(data, type));
    }

    [Fact]
    public void LegacyFramedReply_IsReadRowByRowByItsCodes()
    {
        // The DEL row has 59 tab-separated columns, all empty except the ones the assertions below
        // read.
        var del = Enumerable.Repeat("", 59).ToArray();
        del[0] = "DEL"; del[1] = "1"; del[2] = "10"; del[3] = "20"; del[4] = "30"; del[6] = "40"; del[7] = "50";
        // Column 56 holds "4,x,7", which reads as QueryIds 4, 0, 7, since the non-number becomes
        // 0. Column 32 sets PodCustomerDefaultPODType on the result itself, not on the delivery.
        del[8] = "FB1"; del[11] = "Lund"; del[15] = "True"; del[32] = "3"; del[33] = "Acme"; del[45] = "2"; del[56] = "4,x,7";
        // Both PSS rows carry 10, matching the delivery's OFF_Id, and both end up in its Packages.
        // The unknown XYZ row is skipped without failing.
        var data = Framed(MessageTypes.OnlineScanFindAndUpdate,
            "R\t1", "UNDO\t1", "UPS\t5", "UFS\t6", string.Join('\t', del),
            "PSS\t10\t70\t1", "PSS\t10\t71\t0\tP71\t\t08:00\tTrue\tHub\tRes\t1x1\tok", "PSC\t11", "FBS\t13", "XYZ\t9");

        var result = Assert.IsType<ScanResult>(ScanInterpreter.InterpretData(data, MessageTypes.OnlineScanFindAndUpdate));

        // The R row's number is read as the ScanResult value 1.
        Assert.Equal((Util.Enums.ScanResult)1, result.Result);
        Assert.True(result.UndoScan);
        Assert.Equal((5, 6, 3), (result.UPS_Id, result.UFS_Id, result.PodCustomerDefaultPODType));
        Assert.Equal(new[] { 11 }, result.PackageScanIds);
        Assert.Equal(new[] { 13 }, result.FreightBillScanIds);
        var delivery = Assert.Single(result.Deliveries);
        Assert.Equal((10, 20, 30, 40, 50), (delivery.OFF_Id, delivery.DEL_Id, delivery.K2SHI_Id, delivery.SHI_Id, delivery.SPA_Id));
        Assert.Equal(("FB1", "Lund", "Acme", 2), (delivery.DEL_FreightBill, delivery.ADR_CityTo, delivery.CUS_CustomerName, delivery.PAC_Quantity));
        Assert.True(delivery.CreditedToOtherResource);
        // The middle value 0 is the non-number "x".
        Assert.Equal(new[] { 4, 0, 7 }, delivery.QueryIds);
        Assert.Equal(new[] { 70, 71 }, delivery.Packages.Select(p => p.PAC_Id));
        Assert.True(delivery.Packages[0].IsScannedHere);
        Assert.Equal(("P71", "08:00", true, "ok"), (delivery.Packages[1].PAC_PackageId, delivery.Packages[1].ScanTime, delivery.Packages[1].Departure, delivery.Packages[1].ScanComment));
    }

    [Fact]
    public void LegacyFramedUpdateReply_GivesTheScanIdsInOrder()
    {
        // In an update reply, PSC and FBS ids are merged in row order, and the R row adds nothing.
        // Here that gives 5 then 6.
        var data = Framed(MessageTypes.OnlineScanUpdateSpecificPackage, "PSC\t5", "R\t1", "FBS\t6");

        Assert.Equal(new[] { 5, 6 }, ScanInterpreter.InterpretData(data, MessageTypes.OnlineScanUpdateSpecificPackage));
    }

    /// <summary>Frames that Util.ParseBinaryHeader reads as Corrupt; nothing is interpreted from them.</summary>
    [Theory]
    [InlineData(new byte[] { 64, 12, 0, 0, 0, 0 })]                  // shorter than an empty frame
    [InlineData(new byte[] { 65, 12, 1, 0, 0, 0, 82, 64 })]          // no opening marker
    [InlineData(new byte[] { 64, 12, 1, 0, 0, 0, 82, 65 })]          // no closing marker after the payload
    [InlineData(new byte[] { 64, 12, 9, 0, 0, 0, 82, 64 })]          // length past the end
    public void CorruptFrame_IsNoResult(byte[] frame)
    {
        // The frame is first confirmed corrupt by the header parser, so the null below comes from
        // the frame itself and not from the message type.
        Assert.Equal(MessageTypes.Corrupt, Util.ParseBinaryHeader(frame).MessageType);
        Assert.Null(ScanInterpreter.InterpretData(Convert.ToBase64String(frame), MessageTypes.OnlineScanFindAndUpdate));
    }
}
