/*
 * Supplies the web service base URL, read once from application settings.
 */
using System.Configuration;

namespace Insight.ArcReachHeaterData.UI.ServiceProxies.Base
{
    public abstract class BaseService
    {
        public static string BaseUrl { get; } = ConfigurationManager.AppSettings["InsightWebServiceBaseUrl"];
    }
}
