using System;
using System.Xml.Serialization;

namespace Lantedor.Mobile.Common.Configuration
{
    /// <summary>The Security Center directory the server logs on to.</summary>
    [Serializable]
    public class SecurityCenterConfiguration
    {
        /// <summary>
        /// The defaults are the local directory, the admin user and an empty password.
        /// </summary>
        public SecurityCenterConfiguration()
        {
            Directory = "127.0.0.1";
            UserName = "admin";
            Password = string.Empty;
        }

        [XmlAttribute] public string Directory { get; set; }
        [XmlAttribute] public string UserName { get; set; }
        [XmlAttribute] public string Password { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as SecurityCenterConfiguration;
            // All three fields must match, compared with string ==, so null and empty differ.
            return other != null && other.Directory == Directory && other.UserName == UserName && other.Password == Password;
        }

        public override int GetHashCode()
        {
            // Password is left out of the hash, so settings that differ only in password share a
            // hash and only Equals tells them apart. Null fields hash as empty.
            return (Directory ?? string.Empty).GetHashCode() ^ (UserName ?? string.Empty).GetHashCode();
        }
    }

    /// <summary>Playback and export options.</summary>
    [Serializable]
    public class SecurityCenterOptions
    {
        public SecurityCenterOptions()
        {
            PlaybackSeekTimeInSeconds = 15;
            ExportedVideoLifetimeInHours = 24;
            MaxConcurrentDownloads = 2;
            MaxExportedVideoLengthInMinutes = 60;
        }

        /// <summary>Jump of the playback backward and forward buttons.</summary>
        [XmlAttribute] public int PlaybackSeekTimeInSeconds { get; set; }
        [XmlAttribute] public int ExportedVideoLifetimeInHours { get; set; }
        [XmlAttribute] public int MaxConcurrentDownloads { get; set; }
        [XmlAttribute] public int MaxExportedVideoLengthInMinutes { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as SecurityCenterOptions;
            return other != null && other.PlaybackSeekTimeInSeconds == PlaybackSeekTimeInSeconds && other.ExportedVideoLifetimeInHours == ExportedVideoLifetimeInHours
                && other.MaxConcurrentDownloads == MaxConcurrentDownloads && other.MaxExportedVideoLengthInMinutes == MaxExportedVideoLengthInMinutes;
        }

        public override int GetHashCode()
        {
            // Each field is shifted into its own bit range, but the ranges overlap for large
            // values, which only adds collisions. With the defaults: 15 ^ 6144 ^ 131072 ^ 62914560
            // = 63051791.
            return PlaybackSeekTimeInSeconds ^ (ExportedVideoLifetimeInHours << 8) ^ (MaxConcurrentDownloads << 16) ^ (MaxExportedVideoLengthInMinutes << 20);
        }
    }
}
