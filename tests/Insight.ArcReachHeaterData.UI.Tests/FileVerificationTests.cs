/*
 * Checks the three results of verifying a data file: NotChecked while no validation service
 * answers, Validated for the hash and signature stored in a sample file, and Invalidated for a
 * signature that does not match. The service runs as a separate dotnet process, is polled until it
 * answers, and is killed when the test ends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Insight.ArcReachHeaterData.UI.Common.Constants;
using Insight.ArcReachHeaterData.UI.Common.Helpers;
using Insight.ArcReachHeaterData.UI.DTOs;
using Insight.ArcReachHeaterData.UI.ServiceProxies;
using Newtonsoft.Json;
using Xunit;

namespace Insight.ArcReachHeaterData.UI.Tests
{
    /// <summary>
    /// Verifying a data file with the validation service: the replacement in
    /// stubs/InsightWebService, started here on the address of testhost.dll.config.
    /// </summary>
    public class FileVerificationTests
    {
        private const string ServiceUrl = "http://127.0.0.1:5081/";

        [Fact]
        public async Task SignedFileIsValidatedForgedOneInvalidatedAndWithoutServiceNotChecked()
        {
            var device = JsonConvert.DeserializeObject<DeviceDTO>(File.ReadAllText(TestFiles.Path("OneDevice.mlrdat")));
            // The check the page makes before asking the service.
            Assert.Equal(device.Hash, EncryptionHelpers.GetSha256HashAsBase64(device.Data));

            // Nothing is listening yet, so the call cannot reach the service and the result is
            // NotChecked rather than Invalidated.
            Assert.Equal(FileVerificationStates.NotChecked, await InsightService.ValidateTemperatureFile("AR100001", device.Hash, device.EncryptedHash));

            using (var service = await StartService())
            {
                try
                {
                    // The serial is in lower case here: configuration keys are case-insensitive,
                    // so the service still finds the device's key.
                    Assert.Equal(FileVerificationStates.Validated, await InsightService.ValidateTemperatureFile("ar100001", device.Hash, device.EncryptedHash));
                    // A Base64 SHA-256 of other text has the right form but is not the HMAC the
                    // service computes.
                    var forged = EncryptionHelpers.GetSha256HashAsBase64("forged");
                    Assert.Equal(FileVerificationStates.Invalidated, await InsightService.ValidateTemperatureFile("AR100001", device.Hash, forged));
                }
                finally
                {
                    // Disposing a Process does not stop it; Kill(true) ends the service and its
                    // child processes.
                    service.Kill(true);
                }
            }
        }

        private static async Task<Process> StartService()
        {
            // The build configuration, such as Debug, is the name of the folder above the
            // target-framework folder the tests run from.
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            // Five levels up from bin/<configuration>/net10.0 of the test project is the
            // repository root, so the service must be built in the same configuration and
            // framework.
            var dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "InsightWebService", "bin", configuration, "net10.0", "InsightWebService.dll"));
            var service = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls {ServiceUrl}") { UseShellExecute = false });
            using (var client = new HttpClient())
            {
                for (var attempt = 0; attempt < 100; attempt++)
                {
                    try
                    {
                        // Any HTTP answer, even the error reply to a call without parameters,
                        // shows the service is listening; a refused connection throws and is
                        // retried every 200 ms, about 20 seconds in all.
                        await client.GetAsync(ServiceUrl + "ValidateHash");
                        return service;
                    }
                    catch (HttpRequestException)
                    {
                        await Task.Delay(200);
                    }
                }
            }
            service.Kill(true);
            throw new TimeoutException("The validation service did not start: " + dll);
        }
    }
}
