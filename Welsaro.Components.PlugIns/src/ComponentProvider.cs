using Unity;
using Microsoft.Practices.Unity.Configuration;
using System;
using System.Configuration;
namespace Welsaro.Components.PlugIns
{
    public class ComponentProvider : IComponentProvider
    {
        public string MyProperty { get; set; }

        /// <summary>
        /// Property used to access singleton instance
        /// </summary>
        public static ComponentProvider UniqueInstance
        {
            // The instance is created once by the static initializer, so every caller shares one
            // container.
            get { return instance; }
        }

        //Unity container internal reference
        IUnityContainer container = new UnityContainer();

        /// <summary>
        /// Called to create and initialize singleton instance
        /// </summary>
        static readonly ComponentProvider instance = new ComponentProvider();

        /// <summary>
        /// Private constructor to prevent external instances
        /// </summary>
        private ComponentProvider()
        {
        }

        public void Load(string sectionName)
        {
            UnityConfigurationSection sectionUnityConfig = (UnityConfigurationSection)ConfigurationManager.GetSection(sectionName);
            // Throws NullReferenceException when the section name is missing from the
            // configuration file, since GetSection then returns null. Loading again configures the
            // same container, adding to what is already registered.
            sectionUnityConfig.Containers.Default.Configure(container);
        }
        public object GetComponent<T>(string name)
        {
            object value = null;
            try
            {
                // Any resolution failure, such as an unregistered name or a failing constructor,
                // is swallowed, and the caller gets null instead.
                value = container.Resolve<T>(name);
                return value;
            }
            catch (Exception)
            {
            }
            return value;
        }
    }
}
