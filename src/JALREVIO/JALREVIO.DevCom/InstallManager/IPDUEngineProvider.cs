using System.Collections.Generic;
using IXVEVO.PDUObjects.CSI;
using System.Linq;

namespace IXVEVO.InstallManager.CSI
{
    /// <summary>
    /// The purpose of this interface and implementation is to have a compile
    /// type dependency for the install engine, to the IPDUEngine type, even
    /// though remoting the plugin engines from DLLs loaded at runtime.
    /// 
    /// This is done be enforcing this association between the required
    /// interface (listed here), and the corresponding implementing factory
    /// interface, which is known to the engine at compile time by resolving
    /// this interface with the service locator, into the known interface,
    /// which does not indicate directly that the actual plugin objects
    /// are the potentially remote deserialized proxy objects.
    /// </summary>
    public interface IPDUEngineProvider
    {
        /// <summary>
        /// This is a method that returns an unordered series of plugins. The
        /// plugin engines are compiled unrelated from this application (except 
        /// for the plugin objects - which are serializable and are remotable 
        /// when deserializerd - plugin engines).
        /// </summary>
        /// <returns>This an unordered series of plugins.</returns>
        List<IPDUEngine> ResolveAll();
    }
}
