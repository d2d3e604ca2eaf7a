/*
 * Exercises the connectivity-package editor form against the machine registry. Most tests first
 * restore the seeded version choices, then build the form, reach its private tree view, label and
 * handlers through reflection, and check either the tree's nodes and ticks or the registry values
 * the form leaves behind. The helpers find a package node by the tool and package tags on the
 * first two tree levels and list which version leaves are ticked. All tests share one registry, so
 * they depend on the assembly-wide switch that stops xUnit from running them in parallel.
 */
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Runs on the registry that MONO_REGISTRY_PATH points at: a fresh copy of stubs/registry.
    public class ConPackManagerTests
    {
        /// <summary>
        /// Root of the per-tool keys under HKLM. The trailing backslash lets a tool name be
        /// appended directly, and the same root also holds the installed versions under its
        /// package-versions key.
        /// </summary>
        const string Products = @"Software\DRAVEVIO\Products\";

        /// <summary>
        /// Reads a private instance field by name. A misspelt name makes GetField return null, and
        /// the call then fails with NullReferenceException rather than a clearer error.
        /// </summary>
        static object Get(object o, string field)
        {
            return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>
        /// Invokes a private instance method so tests can drive handlers and helpers without
        /// showing the form. Exceptions thrown inside come back wrapped in
        /// TargetInvocationException.
        /// </summary>
        static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>
        /// Opens a tool's chosen-package key as writable. A null result means the key is absent,
        /// which several asserts use to show that a package was dropped.
        /// </summary>
        static RegistryKey UsedPack(string tool, string pack)
        {
            return Registry.LocalMachine.OpenSubKey(Products + tool + @"\Connectivity Packages\" + pack, true);
        }

        // Puts back the seed's choices: PCM600 uses ref541_3_5 1.0, nothing else is chosen.
        static void ResetChoices()
        {
            // CreateSubKey opens or creates, so the keys come back even after an earlier test
            // deleted them. DeleteValue with false ignores a Version value that is already gone.
            foreach (string tool in new[] { "PCM600", "COM_610" })
            {
                RegistryKey packs = Registry.LocalMachine.CreateSubKey(Products + tool + @"\Connectivity Packages");
                foreach (string pack in new[] { "ref541_3_5", "rem543_5", "rex521" })
                    packs.CreateSubKey(pack).DeleteValue("Version", false);
            }
            // Only this one choice is seeded, so any other tick a test sees was set by the form
            // itself.
            UsedPack("PCM600", "ref541_3_5").SetValue("Version", "1.0");
        }

        // Installs one more version of a package while body runs.
        static void WithVersion(string pack, string version, System.Action body)
        {
            // Installed versions sit under a shared key with one subkey per version, apart from
            // the per-tool choices.
            string versions = Products + @"SA Connectivity Packages\" + pack;
            // The handle is closed at once because only the key's existence matters.
            Registry.LocalMachine.CreateSubKey(versions + @"\" + version).Close();
            // The finally block removes the added version even when an assert inside body fails,
            // so later tests see only the seeded versions.
            try { body(); }
            finally { Registry.LocalMachine.OpenSubKey(versions, true).DeleteSubKey(version); }
        }

        /// <summary>
        /// Both Tags must match. The result is null when the pair is not in the tree, as happens
        /// for a tool that a single-tool form leaves out.
        /// </summary>
        static TreeNode Pack(TreeView tree, string tool, string pack)
        {
            foreach (TreeNode t in tree.Nodes)
                foreach (TreeNode p in t.Nodes)
                    if ((string)t.Tag == tool && (string)p.Tag == pack)
                        return p;
            return null;
        }

        /// <summary>
        /// Joins the text of every checked leaf with commas, in tree order. Null, not an empty
        /// string, means no leaf is ticked.
        /// </summary>
        static string Ticked(TreeNode pack)
        {
            string ticked = null;
            foreach (TreeNode leaf in pack.Nodes)
                if (leaf.Checked)
                    ticked = ticked == null ? leaf.Text : ticked + "," + leaf.Text;
            return ticked;
        }

        [Fact]
        public void C1_EditorShowsToolsPackagesAndVersionInUseAfterSync()
        {
            ResetChoices();
            // Adds a package key outside the seeded set and a version value of 9.9 that the seed
            // never installs. After the form is disposed, the asserts expect the extra key gone
            // and the bad value cleared while that package key stays.
            Registry.LocalMachine.CreateSubKey(Products + @"PCM600\Connectivity Packages\retired_pack");
            UsedPack("PCM600", "rex521").SetValue("Version", "9.9");

            using (var form = new ConPackManager.ConPackManager())
            {
                var tree = (TreeView)Get(form, "treeView");
                // One node is expected for each of the two seeded tools.
                Assert.Equal(2, tree.Nodes.Count);
                // A tool node's Text is a display name, while its Tag holds the registry key name.
                Assert.Equal("PCM600 Engineering Tool", Pack(tree, "PCM600", "rex521").Parent.Text);
                TreeNode pack = Pack(tree, "PCM600", "ref541_3_5");
                Assert.Equal("REF541/543/545 Connectivity Package 3.0", pack.Text);
                // Versions are listed in ascending order, and the remote one carries a suffix.
                Assert.Equal(new[] { "1.0", "2.1", "3.0 [Remote]" }, new[] { pack.Nodes[0].Text, pack.Nodes[1].Text, pack.Nodes[2].Text });
                Assert.Equal("1.0", Ticked(pack));
                // The second tool has no seeded choice, so none of its leaves are ticked.
                Assert.Null(Ticked(Pack(tree, "COM_610", "ref541_3_5")));
            }
            // These checks run after dispose, so they see whatever the form wrote while it was
            // built and closed.
            Assert.Null(UsedPack("PCM600", "retired_pack"));
            Assert.Null(UsedPack("PCM600", "rex521").GetValue("Version"));
            Assert.NotNull(UsedPack("COM_610", "rex521"));
        }

        [Fact]
        public void C2_EditorForOneToolShowsThatToolAlone()
        {
            ResetChoices();
            // The string argument is a tool key name. Only that tool's node is built, and it still
            // lists all three seeded packages.
            using (var form = new ConPackManager.ConPackManager("COM_610"))
            {
                var tree = (TreeView)Get(form, "treeView");
                Assert.Single(tree.Nodes);
                Assert.Equal("COM_610", tree.Nodes[0].Tag);
                Assert.Equal(3, tree.Nodes[0].Nodes.Count);
            }
        }

        [Fact]
        public void C3_SetLatestVersionsWritesNewestVersionRemoteIncluded()
        {
            ResetChoices();
            // The bool constructor is expected to write the newest version of every package for
            // both tools, with no UI shown. The extra 10.0 proves that "newest" is decided by
            // number: as ordinal text, 10.0 sorts before 2.0.
            WithVersion("rem543_5", "10.0", () => { using (new ConPackManager.ConPackManager(true)) { } });
            foreach (string tool in new[] { "PCM600", "COM_610" })
            {
                // The registry gets the plain version number, without the remote suffix shown in
                // the tree.
                Assert.Equal("3.0", UsedPack(tool, "ref541_3_5").GetValue("Version"));
                Assert.Equal("10.0", UsedPack(tool, "rem543_5").GetValue("Version"));
                Assert.Equal("1.1", UsedPack(tool, "rex521").GetValue("Version"));
            }
        }

        [Fact]
        public void C4_SetLatestTicksNewestLeaf_UncheckedKeepsExistingTick()
        {
            ResetChoices();
            using (var form = new ConPackManager.ConPackManager())
            {
                var tree = (TreeView)Get(form, "treeView");
                // With true, a package that already has a tick keeps it (the seeded 1.0), while
                // packages without one get their newest leaf.
                Call(form, "CheckLatest", true);
                Assert.Equal("1.0", Ticked(Pack(tree, "PCM600", "ref541_3_5")));
                Assert.Equal("3.0 [Remote]", Ticked(Pack(tree, "COM_610", "ref541_3_5")));
                Assert.Equal("1.1", Ticked(Pack(tree, "PCM600", "rex521")));

                // With false, the newest leaf replaces the existing tick.
                Call(form, "CheckLatest", false);
                Assert.Equal("3.0 [Remote]", Ticked(Pack(tree, "PCM600", "ref541_3_5")));
            }
            WithVersion("rem543_5", "10.0", () =>
            {
                using (var form = new ConPackManager.ConPackManager())
                {
                    Call(form, "CheckLatest", false);
                    Assert.Equal("10.0", Ticked(Pack((TreeView)Get(form, "treeView"), "PCM600", "rem543_5")));
                }
            });
        }

        [Fact]
        public void C5_OkWritesTickedVersionAndDropsPackageWithoutTick()
        {
            ResetChoices();
            using (var form = new ConPackManager.ConPackManager())
            {
                var tree = (TreeView)Get(form, "treeView");
                // Unticks the seeded choice, ticks the second version of another package, and
                // ticks a version for the second tool. The OK handler then writes each ticked
                // version and deletes the key of every package left unticked.
                Pack(tree, "PCM600", "ref541_3_5").Nodes[0].Checked = false;
                Pack(tree, "PCM600", "rem543_5").Nodes[1].Checked = true;
                Pack(tree, "COM_610", "ref541_3_5").Nodes[0].Checked = true;
                Call(form, "okButton_Click", null, System.EventArgs.Empty);
            }
            Assert.Equal("2.0", UsedPack("PCM600", "rem543_5").GetValue("Version"));
            Assert.Null(UsedPack("PCM600", "ref541_3_5"));
            Assert.Null(UsedPack("PCM600", "rex521"));
            Assert.Equal("1.0", UsedPack("COM_610", "ref541_3_5").GetValue("Version"));
        }

        [Fact]
        public void C6_TickingKeepsOneVersionPerPackageAndRefusesOtherNodes()
        {
            ResetChoices();
            using (var form = new ConPackManager.ConPackManager())
            {
                var tree = (TreeView)Get(form, "treeView");
                TreeNode pack = Pack(tree, "PCM600", "ref541_3_5");
                // Builds three cancellable mouse check events aimed at a package, a tool and a
                // version leaf. Only the leaf may be checked.
                var onPack = new TreeViewCancelEventArgs(pack, false, TreeViewAction.ByMouse);
                var onTool = new TreeViewCancelEventArgs(pack.Parent, false, TreeViewAction.ByMouse);
                var onLeaf = new TreeViewCancelEventArgs(pack.Nodes[1], false, TreeViewAction.ByMouse);
                Call(form, "treeView_BeforeCheck", tree, onPack);
                Call(form, "treeView_BeforeCheck", tree, onTool);
                Call(form, "treeView_BeforeCheck", tree, onLeaf);
                Assert.True(onPack.Cancel);
                Assert.True(onTool.Cancel);
                Assert.False(onLeaf.Cancel);
                // A null result shows the handler cleared the seeded tick at index 0 to keep one
                // tick per package. The handler does not set Checked on the target leaf itself.
                Assert.Null(Ticked(pack));
            }
        }

        [Fact]
        public void C7_SelectingVersionShowsItsSupportedText()
        {
            ResetChoices();
            using (var form = new ConPackManager.ConPackManager())
            {
                var tree = (TreeView)Get(form, "treeView");
                // Selects the remote version leaf and calls the select handler directly with that
                // node.
                tree.SelectedNode = Pack(tree, "PCM600", "ref541_3_5").Nodes[2];
                Call(form, "treeView_AfterSelect", tree, new TreeViewEventArgs(tree.SelectedNode));
                Assert.Equal("REF541, REF543 and REF545 feeder terminals, version 3.0", ((Label)Get(form, "supportedLabel")).Text);

                // A tool node has no supported text, so the label should be empty.
                tree.SelectedNode = tree.Nodes[0];
                Call(form, "treeView_AfterSelect", tree, new TreeViewEventArgs(tree.SelectedNode));
                Assert.Equal("", ((Label)Get(form, "supportedLabel")).Text);
            }
        }
    
        [Fact]
        public void C10_ExpandAllAndCollapseAll()
        {
            // There is no reset here because only the tree's expand state is checked. Expand must
            // open both the package and its tool node, and collapse must close both.
            using (var form = new ConPackManager.ConPackManager())
            {
                var tree = (TreeView)Get(form, "treeView");
                TreeNode pack = Pack(tree, "PCM600", "rex521");
                Call(form, "expandMenuItem_Click", null, System.EventArgs.Empty);
                Assert.True(pack.IsExpanded && pack.Parent.IsExpanded);
                Call(form, "collapseMenuItem_Click", null, System.EventArgs.Empty);
                Assert.False(pack.IsExpanded || pack.Parent.IsExpanded);
            }
        }
    }
}
