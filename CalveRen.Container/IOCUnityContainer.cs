using Microsoft.Practices.Unity.Configuration;
using System;
using System.Configuration;
using System.IO;
using Unity;

namespace CalveRen.Container
{
    /// <summary>
    /// Resolve based on container defined in unity config
    /// </summary>
    public static class IOCUnityContainer
    {
        private static IUnityContainer container;
        private static UnityConfigurationSection section;

        /// <summary>
        /// Runs once per AppDomain, before the first resolve. If the config file cannot be read,
        /// every later use of this class throws TypeInitializationException.
        /// </summary>
        static IOCUnityContainer()
        {
            var fileMap = new ExeConfigurationFileMap
            {
                //embedded dependency like this to simplify import to apps
                ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configs\\Unity.config")
            };
            // The cast gives null when the file has no "unity" section.
            section = (UnityConfigurationSection)ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None).GetSection("unity");

            container = new UnityContainer();

        }
        /// <summary>
        /// resolve object T based on container and type mapping defined in container section
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="containerName"></param>
        /// <returns></returns>
        public static T ResolveContainer<T>(string containerName)
        {
            try
            {
                // Each call applies the named container's mappings onto the one shared container,
                // so registrations from earlier names stay in place and later calls override
                // matching types.
                section.Configure(container, containerName);
                return container.Resolve<T>();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
    }
}
