/*
 * Holds the mod's display name, author and version as compile-time constants; company and download
 * link are null.
 */
namespace CloneMachine
{
    public static class BuildInfo
    {
        public const string Name = "Clone Machine";
        public const string Author = "Lantevel";
        public const string Company = null;
        public const string Version = "1.0.0";
        public const string DownloadLink = null;
    }
}
