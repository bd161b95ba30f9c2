// Stand-in for ClickOnce (System.Deployment), which is not part of Mono. A program started from
// its folder is not network-deployed, so there is never a current deployment to update.
namespace System.Deployment.Application
{
    public class DeploymentException : SystemException
    {
        public DeploymentException(string message) : base(message) { }
    }

    public class DeploymentDownloadException : DeploymentException
    {
        public DeploymentDownloadException(string message) : base(message) { }
    }

    public class InvalidDeploymentException : DeploymentException
    {
        public InvalidDeploymentException(string message) : base(message) { }
    }

    public class UpdateCheckInfo
    {
        public bool UpdateAvailable { get; private set; }
        public bool IsUpdateRequired { get; private set; }
        public Version MinimumRequiredVersion { get; private set; }
    }

    public sealed class ApplicationDeployment
    {
        private ApplicationDeployment() { }

        public static bool IsNetworkDeployed { get { return false; } }

        public static ApplicationDeployment CurrentDeployment
        {
            get { throw new InvalidDeploymentException("Приложение не развернуто через ClickOnce."); }
        }

        public UpdateCheckInfo CheckForDetailedUpdate() { return new UpdateCheckInfo(); }

        public bool Update() { return false; }
    }
}
