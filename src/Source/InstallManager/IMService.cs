/*
 * Hosts an existing InstallManager object as a WCF service over basic HTTP, with metadata
 * published, for as long as a message box stays open. The constructor keeps the object; Start
 * opens the host, blocks on the dialog, then closes the host and returns 0.
 */
using System;
using System.ServiceModel;
using System.Windows.Forms;
using System.ServiceModel.Description;

using IXVEVO.CommonTools.CSI;
using IXVEVO.PDU.Base.CSI;

namespace IXVEVO.InstallManager.CSI
{
    public class IMService : IUserInterface
    {               
        // local variable to store install manager to share between different processes and threads
        private readonly InstallManager     m_installManager;

        // constructor
        public IMService(InstallManager im)
        {
            m_installManager = im;
        }

        //WF service complaint with specifing services' url 
        public int Start()
        {
            Type serviceType = typeof(IXVEVO.InstallManager.CSI.InstallManager);
            // Passing the stored object rather than a type makes the host serve calls on that
            // object; endpoint addresses below are relative to this base.
            ServiceHost serviceHost = new ServiceHost(m_installManager, new Uri("http://localhost:8080/"));

            ServiceMetadataBehavior serviceBehavior = new ServiceMetadataBehavior();
            serviceBehavior.HttpGetEnabled = true;    //enable to get access to metadata
            serviceHost.Description.Behaviors.Add(serviceBehavior);
            serviceHost.AddServiceEndpoint(serviceType, new BasicHttpBinding(), "IMService");
            serviceHost.AddServiceEndpoint(typeof(IMetadataExchange), new BasicHttpBinding(), "MEX");
            serviceHost.Open();

            // Show blocks this thread until OK is clicked, so the service listens exactly that
            // long.
            MessageBox.Show("Click OK to terminate.", "IMService is active!", MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            serviceHost.Close();
            return 0;
        }

        public string Name
        {
            // The name comes from ToString.
            get { return ToString(); }
        }
    }
}
