using System;
using System.IO;
using System.Linq;
using Lantedor.Mobile.Core.Diagnostics;
using Lantedor.Mobile.Core.IoC;
using Lantedor.Mobile.Core.Security;
using Lantedor.Mobile.Core.Tracking;

namespace Lantedor.Sollarel.Android.Core
{
    /// <summary>
    /// Provides helpers that will run upgrade step 3 for Android.
    /// </summary>
    /// <seealso cref="IUpgradeStep" />
    public class UpgradeEncryptThumbnails : IUpgradeStep
    {
        /// <summary>
        /// Thumbnails are kept in this folder under the app's private files directory.
        /// </summary>
        private const string ThumbnailRootDirectory = "Thumbnails";

        private string m_thumbnailsPath;

        /// <summary>
        /// Gets or sets from which version the upgrade steps will be executed.
        /// </summary>
        public int FromVersion { get; set; }

        /// <summary>
        /// Gets a value indicating whether don't attempt to restore state if we cross this step from before. If true, the app will crash if someone does so.
        /// </summary>
        /// <value>
        /// <c>true</c> if this is a breaking change; otherwise, <c>false</c>.
        /// </value>
        public bool IsBreakingChangeForRestoreState => false;

        /// <summary>
        /// Gets or sets the target upgrade version of the current upgrade step.
        /// </summary>
        public int ToVersion { get; set; }

        /// <summary>
        /// Gets or sets the crash reporter.
        /// </summary>
        [Dependency]
        internal ICrashReporter CrashReporter { get; set; }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        [Dependency]
        internal ILogger Logger { get; set; }

        /// <summary>
        /// Gets or sets the AES provider.
        /// </summary>
        [Dependency]
        internal IAesProvider AesProvider { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradeEncryptThumbnails"/> class.
        /// </summary>
        public UpgradeEncryptThumbnails()
        {
            this.ResolveAllDependencies();
        }

        /// <summary>
        /// Executes this instance. 
        /// </summary>
        public void Execute()
        {
            try
            {
                var rootDirectory = global::Android.App.Application.Context.FilesDir.AbsolutePath;

                // The folder is created when missing so the listing below returns an empty set
                // instead of throwing.
                m_thumbnailsPath = Path.Combine(rootDirectory, ThumbnailRootDirectory);

                if (!Directory.Exists(m_thumbnailsPath))
                {
                    Directory.CreateDirectory(m_thumbnailsPath);
                }

                // Only top-level files are encrypted; subfolders are not visited.
                var files = Directory.GetFiles(m_thumbnailsPath);
                Logger.TraceInformation("Applying upgrade steps from version 2 to 3...");
                foreach (var file in files)
                {
                    Logger.TraceInformation($@"Encrypting {file}...");

                    // Each file is overwritten in place, so running this step twice would encrypt
                    // a thumbnail twice.
                    var bytes = File.ReadAllBytes(file);
                    var encryptBytes = AesProvider.EncryptBytes(bytes);
                    File.WriteAllBytes(file, encryptBytes);

                    Logger.TraceInformation($@"{file} Encrypted");
                }
                Logger.TraceInformation("Applied upgrade steps from version 2 to 3...");
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported as fatal, and files after the failing one
                // stay unencrypted.
                Logger.TraceError(ex);
                CrashReporter.ReportFatalException(ex);
            }
        }
    }
}
