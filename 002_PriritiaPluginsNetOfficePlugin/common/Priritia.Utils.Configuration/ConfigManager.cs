using System.Collections.Concurrent;

namespace Priritia.Utils.Configuration
{
    /// <summary>
    /// The settings the host keeps for the plug-in. The host fills them; the plug-in reads them.
    /// </summary>
    public class ConfigManager
    {
        /// <summary>
        /// The current user's settings.
        /// </summary>
        public UserSettings User { get; } = new UserSettings();
    }

    /// <summary>
    /// One user's settings.
    /// </summary>
    public class UserSettings
    {
        public EngineSettings Engine { get; } = new EngineSettings();
    }

    /// <summary>
    /// Settings of the indexing engine.
    /// </summary>
    public class EngineSettings
    {
        public SearchPlatformSettings SearchPlatform { get; } = new SearchPlatformSettings();
    }

    /// <summary>
    /// Per-source settings of the search platform, by source id.
    /// </summary>
    public class SearchPlatformSettings
    {
        private readonly ConcurrentDictionary<string, SearchPlatformSourceSettings> m_sources =
            new ConcurrentDictionary<string, SearchPlatformSourceSettings>();

        /// <summary>
        /// The settings of the source, created (everything indexed) on first request.
        /// </summary>
        public SearchPlatformSourceSettings GetSourceFromSourceId(string sourceId)
        {
            return m_sources.GetOrAdd(sourceId, id => new SearchPlatformSourceSettings());
        }
    }
}
