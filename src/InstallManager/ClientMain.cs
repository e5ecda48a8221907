/*
 * Builds the install engine from the command-line options and serves it through IMService, whose
 * Start result becomes the process exit code. CreateInstallManager creates the logger first and
 * hands it to every other part, reads the string tables and the installer config, and registers
 * the shared helpers in a DIContainer so PDU engines can be resolved from it later. File paths
 * come from command-line options, or from default files in the program folder when an option is
 * empty.
 */
using System;
using System.IO;
using IXVEVO.CommonTools.CSI;
using IXVEVO.InstallTools.CSI;
using IXVEVO.InstallConfig.CSI;
using IXVEVO.ConnectManager.CSI;
using IXVEVO.DeviceCommunication.CSI;

namespace IXVEVO.InstallManager.CSI
{
    class ClientMain
    {
        /// <summary>
        /// Starts the install engine and serves it through IMService until the user ends it.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            return new IMService(CreateInstallManager(args)).Start();
        }

        /// <summary>
        /// Creates the install engine and everything it uses, with the options of the command line.
        /// </summary>
        public static InstallManager CreateInstallManager(string[] args)
        {
            // The program folder holds the Strings folder and all the default data files.
            string programFolder = AppDomain.CurrentDomain.BaseDirectory;
            InstallerParams installerParams = new InstallerParams(args);
            // Built first because nearly every other constructor below takes it.
            Logger logger = new Logger(installerParams.GetOption("LogFolder"));
            StringLookup stringLookup = new StringLookup(logger, Path.Combine(programFolder, "Strings"));
            // For example, with no Config option this reads InstallerConfig.xml from the program
            // folder.
            InstallerConfig installerConfig = new InstallerConfig(logger, stringLookup, GetPath(installerParams, "Config", "InstallerConfig.xml"));
            UserErrors userErrors = new UserErrors(stringLookup);
            RegistryManipulator registryManipulator = new RegistryManipulator(logger);
            FileManipulator fileManipulator = new FileManipulator(logger);
            // One path is shared by ConnectionManager and DeviceSwitchMarshaller, so both read the
            // same device data.
            string deviceDataPath = GetPath(installerParams, "DeviceData", "DeviceData.xml");

            // Only the seven instances registered below are held here. PDUEngineProvider resolves
            // PDU engines from this container, so anything an engine needs must be registered
            // before ResolveAll runs.
            DIContainer diContainer = new DIContainer(logger);
            diContainer.Register<ILogger>(logger);
            diContainer.Register<IInstallerParams>(installerParams);
            diContainer.Register<IStringLookup>(stringLookup);
            diContainer.Register<IInstallerConfig>(installerConfig);
            diContainer.Register<IUserErrors>(userErrors);
            diContainer.Register<IRegistryManipulator>(registryManipulator);
            diContainer.Register<IFileManipulator>(fileManipulator);

            PDUManager pduManager = new PDUManager(logger, installerConfig, userErrors,
                new PDUEngineProvider(logger, diContainer, installerConfig), stringLookup, registryManipulator);
            DIFxServiceClient difxServiceClient = new DIFxServiceClient(logger, new ServiceMarshallerProcessManager(logger));

            return new InstallManager(logger,
                                      installerConfig,
                                      new InstallerEvent(logger, installerConfig),
                                      pduManager,
                                      new ConnectionManager(logger, installerConfig, deviceDataPath),
                                      new DiskSpace(logger),
                                      userErrors,
                                      new SystemChecksManager(logger),
                                      difxServiceClient,
                                      stringLookup,
                                      new ConnectionState(),
                                      installerParams,
                                      new InstallData(logger, installerConfig),
                                      new DeviceSwitchMarshaller(logger, deviceDataPath),
                                      new ServiceManipulator(logger, GetPath(installerParams, "ServiceData", "ServiceData.txt")),
                                      fileManipulator);
        }

        /// <summary>
        /// The path given by the option, or the default file next to the program.
        /// </summary>
        private static string GetPath(IInstallerParams installerParams, string option, string defaultFile)
        {
            string path = installerParams.GetOption(option);
            // An empty option falls back to the default file. For example, an empty ServiceData
            // option gives the program folder joined with ServiceData.txt.
            return path.Length > 0 ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, defaultFile);
        }
    }
}
