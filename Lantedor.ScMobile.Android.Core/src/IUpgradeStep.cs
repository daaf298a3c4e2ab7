using System;
using Lantedor.Mobile.Core.Android;

namespace Lantedor.ScMobile.Android.Core
{
    /// <summary>
    /// Represents an upgrade step.
    /// </summary>
    internal interface IUpgradeStep
    {
        /// <summary>
        /// Gets the database version from which this step is targeting.
        /// </summary>
        int FromVersion { get; }

        /// <summary>
        /// Gets the database version which is the result of executing this step.
        /// </summary>
        int ToVersion { get; }

        /// <summary>
        /// Executes this upgrade step.
        /// </summary>
        /// <exception cref="InvalidOperationException">Database already at version <see cref="ToVersion" />.</exception>
        void Execute();
    }
}
