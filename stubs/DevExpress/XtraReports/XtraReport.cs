// Stand-in for DevExpress.XtraReports (DevExpress reporting): a report with named parameters whose
// layout is saved as XML naming the report class and its parameters, and loaded back into a new
// instance of that class (FromStream, FromFile). The stand-in is no renderer of report content.
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports
{
    public interface IReport
    {
        void StopPageBuilding();
    }
}

namespace DevExpress.XtraReports.Parameters
{
    public class Parameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ParameterCollection : Collection<Parameter>
    {
        /// <summary>Null when the report declares no parameter of that name.</summary>
        public Parameter this[string name] => this.FirstOrDefault(p => p.Name == name);
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XtraReport : IReport
    {
        public ParameterCollection Parameters { get; } = new ParameterCollection();

        public void StopPageBuilding()
        {
        }

        public void SaveLayoutToXml(Stream stream)
        {
            new XElement("XtraReport",
                new XAttribute("Type", GetType().AssemblyQualifiedName),
                Parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Name)))).Save(stream);
        }

        public static XtraReport FromStream(Stream stream, bool loadState)
        {
            var layout = XElement.Load(stream);
            var type = Type.GetType((string)layout.Attribute("Type") ?? string.Empty, false);
            var report = type != null && typeof(XtraReport).IsAssignableFrom(type)
                ? (XtraReport)Activator.CreateInstance(type)
                : new XtraReport();
            foreach (var name in layout.Elements("Parameter").Select(p => (string)p.Attribute("Name")))
            {
                if (report.Parameters[name] == null)
                    report.Parameters.Add(new Parameter { Name = name });
            }
            return report;
        }

        public static XtraReport FromFile(string path, bool loadState)
        {
            using (var stream = File.OpenRead(path))
                return FromStream(stream, loadState);
        }
    }
}
