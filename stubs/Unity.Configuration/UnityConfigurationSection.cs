// Stand-in for Unity.Configuration's UnityConfigurationSection (the package is not served here):
// it reads the <container name="..."> elements of the "unity" section and applies their
// <register type="..." mapTo="..."/> mappings, given as assembly-qualified type names.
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
        private XElement section;

        protected override void DeserializeSection(XmlReader reader)
        {
            section = XElement.Load(reader);
        }

        /// <summary>
        /// Registers the mappings of the named container; an unknown name throws.
        /// </summary>
        public void Configure(IUnityContainer container, string containerName)
        {
            XElement named = section.Elements("container").FirstOrDefault(c => (string)c.Attribute("name") == containerName);
            if (named == null)
            {
                throw new ArgumentException("No container named '" + containerName + "' in the unity section.", nameof(containerName));
            }
            foreach (XElement register in named.Elements("register"))
            {
                container.RegisterType(Type.GetType((string)register.Attribute("type"), true), Type.GetType((string)register.Attribute("mapTo"), true));
            }
        }
    }
}
