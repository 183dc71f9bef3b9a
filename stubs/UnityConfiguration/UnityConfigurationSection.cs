// Stand-in for Unity's configuration package (Microsoft.Practices.Unity.Configuration), which is not
// served here. It holds only what ComponentProvider.Load calls: the section's default container
// registers the named type mappings it lists into a real Unity container.
//   <unity><containers><container>
//     <register type="Namespace.IType, Assembly" mapTo="Namespace.Type, Assembly" name="name" />
//   </container></containers></unity>
using System;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Unity;

namespace Microsoft.Practices.Unity.Configuration
{
    public class UnityConfigurationSection : ConfigurationSection
    {
        private XElement _section;

        public ContainerElementCollection Containers
        {
            get { return new ContainerElementCollection(_section.Element("containers")); }
        }

        protected override void DeserializeSection(XmlReader reader)
        {
            _section = XElement.Load(reader);
        }
    }

    public class ContainerElementCollection
    {
        private readonly XElement _containers;

        public ContainerElementCollection(XElement containers)
        {
            _containers = containers;
        }

        /// <summary>
        /// The container without a name, else the first one listed.
        /// </summary>
        public ContainerElement Default
        {
            get
            {
                var containers = _containers.Elements("container").ToList();
                return new ContainerElement(containers.FirstOrDefault(c => c.Attribute("name") == null) ?? containers.First());
            }
        }
    }

    public class ContainerElement
    {
        private readonly XElement _container;

        public ContainerElement(XElement container)
        {
            _container = container;
        }

        public void Configure(IUnityContainer container)
        {
            foreach (XElement register in _container.Elements("register"))
            {
                Type from = Type.GetType((string)register.Attribute("type"), true);
                Type to = Type.GetType((string)register.Attribute("mapTo") ?? (string)register.Attribute("type"), true);
                container.RegisterType(from, to, (string)register.Attribute("name"));
            }
        }
    }
}
