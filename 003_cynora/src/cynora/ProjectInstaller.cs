using System.ComponentModel;
using System.Configuration.Install;

namespace cynora
{
    // So we can see it from the point of view of the installutil.
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        /// <summary>
        /// Registers the service as LocalSystem, automatic start, depending on audiosrv.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
