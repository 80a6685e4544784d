// Stand-in for the outside class VAkos.Xmlconfig, which no package registry serves. It has only
// the members that RENVETRA calls: Settings["Group/id"].Value is the "value" attribute of element
// id inside element Group under the file's root element. The file is read, never created.
using System.Xml;

namespace VAkos
{
    public class Xmlconfig
    {
        public Xmlconfig(string fileName, bool create)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            Settings = new Setting(doc.DocumentElement);
        }

        public Setting Settings { get; }
    }

    public class Setting
    {
        private readonly XmlNode node;

        public Setting(XmlNode node) { this.node = node; }

        public Setting this[string path] => new Setting(node.SelectSingleNode(path));

        public string Value => node.Attributes["value"].Value;
    }
}
