// Stand-in for the engineering tool's own objects (the tool is not here): an in-memory structure
// of objects with property tables, a kernel that hands out tools by name, and an "SCLImport" tool
// that creates one child object per LN0 and LN of the imported IED. Enough to host an object type.
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.PCMInterfaces;

namespace DRAVEVIO.PCM.Host
{
    public class DataStructureObject : IDataStructureObject
    {
        public const string DefaultTable = "Default";
        private Hashtable tables = new Hashtable();
        private ArrayList tableNames = new ArrayList();

        public DataStructureObject(DataStructureObjectType type)
        {
            DataStructureObjectType = type;
            CreatePropertyTable(DefaultTable);
        }

        public DataStructureObjectType DataStructureObjectType { get; private set; }

        public string[] GetPropertyTableNames() { return (string[])tableNames.ToArray(typeof(string)); }

        public void CreatePropertyTable(string table)
        {
            tables.Add(table, new PropertyBag());
            tableNames.Add(table);
        }

        public object GetPropertyTable() { return Table(DefaultTable); }

        public bool HasProperty(string name) { return HasProperty(name, DefaultTable); }

        public bool HasProperty(string name, string table)
        {
            return tables.ContainsKey(table) && Table(table).Contains(name);
        }

        public object GetPropertyValue(string name) { return GetPropertyValue(name, DefaultTable); }

        public object GetPropertyValue(string name, string table) { return Table(table)[name]; }

        public void SetPropertyValue(string name, string table, object value) { Table(table)[name] = value; }

        public void CreatePropertySpec(PropertySpec spec, string table, object value) { Table(table).Add(spec, value); }

        private PropertyBag Table(string table)
        {
            PropertyBag bag = (PropertyBag)tables[table];
            if (bag == null)
                throw new ArgumentException("No property table " + table);
            return bag;
        }
    }

    public class NavigatorStructureObject : IPCMNavigatorStructureObject
    {
        private ArrayList children = new ArrayList();

        public NavigatorStructureObject(string caption, IDataStructureObject dso, IPCMKernel kernel, NavigatorStructureObject parent, IPCMObjectType objectType)
        {
            Caption = caption;
            Dso = dso;
            Kernel = kernel;
            Parent = parent;
            ObjectType = objectType;
            if (parent != null)
                parent.children.Add(this);
        }

        public IDataStructureObject Dso { get; private set; }
        public string Caption { get; set; }
        public IPCMKernel Kernel { get; private set; }
        public NavigatorStructureObject Parent { get; private set; }
        public IPCMObjectType ObjectType { get; private set; }

        public IPCMNavigatorStructureObject[] GetAllNodesOnObject()
        {
            return (IPCMNavigatorStructureObject[])children.ToArray(typeof(IPCMNavigatorStructureObject));
        }

        public IPCMNavigatorStructureObject GetParent() { return Parent; }

        internal void Remove(NavigatorStructureObject child) { children.Remove(child); }
    }

    public class Structure : IPCMStructure
    {
        public Structure(DataStructureType type) { StructureType = type; }

        public DataStructureType StructureType { get; private set; }

        /// <summary>Creates a plain object, e.g. a station or a bay.</summary>
        public NavigatorStructureObject CreateObject(NavigatorStructureObject parent, string caption, DataStructureObjectType type, IPCMKernel kernel)
        {
            return new NavigatorStructureObject(caption, new DataStructureObject(type), kernel, parent, null);
        }

        /// <summary>
        /// Creates an object of a plug-in's object type: its default table holds the type's settable
        /// properties, and the type's ObjectCreate hook runs before and after.
        /// </summary>
        public NavigatorStructureObject CreateObject(NavigatorStructureObject parent, IPCMObjectType objectType, IPCMKernel kernel)
        {
            IPCMStructureHooks hooks = objectType as IPCMStructureHooks;
            DataStructureObject dso = new DataStructureObject(objectType.Type);
            if (hooks != null)
                hooks.ObjectCreate(parent, null, HookPhase.Pre);
            NavigatorStructureObject nso = new NavigatorStructureObject(objectType.Caption, dso, kernel, parent, objectType);
            foreach (PropertyDescriptor pd in objectType.GetProperties(nso))
            {
                if (pd.IsReadOnly)
                    continue;
                PropertySpec spec = new PropertySpec(pd.Name, pd.PropertyType);
                Attribute[] attributes = new Attribute[pd.Attributes.Count];
                pd.Attributes.CopyTo(attributes, 0);
                spec.Attributes = attributes;
                dso.CreatePropertySpec(spec, DataStructureObject.DefaultTable, pd.GetValue(objectType));
            }
            if (hooks != null)
                hooks.ObjectCreate(parent, nso, HookPhase.Post);
            return nso;
        }

        /// <summary>Sets a property of the default table and tells the object's type.</summary>
        public void ChangeProperty(NavigatorStructureObject nso, string name, object value)
        {
            object old = nso.Dso.GetPropertyValue(name);
            nso.Dso.SetPropertyValue(name, DataStructureObject.DefaultTable, value);
            IPCMStructureHooks hooks = nso.ObjectType as IPCMStructureHooks;
            if (hooks != null)
                hooks.PropertyChange(name, old, value, nso);
        }

        public void DeleteObject(IPCMNavigatorStructureObject nso)
        {
            NavigatorStructureObject child = (NavigatorStructureObject)nso;
            if (child.Parent != null)
                child.Parent.Remove(child);
        }
    }

    public class Navigator : IPCMNavigator
    {
        public Navigator(IPCMStructure activeStructure) { ActiveStructure = activeStructure; }
        public IPCMStructure ActiveStructure { get; set; }
    }

    public class Kernel : IPCMKernel
    {
        private Hashtable tools = new Hashtable();

        public Kernel(IPCMNavigator navigator) { Navigator = navigator; }

        public IPCMNavigator Navigator { get; private set; }

        public void AddTool(string name, object tool) { tools[name] = tool; }

        public object GetToolDescriptorInstance(string toolName) { return tools[toolName]; }
    }

    /// <summary>Reads an SCL file and creates a child of nso for each LN0 and LN of the named IED.</summary>
    public class SCLImportTool : ISCLImport
    {
        public void Import(string file, string iedName, IPCMNavigatorStructureObject nso)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("scl", doc.DocumentElement.NamespaceURI);
            NavigatorStructureObject parent = (NavigatorStructureObject)nso;
            Structure structure = (Structure)nso.Kernel.Navigator.ActiveStructure;
            foreach (XmlElement ied in doc.SelectNodes("/scl:SCL/scl:IED", ns))
            {
                if (ied.GetAttribute("name") != iedName)
                    continue;
                foreach (XmlElement ln in ied.SelectNodes("scl:AccessPoint/scl:Server/scl:LDevice/*[self::scl:LN0 or self::scl:LN]", ns))
                {
                    string caption = ((XmlElement)ln.ParentNode).GetAttribute("inst") + "/" + ln.GetAttribute("prefix") + ln.GetAttribute("lnClass") + ln.GetAttribute("inst");
                    structure.CreateObject(parent, caption, DataStructureObjectType.LogicalNode, nso.Kernel);
                }
            }
        }
    }
}
