/*
 * Loads the plug-in assembly from the program's folder, creates an instance of a type in it that
 * implements IPCMObjectType, and initializes it with a kernel. That kernel's navigator points at
 * the same functional structure the objects are built in, which matters because the SCLImport tool
 * adds its children through that structure. After printing what the type reports, it builds a
 * Station and a Bay, creates the IED under the Bay, and changes the IED's IEDType. It then loops,
 * running the first verb on each Enter.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Host;
using DRAVEVIO.PCM.PCMInterfaces;

// Does the host's part, and no more: loads the object type, builds a functional structure with an
// IED of that type, changes its IEDType, and runs its Import... verb each time the user asks.
class Example
{
    [STAThread]
    static void Main()
    {
        Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "REF541_3_5.dll"));
        IPCMObjectType type = null;
        foreach (Type t in plugin.GetTypes())
            if (typeof(IPCMObjectType).IsAssignableFrom(t))
                type = (IPCMObjectType)Activator.CreateInstance(t);

        Structure functional = new Structure(DataStructureType.Functional);
        Kernel kernel = new Kernel(new Navigator(functional));
        // The tool is stored under the name that GetToolDescriptorInstance is asked for. Adding
        // again under the same name replaces it.
        kernel.AddTool("SCLImport", new SCLImportTool());
        type.Initialize(kernel);

        Console.WriteLine("Object type {0}: {1} ({2}), group {3}, type {4}, member type {5}, tools {6}, visible {7}, icon {8}",
            type.Name, type.Caption, type.Description, type.Group, type.Type, type.GetMemberObjectType(null),
            string.Join(",", type.ObjectTools), type.Visible, type.Icon.Size);
        Console.WriteLine("Accepted parents: {0} by type, {1} by name",
            string.Join(",", Array.ConvertAll(type.GetAcceptedParentsByType(DataStructureType.Functional), p => p.ToString())),
            string.Join(",", type.GetAcceptedParentsByName(DataStructureType.Functional)));
        // Values are read from the object type itself, not from any object. Read-only properties
        // are shown without reading them.
        foreach (PropertyDescriptor pd in type.GetProperties(null))
            Console.WriteLine("Property {0} [{1}] = {2}", pd.Name, pd.Category, pd.IsReadOnly ? "(read-only)" : pd.GetValue(type));

        NavigatorStructureObject station = functional.CreateObject(null, "Station", DataStructureObjectType.Station, kernel);
        NavigatorStructureObject dongle = functional.CreateObject(station, "IEC61850 Dongle", DataStructureObjectType.Bay, kernel);
        // ProtocolName is on the Bay before the IED is created, so the type's ObjectCreate hooks
        // can already see it through the parent.
        dongle.Dso.CreatePropertySpec(new PropertySpec("ProtocolName", typeof(string)), DataStructureObject.DefaultTable, "IEC61850");
        NavigatorStructureObject ied = functional.CreateObject(dongle, type, kernel);
        Console.WriteLine("Created IED: " + ied.Caption);

        // The enum type is taken from the stored value so that Enum.Parse builds a value of the
        // plug-in's own enum. A missing IEDType throws ArgumentException, and a null value throws
        // here.
        Type iedType = ied.Dso.GetPropertyValue("IEDType").GetType();
        functional.ChangeProperty(ied, "IEDType", Enum.Parse(iedType, "REF541"));
        // These attribute arrays were copied from the type's descriptors when the IED was created.
        // PropertySpec.Attributes is settable, so the PropertyChange hook may have changed them.
        foreach (PropertySpec ps in ((PropertyBag)ied.Dso.GetPropertyTable()).Properties)
            foreach (Attribute a in ps.Attributes)
                if (a is BrowsableAttribute && ((BrowsableAttribute)a).Browsable)
                    Console.WriteLine("IEDType REF541: browsable revision property " + ps.Name);

        // The verbs are fetched once. If the collection is empty, verbs[0] throws.
        PCMVerbCollection verbs = type.GetVerbs(ied);
        while (true)
        {
            Console.Write("Enter runs {0} on {1}; q and Enter quits: ", verbs[0].Text, ied.Caption);
            string line = Console.ReadLine();
            // ReadLine returns null at the end of input, which also ends the loop.
            if (line == null || line.Trim() == "q")
                break;
            verbs[0].PerformClick(ied);
            // Only direct children are listed. Each run can add more, because the import tool
            // never removes the children it created earlier.
            foreach (IPCMNavigatorStructureObject child in ied.GetAllNodesOnObject())
                Console.WriteLine("  child " + child.Caption);
        }
    }
}
