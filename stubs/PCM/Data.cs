// Stand-in for the engineering tool's data types (the tool is not here): only the members that
// the REF541_3_5 object type calls, and what the in-memory host in Host.cs needs to keep them.
using System;
using System.Collections;
using System.ComponentModel;
using System.Resources;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.Data.EnumTypes
{
    public enum DataStructureType { Functional, Communication }

    // LogicalNode is the type of the objects that the SCLImport stand-in creates.
    public enum DataStructureObjectType { Area, Station, Bay, IED, SubnetworkLine, LogicalNode }
}

namespace DRAVEVIO.PCM.Data
{
    public delegate string[] GetDynamicEnumListContentsDelegate(IDataStructureObject dso);

    /// <summary>An object's data: property tables, each a PropertyBag of named values.</summary>
    public interface IDataStructureObject
    {
        DataStructureObjectType DataStructureObjectType { get; }
        string[] GetPropertyTableNames();
        void CreatePropertyTable(string table);
        object GetPropertyTable();
        bool HasProperty(string name);
        bool HasProperty(string name, string table);
        object GetPropertyValue(string name);
        object GetPropertyValue(string name, string table);
        void SetPropertyValue(string name, string table, object value);
        void CreatePropertySpec(PropertySpec spec, string table, object value);
    }

    public class PropertySpec
    {
        public PropertySpec(string name, Type type)
        {
            Name = name;
            Type = type;
            Attributes = new Attribute[0];
        }

        public string Name { get; private set; }
        public Type Type { get; private set; }
        public Attribute[] Attributes { get; set; }
    }

    /// <summary>A property table: its specs in order, and a value for each.</summary>
    public class PropertyBag
    {
        private ArrayList properties = new ArrayList();
        private Hashtable values = new Hashtable();

        public ArrayList Properties { get { return properties; } }

        public void Add(PropertySpec spec, object value)
        {
            properties.Add(spec);
            values[spec.Name] = value;
        }

        public bool Contains(string name) { return values.ContainsKey(name); }

        public object this[string name]
        {
            get
            {
                if (!values.ContainsKey(name))
                    throw new ArgumentException("No property " + name);
                return values[name];
            }
            set
            {
                if (!values.ContainsKey(name))
                    throw new ArgumentException("No property " + name);
                values[name] = value;
            }
        }
    }

    /// <summary>Base of an object type whose properties the host shows.</summary>
    public class GlobalizedObject
    {
        protected readonly ResourceManager Resources;

        public GlobalizedObject(ResourceManager resources)
        {
            Resources = resources;
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return TypeDescriptor.GetProperties(this, true);
        }
    }
}
