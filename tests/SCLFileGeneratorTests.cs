/*
 * Tests the SCL generator on the example description files. Each test merges one or more source
 * files into one XmlDocument through CreateSCLFile and queries the result with XPath in the IEC
 * 61850 SCL namespace. The checks cover the header and IED attributes filled in from the
 * arguments, schema locations built from the schema folder, and the mandatory elements added to
 * logical nodes and templates. They also cover how a later source fills gaps without creating
 * duplicates, and what happens with no input, input that fails to load, and non-SCL input.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

namespace Tests
{
    // Runs on the example input shipped with 003_SCLFileGenerator/example.
    public class SCLFileGeneratorTests
    {
        /// <summary>
        /// The relative path climbs from the test output folder to the example input, so it depends
        /// on how deep the build output sits.
        /// </summary>
        static readonly string Blocks = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "../../../../003_SCLFileGenerator/example/input/Bin/ObjectTypes/Common/Communication Description/IEC61850/en"));
        static readonly string Cub1 = Path.Combine(Blocks, "CUB1_A.xml");
        static readonly string Noc3 = Path.Combine(Blocks, "NOC3_B.xml");

        static XmlDocument Create(SCLFileGenerator.SCLFileGenerator generator, params string[] paths)
        {
            // Paths are passed by ref. The fixed header id, IED name, type, config version and
            // schema folder are the values the asserts look for.
            return generator.CreateSCLFile(ref paths, "H1", "IED7", "REF545", "2.0", @"\schemas");
        }

        static int Count(XmlDocument doc, string xpath)
        {
            // The documents use SCL as their default namespace, so XPath needs a bound prefix.
            // Unprefixed names would match nothing.
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("s", "http://www.iec.ch/61850/2003/SCL");
            return doc.SelectNodes(xpath, ns).Count;
        }

        [Fact]
        public void S1_MergesSourcesAndAddsMandatoryElements()
        {
            XmlDocument doc = Create(new SCLFileGenerator.SCLFileGenerator(), Cub1, Noc3);

            Assert.Equal(1, Count(doc, "/s:SCL/s:Header[@id='H1' and @toolID='SCLFileGenerator ver 1.0.6']"));
            Assert.Equal(1, Count(doc, "/s:SCL/s:IED[@name='IED7' and @type='REF545' and @configVersion='2.0']"));
            // Each schema location joins the passed folder with a file name, keeping the folder's
            // backslashes.
            Assert.Equal("http://www.iec.ch/61850/2003/SCL \\schemas\\SCL.xsd commonSA.dravevio.com \\schemas\\commonSA.xsd",
                doc.DocumentElement.GetAttribute("xsi:schemaLocation"));
            // The first child of the second top-level element is expected to be a Private element.
            Assert.Equal("Private", doc.SelectSingleNode("/*/*[2]/*[1]").LocalName);

            const string Server = "/s:SCL/s:IED/s:AccessPoint/s:Server/";
            Assert.Equal(1, Count(doc, Server + "s:LDevice[@inst='LD0']/s:LN[@prefix='NOC' and @lnClass='PTOC' and @inst='3']/s:DOI[@name='Beh']"));
            Assert.Equal(1, Count(doc, Server + "s:LDevice[@inst='LD0']/s:LN[@prefix='CUB']/s:DOI[@name='Beh']"));
            Assert.Equal(1, Count(doc, Server + "s:LDevice[@inst='LD1']/s:LN[@lnClass='PTOC']/s:DOI[@name='Beh']"));
            // NamPlt is added once per LN0, and the two sources give two logical devices.
            Assert.Equal(2, Count(doc, Server + "s:LDevice/s:LN0/s:DOI[@name='NamPlt']"));
            Assert.Equal(2, Count(doc, Server + "s:LDevice[@inst='LD0']/s:LN0/s:DataSet[@name='StatUrg']/s:FCDA"));
            // Inside LN0 the order must be DataSet, then the ReportControl that names it, then the
            // DOIs.
            Assert.Equal(1, Count(doc, Server + "s:LDevice[@inst='LD0']/s:LN0/s:DataSet/following-sibling::s:ReportControl[@datSet='StatUrg']/following-sibling::s:DOI"));

            const string Templates = "/s:SCL/s:DataTypeTemplates/";
            Assert.Equal(1, Count(doc, Templates + "s:LNodeType[@id='LLN0_T']/s:DO[@name='NamPlt']/s:Private"));
            // Beh is left out of the LLN0 type but added to each of the two other node types.
            Assert.Equal(0, Count(doc, Templates + "s:LNodeType[@id='LLN0_T']/s:DO[@name='Beh']"));
            Assert.Equal(2, Count(doc, Templates + "s:LNodeType[@lnClass!='LLN0']/s:DO[@name='Beh']"));
            Assert.Equal(1, Count(doc, Templates + "s:LNodeType[@id='PTOC_T']/following-sibling::s:DOType[@id='ACT_T']/following-sibling::s:DOType[@id='INS_T']/following-sibling::s:EnumType[@id='Mod_E']/following-sibling::s:EnumType[@id='Beh_E']"));
        }

        [Fact]
        public void LaterSourceAddsWhatTheDocumentLacks()
        {
            string later = Path.Combine(Path.GetTempPath(), "LATER_A.xml");
            File.WriteAllText(later, @"<SCL xmlns='http://www.iec.ch/61850/2003/SCL'>
  <Communication><SubNetwork name='S1'><ConnectedAP iedName='TEMPLATE' apName='AP2' /></SubNetwork></Communication>
  <IED name='OTHER'><Services />
    <AccessPoint name='AP1'><Server><Authentication />
      <LDevice inst='LD0'><LN0 lnClass='LLN0' inst='' lnType='LLN0_T'>
        <DataSet name='Meas'><FCDA ldInst='LD0' lnClass='LLN0' doName='Health' fc='ST' /></DataSet>
        <DOI name='Health' />
      </LN0></LDevice>
    </Server></AccessPoint>
    <AccessPoint name='AP2'><Server><LDevice inst='LD9' /></Server></AccessPoint>
  </IED>
  <DataTypeTemplates><DOType id='Same' cdc='ENS' /><EnumType id='Same' /></DataTypeTemplates>
</SCL>");
            // The hand-written source sits between the two example files, so its content must
            // merge into what the first file produced before the third file adds more.
            XmlDocument doc = Create(new SCLFileGenerator.SCLFileGenerator(), Noc3, later, Cub1);

            const string LN0 = "/s:SCL/s:IED/s:AccessPoint[@name='AP1']/s:Server/s:LDevice[@inst='LD0']/s:LN0/";
            // The source's DataSet and DOI join the existing LN0 under AP1 even though its IED has
            // another name.
            Assert.Equal(1, Count(doc, LN0 + "s:DataSet[@name='Meas']/s:FCDA[@doName='Health']"));
            Assert.Equal(1, Count(doc, LN0 + "s:DataSet[@name='StatUrg']/following-sibling::s:ReportControl[@name='urcbStatUrg']"));
            Assert.Equal(1, Count(doc, LN0 + "s:DOI[@name='Health']/following-sibling::s:DOI[@name='NamPlt']"));
            // The AP2 access point is missing from the document, so it is added with its device,
            // after Services.
            Assert.Equal(1, Count(doc, "/s:SCL/s:IED[@name='IED7']/s:Services/following-sibling::s:AccessPoint[@name='AP2']/s:Server/s:LDevice[@inst='LD9']"));
            Assert.Equal(1, Count(doc, "/s:SCL/s:IED/s:AccessPoint[@name='AP1']/s:Server/s:Authentication"));
            // LD9 must stay under AP2 and not be moved into AP1.
            Assert.Equal(0, Count(doc, "//s:LDevice[@inst='LD9']/ancestor::s:AccessPoint[@name='AP1']"));
            Assert.Equal(1, Count(doc, "/s:SCL/s:Header/following-sibling::s:Communication//s:ConnectedAP[@iedName='IED7']"));
            // A DOType and an EnumType that share an id count as different templates, so both are
            // kept.
            Assert.Equal(1, Count(doc, "/s:SCL/s:DataTypeTemplates/s:DOType[@id='Same']/following-sibling::s:EnumType[@id='Same']"));
        }

        [Fact]
        public void NoSourceOrShortFirstPathGivesNoMandatoryElements()
        {
            var generator = new SCLFileGenerator.SCLFileGenerator();
            string[] none = null;
            // A null array and an empty one both give a document with no root element.
            Assert.Null(generator.CreateSCLFile(ref none, "H1", "IED7", "REF545", "2.0", "").DocumentElement);
            Assert.Null(Create(generator).DocumentElement);

            // The test expects no Private elements when the first source lies in the temp folder,
            // while the source itself still merges.
            string shortPath = Path.Combine(Path.GetTempPath(), "CUB1_A.xml");
            File.Copy(Cub1, shortPath, true);
            XmlDocument doc = Create(generator, shortPath);
            File.Delete(shortPath);
            Assert.Equal(1, Count(doc, "/s:SCL/s:IED[@name='IED7']/s:AccessPoint//s:LN[@prefix='CUB']"));
            Assert.Equal(0, Count(doc, "//s:Private"));
        }

        [Fact]
        public void SourceThatFailsToLoadThrowsWithItsPath()
        {
            string missing = Path.Combine(Blocks, "MISSING_A.xml");
            var e = Assert.ThrowsAny<Exception>(() => Create(new SCLFileGenerator.SCLFileGenerator(), Cub1, missing));
            // The exception's HelpLink carries the path that failed to load.
            Assert.Equal(missing, e.HelpLink);
        }

        [Fact]
        public void NonSclDocumentIsSkipped()
        {
            // The mandatory-elements file lies six folders above the description folder. Passing
            // it as an extra source must leave the output unchanged.
            string mandatory = Path.GetFullPath(Path.Combine(Blocks, "../../../../../../FI IED Common/Mandatory Elements/SCL_MandatoryElementsIEC61850.xml"));
            Assert.Equal(Create(new SCLFileGenerator.SCLFileGenerator(), Cub1).OuterXml,
                Create(new SCLFileGenerator.SCLFileGenerator(), Cub1, mandatory).OuterXml);
        }

        [Fact]
        public void NothingIsAddedTwiceAndGeneratorServesManyCalls()
        {
            var generator = new SCLFileGenerator.SCLFileGenerator();
            XmlDocument once = Create(generator, Cub1);
            // Reuses one generator. Merging the same file twice must give exactly the output of
            // merging it once.
            XmlDocument twice = Create(generator, Cub1, Cub1);

            Assert.Equal(once.OuterXml, twice.OuterXml);
            Assert.Equal(1, Count(twice, "//s:LN[@prefix='CUB']/s:DOI[@name='Beh']"));
            Assert.Equal(2, Count(twice, "//s:DataSet[@name='StatUrg']/s:FCDA"));
            Assert.Equal(1, Count(twice, "//s:ReportControl"));
            Assert.Equal(1, Count(twice, "//s:DOType[@id='INC_T']"));
            Assert.Equal(1, Count(twice, "//s:LNodeType[@id='LLN0_T']/s:DO[@name='NamPlt']"));
        }
    }
}
