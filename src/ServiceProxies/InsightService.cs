/*
 * Asks the web service whether a temperature file's hash pair is valid and maps the reply to a
 * verification state. It builds a query from the serial and both hashes, sends a GET, and reads
 * the JSON body as a validation result, logging any error text it carries. An HttpRequestException
 * yields NotChecked, and every other exception yields Invalidated.
 */
using Insight.ArcReachHeaterData.UI.Common.Constants;
using Insight.ArcReachHeaterData.UI.DTOs;
using Insight.ArcReachHeaterData.UI.Logging;
using Insight.ArcReachHeaterData.UI.ServiceProxies.Base;
using Insight.ArcReachHeaterData.UI.ViewModels.TemperatureData;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;

namespace Insight.ArcReachHeaterData.UI.ServiceProxies
{
    public class InsightService : BaseService
    {
        public static async Task<FileVerificationStates> ValidateTemperatureFile(string deviceSerial, string hash, string encryptedHash)
        {
            try
            {
                // The endpoint name is appended directly to the configured base, so the base URL
                // needs its own trailing separator.
                var builder = new UriBuilder(BaseUrl + "ValidateHash");
                // Parsing an empty string gives a collection whose ToString URL-encodes the
                // values, so hashes with reserved characters keep their form in the query.
                var queryString = HttpUtility.ParseQueryString(string.Empty);
                queryString["DeviceSerial"] = deviceSerial?.ToUpperInvariant() ?? string.Empty;
                queryString["Hash"] = hash;
                queryString["EncryptedHash"] = encryptedHash;

                builder.Query = queryString.ToString();

                var url = builder.ToString();

                using (var client = new HttpClient())
                {                    
                    using (var result = await client.GetAsync(new Uri(url)))
                    {
                        var webResult = JsonConvert.DeserializeObject<ValidationResultDTO>(await result.Content.ReadAsStringAsync());

                        // Error text is only logged and does not decide the outcome, so a reply
                        // with Success true and an error message still returns Validated.
                        if (!String.IsNullOrWhiteSpace(webResult.Error))
                        {
                            ApplicationLogger<TemperatureChartViewModel>.Error($"File Validation: Web validation returned the following error message: {webResult.Error}");
                        }
                        if (webResult.Success)
                        {
                            return FileVerificationStates.Validated;
                        }
                        return FileVerificationStates.Invalidated;
                    }
                }
            }
            catch(HttpRequestException webEx)
            {
                // A request failure means the service could not answer, so the file is reported as
                // unchecked rather than invalid.
                ApplicationLogger<TemperatureChartViewModel>.Error($"File Validation: Web validation raised an exception", webEx);
                return FileVerificationStates.NotChecked;
            }
            catch(Exception ex)
            {
                ApplicationLogger<TemperatureChartViewModel>.Error($"File Validation: Web validation raised an exception", ex);
                return FileVerificationStates.Invalidated;
            }
        }
    }
}
