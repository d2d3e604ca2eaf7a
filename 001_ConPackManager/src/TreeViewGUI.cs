using System;
using System.Resources;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections;

namespace ConPackManager
{
	public class Helper
	{
		public static string GetInnerErrors(Exception exception)
		{	
			string errors = "";

			while (exception != null)
			{
				// The first non-empty message is followed by "\n" and every later one is preceded
				// by "\n", so the outer message stands apart from the inner ones. Empty messages
				// are skipped.
				if( errors.Equals("") && !exception.Message.Equals("") )
				{
					errors = exception.Message + "\n";
				}
				else if (!exception.Message.Equals(""))
				{
					errors = errors + "\n" + exception.Message;
				}
					
			exception = exception.InnerException;
			}

			return errors;
		}
	}

	/// <summary>
	/// Orders version names by their dot-separated parts, as numbers where both parts are
	/// numbers, so that "10.0" comes after "9.0".
	/// </summary>
	public class VersionComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			string[] xParts = x.ToString().Split('.');
			string[] yParts = y.ToString().Split('.');

			for (int i = 0; i < xParts.Length && i < yParts.Length; i++)
			{
				int xNumber, yNumber;
				int result = int.TryParse(xParts[i], out xNumber) && int.TryParse(yParts[i], out yNumber)
					? xNumber.CompareTo(yNumber) : String.Compare(xParts[i], yParts[i]);

				if (result != 0)
					return result;
			}
			return xParts.Length.CompareTo(yParts.Length);
		}
	}

	public class TreeViewGUI
	{
		private ArrayList	conPacks			= new ArrayList();
		private ArrayList	tools			= new ArrayList();

		private const string CONPACKSDIRKEY	= @"Software\DRAVEVIO\Products\SA Connectivity Packages";
		private const string TOOLSDIRKEY		= @"Software\DRAVEVIO\Products";

		private RegistryKey rkConPacksDirKey;
		private RegistryKey rkToolsDirKey;

		private ResourceManager resourceManager;

		public TreeViewGUI(ArrayList Packs, ArrayList Tools)
		{
			// Initialize packs and tools
			conPacks = Packs;
			tools    = Tools;
			
			// Load resourceManager for UI language
			resourceManager = new ResourceManager("ConPackManager.Dyn_ConPackManager",Assembly.GetExecutingAssembly());

			// Open registry
			try
			{
				// If these keys are missing they stay null, and later reads go through the catch
				// blocks.
				rkConPacksDirKey = Registry.LocalMachine.OpenSubKey(
					CONPACKSDIRKEY, false);

				rkToolsDirKey = Registry.LocalMachine.OpenSubKey(
					TOOLSDIRKEY, false);
			}
			catch(Exception er)
			{
				MessageBox.Show(resourceManager.GetString("registryReadFailure") +
					"\n\n" + Helper.GetInnerErrors(er),	resourceManager.GetString("conPackManager"), 
					MessageBoxButtons.OK, MessageBoxIcon.Error);

			}

		}

		private ArrayList GetVersions(string cPack)
		{
			ArrayList subKeys = new ArrayList();
			ArrayList subKeysWithRemote = new ArrayList();

			try
			{
				RegistryKey rkPack = Registry.LocalMachine.OpenSubKey(
					Path.Combine(CONPACKSDIRKEY, cPack), false);

				// If package has subkeys -> it has version(s)
				if (rkPack != null && rkPack.SubKeyCount > 0)
				{
					subKeys.AddRange(rkPack.GetSubKeyNames());
				}
				subKeys.Sort(new VersionComparer());

				// Add remote info to the version key
				foreach(string tmp in subKeys)
				{
					// A version whose subkey cannot be opened is left out of the result entirely.
					RegistryKey rkVersion = rkPack.OpenSubKey(tmp, false);
					if(rkVersion != null)
					{
						// If "Remote" value is found add it to the version
						if(rkVersion.GetValue("Remote") != null)
						{
							subKeysWithRemote.Add(tmp + " [Remote]");
						}
						else
						{
							subKeysWithRemote.Add(tmp);
						}
						rkVersion.Close();
					}
				}
				if (rkPack != null)
					rkPack.Close();
			}
			catch( Exception er )
			{
				MessageBox.Show(resourceManager.GetString("registryReadFailure") + "\n\n" +
					Helper.GetInnerErrors(er), resourceManager.GetString("conPackManager"),
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			// On a registry error the versions collected so far are still returned, so the caller
			// gets a partial or empty list.
			return subKeysWithRemote;
		}

		public TreeNode[] CreateNewTreeTool(string tool)
		{
			TreeNode[] tNodePack = new TreeNode[conPacks.Count];

			ArrayList subKeys;

			int count = 0;

			if (conPacks.Count > 0)
			{
				foreach (string pack in conPacks)
				{
					string nameCP = "";
					string verNum = "";

					subKeys	= GetVersions(pack);

					if(subKeys.Count > 0)
					{
						// Uses the last (newest) version name as the version whose ProductName
						// labels the package node.
						verNum	= subKeys[subKeys.Count - 1].ToString();

						// Remove remote info from the end
						if(verNum.EndsWith(" [Remote]"))
						{
							// 9 is the length of " [Remote]", so "3.0 [Remote]" becomes "3.0"
							// before it is used as a subkey name.
							verNum = verNum.Substring(0, verNum.Length - 9);
						}

						// Open registry
						try
						{
							RegistryKey rkPack	= rkConPacksDirKey.OpenSubKey(pack, false);
							RegistryKey rkVer	= rkPack.OpenSubKey(verNum, false);
							
							// Get the version name
							nameCP = rkVer.GetValue("ProductName", pack).ToString();
							rkVer.Close();
							rkPack.Close();
						}
						catch(Exception er)
						{
							MessageBox.Show(resourceManager.GetString("registryReadFailure") + "\n\n" +
								Helper.GetInnerErrors(er), resourceManager.GetString("conPackManager"),
								MessageBoxButtons.OK, MessageBoxIcon.Error);

							// Falls back to the raw package name so the node still gets a label.
							nameCP = pack;
						}
					}
					else
					{
						nameCP = pack;
					}

					// GetVersions runs again inside CreateNewTreeConPack, so the registry is read
					// twice for each package.
					TreeNode packNode = new TreeNode(nameCP, CreateNewTreeConPack(pack, tool));

					// The tag keeps the registry key name even when the text shows ProductName.
					packNode.Tag = pack;

					tNodePack[count] = packNode;

					count++;
				}
			}

			return tNodePack;
		}
		
		private TreeNode[] CreateNewTreeConPack(string pack, string toolname)
		{
			int count = 0;

			ArrayList verList = GetVersions(pack);

			TreeNode[] tNodeVer = new TreeNode[verList.Count];	// declare an array of TreeNodes to hold versions

			foreach(string ver in verList)
			{
				tNodeVer[count] = CreateNewTreeVersions(ver);
				count++;
			}

			// Find if some of the versions are in use (checked)
			try
			{
				// Builds HKLM\Software\DRAVEVIO\Products\<tool>\Connectivity Packages\<pack>,
				// where the version in use by the tool is recorded.
				RegistryKey rkUsedPack = Registry.LocalMachine.OpenSubKey(
					Path.Combine(Path.Combine(Path.Combine(TOOLSDIRKEY, toolname), 
					"Connectivity Packages"), pack), false);

				if(rkUsedPack != null)
				{
					foreach(TreeNode node in tNodeVer)
					{
						string compNode = "";

						// Remove remote info from the end
						if(node.Text.LastIndexOf("[Remote]") > 0)
						{
							// Strips the 9 characters of " [Remote]", e.g. "2.1 [Remote]" becomes
							// "2.1". The test only requires "[Remote]" somewhere after index 0,
							// not at the end.
							compNode = node.Text.Substring(0,node.Text.Length -9);
						}
						else
						{
							compNode = node.Text;
						}

						// Equals compares against the registry object, so a match only happens
						// when "Version" is stored as a string value equal to the version name.
						if(compNode.Equals(rkUsedPack.GetValue("Version")))
						{
							node.Checked = true;
						}
					}
					rkUsedPack.Close();
				}
			}
			catch(Exception er)
			{
				MessageBox.Show(
					resourceManager.GetString("registryReadFailure") + "\nTäällä aukko\n" +
					Helper.GetInnerErrors(er), resourceManager.GetString("conPackManager"), 
					MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			return tNodeVer;
		}

		private TreeNode CreateNewTreeVersions(string version)
		{
			return new TreeNode(version);
		}

	}
}
