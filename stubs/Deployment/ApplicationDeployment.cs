// Stand-in for System.Deployment.Application (ClickOnce), which is not on .NET 10.
// The program is never network-deployed, and there is no update server: a manifest check ends
// with an error, which the callers take as "no update".
using System;
using System.ComponentModel;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        private ApplicationDeployment()
        {
        }

        public static bool IsNetworkDeployed => CurrentDeployment != null;

        /// <summary>
        /// Null: the program did not come through a deployment.
        /// </summary>
        public static ApplicationDeployment CurrentDeployment => null;

        public Uri UpdateLocation { get; private set; }

        public UpdateCheckInfo CheckForDetailedUpdate(bool persistUpdateCheckResult)
        {
            // Always throws, unlike ClickOnce, which asks the update location for a newer version.
            throw new InvalidOperationException("No update server for " + UpdateLocation);
        }
    }

    public class UpdateCheckInfo
    {
        public Version AvailableVersion { get; private set; }
    }

    public class InPlaceHostingManager
    {
        private readonly Uri deploymentManifest;

        private GetManifestCompletedEventArgs manifest;

        public InPlaceHostingManager(Uri deploymentManifest, bool launchInHostProcess)
        {
            this.deploymentManifest = deploymentManifest ?? throw new ArgumentNullException(nameof(deploymentManifest));
        }

        public event EventHandler<GetManifestCompletedEventArgs> GetManifestCompleted;

        public event EventHandler<DownloadProgressChangedEventArgs> DownloadProgressChanged;

        public event EventHandler<DownloadApplicationCompletedEventArgs> DownloadApplicationCompleted;

        /// <summary>
        /// There is no update server to fetch the manifest from: completes with that error.
        /// </summary>
        public void GetManifestAsync()
        {
            manifest = new GetManifestCompletedEventArgs(
                new InvalidOperationException("No update server for " + deploymentManifest), null);
            // The event is raised before this call returns, where ClickOnce raises it once the
            // asynchronous download ends.
            GetManifestCompleted?.Invoke(this, manifest);
        }

        public void AssertApplicationRequirements(bool grantApplicationTrust)
        {
            RequireManifest();
        }

        public void DownloadApplicationAsync()
        {
            // Even when the check passes, no download starts here: neither DownloadProgressChanged
            // nor DownloadApplicationCompleted is ever raised, unlike ClickOnce.
            RequireManifest();
        }

        private void RequireManifest()
        {
            if (manifest == null || manifest.Error != null)
            {
                throw new InvalidOperationException("No deployment manifest was downloaded.");
            }
        }
    }

    public class GetManifestCompletedEventArgs : AsyncCompletedEventArgs
    {
        private readonly Version version;

        internal GetManifestCompletedEventArgs(Exception error, Version version)
            : base(error, false, null)
        {
            this.version = version;
        }

        public Version Version
        {
            get
            {
                RaiseExceptionIfNecessary();
                return version;
            }
        }
    }

    public class DownloadProgressChangedEventArgs : ProgressChangedEventArgs
    {
        internal DownloadProgressChangedEventArgs(int progressPercentage)
            : base(progressPercentage, null)
        {
        }
    }

    public class DownloadApplicationCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal DownloadApplicationCompletedEventArgs(Exception error, bool cancelled)
            : base(error, cancelled, null)
        {
        }
    }
}
