using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.IO;

using DRAVEVIO.PCM.PCMInterfaces;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.ObjectTypes.FI.REF;

// -----------------------------------------------------------------------------
namespace DRAVEVIO.PCM.ObjectTypes.FI
// -----------------------------------------------------------------------------
{
	/// <summary>
	/// Summary description for REF541_3_5.
	/// </summary>
	public class REF541_3_5 : GlobalizedObject, IPCMObjectType, IPCMStructureHooks
	{			
		#region REF Revisions

		/// <summary>
		/// Enum numbering starts at 1 per model, so a numeric value means nothing without IEDType;
		/// the names are what appear in the revision property values.
		/// </summary>
		public enum REF541RRevision
		{
			A = 1,
			B = 2,
			C = 3
		}

		public enum REF541Revision
		{
			A = 1,
			B = 2,
			C = 3,
			D = 4,
			E = 5
		}

		public enum REF543RRevision
		{
			A = 1,
			B = 2,
			C = 3
		}

		/// <summary>
		/// This enum starts at letter C, so its numeric values do not line up with the letters of
		/// the other revision enums.
		/// </summary>
		public enum REF543Revision
		{
			C = 1,
			D = 2,
			E = 3,
			F = 4,
			G = 5,
			H = 6
		}

		public enum REF545Revision
		{
			A = 1,
			B = 2,
			C = 3,
			D = 4,
			E = 5
		}

		#endregion

		
		#region Member Variables

        // global variables		
        private static ResourceManager	resourceManager = new ResourceManager("REF541_3_5.Dyn_REF541_3_5", Assembly.GetExecutingAssembly());

        // REF settings
        private REFType refType = REFType.REF543;
        /// <summary>
        /// Defaults give each model its highest listed revision; the default type is REF543, whose
        /// revision is the only one shown at start.
        /// </summary>
        private REF541Revision revisionREF541 = REF541Revision.E;
        private REF541RRevision revisionREF541R = REF541RRevision.C;
        private REF543Revision revisionREF543 = REF543Revision.H;
        private REF543RRevision revisionREF543R = REF543RRevision.C;
        private REF545Revision revisionREF545 = REF545Revision.E;


        private Import import = new Import();


      	private PropertyDescriptorCollection properties = null;

        #endregion

        // -------------------------------------------------------------
		// Gets the globalized attributes of the specified programming element 
        [System.AttributeUsage(AttributeTargets.Property)]
        internal class LocalizableCategoryAttribute: CategoryAttribute 
        {
			public LocalizableCategoryAttribute(string name): base(name){}
			protected override string GetLocalizedString(string value) 
			{
				return resourceManager.GetString(value);
			}
        }


        #region Constructor

        public REF541_3_5() : base(resourceManager)
        {
        } // REF541_3_5

        // -------------------------------------------------------------
		public void Initialize(IPCMKernel ker)
		{			

		} // Initialize

		#endregion

		#region IPCMObjectType Members

        // -------------------------------------------------------------
		[Browsable(false)]
		public string[] DataServers
		{
			get
			{
				// no restrictions in dataservers are made. Therefore return null.
				return null;
			}
		} // DataServers				

        // -------------------------------------------------------------
        [LocalizableCategory("Appearance")]
		public string Description
		{
			get
			{
				return resourceManager.GetString("description");					
			}
		} // Description

        // -------------------------------------------------------------
        [Browsable(false)]
		public bool Visible
		{
			get
			{
				return true;
			}
		} // Visible		

        // -------------------------------------------------------------
        [LocalizableCategory("Appearance")]
		public string Caption
		{
			get
			{				
				return "REF541,543,545";				
			}
		} // Caption

		// -------------------------------------------------------------
		public PropertyDescriptorCollection GetProperties(IPCMNavigatorStructureObject nso)
		{					
			// default properties from the PropertyTable file (xtnd file)
			properties = GetProperties();
			
			return properties;
		} // GetProperties

        // -------------------------------------------------------------
		public PCMVerbCollection GetVerbs(IPCMNavigatorStructureObject nso)
		{									
			// The import verb is offered only in the functional structure; any other structure
			// gets no verbs.
			if(nso.Kernel.Navigator.ActiveStructure.StructureType != DataStructureType.Functional)
				return null;

			PCMVerbCollection verbs = new PCMVerbCollection();            
			PCMVerb importVerb = new PCMVerb(resourceManager.GetString("import") + "...");
			importVerb.Click += new PCMVerbEventHandler(import_Click);			
			verbs.Add(importVerb);

			return verbs;			
		} // GetVerbs
		        
        // -------------------------------------------------------------
        [Browsable(false)]
		public string Name
		{
			get
			{			
				return "REF541_3_5";
			}
		} // Name

        // -------------------------------------------------------------
        [Browsable(false)]
		public string[] ObjectTools
		{
			get
			{
				// Asks the host to attach the tool registered under "PST" to this object.
				string[] objectTools = new string[1];
				objectTools[0] = "PST";
				return objectTools;			
			}
		} // ObjectTools

        // -------------------------------------------------------------
		[Browsable(false)]
		public DataStructureObjectType Type
		{
			get
			{				
				return DataStructureObjectType.IED;
			}
		} // Type

        // -------------------------------------------------------------
		public string GetMemberObjectType(IPCMNavigatorStructureObject nso)
		{
			return "IED";
		} // GetMemberObjectType

        // -------------------------------------------------------------
		// This property gives the ability to configure this object to be a child in a tree under its parent.
        // e g a signal object is a member object of a workplace object.
		// The member object could be of the same type as its owner. E.g. a workplace object could hold other workplace objects.
        [Browsable(false)]
        public bool ParentControlByTypeEnabled
		{
			get
			{				
				return true;
			}
		} // ParentControlByTypeEnabled
        		
        // -------------------------------------------------------------
        [Browsable(false)]
		public bool ParentControlByNameEnabled
		{
			get
			{
				return true;				
			}

		} // ParentControlByNameEnabled

        // -------------------------------------------------------------
		// This is the name of the object families that this object is going to reside under. E.g. Hardware or System
        [Browsable(false)]
		public string Group
		{
			get
			{				
				return resourceManager.GetString("group");
			}
		} // Group

        // -------------------------------------------------------------
        // don't localize icon file
        [Browsable(false)]
		public Image Icon
		{
			get
			{								
				// Loaded from disk on every call. A missing icon file makes the getter throw.
				return Image.FromFile(Path.Combine( Path.Combine( Path.Combine( Path.GetDirectoryName( this.GetType().Assembly.Location ), "Common"), "Icons"), "REF54x.ico") );				                                           			
			}
		} // Icon

        // -------------------------------------------------------------
		public DataStructureObjectType[] GetAcceptedParentsByType(DataStructureType dst)
		{			
			// Functional trees accept Station, Bay or IED parents, Communication trees accept only
			// subnetwork lines, and other structures get null.
			if(dst.Equals(DataStructureType.Functional))
			{
				DataStructureObjectType[] list = new DataStructureObjectType[3];
				list[0] = DataStructureObjectType.Station;
				list[1] = DataStructureObjectType.Bay;
				list[2] = DataStructureObjectType.IED;
				return list;
			}
			else if(dst.Equals(DataStructureType.Communication))
			{
				DataStructureObjectType[] list = new DataStructureObjectType[1];
				list[0] = DataStructureObjectType.SubnetworkLine;
				return list;				
			}
			else
			{
				return null;								
			}			
		} // GetAcceptedParentsByType

        // -------------------------------------------------------------
		public string[] GetAcceptedParentsByName(DataStructureType dst)
		{			
			// The same names are returned whatever structure type is passed in.
			string[] list = new string[4];
			list[0] = "LON Subnetwork";
			list[1] = "SPA Subnetwork"; 
			list[2] = "IEC61850 Dongle";
			list[3] = "Bay";
			return list;
		} // GetAcceptedParentsByName

        // -------------------------------------------------------------
		public void ObjectCaptionChange(IPCMNavigatorStructureObject selectedNso, string currentCaption, string newCaption)
		{

		} // ObjectCaptionChange

        // -------------------------------------------------------------
		public void PropertyChange(string propertyName, object oldPropertyValue,  object newPropertyValue, IPCMNavigatorStructureObject selectedNso)
		{				
			// Shows only the revision property whose suffix equals the new type, for example
			// "RevisionREF541R" for REF541R, and hides the others. Matching is exact after
			// upper-casing, so REF541 does not show REF541R.
			if(propertyName == "IEDType")
			{											
				// adapt visibility of revision property in property bag
				foreach (PropertySpec ps in ((PropertyBag)selectedNso.Dso.GetPropertyTable()).Properties)
				{							
					// find attribute "browsable" and set value to yes or no depending of the IEDType					
					if(ps.Name.Length > 7 && ps.Name.ToUpper().Substring(0,8)=="REVISION")
					{
						if(newPropertyValue.ToString().ToUpper() == ps.Name.ToUpper().Substring(8))
							SetBrowsableAttribute(ps, true);
						else
							SetBrowsableAttribute(ps, false);
					}
				}
			}
		} // PropertyChange
						
        // -------------------------------------------------------------
		public void ObjectDelete(IPCMNavigatorStructureObject parentNso, IPCMNavigatorStructureObject sentencedToDeathNso, HookPhase phase)
		{
			// parentNso				object's parent structure object
			// sentencedToDeathNso		object that is to be deleted
			// phase					IPCM interface allows the approach of Pre and Post events.
			//							the object have not been deleted at the time of the "Pre"-event call.
			//							the object have been deleted at the time of the "Post"-event call.
		} // ObjectDelete

        // -------------------------------------------------------------
		public void ObjectCreate(IPCMNavigatorStructureObject parentNso, IPCMNavigatorStructureObject newNso, HookPhase phase)
		{	
			// parentNso	owner structure object
			// newNso		object that is to be created
			// phase		IPCM interface allows the approach of Pre and Post events.
			//				the object have not been created at the time of the "Pre"-event call.
			//				the object have been created at the time of the "Post"-event call.            
			if(phase == HookPhase.Pre)
			{
				// pre-event call
                
			}
			else
			{
				// post-event call
				try
				{
					// Sets the caption to the type, the localized word "revision" and the revision
					// letter of that type, for example "REF543 <revision> H". Any failure keeps
					// the host's default caption.
					string iedType = newNso.Dso.GetPropertyValue("IEDType").ToString();
					newNso.Caption  = iedType + " " + resourceManager.GetString("revision") + " " + newNso.Dso.GetPropertyValue("Revision" + iedType);
				}
				catch{}
			}			
		} // ObjectCreate

        // -------------------------------------------------------------
		public void ObjectCopy(IPCMNavigatorStructureObject sourceNso, IPCMNavigatorStructureObject newParentNso, IPCMNavigatorStructureObject newNso, HookPhase phase)
		{
			// sourceNso			object that has been copied
			// newParentNso			object's new parent structure object
			// newNso				object that has been created as a result from the copy action
			// phase				IPCM interface allows the approach of Pre and Post events.
			//						the object have not been created at the time of the "Pre"-event call.
			//						the object have been created at the time of the "Post"-event call.            
		} // ObjectCopy

        // -------------------------------------------------------------
		public void ObjectMove(IPCMNavigatorStructureObject toBeMovedNso, IPCMNavigatorStructureObject sourceParentNso, IPCMNavigatorStructureObject  targetParentNso, HookPhase phase)
		{
			// toBeMovedNso			object that is to be moved
			// sourceParentNso		object's old parent structure object
			// targetParentNso		object's new parent structure object
			// phase				IPCM interface allows the approach of Pre and Post events.
			//						the object have not been moved to the new targetNso at the time of the "Pre"-event call.
			//						the object have been moved to the new targetNso at the time of the "Post"-event call.            
		} // ObjectMove
				      
		#endregion
        
		#region Properties

        // -------------------------------------------------------------
		[LocalizableCategory("Hardware")]
		public REFType IEDType
		{
			get { return refType; }
			set { refType = value;}
		} // IEDType

        // -------------------------------------------------------------
        [LocalizableCategory("Hardware")]
		[Browsable(false)]
        public REF541Revision RevisionREF541
		{
            get { return revisionREF541; }
            set { revisionREF541 = value; }
		} // RevisionREF541

        // -------------------------------------------------------------
        [LocalizableCategory("Hardware")]
		[Browsable(false)]
        public REF541RRevision RevisionREF541R
		{
            get { return revisionREF541R; }
            set { revisionREF541R = value;}
		} // RevisionREF541R

        // -------------------------------------------------------------
		[Browsable(true)]
        [LocalizableCategory("Hardware")]
		public REF543Revision RevisionREF543
		{
            get { return revisionREF543; }
            set { revisionREF543 = value;}
		} // RevisionREF543

        // -------------------------------------------------------------
		[Browsable(false)]
        [LocalizableCategory("Hardware")]
		public REF543RRevision RevisionREF543R
		{
            get { return revisionREF543R; }
            set { revisionREF543R = value;}
		} // RevisionREF543R

        // -------------------------------------------------------------
        [LocalizableCategory("Hardware")]
		[Browsable(false)]
        public REF545Revision RevisionREF545
		{
            get { return revisionREF545; }
            set { revisionREF545 = value;}
		} // RevisionREF545 

		#endregion
                
		#region Internal Methods

        // -------------------------------------------------------------
		private static void SetBrowsableAttribute(PropertySpec ps, bool yes)
		{
			// the browsable attribute is incapsulated inside the property fields (e.g. UnlockedFunctionList = private:browsable: false), to change it an iteration is necessary
			for (int i = 0; i < ps.Attributes.Length; i++)
			{
				// Only the first BrowsableAttribute is replaced; a spec without one is left
				// unchanged.
				if (ps.Attributes[i].GetType() == typeof(BrowsableAttribute))
				{
					ps.Attributes[i] = yes? BrowsableAttribute.Yes : BrowsableAttribute.No;
					break; 
				}
			}
		} // SetBrowsableAttribute

        #endregion

        #region Eventhandlers

        // -------------------------------------------------------------
		private void import_Click(object sender, PCMVerbEventArgs e)
		{			
			import.ImportCAP505Configuration(e.Nso);			
		} // import_Click

		#endregion
					
		// -------------------------------------------------------------
        [FlagsAttribute()]
        [Editor(typeof(SingleChoiceEditor), typeof(ListboxEditor))]
		public enum REFType
		{
			/// <summary>
			/// Names must match the "Revision" property suffixes, since PropertyChange and
			/// ObjectCreate build the property names from them.
			/// </summary>
			REF541 = 1,
			REF541R = 2,
			REF543 = 3,
			REF543R = 4,
			REF545 = 5
		} // REFType
	}
}

// -----------------------------------------------------------------------------
namespace DRAVEVIO.PCM.ObjectTypes.FI.REF
// -----------------------------------------------------------------------------
{
	/// <summary>
	/// Converts an EnumeratedValue to its description.
	/// </summary>
	public class SingleChoiceConverter : TypeConverter
	{
		public override bool CanConvertTo(
			ITypeDescriptorContext context,
			Type destinationType)
		{
			if (destinationType == typeof(string))
				return true;
			return base.CanConvertTo(context, destinationType);
		}        

		public override object ConvertTo(
			ITypeDescriptorContext context,
			CultureInfo culture,
			object value, 
			Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				// Only EnumeratedValue instances get their description; other values fall back to
				// default conversion.
				EnumeratedValue enumVal = value as EnumeratedValue;
				if (enumVal != null)
					return enumVal.Description;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}                
	} // SingleChoiceConverter
    
	// -------------------------------------------------------------
    // -----------------------------------------------------------------------------
	// Class that holds a value and it's description
	[TypeConverter(typeof(SingleChoiceConverter)),
		Editor(typeof(SingleChoiceEditor), typeof(System.Drawing.Design.UITypeEditor))]
	[Serializable]
	public class EnumeratedValue
	{
		public string Description;
		public object Value;

		public EnumeratedValue()
		{
		}

		public EnumeratedValue(string description, object value)
		{
			Description = description;
			Value = value;
		}
		public override string ToString()
		{
			// Throws when Value is null.
			return this.Value.ToString();
		}
	} // EnumeratedValue

	// -------------------------------------------------------------
    // -----------------------------------------------------------------------------
	// Strongly typed collection of EnumeratedValue objects
	public class EnumeratedValueList : System.Collections.ICollection
	{
		ArrayList arrayList = new ArrayList();

		// Enumerator class used to support foreach
		private class Enumerator : System.Collections.IEnumerator
		{
			EnumeratedValueList enumeratedValueList;
			int                  index;

			public Enumerator(EnumeratedValueList enumeratedVals)
			{
				this.enumeratedValueList = enumeratedVals;
				this.index = -1;
			}

			public void Reset()
			{
				index = -1;
			}

			public object Current
			{
				get { return enumeratedValueList[index]; }
			}               

			public bool MoveNext()
			{
				// Enumerates a live view: items added during iteration are visited, and Current
				// before MoveNext or after the end throws.
				if (index < enumeratedValueList.Count - 1) 
				{
					index++;
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public void Add(string description, object value)
		{
			EnumeratedValue enumeratedValue = new EnumeratedValue(description, value);
			arrayList.Add(enumeratedValue);
		}

		public EnumeratedValue this[int index]
		{
			get { return (EnumeratedValue)arrayList[index]; }
		}

		/// <summary>
		/// Returns the first entry whose value equals the argument, or null if none does. An entry
		/// with a null Value throws here.
		/// </summary>
		public EnumeratedValue this[object value]
		{
			get
			{
				foreach(EnumeratedValue currentValue in arrayList)
				{
					if(currentValue.Value.Equals(value))
						return currentValue;
				}
				return null;
			}
		}

		public string GetDescription(int index)
		{
			return this[index].Description;
		}

		public object GetValue(int index)
		{
			return this[index].Value;
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return new Enumerator(this);
		}

		public object SyncRoot { get {return arrayList;} }

		public bool IsSynchronized { get { return arrayList.IsSynchronized; } }

		public int Count { get { return arrayList.Count; } }

		public void CopyTo(Array array, int index)
		{
			arrayList.CopyTo(array, index);
		}
	} // EnumeratedValueList

	// -------------------------------------------------------------
    // -----------------------------------------------------------------------------
	// Custom attribute class to be used to specify an enumerated value list type
	// converter to a PropertyDescriptor
	public class EnumeratedValuesAttribute : System.Attribute
	{
		EnumeratedValueList list;

		public EnumeratedValuesAttribute(EnumeratedValueList list)
		{
			this.list = list;
		}

		public EnumeratedValueList Values { get { return list; } }
	} // EnumeratedValuesAttribute
    
	// -------------------------------------------------------------
    // -----------------------------------------------------------------------------
    // Custom attribute class that allows classes to return a list of enum list
    // members at runtime.
	public class DynamicEnumeratedValuesAttribute : System.Attribute
	{
		private GetDynamicEnumListContentsDelegate getter;

		public DynamicEnumeratedValuesAttribute(GetDynamicEnumListContentsDelegate getter)
		{
			this.getter = getter;
		}

		public string[] GetValues(DRAVEVIO.PCM.Data.IDataStructureObject dso)
		{
            return getter.Invoke(dso);
		}
	} // DynamicEnumeratedValuesAttribute






	// -------------------------------------------------------------
    // -----------------------------------------------------------------------------
	// Implements a UITypeEditor for enumerated lists.  Allows individual
	// derivations to determine if the Value entries in the EnumeratedValueList are 
	// objects or or values inside the EnumeratedValue objects.
	public abstract class ListboxEditor : System.Drawing.Design.UITypeEditor
	{
		protected System.Windows.Forms.ListBox listBox;
		protected System.Windows.Forms.Design.IWindowsFormsEditorService editorService;

		/// <summary>
		/// One list box per editor instance is reused across edits; EditValue clears it each time.
		/// </summary>
		public ListboxEditor() 
		{
			listBox = new System.Windows.Forms.ListBox();
			listBox.Click += new System.EventHandler(this.listBox_ItemSelected);
		}

		public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
		{
			return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
		}

		/// <summary>
		/// A click on an item closes the drop-down, which returns control to EditValue with the
		/// selection made.
		/// </summary>
		private void listBox_ItemSelected(object sender, System.EventArgs e)
		{
			editorService.CloseDropDown();
		}            
	} // ListboxEditor

	// -------------------------------------------------------------
    // -----------------------------------------------------------------------------
	// An editor for choosing a single option from an enumerated list.  This class
	// does not alter its host control.
	//
	// Note: the 'value' in the EnumeratedValue class must be an object.
	//
	public class SingleChoiceEditor : ListboxEditor
	{
		public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			listBox.Items.Clear();

			editorService = (System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(
				typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));

			EnumeratedValuesAttribute list = (EnumeratedValuesAttribute)context.PropertyDescriptor.Attributes[
				typeof(EnumeratedValuesAttribute)];

			if (list != null)
			{
				foreach(EnumeratedValue enumeratedValue in list.Values)
				{
					listBox.Items.Add(enumeratedValue.Description);
				}
			}
			
			// Blocks until the drop-down closes.
			editorService.DropDownControl(listBox);

			// The selection is matched back by description, so duplicate descriptions resolve to
			// the first entry. With no selection, the base editor's result is returned.
			if (listBox.SelectedItem != null)
			{
				string selectedDescription = listBox.SelectedItem.ToString();
				foreach(EnumeratedValue enumeratedValue in list.Values)
				{
					if (enumeratedValue.Description == selectedDescription)
					{
						return enumeratedValue;
					}					
				}
			}
			return base.EditValue(context, provider, value);
		}            
	} // SingleChoiceEditor

}
