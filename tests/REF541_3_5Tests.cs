/*
 * Tests a device object type and its import helper inside a small host. The constructor builds a
 * functional structure of area, station and a bay that carries a protocol name, then creates the
 * device object under that bay. The tests check the type's description, caption, browsable
 * properties and verbs. They also drive the import's private methods through reflection to read a
 * function list, generate child objects from a description file and look up the protocol from the
 * object's parents. The last test covers the enumerated-value converter and list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using DRAVEVIO.PCM.Data;
using DRAVEVIO.PCM.Data.EnumTypes;
using DRAVEVIO.PCM.Host;
using DRAVEVIO.PCM.ObjectTypes.FI;
using DRAVEVIO.PCM.ObjectTypes.FI.REF;
using Xunit;

namespace Tests
{
    // The host's part is done by the stand-in in stubs/PCM, as the example does it.
    public class REF541_3_5Tests
    {
        readonly REF541_3_5 type = new REF541_3_5();
        readonly Structure functional = new Structure(DataStructureType.Functional);
        readonly Kernel kernel;
        readonly NavigatorStructureObject dongle;
        readonly NavigatorStructureObject ied;

        /// <summary>
        /// The path is resolved from the folder of the assembly holding Import, so it does not
        /// depend on the working directory.
        /// </summary>
        static readonly string Blocks = Path.Combine(Path.GetDirectoryName(typeof(Import).Assembly.Location),
            "Common", "Communication Description", "IEC61850", "en");

        public REF541_3_5Tests()
        {
            kernel = new Kernel(new Navigator(functional));
            kernel.AddTool("SCLImport", new SCLImportTool());
            NavigatorStructureObject area = functional.CreateObject(null, "Area", DataStructureObjectType.Area, kernel);
            NavigatorStructureObject station = functional.CreateObject(area, "Station", DataStructureObjectType.Station, kernel);
            dongle = functional.CreateObject(station, "IEC61850 Dongle", DataStructureObjectType.Bay, kernel);
            // The bay gets a ProtocolName property in the default table, and GetProtocol is
            // expected to find it by walking up from the device.
            dongle.Dso.CreatePropertySpec(new PropertySpec("ProtocolName", typeof(string)), DataStructureObject.DefaultTable, "IEC61850");
            // Creating the object from the type lets the type set the default caption that P2
            // checks.
            ied = functional.CreateObject(dongle, type, kernel);
        }

        static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        [Fact]
        public void P1_DescribesItselfWithResourcesAndIcon()
        {
            Assert.Equal("Feeder terminal REF541, REF543 or REF545", type.Description);
            Assert.Equal("Hardware", type.Group);
            // Properties are looked up by name in the collection GetProperties returns for this
            // object.
            Assert.Equal("Hardware", type.GetProperties(ied)["IEDType"].Category);
            Assert.Equal(16, type.Icon.Width);
        }

        [Fact]
        public void P2_CreatedObjectIsCaptionedWithTypeAndRevision()
        {
            Assert.Equal("REF543 revision H", ied.Caption);
        }

        [Fact]
        public void P3_IedTypeChangeMakesOnlyMatchingRevisionBrowsable()
        {
            // The change goes through the structure so the type's change handling runs. Afterwards
            // only the revision property for the chosen variant should stay browsable.
            functional.ChangeProperty(ied, "IEDType", REF541_3_5.REFType.REF541R);

            var browsable = new ArrayList();
            foreach (PropertySpec ps in ((PropertyBag)ied.Dso.GetPropertyTable()).Properties)
                foreach (Attribute a in ps.Attributes)
                    if (a is BrowsableAttribute && ((BrowsableAttribute)a).Browsable)
                        browsable.Add(ps.Name);
            Assert.Equal(new[] { "RevisionREF541R" }, browsable.ToArray());
        }

        [Fact]
        public void P4_ImportVerbOnlyInFunctionalStructure()
        {
            // Verbs are offered only while the functional structure is active. With a
            // communication structure the result is null, not an empty array.
            Assert.Equal("Import...", type.GetVerbs(ied)[0].Text);
            ((Navigator)kernel.Navigator).ActiveStructure = new Structure(DataStructureType.Communication);
            Assert.Null(type.GetVerbs(ied));
        }

        [Fact]
        public void P5_FuncListIsReadUpToFirstNonEntry()
        {
            string bin = Path.GetTempFileName();
            // Only names after the [FUNCLIST] line count, and reading stops at the first line that
            // is not an entry. So the entry after [END] and the one under [GENERAL] are ignored,
            // and each name becomes an .xml file name with its dash turned into an underscore.
            File.WriteAllLines(bin, new[] { "[GENERAL]", "CUB9-A", "[FUNCLIST]", "CUB1-A", "NOC3-B", "[END]", "XYZ9-A" });
            var blocks = new ArrayList();
            // The array is kept so the list can be read back from it after Invoke.
            object[] args = { blocks, bin, "/descriptions" };
            Call(new Import(), "GetDescriptionFiles", args);
            File.Delete(bin);

            Assert.Equal(new[] { Path.Combine("/descriptions", "CUB1_A.xml"), Path.Combine("/descriptions", "NOC3_B.xml") }, ((ArrayList)args[0]).ToArray());
        }

        [Fact]
        public void P5_ChildObjectsAreCreatedFromGeneratedSclFile()
        {
            var import = new Import();
            string temp = Path.Combine(Path.GetTempPath(), "ref541_import");
            Directory.CreateDirectory(temp);
            // Sets the private temp folder so the test can check that the import deletes it
            // afterwards.
            typeof(Import).GetField("tempFolder", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(import, temp);
            ied.Dso.CreatePropertyTable(Import.FI_OBJECTTYPE_PROPERTY_TABLE);
            // The device gets the application-functions property, holding one description file,
            // that CreateChildObjects reads.
            ied.Dso.CreatePropertySpec(new PropertySpec(Import.APPLICATION_FUNCTIONS_PROPERTY, typeof(object)), Import.FI_OBJECTTYPE_PROPERTY_TABLE,
                new ArrayList { Path.Combine(Blocks, "CUB1_A.xml") });

            import.CreateChildObjects(ied);

            var children = Array.ConvertAll(ied.GetAllNodesOnObject(), c => c.Caption);
            // One child is expected per logical node in that description, each captioned as
            // device/node.
            Assert.Equal(new[] { "LD0/LLN0", "LD0/CUBXCBR1" }, children);
            Assert.False(Directory.Exists(temp));
        }

        [Fact]
        public void ProtocolComesFromNearestParentAndStopsAtArea()
        {
            // The bay is the nearest parent with a protocol. An object created directly under the
            // area finds none and gets an empty string, because the search stops at area level.
            Assert.Equal("IEC61850", Call(new Import(), "GetProtocol", ied));
            NavigatorStructureObject area = (NavigatorStructureObject)((NavigatorStructureObject)dongle.GetParent()).GetParent();
            Assert.Equal("", Call(new Import(), "GetProtocol", functional.CreateObject(area, type, kernel)));
        }

        [Fact]
        public void P6_ConverterShowsDescriptionAndListFindsEntryByValue()
        {
            var converter = new SingleChoiceConverter();
            // A value that is not an EnumeratedValue is converted with its plain ToString.
            Assert.Equal("Second", converter.ConvertTo(null, CultureInfo.InvariantCulture, new EnumeratedValue("Second", 2), typeof(string)));
            Assert.Equal("7", converter.ConvertTo(null, CultureInfo.InvariantCulture, 7, typeof(string)));

            var list = new EnumeratedValueList();
            list.Add("First", 1);
            list.Add("Second", 2);
            Assert.Equal("Second", list[(object)2].Description);
            // The indexer matches entries by value, and an unknown value gives null.
            Assert.Null(list[(object)3]);
        }
    }
}
