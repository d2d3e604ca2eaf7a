/*
 * Lets a user choose, for each supported tool registered under the products registry key, which
 * installed version of each connectivity package it uses; the choice is stored as a "Version"
 * value under that tool's "Connectivity Packages" subkey. Each constructor opens the two registry
 * keys, fills tools and conPacks from subkey names, and calls SetConPacksToTools to match each
 * tool's package subkeys to the installed packages. InitGUI then builds a tree in which a leaf is
 * a version, its parent's Tag names the package and its grandparent's Tag names the tool. OK walks
 * that tree through setTreeRegister and writes the result to the registry. Any setup failure sets
 * initFailed, and the Activated handler closes the form once it is shown.
 */
namespace ConPackManager
{
    using System;
    using System.IO;
    using System.Drawing;
    using System.Collections;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Resources;
    using System.Reflection;
    using System.Diagnostics;
    using Microsoft.Win32;

    public class ConPackManager : System.Windows.Forms.Form
    {
        /// <summary>
        /// Registry path of the installed packages; each subkey is a package and each of its
        /// subkeys is a version. It sits inside TOOLSDIRKEY, which is why GetTools removes its last
        /// segment from the tool list.
        /// </summary>
        private const string CONPACKSDIRKEY = @"Software\DRAVEVIO\Products\SA Connectivity Packages";
        /// <summary>
        /// Parent key whose subkeys are tools; each supported tool gets a "Connectivity Packages"
        /// subkey holding one subkey per package with a "Version" value.
        /// </summary>
        private const string TOOLSDIRKEY = @"Software\DRAVEVIO\Products";
        private System.ComponentModel.IContainer components;
        private System.Resources.ResourceManager resourceManager;
        private Microsoft.Win32.RegistryKey rkConPacksDirKey;
        private Microsoft.Win32.RegistryKey rkToolsDirKey;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem latestVersionsMenuItem;
        private System.Windows.Forms.MenuItem latestUncheckedMenuItem;
        private System.Windows.Forms.MenuItem fileMenuItem;
        private System.Windows.Forms.MenuItem addMenuItem;
        private System.Windows.Forms.MenuItem exitMenuItem;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem helpMenuItem;
        private System.Windows.Forms.MenuItem expandMenuItem;
        private System.Windows.Forms.MenuItem viewMenuItem;
        private System.Windows.Forms.MenuItem collapseMenuItem;
        /// <summary>
        /// Created here rather than in InitializeComponent; InitGUI sets it up, adds it to panel2
        /// and fills it, and FlushGUI empties it before a rebuild.
        /// </summary>
        private TreeView treeView=new TreeView();
        /// <summary>
        /// Only tool subkeys whose names appear in this list (exact, case-sensitive match) are put
        /// into tools.
        /// </summary>
        private ArrayList supportedTools = new ArrayList(new string[] {"CET_SPAZC40X", "COM_610", "PCM600"});
        private ArrayList supportedConPacks = new ArrayList(new string[] {"REF541_3_5", "REM543_5", "REX521", "REF542plus",
                                                                              "REM610", "REJ521_3_5_7", "REU523", "SPACOM300",
                                                                              "SACO", "RET541_3", "REF610_1", "SPACOM100", 
                                                                              "SPACOM500_600", "REC501", "REC523"}
                                        );
        private Button okButton;
        private Label label1;
        private Label supportedLabel;
        private Button cancelButton;
        private ArrayList conPacks = new ArrayList();
        private ArrayList tools = new ArrayList();
        private ArrayList versions = new ArrayList();
        private TreeNode selectedNode = new TreeNode();
        /// <summary>
        /// Constructors cannot close a form that has not been shown yet, so failures only set this
        /// flag and ConPackManager_Activated closes the form.
        /// </summary>
        private bool initFailed = false;
        private Hashtable usedVersions = new Hashtable();
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Splitter splitter1;
        private System.Windows.Forms.Panel panel2;

        #region constructors
        /// <summary>
        /// Interactive mode with no arguments: every supported tool found in the registry is
        /// listed.
        /// </summary>
        public ConPackManager()
        {
            InitializeComponent();
            resourceManager = new ResourceManager("ConPackManager.Dyn_ConPackManager",
                                                  System.Reflection.Assembly.GetExecutingAssembly());
            try
            {
                // The packages key is opened writable and the tools key read-only. A key that does
                // not exist gives null rather than an exception, and GetConPacks and GetTools then
                // return 0.
                rkConPacksDirKey = Registry.LocalMachine.OpenSubKey(CONPACKSDIRKEY,true);
                rkToolsDirKey = Registry.LocalMachine.OpenSubKey(TOOLSDIRKEY,false);
            }
            catch (Exception e)
            {
                MessageBox.Show(resourceManager.GetString("registryReadFailure")+"\n\n"+Helper.GetInnerErrors(e),
                                resourceManager.GetString("conPackManager"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error
                               );
                this.initFailed = true;
            }

            // A failure does not stop the constructor: SetConPacksToTools and InitGUI still run on
            // whatever lists were filled, and initFailed closes the form once it is activated.
            if (GetTools() < 1)
                this.initFailed = true;
            if (GetConPacks() < 1)
            {
                MessageBox.Show(resourceManager.GetString("noConPacks"),
                                resourceManager.GetString("conPackManager"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                this.initFailed = true;
            }
            // Must run before InitGUI so that every tool already has a package subkey for each
            // package that has versions, and no Version value names a version that was removed.
            SetConPacksToTools();
            InitGUI();
        }

        /// <summary>
        /// Interactive mode for a single tool named on the command line. It does not call GetTools;
        /// it fills tools itself with at most the one matching name.
        /// </summary>
        public ConPackManager(string toolname)
        {
            InitializeComponent();
            resourceManager = new ResourceManager("ConPackManager.Dyn_ConPackManager",
                                                  System.Reflection.Assembly.GetExecutingAssembly());
            try
            {
                rkConPacksDirKey = Registry.LocalMachine.OpenSubKey(CONPACKSDIRKEY,true);
                rkToolsDirKey = Registry.LocalMachine.OpenSubKey(TOOLSDIRKEY,false);
            }
            catch (Exception e)
            {
                MessageBox.Show(resourceManager.GetString("registryReadFailure")+"\n\n"+Helper.GetInnerErrors(e),
                                resourceManager.GetString("conPackManager"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error
                               );
                this.initFailed = true;
            }

            try
            {
                if (rkToolsDirKey != null)
                {
                    ArrayList allTools = new ArrayList();
                    ArrayList correctTools = new ArrayList();
                    // Each subkey name is tested twice: it becomes the single tool only if it
                    // equals the argument and is supported, and every supported name is collected
                    // for the error hint.
                    if (rkToolsDirKey.SubKeyCount > 0)
                    {
                        allTools.AddRange(rkToolsDirKey.GetSubKeyNames());
                        foreach(string s in allTools)
                        {
                            if (s.Equals(toolname) && supportedTools.Contains(s))
                                this.tools.Add(s);
                            if (supportedTools.Contains(s))
                                correctTools.Add(s);
                        }
                    }
                    // No supported tool matched the argument. The message lists the supported
                    // tools actually installed, plus the set_latest_versions switch, as valid
                    // arguments.
                    if (this.tools.Count < 1)
                    {
                        string possibleT="";
                        if (allTools!=null)
                            possibleT=String.Join(", ", (string[])correctTools.ToArray(typeof(string)));
                        MessageBox.Show(resourceManager.GetString("invalidArgument")+"\n\nTry "+possibleT+", set_latest_versions",
                                            resourceManager.GetString("conPackManager"),
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                            this.initFailed = true;
                    }
                }
                else
                {
                    MessageBox.Show(resourceManager.GetString("registryReadFailure"),
                                        resourceManager.GetString("conPackManager"),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                    this.initFailed = true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(resourceManager.GetString("noTools")+"\n\n"+Helper.GetInnerErrors(e),
                                resourceManager.GetString("conPackManager"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                this.initFailed = true;
            }
 
            if (GetConPacks() < 1)
            {
                MessageBox.Show(resourceManager.GetString("noConPacks"),
                                resourceManager.GetString("conPackManager"),
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error
                               );
                this.initFailed = true;
            }
            SetConPacksToTools();
            InitGUI();
        }

        /// <summary>
        /// Non-interactive mode used by Main for "set_latest_versions". It writes the newest
        /// version of each package to each tool, then closes itself on activation. Main only passes
        /// true.
        /// </summary>
        public ConPackManager(bool setLatestVersions)
        {
            if (setLatestVersions)
            {
                InitializeComponent();
                resourceManager = new ResourceManager("ConPackManager.Dyn_ConPackManager",
                                                      System.Reflection.Assembly.GetExecutingAssembly());
                                            
                try
                {
                    // Both keys are read-only here: SetConPacksToTools and SetLatest open their
                    // own writable keys from Registry.LocalMachine and do not write through these
                    // fields.
                    rkConPacksDirKey = Registry.LocalMachine.OpenSubKey(CONPACKSDIRKEY,false);
                    rkToolsDirKey = Registry.LocalMachine.OpenSubKey(TOOLSDIRKEY,false);
                }
                catch (Exception e)
                {
                    MessageBox.Show(resourceManager.GetString("registryReadFailure")+"\n\n"+Helper.GetInnerErrors(e),
                                    resourceManager.GetString("conPackManager"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    this.initFailed = true;
                }
   
                if (GetTools() < 1)
                    this.initFailed = true;
                if (GetConPacks() < 1)
                {
                    MessageBox.Show(resourceManager.GetString("noConPacks"),
                                    resourceManager.GetString("conPackManager"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    this.initFailed = true;
                }
                SetConPacksToTools();
                // Writes the last version after sorting, remote ones included, and overwrites any
                // existing choice (both flags false).
                SetLatest(false,false);
                // Set even when everything succeeded, so that the form Application.Run shows is
                // closed on its first activation and the process ends.
                this.initFailed = true;
            }
        }
        #endregion

        #region methods

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
            // Close disposes a form that has no window, so it runs only while the form is not yet
            // disposed; a second Dispose would call Close again without end.
            if (!this.IsDisposed)
                this.Close();
        }

        /// <summary>
        /// Builds the menus and the bottom panel. panel2 is added first, so with docking applied
        /// from the back of the z-order it fills whatever the bottom-docked splitter and panel1
        /// leave.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ConPackManager));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.fileMenuItem = new System.Windows.Forms.MenuItem();
            this.addMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.exitMenuItem = new System.Windows.Forms.MenuItem();
            this.viewMenuItem = new System.Windows.Forms.MenuItem();
            this.expandMenuItem = new System.Windows.Forms.MenuItem();
            this.collapseMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.latestVersionsMenuItem = new System.Windows.Forms.MenuItem();
            this.latestUncheckedMenuItem = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.helpMenuItem = new System.Windows.Forms.MenuItem();
            this.okButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.supportedLabel = new System.Windows.Forms.Label();
            this.cancelButton = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.fileMenuItem,
                                                                                      this.viewMenuItem,
                                                                                      this.menuItem2,
                                                                                      this.menuItem3});
            // 
            // fileMenuItem
            // 
            this.fileMenuItem.Index = 0;
            this.fileMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this.addMenuItem,
                                                                                         this.menuItem1,
                                                                                         this.exitMenuItem});
            this.fileMenuItem.Text = "File";
            // 
            // addMenuItem
            // 
            this.addMenuItem.Index = 0;
            this.addMenuItem.Text = "Add New Package";
            this.addMenuItem.Click += new System.EventHandler(this.addMenuItem_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.Text = "-";
            // 
            // exitMenuItem
            // 
            this.exitMenuItem.Index = 2;
            this.exitMenuItem.Text = "Exit";
            this.exitMenuItem.Click += new System.EventHandler(this.exitMenuItem_Click);
            // 
            // viewMenuItem
            // 
            this.viewMenuItem.Index = 1;
            this.viewMenuItem.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                         this.expandMenuItem,
                                                                                         this.collapseMenuItem});
            this.viewMenuItem.Text = "View";
            // 
            // expandMenuItem
            // 
            this.expandMenuItem.Index = 0;
            this.expandMenuItem.Text = "Expand All";
            this.expandMenuItem.Click += new System.EventHandler(this.expandMenuItem_Click);
            // 
            // collapseMenuItem
            // 
            this.collapseMenuItem.Index = 1;
            this.collapseMenuItem.Text = "Collapse All";
            this.collapseMenuItem.Click += new System.EventHandler(this.collapseMenuItem_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            this.menuItem2.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.latestVersionsMenuItem,
                                                                                      this.latestUncheckedMenuItem});
            this.menuItem2.Text = "Set Latest";
            // 
            // latestVersionsMenuItem
            // 
            this.latestVersionsMenuItem.Index = 0;
            this.latestVersionsMenuItem.Text = "Set Latest Versions to All";
            this.latestVersionsMenuItem.Click += new System.EventHandler(this.latestVersionsMenuItem_Click);
            // 
            // latestUncheckedMenuItem
            // 
            this.latestUncheckedMenuItem.Index = 1;
            this.latestUncheckedMenuItem.Text = "Set Latest to Unchecked Packages";
            this.latestUncheckedMenuItem.Click += new System.EventHandler(this.latestUncheckedMenuItem_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 3;
            this.menuItem3.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                      this.helpMenuItem});
            this.menuItem3.ShowShortcut = false;
            this.menuItem3.Text = "Help";
            // 
            // helpMenuItem
            // 
            this.helpMenuItem.Index = 0;
            this.helpMenuItem.Shortcut = System.Windows.Forms.Shortcut.F1;
            this.helpMenuItem.Text = "Connectivity Package User's Guide";
            this.helpMenuItem.Click += new System.EventHandler(this.helpMenuItem_Click);
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(152, 80);
            this.okButton.Name = "okButton";
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label1.Location = new System.Drawing.Point(16, 8);
            this.label1.Name = "label1";
            this.label1.TabIndex = 6;
            this.label1.Text = "Supported IEDs";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // supportedLabel
            // 
            this.supportedLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.supportedLabel.BackColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.supportedLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.supportedLabel.Location = new System.Drawing.Point(16, 40);
            this.supportedLabel.Name = "supportedLabel";
            this.supportedLabel.Size = new System.Drawing.Size(300, 23);
            this.supportedLabel.TabIndex = 5;
            this.supportedLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(240, 80);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                                 this.okButton,
                                                                                 this.label1,
                                                                                 this.supportedLabel,
                                                                                 this.cancelButton});
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 395);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(337, 120);
            this.panel1.TabIndex = 7;
            // 
            // splitter1
            // 
            this.splitter1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter1.Location = new System.Drawing.Point(0, 392);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(337, 3);
            this.splitter1.TabIndex = 8;
            this.splitter1.TabStop = false;
            // 
            // panel2
            // 
            this.panel2.AutoScroll = true;
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(337, 392);
            this.panel2.TabIndex = 9;
            // 
            // ConPackManager
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(337, 515);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                                                                           this.panel2,
                                                                           this.splitter1,
                                                                           this.panel1});
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(345, 542);
            this.Name = "ConPackManager";
            this.Text = "Connectivity Package Manager";
            this.Activated += new System.EventHandler(this.ConPackManager_Activated);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        [STAThread]
        static void Main(string[] args) 
        {
            // The result includes this process, so a length above 1 means another instance is
            // already running, and this one exits without showing anything.
            Process [] p = Process.GetProcessesByName("ConPackManager");
            if (p.Length>1) return;
            // Dispatch by argument: none gives the full tree, "set_latest_versions" gives the
            // silent update, any other single word is taken as a tool name, and two or more
            // arguments are rejected.
            if (args.Length==0) 
                Application.Run(new ConPackManager());
            else if (args.Length==1 && args[0].Equals("set_latest_versions"))
                Application.Run(new ConPackManager(true));
            else if (args.Length==1 && !args[0].Equals("set_latest_versions"))
                Application.Run(new ConPackManager(args[0]));
            else
                MessageBox.Show("Could not resolve given arguments.","Connectivity Package Manager",MessageBoxButtons.OK,MessageBoxIcon.Error);
        }

        /// <summary>
        /// Reloads conPacks from the subkey names of the packages key and returns how many there
        /// were. It returns 0 if the key is null. On an exception it shows a message and returns
        /// whatever count was read before the failure.
        /// </summary>
        private int GetConPacks()
        {
            int conPs=0;
            this.conPacks.Clear();
            try
            {
                if (rkConPacksDirKey!=null)
                {
                    // A count of 0 leaves conPacks empty, which the constructors report as
                    // "noConPacks".
                    conPs=rkConPacksDirKey.SubKeyCount;
                    if (conPs >0)
                        conPacks.AddRange(rkConPacksDirKey.GetSubKeyNames());
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(resourceManager.GetString("noConPacks")+"\n\n"+Helper.GetInnerErrors(e),
                                resourceManager.GetString("conPackManager"), 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Error);
            }
            return conPs;
        }

        /// <summary>
        /// Reloads tools with the supported tool subkeys. The value returned is the raw subkey
        /// count read before filtering, so it can be larger than tools.Count.
        /// </summary>
        private int GetTools()
        {
            int toolCount=0;
            this.tools.Clear();
            try
            {
                if (rkToolsDirKey!=null)
                {
                    ArrayList allTools = new ArrayList();
                    toolCount=rkToolsDirKey.SubKeyCount;
                    if (toolCount >0)
                    {
                        allTools.AddRange(rkToolsDirKey.GetSubKeyNames());
                        // The packages key is itself a subkey of the products key, so it is
                        // removed here so it is not taken for a tool.
                        allTools.Remove("SA Connectivity Packages");
                    }
                    foreach(string s in allTools)
                    {
                        if (supportedTools.Contains(s))
                            this.tools.Add(s);
                    }
                }
                else
                {
                    return 0;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(resourceManager.GetString("noTools")+"\n\n"+Helper.GetInnerErrors(e), 
                                resourceManager.GetString("conPackManager"), 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Error);
            }
            return toolCount;
        }

        /// <summary>
        /// Returns the version names, that is the subkey names under the given package. The list is
        /// empty if the package key is missing or has no subkeys. A read error shows a message and
        /// returns the names collected so far.
        /// </summary>
        private ArrayList GetVersions(string cPack)
        {
            ArrayList v = new ArrayList();
            try
            {
                // Path.Combine joins with a backslash, which is also the registry path separator,
                // so it builds "...\SA Connectivity Packages\<cPack>".
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(Path.Combine(CONPACKSDIRKEY,cPack),false);
                if (rk !=null)
                {
                    if (rk.SubKeyCount > 0)
                        v.AddRange(rk.GetSubKeyNames());
                    rk.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(resourceManager.GetString("registryReadFailure")+"\n\n"+Helper.GetInnerErrors(e), 
                                resourceManager.GetString("conPackManager"), 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Error);
            }
            return v;
        }

        /// <summary>
        /// Reconciles each tool's "Connectivity Packages" subkey with the installed packages. It
        /// creates the subkey if needed, adds a subkey for each installed package that has
        /// versions, deletes subkeys of packages that are gone, and clears Version values that name
        /// versions no longer installed.
        /// </summary>
        private void SetConPacksToTools()
        {
            // Refreshes conPacks so the comparison below uses the current registry state, not the
            // list from construction.
            GetConPacks();
            if (tools!=null)
            {
                foreach(string s in this.tools)
                {
                    ArrayList packs=new ArrayList();
                    try
                    {
                        // Opened writable because subkeys may be created or deleted and values
                        // cleared below. Errors are caught per tool, so a failure on one tool does
                        // not skip the others.
                        RegistryKey rkPacks=Registry.LocalMachine.OpenSubKey(Path.Combine(Path.Combine(TOOLSDIRKEY,s),"Connectivity Packages"),true);
                        if (rkPacks==null)
                        {
                            RegistryKey rkTool=Registry.LocalMachine.OpenSubKey(Path.Combine(TOOLSDIRKEY,s),true);
                            rkTool.CreateSubKey("Connectivity Packages");
                            rkPacks=rkTool.OpenSubKey("Connectivity Packages",true);
                            rkTool.Close();
                        }
                        if (rkPacks!=null && rkPacks.GetSubKeyNames()!= null)
                        {
                            packs.AddRange(rkPacks.GetSubKeyNames());
                        }
                        if (conPacks!=null && packs != null)
                        {
                            // A package with no version subkeys gets no subkey under the tool;
                            // SetLatest then skips that pair because it opens only existing
                            // package subkeys.
                            foreach(string conPack in this.conPacks)
                            {
                                if (!(packs.Contains(conPack)) && rkPacks != null)
                                {
                                    ArrayList cPackVersions=new ArrayList(GetVersions(conPack));
                                    if (cPackVersions!=null && cPackVersions.Count > 0)
                                        rkPacks.CreateSubKey(conPack);
                                }
                            }
                            // packs was read before the loop above, so subkeys created in that
                            // loop are not checked here; a new subkey has no Version value yet
                            // anyway.
                            foreach(string pack in packs)
                            {
                                if (!(conPacks.Contains(pack)))
                                {
                                    rkPacks.DeleteSubKey(pack,false);
                                }
                                else
                                {
                                    RegistryKey tmp = rkPacks.OpenSubKey(pack,true);
                                    ArrayList availCPackVersions = new ArrayList(GetVersions(pack));
                                    // A missing value reads as "0". That only leads to DeleteValue
                                    // with throwOnMissing false, which does nothing when the value
                                    // is absent.
                                    if (!availCPackVersions.Contains(tmp.GetValue("Version","0").ToString()))
                                        tmp.DeleteValue("Version",false);
                                    tmp.Close();
                                }
                            }
                        }
                        if (rkPacks != null)
                            rkPacks.Close();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(resourceManager.GetString("registryAccessFailure")+"\n\n"+Helper.GetInnerErrors(e), 
                                        resourceManager.GetString("conPackManager"), 
                                        MessageBoxButtons.OK, 
                                        MessageBoxIcon.Error);
                    }
                }
            }
        }

        private void RegisterEventHandlers()
        {
            // A rebuild calls this again, so the handlers are first taken off to run only once.
            this.treeView.BeforeCheck-=new TreeViewCancelEventHandler(treeView_BeforeCheck);
            this.treeView.MouseDown-=new MouseEventHandler(treeView_MouseDown);
            this.treeView.AfterSelect-=new TreeViewEventHandler(treeView_AfterSelect);
            this.treeView.BeforeCheck+=new TreeViewCancelEventHandler(treeView_BeforeCheck);
            this.treeView.MouseDown+=new MouseEventHandler(treeView_MouseDown);
            this.treeView.AfterSelect+=new TreeViewEventHandler(treeView_AfterSelect);
        }

        /// <summary>
        /// Writes the newest version of every package into each tool's package subkey. onlyLocals
        /// leaves out versions marked Remote, and onlyUnChecked writes only where no Version value
        /// exists yet. Tool/package pairs without a subkey are skipped.
        /// </summary>
        private void SetLatest(bool onlyLocals,bool onlyUnChecked)
        {
            if (tools!= null)
            {
               foreach (string t in tools)
               {
                   foreach (string cp in conPacks)
                   {
                       try
                       {
                           // Null when the tool has no subkey for this package. SetConPacksToTools
                           // creates one only for packages that have versions, so those pairs are
                           // left alone.
                           RegistryKey rkConPack = Registry.LocalMachine.OpenSubKey(Path.Combine(Path.Combine(Path.Combine(TOOLSDIRKEY,t),"Connectivity Packages"),cp),true);
                           if (rkConPack != null)
                           {
                               ArrayList vers = new ArrayList();
                               RegistryKey main = Registry.LocalMachine.OpenSubKey(Path.Combine(CONPACKSDIRKEY,cp),true);
                               vers.AddRange(main.GetSubKeyNames());
                               if (onlyLocals)
                               {
                                   // The loop runs over a copy because removing from vers while
                                   // enumerating vers would throw InvalidOperationException.
                                   ArrayList tmpV = new ArrayList(vers);
                                   foreach(string v in tmpV)
                                   {
                                       RegistryKey tmpR = main.OpenSubKey(v,false);
                                       if (tmpR.GetValue("Remote","false").ToString().ToUpper().Equals("TRUE"))
                                           vers.Remove(v);
                                       tmpR.Close();
                                   }
                               }
                               // Sorted by version number, so "10.0" comes after "9.0" and the
                               // last name is the newest.
                               vers.Sort(new VersionComparer());
                               if (vers.Count > 0)
                               {
                                    // Example: with versions "1.0" and "2.0" and onlyUnChecked
                                    // false, "2.0" is written over any earlier choice. With
                                    // onlyUnChecked true, it is written only if Version is absent.
                                    if (!onlyUnChecked)
                                       rkConPack.SetValue("Version",vers[vers.Count-1]);
                                   else if (rkConPack.GetValue("Version")==null)
                                       rkConPack.SetValue("Version",vers[vers.Count-1]);
                               }
                               main.Close();
                               rkConPack.Close();
                           }
                       }
                       catch (Exception e)
                       {
                           MessageBox.Show(resourceManager.GetString("registryAccessFailure")+"\n\n"+Helper.GetInnerErrors(e),
                                           resourceManager.GetString("conPackManager"), 
                                           MessageBoxButtons.OK, 
                                           MessageBoxIcon.Error);
                       }
                   }
               }
            }
        }

        /// <summary>
        /// Changes only the check marks in the tree; nothing reaches the registry until OK runs
        /// setTreeRegister. BeginUpdate and EndUpdate avoid a repaint for each of the many check
        /// changes.
        /// </summary>
        private void CheckLatest(bool onlyUnChecked)
        {
            TreeNodeCollection nodeColl = this.treeView.Nodes;
            this.treeView.BeginUpdate();
            foreach(TreeNode n in nodeColl)
                CheckLeaves(n, onlyUnChecked);
            this.treeView.EndUpdate();
        }

        /// <summary>
        /// Walks the tree recursively and returns the number of checked leaves below node that were
        /// kept. A checked leaf is kept (returns 1) only when onlyUnChecked is true; otherwise it
        /// is unchecked and counts 0.
        /// </summary>
        private int CheckLeaves(TreeNode node, bool onlyUnChecked)
        {
            int checkedLeaf=0;
            if (node.Nodes.Count == 0 && node.Checked)
            {   
                if (!onlyUnChecked)
                {
                    node.Checked=false;
                    return 0;
                }
                else
                    return 1;
            }
            if (node.Nodes.Count!=0)
            {
                // At tool level each child is a package. The counter adds up the leaves kept
                // inside the current package, so a package with none gets its last child checked.
                foreach(TreeNode childNode in node.Nodes)
                {
                    checkedLeaf+=CheckLeaves(childNode, onlyUnChecked);
                    // Example: with onlyUnChecked true, a package whose versions are all unchecked
                    // returns 0, so its last child becomes checked, while a package with a checked
                    // version returns 1 and is left alone. With onlyUnChecked false, every leaf
                    // returns 0, so each package ends with only its last child checked.
                    if (childNode.Nodes.Count > 0 && checkedLeaf <1)
                    {
                        childNode.LastNode.Checked=true;
                    }
                    // Resets after each package, so a checked version in one package does not
                    // count for the next package.
                    if (childNode.Nodes.Count > 0)
                        checkedLeaf=0;
                }
            }
            return checkedLeaf;
        }

        /// <summary>
        /// Removes the child controls from the highest index down, so each removal leaves the lower
        /// indexes valid. Then it clears all nodes so that InitGUI's empty-tree check adds fresh
        /// tool nodes.
        /// </summary>
        private void FlushGUI()
        {
            for(int i = this.treeView.Controls.Count; i > 0; i--)
                this.treeView.Controls.RemoveAt(i - 1);
            this.treeView.Nodes.Clear();
        }
        
        /// <summary>
        /// Shows in supportedLabel the text of the "Supported" file in the selected version's
        /// "Path" folder. The label is left empty if the key, the value or the file is missing, or
        /// if reading fails.
        /// </summary>
        private void SetSupportedLabel(TreeNode tn)
        {
            RegistryKey rkCpacks=null;
            RegistryKey rkPackDir=null;
            string cpFileName="";
            string cpText="";
            bool notCheck=false;
            string name="";
            // " [Remote]" is 9 characters, so "2.1 [Remote]" becomes "2.1". The > 0 test requires
            // the marker not to be at the start of the text.
            if (tn.Text.LastIndexOf("[Remote]")>0)
                name=tn.Text.Substring(0,tn.Text.Length-9);
            else
                name=tn.Text;
            try
            {
                // The parent's Tag holds the package's registry name, which may differ from its
                // displayed text.
                rkPackDir=Registry.LocalMachine.OpenSubKey(Path.Combine(CONPACKSDIRKEY,tn.Parent.Tag.ToString()),false);
                if (rkPackDir!=null)
                {
                    rkCpacks=rkPackDir.OpenSubKey(name);
                    if (rkCpacks != null)
                    {
                        // Without a Path value, cpFileName stays empty and the File.Exists test
                        // below fails, so the label is cleared.
                        if (rkCpacks.GetValue("Path") != null)
                            cpFileName=Path.Combine(rkCpacks.GetValue("Path").ToString(),"Supported");
                    }
                    else
                    {
                        this.supportedLabel.Text="";
                        notCheck=true;
                    }
                }
                else
                {
                    this.supportedLabel.Text="";
                    notCheck=true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(resourceManager.GetString("registryAccessFailure")+"\n\n"+Helper.GetInnerErrors(e), 
                                resourceManager.GetString("conPackManager"), 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Error);
                notCheck=true;
            }
            if (File.Exists(cpFileName) && !notCheck)
            {
                try
                {
                    // The lines are joined with no separator, so a file with several lines shows
                    // as one run of text in the single-line label.
                    using (StreamReader sr = new StreamReader(cpFileName))
                    {
                        String line;
                        while ((line = sr.ReadLine()) != null) 
                            cpText += line;
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(resourceManager.GetString("readFailure")+"\n\n"+Helper.GetInnerErrors(e), 
                                    resourceManager.GetString("conPackManager"), 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Error);
                }
            }
            else
            {
                cpText="";
            }
            this.supportedLabel.Text=cpText;
        }

        /// <summary>
        /// Returns everything up to and including the last backslash: "C:\a\b.msi" gives "C:\a\".
        /// It returns null when there is no backslash.
        /// </summary>
        private string GetPathFromFileName(string fileName)
        {
            string[] words = fileName.Split('\\');
            if (words.Length>1)
            {
                return String.Join("\\",words,0,words.Length-1)+"\\";
            }
            return null;
        }

        /// <summary>
        /// Split always gives at least one element, so this returns the text after the last
        /// backslash ("C:\a\b.msi" gives "b.msi"), or the whole string if there is no backslash.
        /// </summary>
        private string GetFileNameFromPath (string path)
        {
           string[] words = path.Split('\\');
            if (words.Length>0)
            {
                return  words[words.Length-1];
            }
            return null;
        }

        /// <summary>
        /// Builds one top-level node per tool, with children from TreeViewGUI. It is called at
        /// construction and again after FlushGUI when a package has been installed.
        /// </summary>
        private void InitGUI()
        {
            if (tools != null)
            {
                TreeViewGUI guiTV = new TreeViewGUI(conPacks,tools);
                TreeNode [] toolGUI = new TreeNode[tools.Count];
                int toolCtr=0;

                this.treeView.CheckBoxes = true; 
                this.treeView.Name = "treeView";
                this.treeView.Size = new System.Drawing.Size(0, 360);
                this.treeView.BackColor=System.Drawing.SystemColors.ControlLight;
                this.treeView.Dock=System.Windows.Forms.DockStyle.Fill;
                this.panel2.Controls.Add(this.treeView);
                this.supportedLabel.Visible = true;
                foreach(string t in tools)
                {
                    string toolName="";
                    try
                    {
                        // The display name comes from the tool's "ProductName" value, with the
                        // subkey name as default. Any read error also falls back to the subkey
                        // name.
                        RegistryKey rkToolsName=this.rkToolsDirKey.OpenSubKey(t,false);
                        toolName=rkToolsName.GetValue("ProductName",t).ToString();
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(resourceManager.GetString("registryReadFailure")+"\n\n"+Helper.GetInnerErrors(e),
                                        resourceManager.GetString("conPackManager"), 
                                        MessageBoxButtons.OK, 
                                        MessageBoxIcon.Error);
                        toolName=t;
                    }
                    // Tag keeps the registry name. setTreeRegister and SetLatest build key paths
                    // from Tag, never from the displayed text.
                    TreeNode tool=new TreeNode(toolName,guiTV.CreateNewTreeTool(t));
                    tool.Tag=t;
                    toolGUI[toolCtr]=tool;
                    toolCtr++;
                }
                // Adds nodes only to an empty tree, so calling this again without FlushGUI does
                // not duplicate the tools.
                if (treeView.Nodes.Count == 0)
                    treeView.Nodes.AddRange(toolGUI);
                if (treeView.Nodes.Count == 0)
                {
                    // During construction the form is not shown yet: initFailed closes it on activation.
                    if (this.IsHandleCreated)
                        this.Close();
                    this.initFailed=true;
                }
            }
            // Runs on every call, including each rebuild after a package is installed.
            RegisterEventHandlers();
        
        }

        /// <summary>
        /// Writes the whole tree to the registry. It returns 1 unconditionally, so okButton_Click
        /// always closes the form afterwards.
        /// </summary>
        private int SetCorrectConPacks()
        {
            TreeNodeCollection nodeColl = this.treeView.Nodes;
            foreach(TreeNode n in nodeColl)
                setTreeRegister(n);
            return 1;
        }
        
        /// <summary>
        /// Mirrors CheckLeaves. A checked leaf writes its version to its tool's package subkey and
        /// returns 1. Each package with no checked leaf has its subkey deleted from the tool.
        /// </summary>
        private int setTreeRegister(TreeNode node)
        {
            int ret=0;
            if (node.Nodes.Count == 0 && node.Checked)
            {   
                try
                {
                    // The path is the grandparent's Tag (the tool), then "Connectivity Packages",
                    // then the parent's Tag (the package).
                    RegistryKey rkVersion = Registry.LocalMachine.OpenSubKey(Path.Combine(Path.Combine(Path.Combine(TOOLSDIRKEY,node.Parent.Parent.Tag.ToString()),"Connectivity Packages"),node.Parent.Tag.ToString()),true);
                    if (rkVersion !=null)
                    {
                        string setValue="";
                        // Strips the 9-character " [Remote]" marker so that the stored value is
                        // the version subkey name.
                        if (node.Text.LastIndexOf("[Remote]")>0)
                            setValue=node.Text.Substring(0,node.Text.Length-9);
                        else
                            setValue=node.Text;
                        rkVersion.SetValue("Version",setValue);
                    }
                    else
                    {
                        // The package subkey is missing, so it is created under the tool's
                        // "Connectivity Packages" key before Version is set.
                        rkVersion=Registry.LocalMachine.OpenSubKey(Path.Combine(Path.Combine(TOOLSDIRKEY,node.Parent.Parent.Tag.ToString()),"Connectivity Packages"),true);
                        if (rkVersion != null)
                        {   
                            rkVersion.CreateSubKey(node.Parent.Tag.ToString());
                            RegistryKey tmp=rkVersion.OpenSubKey(node.Parent.Tag.ToString(),true);
                            string setValue="";
                            if (node.Text.LastIndexOf("[Remote]")>0)
                                setValue=node.Text.Substring(0,node.Text.Length-9);
                            else
                                setValue=node.Text;
                            tmp.SetValue("Version",setValue);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(resourceManager.GetString("registryAccessFailure")+"\n\n"+Helper.GetInnerErrors(e), 
                                    resourceManager.GetString("conPackManager"), 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Error);
                }
                return 1;
            }
            // At tool level ret adds up the checked leaves of the current package, as in
            // CheckLeaves.
            if (node.Nodes.Count!=0)
            {
                foreach(TreeNode childNode in node.Nodes)
                {
                    ret+=setTreeRegister(childNode);
                    // A package with no checked version is removed from the tool. childNode.Parent
                    // is the tool node, so its Tag gives the tool key.
                    if (childNode.Nodes.Count>0 && ret <1)
                    {
                        RegistryKey rkVDelete = Registry.LocalMachine.OpenSubKey(Path.Combine(Path.Combine(TOOLSDIRKEY,childNode.Parent.Tag.ToString()),"Connectivity Packages"),true);
                        rkVDelete.DeleteSubKey(childNode.Tag.ToString(),false);
                    }
                    // Resets the counter so each package is judged only by its own leaves.
                    if (childNode.Nodes.Count > 0)
                        ret=0;
                }
            }
            return ret;

        }
       #endregion

        #region eventhandlers
        /// <summary>
        /// Closes without writing anything, so the check marks in the tree are discarded.
        /// </summary>
        private void cancelButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Writes the tree to the registry first, then closes.
        /// </summary>
        private void okButton_Click(object sender, System.EventArgs e)
        {
            if (SetCorrectConPacks() > 0)
                this.Close();
        }

        private void latestVersionsMenuItem_Click(object sender, System.EventArgs e)
        {
            CheckLatest(false);
        }

        private void latestUncheckedMenuItem_Click(object sender, System.EventArgs e)
        {
            CheckLatest(true);
        }

        /// <summary>
        /// Lets the user pick an .msi file, runs it and waits for it to finish. If it ran, the
        /// package list is re-read and the tree is rebuilt so that the new package appears.
        /// </summary>
        private void addMenuItem_Click(object sender, System.EventArgs e)
        {
            bool abort=false;
            OpenFileDialog newfile = new OpenFileDialog();
            DialogResult dRes=DialogResult.Cancel;

            newfile.CheckFileExists=true;
            newfile.Multiselect=false;
            newfile.Filter="Connectivity packages (*.msi)|*.msi|All files (*.*)|*.*";
            dRes=newfile.ShowDialog();
            if (dRes==DialogResult.OK)
            {
                // The filter still allows "All files", so the extension is checked here in a
                // case-insensitive way ("Setup.MSI" passes).
                if (!(Path.GetExtension(newfile.FileName).ToUpper().Equals(".MSI")))
                {
                    MessageBox.Show(resourceManager.GetString("selectedFileNotValid")+"\n\n"+newfile.FileName, resourceManager.GetString("conPackManager"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    abort=true;
                    return;
                }
                try 
                { 
                    // StartInfo.FileName is the .msi itself, so the shell opens it with its
                    // associated installer. A file that cannot be started throws Win32Exception.
                    Process process = new Process(); 
                    process.StartInfo.FileName= newfile.FileName;
                    process.Start();
                    // Waits so that the installer's registry entries exist before GetConPacks
                    // reads them below.
                    process.WaitForExit();
                }
                catch(System.ComponentModel.Win32Exception we)
                {
                    MessageBox.Show(resourceManager.GetString("selectedFileNotValid")+"\n\n"+we.Message, resourceManager.GetString("conPackManager"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    abort=true;
                }
            }
            else
                abort=true;

            // Rebuilds only after an installer actually ran; cancelling the dialog or choosing a
            // rejected file leaves the tree unchanged.
            if (!abort)
            {
                GetConPacks();
                FlushGUI();
                InitGUI();
            }
                
        }

        private void exitMenuItem_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the manual given by the selected version's "ManualLocation" value with its
        /// associated program. With no version leaf selected, or if the lookup fails, no existing
        /// file is found and usage hints are shown instead.
        /// </summary>
        private void helpMenuItem_Click(object sender, System.EventArgs e)
        {
            RegistryKey dirCP = null;
            RegistryKey product = null;
            string fileName="";
            // Only a node without children (a version) is looked up; for a tool or package node
            // fileName is not filled in.
            if (this.treeView.SelectedNode != null && this.treeView.SelectedNode.Nodes.Count <= 0)
            {
                try
                {
                    dirCP=rkConPacksDirKey.OpenSubKey(this.treeView.SelectedNode.Parent.Tag.ToString(),false);
                    // Removes the " [Remote]" marker so that the text matches the version subkey
                    // name.
                    product=dirCP.OpenSubKey(this.treeView.SelectedNode.Text.Replace(" [Remote]",""),false);
                    fileName=product.GetValue("ManualLocation","").ToString();
                }
                catch (Exception e2)
                {
                    MessageBox.Show(resourceManager.GetString("registryReadFailure")+"\n\n"+Helper.GetInnerErrors(e2), 
                                    resourceManager.GetString("conPackManager"), 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Error);
                }
            }
            // Covers a missing selection, a failed lookup, an absent value and a path that does
            // not exist: in each case an information message is shown instead.
            if (!File.Exists(fileName))
            {
                MessageBox.Show(resourceManager.GetString("helpUsage")+"\n"+resourceManager.GetString("helpDocument"), 
                                resourceManager.GetString("conPackManager"), 
                                MessageBoxButtons.OK, 
                                MessageBoxIcon.Information);
            }
            else
            {
                try 
                { 
                    // Does not wait for the viewer, so the form stays usable while the manual is
                    // open.
                    Process process = new Process(); 
                    process.StartInfo.FileName=fileName;
                    process.Start();
                }
                catch(System.ComponentModel.Win32Exception we)
                {
                    MessageBox.Show(resourceManager.GetString("noOpen")+"\n\n"+we.Message, 
                                    resourceManager.GetString("conPackManager"), 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Error);
                }
            }
        }

        private void expandMenuItem_Click(object sender, System.EventArgs e)
        {
            treeView.ExpandAll();
        }

        private void collapseMenuItem_Click(object sender, System.EventArgs e)
        {
            treeView.CollapseAll();
        }

        /// <summary>
        /// Makes checking behave like a radio group per package: inner nodes cannot be checked, and
        /// checking a version unchecks its siblings first.
        /// </summary>
        private void treeView_BeforeCheck(object sender, System.Windows.Forms.TreeViewCancelEventArgs e)
        {
            // Check changes made in code (CheckLeaves, setting Checked below) raise this event
            // with TreeViewAction.Unknown and pass straight through, so the sibling unchecking
            // here does not trigger itself again.
            if (e.Action!=TreeViewAction.Unknown)
            {
                // Tool and package nodes keep their check state; only leaves can be checked by the
                // user.
                if (e.Node.Nodes.Count > 0)
                {
                    e.Cancel=true;
                    return;
                }
                // The node is checked now, so this click unchecks it; that is allowed and leaves
                // the package with no version, which setTreeRegister later removes from the tool.
                if (e.Node.Checked)
                    return;
                // Clears every sibling before the new check goes in, so at most one version per
                // package is checked.
                foreach(TreeNode tn in e.Node.Parent.Nodes)
                {
                    if (tn.Checked)
                        tn.Checked=false;
                }
            }
        }

        /// <summary>
        /// Records the node under the cursor in selectedNode. The exact type test sets it to null
        /// for any type derived from TreeNode, and a click on empty space leaves the previous value
        /// in place.
        /// </summary>
        private void treeView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this.treeView.GetNodeAt(e.X,e.Y)!=null)
            {
                if (this.treeView.GetNodeAt(e.X,e.Y).GetType()==typeof(System.Windows.Forms.TreeNode))
                    this.selectedNode=this.treeView.GetNodeAt(e.X,e.Y);
                else
                    this.selectedNode=null;
            }
        }

        /// <summary>
        /// Only a node with a grandparent (a version leaf) gets supported-IED text; selecting a
        /// tool or package node, or clearing the selection, empties the label.
        /// </summary>
        private void treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (this.treeView.SelectedNode!=null)
            {
                if (this.treeView.SelectedNode.Parent!=null)
                {
                    if (this.treeView.SelectedNode.Parent.Parent!=null)
                        SetSupportedLabel(this.treeView.SelectedNode);
                    else
                        this.supportedLabel.Text="";
                }
                else
                    this.supportedLabel.Text="";
            }
            else
                this.supportedLabel.Text="";
        }

        /// <summary>
        /// Closes as soon as the form is shown if any constructor step set initFailed, and always
        /// in set_latest_versions mode.
        /// </summary>
        private void ConPackManager_Activated(object sender, System.EventArgs e)
        {
            if (this.initFailed)
                this.Close();
        }
        #endregion
    }
}
