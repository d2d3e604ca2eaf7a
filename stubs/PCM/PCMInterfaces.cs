// Stand-in for the engineering tool's plug-in interfaces (the tool is not here): only the members
// that the REF541_3_5 object type calls or implements.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;

namespace DRAVEVIO.PCM.PCMInterfaces
{
    public enum HookPhase { Pre, Post }

    public interface IPCMObjectType
    {
        string[] DataServers { get; }
        string Description { get; }
        bool Visible { get; }
        string Caption { get; }
        PropertyDescriptorCollection GetProperties(IPCMNavigatorStructureObject nso);
        PCMVerbCollection GetVerbs(IPCMNavigatorStructureObject nso);
        string Name { get; }
        string[] ObjectTools { get; }
        DataStructureObjectType Type { get; }
        string GetMemberObjectType(IPCMNavigatorStructureObject nso);
        bool ParentControlByTypeEnabled { get; }
        bool ParentControlByNameEnabled { get; }
        string Group { get; }
        Image Icon { get; }
        DataStructureObjectType[] GetAcceptedParentsByType(DataStructureType dst);
        string[] GetAcceptedParentsByName(DataStructureType dst);
        void Initialize(IPCMKernel ker);
    }

    public interface IPCMStructureHooks
    {
        void ObjectCaptionChange(IPCMNavigatorStructureObject selectedNso, string currentCaption, string newCaption);
        void PropertyChange(string propertyName, object oldPropertyValue, object newPropertyValue, IPCMNavigatorStructureObject selectedNso);
        void ObjectDelete(IPCMNavigatorStructureObject parentNso, IPCMNavigatorStructureObject sentencedToDeathNso, HookPhase phase);
        void ObjectCreate(IPCMNavigatorStructureObject parentNso, IPCMNavigatorStructureObject newNso, HookPhase phase);
        void ObjectCopy(IPCMNavigatorStructureObject sourceNso, IPCMNavigatorStructureObject newParentNso, IPCMNavigatorStructureObject newNso, HookPhase phase);
        void ObjectMove(IPCMNavigatorStructureObject toBeMovedNso, IPCMNavigatorStructureObject sourceParentNso, IPCMNavigatorStructureObject targetParentNso, HookPhase phase);
    }

    public interface IPCMKernel
    {
        IPCMNavigator Navigator { get; }
        object GetToolDescriptorInstance(string toolName);
    }

    public interface IPCMNavigator
    {
        IPCMStructure ActiveStructure { get; }
    }

    public interface IPCMStructure
    {
        DataStructureType StructureType { get; }
        void DeleteObject(IPCMNavigatorStructureObject nso);
    }

    public interface IPCMNavigatorStructureObject
    {
        IDataStructureObject Dso { get; }
        string Caption { get; set; }
        IPCMKernel Kernel { get; }
        IPCMNavigatorStructureObject[] GetAllNodesOnObject();
        IPCMNavigatorStructureObject GetParent();
    }

    public interface ISCLImport
    {
        void Import(string file, string iedName, IPCMNavigatorStructureObject nso);
    }

    public delegate void PCMVerbEventHandler(object sender, PCMVerbEventArgs e);

    public class PCMVerbEventArgs : EventArgs
    {
        public PCMVerbEventArgs(IPCMNavigatorStructureObject nso) { Nso = nso; }
        public IPCMNavigatorStructureObject Nso { get; private set; }
    }

    /// <summary>A command that the host offers on an object; the host raises Click when it is chosen.</summary>
    public class PCMVerb
    {
        public PCMVerb(string text) { Text = text; }
        public string Text { get; private set; }
        public event PCMVerbEventHandler Click;
        public void PerformClick(IPCMNavigatorStructureObject nso)
        {
            if (Click != null)
                Click(this, new PCMVerbEventArgs(nso));
        }
    }

    public class PCMVerbCollection : CollectionBase
    {
        public int Add(PCMVerb verb) { return List.Add(verb); }
        public PCMVerb this[int index] { get { return (PCMVerb)List[index]; } }
    }
}
