/*
 * Declares the read-only view of the installer's configuration: its sections, the system checks it
 * needs, a validation message, and a way to localize its texts again.
 */
using System.Collections.Generic;
using IXVEVO.CommonTools.CSI;

namespace IXVEVO.InstallConfig.CSI
{
    /// <summary>
    /// The installer's configuration, read from InstallerConfig.xml.
    /// </summary>
    public interface IInstallerConfig
    {
        InstallationInfoData InstallationInfo { get; }
        ProductInformationData ProductInfo { get; }
        List<PDUEngineItem> PDUEngineItems { get; }
        List<NavigationPageItem> NavPageItems { get; }
        List<SystemCheckClassificationType> SystemConditionItems { get; }
        SystemCheckConditions SystemCheckConditions { get; }
        List<ConnectionItem> ConnectionItems { get; }
        /// <summary>
        /// InstallerConfig leaves this empty on success; otherwise ProductInfo may be null, but
        /// InstallationInfo and the system check lists are still filled so the checks can run.
        /// </summary>
        string ValidationErrorMessage { get; }
        bool IsScanInstance { get; }
        void UpdateLocStrings();
    }
}
