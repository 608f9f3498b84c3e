/*
 * Declares an empty internal message type with no data or behavior.
 */
using Insight.ArcReachHeaterData.UI.DTOs;

namespace Insight.ArcReachHeaterData.UI.Messages
{
    internal class SettingsRefreshMessage
    {
    }
}
