/*
 * Loads a mandatory-elements XML file and hands parts of it to the generator as node lists and a
 * table. LoadMandatoryElements must run first, because it builds the document and, through
 * SetNamespaceManager with type 1, sets the source prefix and namespace manager that every
 * getter's XPath uses. Each getter queries a fixed path under the SCLElements root and returns
 * null when no document is loaded, except GetReportControls, which returns an empty table.
 */
using System.Xml;

namespace SCLFileGenerator
{
  //<summary>
  // Manages all aspects of a mandatory part.
  //</summary>
  public class MandatoryPart : BasePart	  
  {	

    #region Class variables

    //Mandatory elements document
    private XmlDocument m_dMandatoryElements = null;

    #endregion

    #region Scaffolding routines
    public MandatoryPart()
    {}
    #endregion
    
    #region Implementation

    /// <summary>
    /// Clears the earlier document first, so a null or empty path returns false and leaves the
    /// getters returning null; a missing file or malformed XML makes Load throw.
    /// </summary>
    internal bool LoadMandatoryElements(string sFilePath)
    {
      bool bSuccess = false;
 
      m_dMandatoryElements = null;
      
      if (sFilePath != null && sFilePath != "")
      {
        m_dMandatoryElements = new System.Xml.XmlDocument();
        m_dMandatoryElements.Load(sFilePath);

        // Sets namespace manager for m_dMandatoryElements accordingly.
        SetNamespaceManager(ref m_dMandatoryElements, 1);

        bSuccess = true;
      }

      return bSuccess;
    }//internal bool LoadMandatoryElements

    internal System.Xml.XmlElement GetPrivateElement()
    {
      System.Xml.XmlElement ePrivate = null;

      if (m_dMandatoryElements != null)
      {
        if (m_dMandatoryElements.DocumentElement != null)
        {
          // With a default namespace on the root the path becomes
          // "/local:SCLElements/local:Private", and without one it is "/SCLElements/Private"; only
          // the first match is returned.
          ePrivate = (System.Xml.XmlElement)m_dMandatoryElements.SelectSingleNode("/" + m_sSourceNSPrefix+"SCLElements/"+ m_sSourceNSPrefix+"Private", m_SourceNamespaceManager);
        }
      }

      return ePrivate;
    }//internal System.Xml.XmlElement GetPrivateElement

    internal System.Xml.XmlNodeList GetLLN0DOIs()
    {
      System.Xml.XmlNodeList ndsLLN0DOIs = null;

      if (m_dMandatoryElements != null)
      {
        if (m_dMandatoryElements.DocumentElement != null)
        {
          // SelectNodes gives an empty list rather than null when the document has no matching DOI
          // elements.
          ndsLLN0DOIs = m_dMandatoryElements.SelectNodes("/" + m_sSourceNSPrefix + "SCLElements/" + m_sSourceNSPrefix + "LLN0DOIs/" + m_sSourceNSPrefix + "DOI", m_SourceNamespaceManager);
        }
      }

      return ndsLLN0DOIs;
    }//internal System.Xml.XmlNodeList GetLLN0DOIs

    internal System.Xml.XmlNodeList GetLNDOIs()
    {
      System.Xml.XmlNodeList ndsLNDOIs = null;

      if (m_dMandatoryElements != null)
      {
        if (m_dMandatoryElements.DocumentElement != null)
        {
          ndsLNDOIs = m_dMandatoryElements.SelectNodes("/" + m_sSourceNSPrefix + "SCLElements/" + m_sSourceNSPrefix + "LNDOIs/" + m_sSourceNSPrefix + "DOI", m_SourceNamespaceManager);
        }
      }

      return ndsLNDOIs;
    }//internal System.Xml.XmlNodeList GetLNDOIs

		internal System.Xml.XmlNodeList GetLLN0DOs()
    {
      System.Xml.XmlNodeList ndsLLN0DOs = null;

      if (m_dMandatoryElements != null)
      {
        if (m_dMandatoryElements.DocumentElement != null)
        {
          // The predicate keeps DO children of the LNodeType whose lnClass is exactly "LLN0";
          // GetLNDOs runs the same path with "LN".
          ndsLLN0DOs = m_dMandatoryElements.SelectNodes("/" + m_sSourceNSPrefix + "SCLElements/" + m_sSourceNSPrefix + "LNodeType[@lnClass='LLN0']/" + m_sSourceNSPrefix + "DO", m_SourceNamespaceManager);
        }
      }

      return ndsLLN0DOs;
    }//internal System.Xml.XmlNodeList GetLLN0DOs

    internal System.Xml.XmlNodeList GetLNDOs()
    {
      System.Xml.XmlNodeList ndsLNDOs = null;

      if (m_dMandatoryElements != null)
      {
        if (m_dMandatoryElements.DocumentElement != null)
        {
          ndsLNDOs = m_dMandatoryElements.SelectNodes("/" + m_sSourceNSPrefix + "SCLElements/" + m_sSourceNSPrefix + "LNodeType[@lnClass='LN']/" + m_sSourceNSPrefix + "DO", m_SourceNamespaceManager);
        }
      }

      return ndsLNDOs;
    }//internal System.Xml.XmlNodeList GetLNDOs

    internal System.Xml.XmlNodeList GetDOTypesAndEnums()
    {
      System.Xml.XmlNodeList ndsDOTypesAndEnums = null;

      if (m_dMandatoryElements != null)
      {
        if (m_dMandatoryElements.DocumentElement != null)
        {
          // The prefixed wildcard matches any child in the source namespace, and name() then keeps
          // DOType, DAType and EnumType; name() compares the name as written in the file, so a
          // child written with an explicit prefix does not match. The three kinds come back mixed,
          // in document order.
          ndsDOTypesAndEnums = m_dMandatoryElements.SelectNodes("/" + m_sSourceNSPrefix + "SCLElements/" + m_sSourceNSPrefix + "DOTypesAndEnums/" + m_sSourceNSPrefix + "*[name()='DOType' or name()='DAType' or name()='EnumType']", m_SourceNamespaceManager);
        }
      }

      return ndsDOTypesAndEnums;
    }//internal System.Xml.XmlNodeList GetDOTypesAndEnums

    internal System.Xml.XmlNodeList GetLLN0FCDAs()
    {
      System.Xml.XmlNodeList ndsStatUrgFCDAs = null;

      if (m_dMandatoryElements != null)
      {
        if (m_dMandatoryElements.DocumentElement != null)
        {
          // Only FCDA entries of the DataSet named StatUrg are read; other data sets under
          // LLN0DataSet are ignored.
          ndsStatUrgFCDAs = m_dMandatoryElements.SelectNodes("/" + m_sSourceNSPrefix + "SCLElements/" + m_sSourceNSPrefix + "LLN0DataSet/" + m_sSourceNSPrefix + "DataSet[@name='StatUrg']/" + m_sSourceNSPrefix + "FCDA", m_SourceNamespaceManager);
        }
      }

      return ndsStatUrgFCDAs;
    }//GetLLN0FCDAs

    internal System.Collections.Hashtable GetReportControls()
    {
      System.Xml.XmlNodeList ndsReportControls = null;
      System.Collections.Hashtable hshDataSetRC = new System.Collections.Hashtable();

      if (m_dMandatoryElements != null)
      {
        if (m_dMandatoryElements.DocumentElement != null)
        {
          // The [@datSet] predicate drops ReportControl elements without that attribute, so each
          // key added below is a real attribute value.
          ndsReportControls = m_dMandatoryElements.SelectNodes("/" + m_sSourceNSPrefix + "SCLElements/" + m_sSourceNSPrefix + "ReportControls/" + m_sSourceNSPrefix + "ReportControl[@datSet]", m_SourceNamespaceManager);

          if (ndsReportControls != null && ndsReportControls.Count > 0)
          {
              foreach (System.Xml.XmlElement eDataSetRC in ndsReportControls)
              {
                  // Hashtable.Add throws ArgumentException when two ReportControls share the same
                  // datSet value.
                  if (eDataSetRC != null)
                      hshDataSetRC.Add(eDataSetRC.GetAttribute("datSet"), eDataSetRC);
              }
          }
        }
      }

      // A new table is built on each call.
      return hshDataSetRC;
    }//internal System.Collections.Hashtable GetReportControls

		#endregion
  }
}
