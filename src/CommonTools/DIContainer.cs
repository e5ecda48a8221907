using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace IXVEVO.CommonTools.CSI
{
    /// <summary>
    /// Creates classes by their full name from the loaded assemblies, filling their constructor
    /// with the instances registered under the constructor's parameter types.
    /// </summary>
    public class DIContainer : IDIContainer
    {
        private readonly ILogger m_logger;
        private readonly Dictionary<Type, object> m_instances = new Dictionary<Type, object>();

        /// <summary>
        /// DIContainer constructor.
        /// </summary>
        public DIContainer(ILogger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Registers the instance that fills constructor parameters of type T.
        /// </summary>
        public void Register<T>(T instance)
        {
            m_instances[typeof(T)] = instance;
        }

        /// <summary>
        /// Creates the class of that full name through a public constructor whose parameters are all registered.
        /// Throws when the class is not found or no constructor can be filled.
        /// </summary>
        public T Resolve<T>(string name)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(name ?? string.Empty))
                .FirstOrDefault(found => found != null);
            if (type == null)
            {
                throw new TypeLoadException("DIContainer: no loaded class named " + name);
            }
            foreach (ConstructorInfo constructor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                if (parameters.All(parameter => m_instances.ContainsKey(parameter.ParameterType)))
                {
                    m_logger.LogInfo("DIContainer: creating " + name, LogCat.InstallManager);
                    return (T)constructor.Invoke(parameters.Select(parameter => m_instances[parameter.ParameterType]).ToArray());
                }
            }
            throw new MissingMethodException("DIContainer: no constructor of " + name + " with registered parameters");
        }
    }
}
