using System;
using System.Xml;
using System.Text;
using System.Collections;

namespace SCLFileGenerator
{
  /// <summary>
  /// SCL file generator
  /// </summary>
  public class SCLFileGenerator
  {
    #region Fields

    //Private part related
    private PrivatePart m_PrivatePart = null;

    //Standard part related
    private StandardPart m_StandardPart = null;

    //Mandatory part related
    private MandatoryPart m_MandatoryPart = null;
    /// <summary>
    /// Derived from the first source path on every call to CreateSCLFile.
    /// </summary>
    private string m_sMandatoryPath = null;
    #endregion

    #region Scaffolding routines
    /// <summary>
    /// Constructor
    /// </summary>
    public SCLFileGenerator()
    {
      //Creates PrivatePart instance
      m_PrivatePart = new PrivatePart();

      //Creates StandardPart instance
      m_StandardPart = new StandardPart();

      //Creates MandatoryPart instance
      m_MandatoryPart = new MandatoryPart();
    }
    #endregion

    #region Implementation
    /// <summary>
    /// Creates the SCL file.
    /// </summary>
    /// <param name="aSourceFilePaths">
    /// Source file paths.
    /// </param>
    /// <param name="sHeaderId">
    /// Header id that is to be in the result SCL file.
    /// </param>
    /// <param name="sIEDName">
    /// IED name that is to be in the result SCL file.
    /// </param>
    /// <param name="sIEDType">
    /// IED type that is to be in the result SCL file.
    /// </param>
    /// <returns>
    /// Created SCL document.
    /// </returns>
    public System.Xml.XmlDocument CreateSCLFile(ref string[] aSourceFilePaths, string sHeaderId, string sIEDName, string sIEDType, string sIEDConfigVersion, string sSchemaLocation)	
    {
      XmlDocument dSCLDocument = new System.Xml.XmlDocument();
      XmlDocument dSourceDocument = new System.Xml.XmlDocument();
      string sSourceFilePath = null;
      XmlNodeList ndsLLN0DOIs = null, ndsLNDOIs = null, ndsLLN0DOs = null, ndsLNDOs = null, ndsStatUrgFCDAs = null, ndsDOTypesAndEnums = null;
      Hashtable reportControlDic = null;

      //An empty SchemaLocation stays empty; any other ends in a backslash
      if (sSchemaLocation != null && sSchemaLocation != "" && sSchemaLocation[sSchemaLocation.Length - 1] != '\\')
          sSchemaLocation = sSchemaLocation + "\\";

      string[] arrstrDelimitedString = null;
      string strLastToken = null;
      string strMandatoryPath = null, strRootPath = "";
  
      // The mandatory file path is derived from the first source path, and only when that path
      // has at least seven segments; otherwise no mandatory file is loaded.
      if (aSourceFilePaths != null && aSourceFilePaths.Length > 0)
          arrstrDelimitedString = aSourceFilePaths[0].Split("\\/".ToCharArray());

      if (arrstrDelimitedString != null && arrstrDelimitedString.Length >= 7)
      {
          strRootPath = String.Join("\\", arrstrDelimitedString, 0, (arrstrDelimitedString.Length - 7));

          // The third segment from the end picks the mandatory file variant, e.g. with
          // "...\V2\cfg\x.scd" it yields "V2" and "SCL_MandatoryElementsV2.xml".
          strLastToken = arrstrDelimitedString[arrstrDelimitedString.Length - 3];
          strMandatoryPath = strRootPath+"\\FI IED Common\\Mandatory Elements\\SCL_MandatoryElements" + strLastToken + ".xml";  
      }

      //Initializes MandatoryPath here because mandatory part may contain
      //mandatory information that must be included even when nothing
      //is given as input. Mandatory elements cannot be left out.
      m_sMandatoryPath = strMandatoryPath;

      if (aSourceFilePaths != null)
      {
        //Starts mandatory part.
        if (m_MandatoryPart != null)
        {
          // When loading is skipped, all node lists and the report table stay null and are passed
          // on as null.
          if (m_MandatoryPart.LoadMandatoryElements(m_sMandatoryPath))
          {
            //Gets LLN0 DOIs
            ndsLLN0DOIs = m_MandatoryPart.GetLLN0DOIs();		

						//Gets LN DOIs
						ndsLNDOIs = m_MandatoryPart.GetLNDOIs();

						//Gets LLN0 DOs
						ndsLLN0DOs = m_MandatoryPart.GetLLN0DOs();

						//Gets LN DOs
						ndsLNDOs = m_MandatoryPart.GetLNDOs();

						//Gets LLN0 FCDAs
						ndsStatUrgFCDAs = m_MandatoryPart.GetLLN0FCDAs();

            //Gets DOTypesAndEnumTypes
            ndsDOTypesAndEnums = m_MandatoryPart.GetDOTypesAndEnums();

            reportControlDic = m_MandatoryPart.GetReportControls();
          }
        }

        //Starts standard part.
        if (m_StandardPart != null)
        {
          //Initializes standard part.
          m_StandardPart.Reset();

          //Processes each source file
          int n = aSourceFilePaths.Length;
          // The same source document object is reloaded for each path; only files whose root
          // element is named SCL are merged, others are skipped silently.
          for (int i=0;i<n;i++)
          {
            sSourceFilePath = aSourceFilePaths[i];
            if (sSourceFilePath != null && sSourceFilePath != "")
            {
              try
              {
                //Loads source document (SCL file)
                dSourceDocument.Load(sSourceFilePath);
  							
                if (dSourceDocument.DocumentElement != null)
                  if (dSourceDocument.DocumentElement.Name == "SCL")
                    //Adds standard part for each document load
                    m_StandardPart.AddStandardPart(ref dSCLDocument, ref dSourceDocument, ref ndsLNDOIs);
              }
              catch(System.Exception exLoad)
              {
                //Shows the source file path in an error message.
                exLoad.HelpLink = sSourceFilePath;
                // Rethrowing this way resets the stack trace; HelpLink carries the failing path to
                // the caller.
                throw exLoad;
              }
            }
          }

          //Sets header and IED element related attributes
          m_StandardPart.SetHeaderAndIEDAttribute(ref dSCLDocument, sHeaderId, sIEDName, sIEDType, sIEDConfigVersion);

          //Sets validation attributes
          m_StandardPart.SetValidationAttributes(ref dSCLDocument, sSchemaLocation);

          //Helper section
          //Adds Mandatory LLN0 DOIs
          m_StandardPart.SetLLN0DOIs(ref dSCLDocument, ref ndsLLN0DOIs);

          //Adds LLN0 DOs with Private elements
          m_StandardPart.SetLNDOs(ref dSCLDocument, ref ndsLLN0DOs, true);

          //Adds LN DOs with Private elements
          m_StandardPart.SetLNDOs(ref dSCLDocument, ref ndsLNDOs, false);

          //Adds FCDA's for StatUrg if they are missing
          m_StandardPart.SetLLN0FCDAs(ref dSCLDocument, ref ndsStatUrgFCDAs);

          //Adds DOTypesAndEnums
          m_StandardPart.SetDOTypesAndEnumTypes(ref dSCLDocument, ref ndsDOTypesAndEnums);

          // Mandatory additions run after all sources are merged and after the header and IED
          // attributes are set, so they apply to the combined document.
          m_StandardPart.SetReportControls(ref dSCLDocument, ref reportControlDic);
        }

        //Starts private part.
        if (m_PrivatePart != null && m_MandatoryPart != null)
        {
          //Gets the private part from the mandatory part
          XmlElement ePrivatePart = m_MandatoryPart.GetPrivateElement();

          // The private section and its validation attributes are added only when the mandatory
          // file provides a Private element.
          if (ePrivatePart != null)
          {
            //Adds private part for given document
            m_PrivatePart.AddPrivatePart(ref dSCLDocument, ref ePrivatePart);

            //Sets validation attributes
            m_PrivatePart.SetValidationAttributes(ref dSCLDocument, sSchemaLocation);
          }
        }
      }

      //Adds XML Declaration
      XmlDeclaration dXmlDeclaration =  dSCLDocument.CreateXmlDeclaration("1.0", System.Text.Encoding.UTF8.WebName, null);
      XmlElement root = dSCLDocument.DocumentElement;
      // The declaration is placed before the root; with no root it is appended to the empty
      // document.
      dSCLDocument.InsertBefore(dXmlDeclaration, root);

      return dSCLDocument;
    }//public System.Xml.XmlDocument CreateSCLFile END
  
    #endregion
  }
}
