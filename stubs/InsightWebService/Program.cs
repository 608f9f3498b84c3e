// Replacement of the validation web service that the program calls in
// src/ServiceProxies/InsightService.cs, written from that caller. GET /ValidateHash checks that
// EncryptedHash is the Base64 of the HMAC-SHA256 of Hash under the device's secret key.
using System.Security.Cryptography;
using System.Text;

// Settings are read beside the dll, wherever the service is started from.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
// The client expects the property names as written (Success, Error).
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

app.MapGet("/ValidateHash", (string? deviceSerial, string? hash, string? encryptedHash) =>
{
    if (string.IsNullOrEmpty(deviceSerial) || string.IsNullOrEmpty(hash) || string.IsNullOrEmpty(encryptedHash))
    {
        return new ValidationResult(false, "DeviceSerial, Hash and EncryptedHash are required.");
    }
    string? secret = app.Configuration.GetSection("DeviceKeys")[deviceSerial];
    if (string.IsNullOrEmpty(secret))
    {
        return new ValidationResult(false, $"Unknown device serial '{deviceSerial}'.");
    }

    string expected = Convert.ToBase64String(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(hash)));
    // Errors are answered with HTTP 200 too, so the client always reads the body.
    return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(expected), Encoding.UTF8.GetBytes(encryptedHash))
        ? new ValidationResult(true, "")
        : new ValidationResult(false, "EncryptedHash does not match the hash for this device.");
});

app.Run();

/// <summary>Answer of ValidateHash.</summary>
record ValidationResult(bool Success, string Error);
