/*
 * Tests the dongle reader library and program against keys and fingerprint licenses kept in static
 * state. Each test attaches keys with AttachKey and adds licenses as needed, and Dispose clears
 * both afterwards. RunProgram runs the DongleReader assembly's entry point in-process and captures
 * what it prints. The tests cover the JSON list of keys and unmatched licenses, which key cells
 * are read, where reading stops, the mapping to a server type and license data built from a
 * dongle.
 */
using LibDongle;
using LibDongle.SuperproApi;
using LibFingerprint;
using LibLicenseHost;

namespace DongleReader.Tests;

// The key and licence stand-ins keep static state, so these tests run one after another.
public sealed class DongleReaderTests : IDisposable
{
    /// <summary>
    /// The developer id the reader expects. The second key in
    /// ReadDonglesReadsTheAddressedCellsAndStopsAtSerialZero uses another id and is skipped.
    /// </summary>
    private const ushort DeveloperId = 40668;

    /// <summary>
    /// xUnit disposes the instance after each test, so no test sees keys or licenses left over from
    /// another.
    /// </summary>
    public void Dispose()
    {
        Superpro.DetachAllKeys();
        FingerprintNativeApi.RemoveAllLicenses();
    }

    private static void AttachKey(ushort serial, ushort os, ushort hardware, ushort developerId = DeveloperId)
    {
        // Cell 16 holds the serial number, cell 54 the operating-system id and cell 55 the
        // hardware id.
        Superpro.AttachKey(developerId, new Dictionary<ushort, ushort> { [16] = serial, [54] = os, [55] = hardware });
    }

    private static string RunProgram(params string[] args)
    {
        var output = new StringWriter();
        var console = Console.Out;
        // The captured writer is in place only while the entry point runs. The finally block puts
        // the old writer back even if the program throws.
        Console.SetOut(output);
        try
        {
            // [args] passes the string array as the entry point's single argument.
            System.Reflection.Assembly.Load("DongleReader").EntryPoint!.Invoke(null, [args]);
        }
        finally
        {
            Console.SetOut(console);
        }

        return output.ToString();
    }

    [Fact]
    public void ProgramPrintsAnEmptyListWithoutKeys()
    {
        Assert.Equal("[]" + Environment.NewLine, RunProgram());
    }

    [Fact]
    public void ProgramPrintsKeysThenUnmatchedFingerprintLicenses()
    {
        // The license with serial 1234 matches the attached key, so only the key is listed, bound
        // ByDongle. The license with serial 99 has no key and is listed after the keys.
        AttachKey(serial: 1234, os: 3, hardware: 42);
        FingerprintNativeApi.AddLicense(new LicenseHostData { SerialNumber = 1234, BindingType = LicenseBindingType.ByFingerprint });
        FingerprintNativeApi.AddLicense(new LicenseHostData { SerialNumber = 99, OperatingSystemId = 2, HardwareId = 5, BindingType = LicenseBindingType.ByFingerprint });

        var indented = RunProgram();
        // With --raw the JSON is compact, with no trailing newline. Without it, the JSON is
        // indented by two spaces and ends with a newline.
        var raw = RunProgram("--raw");

        Assert.Equal(
            "[{\"serialNumber\":1234,\"operatingSystemId\":3,\"hardwareId\":42,\"bindingType\":\"ByDongle\"}," +
            "{\"serialNumber\":99,\"operatingSystemId\":2,\"hardwareId\":5,\"bindingType\":\"ByFingerprint\"}]", raw);
        Assert.EndsWith("]" + Environment.NewLine, indented);
        Assert.Contains("\n  {\n    \"serialNumber\": 1234,", indented.ReplaceLineEndings("\n"));
    }

    [Fact]
    public void ReadDonglesReadsTheAddressedCellsAndStopsAtSerialZero()
    {
        // The key with serial 8 carries another developer id and is skipped. Serial 0 ends the
        // reading, so the key with serial 9 is never reached, and only serial 7 remains.
        AttachKey(serial: 7, os: 1, hardware: 2);
        AttachKey(serial: 8, os: 1, hardware: 3, developerId: 1);
        AttachKey(serial: 0, os: 1, hardware: 4);
        AttachKey(serial: 9, os: 1, hardware: 5);

        var dongles = new LibDongle.DongleReader().ReadDongles().ToList();

        var dongle = Assert.Single(dongles);
        Assert.Equal((7, 1, 2), (dongle.SerialNumber, dongle.OperatingSystemId, dongle.HardwareId));
    }

    [Theory]
    [InlineData(new ushort[0], ServerType.Unknown)]
    [InlineData(new ushort[] { 0, 0xFFFF, 42 }, ServerType.PX42)]
    [InlineData(new ushort[] { 12, 2 }, ServerType.PX1)]
    [InlineData(new ushort[] { 22 }, ServerType.PX2)]
    [InlineData(new ushort[] { 3 }, ServerType.PXM)]
    [InlineData(new ushort[] { 4 }, ServerType.PX4)]
    [InlineData(new ushort[] { 5 }, ServerType.PXZ)]
    [InlineData(new ushort[] { 9 }, ServerType.Unknown)]
    public void GetServerTypeMapsTheFirstSetHardwareId(ushort[] hardwareIds, ServerType expected)
    {
        ushort serial = 1;
        // Each hardware id goes on its own key, with serials 1, 2, 3 in turn. 0 and 0xFFFF count
        // as unset and are passed over. With 12 then 2, only the first set id (12) decides the
        // type.
        foreach (var hardwareId in hardwareIds) AttachKey(serial++, 0, hardwareId);

        Assert.Equal(expected, BrasarixServer.GetServerType());
    }

    [Fact]
    public void FromDongleBindsTheLicenseToTheKey()
    {
        AttachKey(serial: 31, os: 4, hardware: 1);
        var dongle = new LibDongle.DongleReader().ReadDongles().Single();

        var license = DongleLicenseHostData.FromDongle(dongle);

        // The license copies the key's serial, OS id and hardware id, and is bound ByDongle.
        Assert.Equal((31u, 4u, 1u, LicenseBindingType.ByDongle),
            (license.SerialNumber, license.OperatingSystemId, license.HardwareId, license.BindingType));
    }
}
