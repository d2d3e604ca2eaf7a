/*
 * Imports a CAP505 configuration archive (.ar) into a navigator object. ImportCAP505Configuration
 * lets the user pick the file and unpacks it with AR.EXE in a Temp folder beside the assembly. It
 * then reads the function list from the unpacked .bin file into description-file paths and stores
 * them in the object's FiObjectType property table. CreateChildObjects reads that list back,
 * builds an SCL document with SCLFileGenerator and hands it to the SCLImport tool. The tempFolder
 * and commDescriptionPath fields are set during the import and read by CreateChildObjects, so it
 * depends on an earlier import run on the same instance.
 */
using System;
using DRAVEVIO.PCM.ObjectTypes.FI.REF;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.PCMInterfaces;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using System.IO;
using System.Collections;
using System.Xml;
using System.Diagnostics;
using SCLFileGenerator;

// -----------------------------------------------------------------------------
namespace DRAVEVIO.PCM.ObjectTypes.FI.REF
// -----------------------------------------------------------------------------
{
	/// <summary>
	/// Summary description for Import.
	/// </summary>
	public class Import
	{
        /// <summary>
        /// Both paths are relative to the assembly directory; the communication path gets the
        /// protocol name and language appended to it.
        /// </summary>
        private const string PATH_COMMUNICATION_DESCRIPTION = @"Common\Communication Description";
		private const string PATH_SYSTEMFUNCTION_DESCRIPTION = @"Common\System Functions";

        /// <summary>
        /// The property and table under which the list of description-file paths is kept; the
        /// import writes it and CreateChildObjects reads it.
        /// </summary>
        public const string APPLICATION_FUNCTIONS_PROPERTY = "ApplicationFunctions";
        public const string FI_OBJECTTYPE_PROPERTY_TABLE = "FiObjectType";

		private ResourceManager	resourceManager;
		/// <summary>
		/// Set by each import to &lt;assembly directory&gt;\Temp; the archive is unpacked here and
		/// the SCL file is written here.
		/// </summary>
		private string tempFolder = "";
		/// <summary>
		/// Set during the import and passed to the SCL generator in CreateChildObjects.
		/// </summary>
		private string commDescriptionPath = "";
		private string protocolName = "";

		private SCLFileGenerator.SCLFileGenerator sclFileGenerator;

		public Import()
		{
			resourceManager = new ResourceManager("REF541_3_5.Dyn_FIObjectTypeCommon", Assembly.GetExecutingAssembly());		
			sclFileGenerator = new SCLFileGenerator.SCLFileGenerator();
		}

		/////////////////////////////////////////////////////
		// Import IED Configuration
		/////////////////////////////////////////////////////	   
		public void ImportCAP505Configuration(IPCMNavigatorStructureObject nso)
		{
						
			OpenFileDialog ofd = new OpenFileDialog();

			ofd.InitialDirectory = "c:\\" ; 
			ofd.Title = resourceManager.GetString("import");
			ofd.RestoreDirectory = true ;
			ofd.FilterIndex = 0 ; 
			// Offers .ar files and all files; a file picked under "all files" is still rejected by
			// the extension check below.
			ofd.Filter = resourceManager.GetString("cap505IedConfiguration") + " (*.ar)|*.ar|" + resourceManager.GetString("allFiles") + " (*.*)|*.*" ; 
			ofd.DefaultExt = "AR";

			// get file
			if (DialogResult.OK == ofd.ShowDialog())
			{							
				// The comparison ignores case, so "plant.Ar" is accepted.
				if(Path.GetExtension(ofd.FileName).ToUpper().Equals(".AR"))
				{				  
					// create temporary folder
					tempFolder = Path.Combine( Path.GetDirectoryName( this.GetType().Assembly.Location ), "Temp" );
					// The folder is emptied first so that .prj or .bin files left by an earlier
					// run are not mistaken for output of this archive.
					if (Directory.Exists(tempFolder))
					{
						Directory.Delete(tempFolder, true);					
					}
					Directory.CreateDirectory(tempFolder);


					// Receives the full paths of the description XML files found by
					// GetDescriptionFiles.
					ArrayList functionBlocks = new ArrayList();
					
					//////////////////////////////////
					// get path of AR.EXE
					/////////////////////////////////
					string[] subPath = Path.GetDirectoryName(this.GetType().Assembly.Location).Split(@"\/".ToCharArray());
					// The last two segments of the assembly directory are dropped: C:\A\B\Bin\FI
					// gives C:\A\B, then C:\A\B\FI IED Common\AR.EXE.
					string arPath = "";
					if (subPath.Length > 0)
						arPath = string.Join(@"\", subPath, 0, subPath.Length - 2);

					arPath += @"\FI IED Common\AR.EXE";


					//##########################
					// Start processing
					//##########################
					try
					{
									
						// copy files  
						File.Copy(ofd.FileName, Path.Combine(tempFolder, Path.GetFileName(ofd.FileName)), true);											
						// AR.EXE sits next to the copied archive because the process below runs
						// with the temp folder as its working directory.
						File.Copy(arPath, Path.Combine(tempFolder, "AR.EXE"), true);
									   					

						/////////////////////////////////////
						// unpackage AR file
						/////////////////////////////////////										   
						Process arProcess = new Process();

						// The " x" argument asks ar to extract the archive's members into the
						// working directory.
						string paraAR = " x \"" + Path.GetFileName(ofd.FileName) + "\"";
					   
						arProcess.StartInfo.FileName = "ar.exe";
						arProcess.StartInfo.CreateNoWindow = true;
						arProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						arProcess.StartInfo.Arguments = paraAR;
						arProcess.StartInfo.WorkingDirectory = tempFolder;
						arProcess.Start();					
					   
						//wait
						arProcess.WaitForExit();
						arProcess.Close();
					   


						///////////////////////////////////////////////////////////////////////////
						// check if file is CAP505 configuration file or CAP505 project file
						//////////////////////////////////////////////////////////////////////////
						string capProjectFile = Path.Combine(tempFolder, Path.GetFileNameWithoutExtension(Path.GetFileName(ofd.FileName)) + ".prj");
						// A .prj file with the archive's base name (plant.ar gives plant.prj)
						// marks a project rather than a configuration, so the import stops and the
						// temp folder is removed.
						if(File.Exists(capProjectFile))
						{
							MessageBox.Show(resourceManager.GetString("importedFileIsCAPProject") + "\n\n" + resourceManager.GetString("verifyFile"), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Warning);						
							// delete temporary folder
							Directory.Delete(tempFolder, true);
							return;						
						}
					
					
					
						///////////////////////////////////////////////////
						// get protocol description files
						///////////////////////////////////////////////////
						protocolName = GetProtocol(nso);										
						// Example path: <assembly directory>\Common\Communication
						// Description\<protocol>\en.
						commDescriptionPath = Path.Combine( Path.Combine( Path.Combine( Path.GetDirectoryName( this.GetType().Assembly.Location ), PATH_COMMUNICATION_DESCRIPTION), protocolName ), GetLanguage() );


						// The function list is read from the .bin file named after the archive, so
						// plant.ar gives plant.bin.
						GetDescriptionFiles(ref functionBlocks, Path.Combine(tempFolder, Path.GetFileNameWithoutExtension(ofd.FileName) + ".bin"), commDescriptionPath);
					}
					catch(Exception ex)
					{		
						// On a failure the import stops here, so the stored function list and the
						// children stay as they were.
						MessageBox.Show(Helper.GetInnerErrors(ex), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);									
						return;
					}

					
					// save system function blocks in database				
					PropertySpec propSpec = new PropertySpec(APPLICATION_FUNCTIONS_PROPERTY, typeof(object)); 
					try
					{
						// check if propertytable exists
						bool propTableExists = false;
						// The table is created only if no table of that name exists yet.
						foreach(string propTableName in nso.Dso.GetPropertyTableNames())
						{
							if(propTableName == FI_OBJECTTYPE_PROPERTY_TABLE)
							{
								propTableExists = true;
								break;
							}
						}

						if(propTableExists == false)						
							nso.Dso.CreatePropertyTable(FI_OBJECTTYPE_PROPERTY_TABLE);
						


						// The new list replaces any list stored by an earlier import.
						if(nso.Dso.HasProperty(APPLICATION_FUNCTIONS_PROPERTY, FI_OBJECTTYPE_PROPERTY_TABLE))						
							nso.Dso.SetPropertyValue(APPLICATION_FUNCTIONS_PROPERTY, FI_OBJECTTYPE_PROPERTY_TABLE, functionBlocks);						
						else						
							nso.Dso.CreatePropertySpec(propSpec, FI_OBJECTTYPE_PROPERTY_TABLE, functionBlocks);																	
					}
					catch(Exception ex)
					{			
						// A failed save is reported, but the import goes on, and the children are
						// rebuilt from whatever the property table holds.
						MessageBox.Show(Helper.GetInnerErrors(ex), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);									
					}				

				
					CreateChildObjects(nso);
				}
				else
				{
					MessageBox.Show(resourceManager.GetString("selectedFileNotValid") + "\n\n" + ofd.FileName, resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);															
				}
			}			
		}


		/// <summary>
		/// Replaces the object's children. It deletes the existing child nodes after confirmation
		/// and reads the stored description files, keeping those that exist. It then generates an
		/// SCL document and passes it to the SCLImport tool.
		/// </summary>
		public void CreateChildObjects(IPCMNavigatorStructureObject nso)
		{															
			///////////////////////////
			// delete child nodes
			//////////////////////////
			IPCMNavigatorStructureObject[] nsoList = nso.GetAllNodesOnObject();
			// Confirmation is asked only when children exist; any answer other than Yes leaves
			// everything unchanged.
			if(nsoList.Length > 0)
			{
				DialogResult dlgResult = MessageBox.Show(resourceManager.GetString("changingOfContent") + "\n\n" + resourceManager.GetString("AreYouSure"), nso.Caption + " - " + resourceManager.GetString("changingOfConfiguration"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
				if(dlgResult != DialogResult.Yes)
					return;
				
				try
				{				
					// If a deletion throws, a warning is shown and the method still goes on to
					// rebuild.
					foreach(IPCMNavigatorStructureObject chNso in nsoList)
					{					
						nso.Kernel.Navigator.ActiveStructure.DeleteObject(chNso);
					}
				}
				catch(Exception ex)
				{			
					MessageBox.Show(resourceManager.GetString("childObjectDeletionFailed") + "\n\n" + Helper.GetInnerErrors(ex), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Warning);															
				}
			}			
			
			
			
			///////////////////////
			// get application functions
			//////////////////////
			ArrayList applicationFunctions;

			try
			{
				// If the property cannot be read the method returns quietly. A null value becomes
				// an empty list, which leads to the "noFunctions" warning.
				applicationFunctions = (ArrayList)nso.Dso.GetPropertyValue(APPLICATION_FUNCTIONS_PROPERTY, FI_OBJECTTYPE_PROPERTY_TABLE);
			}
			catch
			{
				return;
			}

			if(applicationFunctions == null)
				applicationFunctions = new ArrayList();
			


			
			//////////////////////////
			// get system function through SCLFileGenerator
			/////////////////////////
			string systemFunctionPath = Path.Combine( Path.GetDirectoryName( this.GetType().Assembly.Location ), PATH_SYSTEMFUNCTION_DESCRIPTION);


			// read header id and revision from db
			string headerID = "";
			string headerRev = "";
			try
			{
				// The revision property name is built from the IED type: "REF543" reads
				// "RevisionREF543". On failure the error is shown, but the method continues with
				// empty header values.
				headerID = nso.Dso.GetPropertyValue("IEDType").ToString();
				headerRev = nso.Dso.GetPropertyValue("Revision" + headerID).ToString();
			}
			catch(Exception ex)
			{
				MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + Helper.GetInnerErrors(ex), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);						
			}


			string invalidDescriptionFiles = "";
			ArrayList functionBlockPaths = new ArrayList();
			// Paths whose file is missing are collected by base name, so "...\X_1.xml" is listed
			// as "X_1" in a comma-separated list.
			foreach(string descriptionFile in applicationFunctions)
			{
				if(System.IO.File.Exists(descriptionFile))
					functionBlockPaths.Add(descriptionFile);
				else
				{					
					if(invalidDescriptionFiles.Length > 0)
						invalidDescriptionFiles += ", ";

					invalidDescriptionFiles += System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileName(descriptionFile));					
				}

			}

			if(invalidDescriptionFiles != "")
			{
				MessageBox.Show(resourceManager.GetString("unknownFunctionBlocks") + "\n\n" + invalidDescriptionFiles, resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Warning);						
			}

			// This branch is taken when the list is empty or no listed file exists; then no SCL
			// file is built.
			if(functionBlockPaths.Count == 0)
			{
				MessageBox.Show(resourceManager.GetString("noFunctions"), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Warning);						
			}
			else
			{
				// The array is passed by ref, so the generator may replace it.
				string[] fBlocks = (string[])functionBlockPaths.ToArray(typeof(string));
				XmlDocument importDocument = null;

				try
				{
					// If this throws, the operation is canceled before anything is saved or
					// handed to the import tool.
					importDocument = sclFileGenerator.CreateSCLFile(ref fBlocks, "HeaderID", nso.Caption, headerID, "", commDescriptionPath);                    
				}
				catch(Exception ex)
				{			
					MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + resourceManager.GetString("unableToCreateCID") + "\n\n" + Helper.GetInnerErrors(ex), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);						
					return;
				}

				try
				{
					// A failed save is not reported here; the import tool below is still given
					// this path.
					importDocument.Save(tempFolder + @"\importFile.xml");						
				}
				catch(Exception)
				{
				}



				////////////////////////
				// get import tool
				///////////////////////
				ISCLImport sclImportTool = (ISCLImport)nso.Kernel.GetToolDescriptorInstance("SCLImport");							

				if(sclImportTool == null)
					MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + resourceManager.GetString("sclImportToolNotFound"), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);						
				else
				{
					try
					{		
						// The generated file is imported under the navigator object, with its
						// caption as the name.
						sclImportTool.Import(tempFolder + @"\importFile.xml", nso.Caption, nso);																			
					}
					catch(Exception ex)
					{
						MessageBox.Show(resourceManager.GetString("operationWasCanceled") + "\n\n" + Helper.GetInnerErrors(ex), resourceManager.GetString("import"), MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
                    finally
                    {
                        // The temp folder is removed whether the import succeeds or fails. It is
                        // not removed when the SCL file cannot be built, no tool is found or the
                        // function list is empty.
                        try
                        {
                            // delete temporary folder
                            Directory.Delete(tempFolder, true);
                        }
                        catch
                        {
                        }

                    }
				}				
			}
		}


		/// <summary>
		/// Walks up from the given object, the object itself included, to the first ancestor with a
		/// ProtocolName property. The walk stops with an empty result when it reaches an Area node,
		/// whose own properties are not checked.
		/// </summary>
		private string GetProtocol(IPCMNavigatorStructureObject nso)
		{
			bool finished = false;
			IPCMNavigatorStructureObject tmpnso = nso;

			string protocol = "";

			while(!finished)
			{
				if(tmpnso.Dso.DataStructureObjectType.Equals(DataStructureObjectType.Area))
				{
					//failed
					break;
				}

				if(tmpnso.Dso.HasProperty("ProtocolName"))
				{
					protocol = (string)tmpnso.Dso.GetPropertyValue("ProtocolName");
					finished = true;
				}
		
				tmpnso = tmpnso.GetParent();
			}

						
			return protocol;
		}

		private string GetLanguage()
		{
			// The language is fixed, so description files always come from the "en" subfolder.
			return "en";
		}

		// parse ibx and get description files
		private void GetDescriptionFiles(ref ArrayList functionBlocks, string funcListFile, string path)
		{					
			using(StreamReader srLines = new StreamReader(funcListFile))
			{
				bool funcListFound = false;

				string readLine;
				while ((readLine = srLines.ReadLine()) != null)
				{
					if(funcListFound)
					{
						string[] infos = readLine.Split('-');
						if(infos.Length == 2 && infos[1].Length == 1)
						{		
							// valid descriptions					
							functionBlocks.Add(Path.Combine(path, infos[0] + "_" + infos[1] + ".xml"));						
						}
						else
							break;
					}
						
					// The marker test comes after the parse block, so the marker line itself is
					// never taken as an entry.
					if(readLine.ToUpper().IndexOf("[FUNCLIST]") >= 0)
						funcListFound = true;
				}
			}
		}
	}
}
