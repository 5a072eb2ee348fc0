/*
 * Holds five string properties and one nullable bool with no logic; every property defaults to
 * null.
 */
namespace Priletra.update.service.Model
{
    public class SettingsUpdate
    {
        public string AdminRoll { get; set; }
        public string UpdateServer { get; set; }

        public string WebServer { get; set; }

        public string Fingerabdruck { get; set; }

        public string Path { get; set; }
        public bool? WebServerRestarted { get; set; }
    }
}
