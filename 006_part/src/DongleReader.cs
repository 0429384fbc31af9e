/*
 * Lists connected dongles and fingerprint licenses as one JSON array, dropping fingerprint
 * licenses that share a dongle's serial number; "--raw" prints compact JSON without a trailing
 * newline.
 */
using System.Text.Json;
using LibDongle;
using LibFingerprint;
using LibLicenseHost;

var raw = args.Contains("--raw");
var options = new JsonSerializerOptions
{
    PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    WriteIndented = !raw,
    Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() },
};

var dongles = new DongleReader().ReadDongles().ToList();
var fingerprintLicenses = FingerprintNativeApi.ReadFingerprintLicenses()
    .Where(license => dongles.All(dongle => dongle.SerialNumber != license.SerialNumber));
var result = JsonSerializer.Serialize(dongles.Select(DongleLicenseHostData.FromDongle).Concat(fingerprintLicenses), options);
if (raw) Console.Write(result);
else Console.WriteLine(result);
