using System;
using System.Collections;
using System.Xml;

namespace SCLFileGenerator
{
  //<summary>
  // Manages all aspects of a standard part: merges the SCL sources and adds the mandatory elements.
  //</summary>
  public class StandardPart : BasePart
  {
    #region Class variables

    private const string XSI_NS = "http://www.w3.org/2001/XMLSchema-instance";

    // The SCL elements in an order that keeps the schema's order among the children of each
    // parent; an added element goes after the last sibling that comes before it or shares its name.
    private static readonly string[] SCL_ORDER = { "Text", "Private", "Header", "History", "Hitem", "Substation",
      "Communication", "SubNetwork", "BitRate", "ConnectedAP", "Address", "P", "GSE", "SMV", "MinTime", "MaxTime", "PhysConn",
      "IED", "Server", "Authentication", "LDevice", "LN0", "LN", "AccessControl", "Association", "ServerAt", "Services",
      "AccessPoint", "DataSet", "FCDA", "FCCB", "ReportControl", "LogControl", "TrgOps", "OptFields", "RptEnabled", "ClientLN",
      "DOI", "SDI", "DAI", "Inputs", "ExtRef", "Log", "GSEControl", "SampledValueControl", "IEDName", "SmvOpts",
      "SettingControl", "SCLControl", "DataTypeTemplates", "LNodeType", "DO", "DOType", "SDO", "DA", "DAType", "BDA", "Val",
      "ProtNs", "EnumType", "EnumVal" };

    private static readonly string[] NAME_KEYS = { "name" };
    private static readonly string[] ID_KEYS = { "id" };

    #endregion

    #region Scaffolding routines
    public StandardPart()
    {}
    #endregion

    #region Implementation

    /// <summary>
    /// Forgets the namespaces of an earlier CreateSCLFile call.
    /// </summary>
    internal void Reset()
    {
      m_SourceNamespaceManager = null;
      m_TargetNamespaceManager = null;
      m_sSourceNSPrefix = "";
      m_sTargetNSPrefix = "";
      m_sSourceNameSpaceURI = "";
      m_sTargetNameSpaceURI = "";
    }//internal void Reset

    /// <summary>
    /// The first source becomes the document; each later one adds, at each level, the elements that
    /// the document lacks. Each LN then gets the mandatory LN DOIs that it lacks.
    /// </summary>
    internal void AddStandardPart(ref XmlDocument aTargetSCL, ref XmlDocument aSourceSCL, ref XmlNodeList ndsLNDOIs)
    {
      if (aTargetSCL == null || aSourceSCL == null || aSourceSCL.DocumentElement == null)
        return;

      if (aTargetSCL.DocumentElement == null)
        aTargetSCL.AppendChild(aTargetSCL.ImportNode(aSourceSCL.DocumentElement, true));
      else
        MergeChildren(aTargetSCL.DocumentElement, aSourceSCL.DocumentElement);

      foreach (XmlElement eLDevice in SelectTargetNodes(ref aTargetSCL, ndsLNDOIs != null, "SCL", "IED", "AccessPoint", "Server", "LDevice"))
        foreach (XmlNode nLN in eLDevice.ChildNodes)
          if (nLN.LocalName == "LN")
            AddMissingChildren((XmlElement)nLN, ndsLNDOIs);
    }//internal void AddStandardPart

    /// <summary>
    /// Sets the header's id and tool and the IED's name, type and configuration version; the IED's
    /// new name is carried into the connected access points of its old one.
    /// </summary>
    internal void SetHeaderAndIEDAttribute(ref XmlDocument dSCLDocument, string sHeaderId, string sIEDName, string sIEDType, string sIEDConfigVersion)
    {
      if (dSCLDocument == null || dSCLDocument.DocumentElement == null)
        return;

      SetNamespaceManager(ref dSCLDocument, 2);

      XmlElement eHeader = (XmlElement)dSCLDocument.SelectSingleNode(TargetPath("SCL", "Header"), m_TargetNamespaceManager);
      if (eHeader != null)
      {
        SetAttributeIfGiven(eHeader, "id", sHeaderId);
        SetAttributeIfGiven(eHeader, "toolID", m_sToolID);
      }

      XmlElement eIED = (XmlElement)dSCLDocument.SelectSingleNode(TargetPath("SCL", "IED"), m_TargetNamespaceManager);
      if (eIED != null)
      {
        string sOldIEDName = eIED.GetAttribute("name");
        foreach (XmlElement eConnectedAP in SelectTargetNodes(ref dSCLDocument, true, "SCL", "Communication", "SubNetwork", "ConnectedAP"))
          if (eConnectedAP.GetAttribute("iedName") == sOldIEDName)
            SetAttributeIfGiven(eConnectedAP, "iedName", sIEDName);
        SetAttributeIfGiven(eIED, "name", sIEDName);
        SetAttributeIfGiven(eIED, "type", sIEDType);
        SetAttributeIfGiven(eIED, "configVersion", sIEDConfigVersion);
      }
    }//internal void SetHeaderAndIEDAttribute

    /// <summary>
    /// Declares xsi on the root and points the SCL namespace at SCL.xsd in sSchemaLocation.
    /// </summary>
    internal void SetValidationAttributes(ref XmlDocument dSCLDocument, string sSchemaLocation)
    {
      if (dSCLDocument == null || dSCLDocument.DocumentElement == null)
        return;

      XmlElement eRoot = dSCLDocument.DocumentElement;
      eRoot.SetAttribute("xmlns:xsi", XSI_NS);

      XmlAttribute aSchemaLocation = eRoot.GetAttributeNode("schemaLocation", XSI_NS);
      if (aSchemaLocation == null)
      {
        aSchemaLocation = dSCLDocument.CreateAttribute("xsi", "schemaLocation", XSI_NS);
        eRoot.SetAttributeNode(aSchemaLocation);
      }
      aSchemaLocation.Value = eRoot.NamespaceURI + " " + sSchemaLocation + "SCL.xsd";
    }//internal void SetValidationAttributes

    internal void SetLLN0DOIs(ref XmlDocument dSCLDocument, ref XmlNodeList ndsDOIs)
    {
      foreach (XmlElement eLN0 in SelectTargetNodes(ref dSCLDocument, ndsDOIs != null, "SCL", "IED", "AccessPoint", "Server", "LDevice", "LN0"))
        AddMissingChildren(eLN0, ndsDOIs);
    }//internal void SetLLN0DOIs

    /// <summary>
    /// Adds the DOs to each LNodeType of class LLN0 (bLLN0) or of any other class (!bLLN0).
    /// </summary>
    internal void SetLNDOs(ref XmlDocument dSCLDocument, ref XmlNodeList ndsDOs, bool bLLN0)
    {
      foreach (XmlElement eLNodeType in SelectTargetNodes(ref dSCLDocument, ndsDOs != null, "SCL", "DataTypeTemplates", "LNodeType"))
        if ((eLNodeType.GetAttribute("lnClass") == "LLN0") == bLLN0)
          AddMissingChildren(eLNodeType, ndsDOs);
    }//internal void SetLNDOs

    internal void SetLLN0FCDAs(ref XmlDocument dSCLDocument, ref XmlNodeList ndsFCDAs)
    {
      foreach (XmlElement eDataSet in SelectTargetNodes(ref dSCLDocument, ndsFCDAs != null, "SCL", "IED", "AccessPoint", "Server", "LDevice", "LN0", "DataSet"))
        if (eDataSet.GetAttribute("name") == "StatUrg")
          AddMissingChildren(eDataSet, ndsFCDAs);
    }//internal void SetLLN0FCDAs

    internal void SetDOTypesAndEnumTypes(ref XmlDocument dSCLDocument, ref XmlNodeList ndsTypes)
    {
      foreach (XmlElement eTemplates in SelectTargetNodes(ref dSCLDocument, ndsTypes != null, "SCL", "DataTypeTemplates"))
        AddMissingChildren(eTemplates, ndsTypes);
    }//internal void SetDOTypesAndEnumTypes

    /// <summary>
    /// Adds the report control of each LN0 data set named in the table, unless the LN0 has one.
    /// </summary>
    internal void SetReportControls(ref XmlDocument dSCLDocument, ref Hashtable reportControlDic)
    {
      foreach (XmlElement eDataSet in SelectTargetNodes(ref dSCLDocument, reportControlDic != null, "SCL", "IED", "AccessPoint", "Server", "LDevice", "LN0", "DataSet"))
      {
        XmlElement eReportControl = (XmlElement)reportControlDic[eDataSet.GetAttribute("name")];
        if (eReportControl != null)
          AddMissing((XmlElement)eDataSet.ParentNode, eReportControl, new string[] { "datSet" });
      }
    }//internal void SetReportControls

    #endregion

    #region Helpers

    private string TargetPath(params string[] arrSteps)
    {
      return "/" + m_sTargetNSPrefix + String.Join("/" + m_sTargetNSPrefix, arrSteps);
    }//private string TargetPath

    /// <summary>
    /// The target elements at the path, none when there is nothing to add or no document root.
    /// </summary>
    private XmlNode[] SelectTargetNodes(ref XmlDocument dSCLDocument, bool bHasItems, params string[] arrSteps)
    {
      if (!bHasItems || dSCLDocument == null || dSCLDocument.DocumentElement == null)
        return new XmlNode[0];

      SetNamespaceManager(ref dSCLDocument, 2);
      ArrayList alNodes = new ArrayList();
      foreach (XmlNode nNode in dSCLDocument.SelectNodes(TargetPath(arrSteps), m_TargetNamespaceManager))
        alNodes.Add(nNode);
      return (XmlNode[])alNodes.ToArray(typeof(XmlNode));
    }//private XmlNode[] SelectTargetNodes

    private static void SetAttributeIfGiven(XmlElement eElement, string sName, string sValue)
    {
      if (sValue != null && sValue != "")
        eElement.SetAttribute(sName, sValue);
    }//private static void SetAttributeIfGiven

    /// <summary>
    /// The attributes that, with its element name, tell an element from its siblings.
    /// </summary>
    private static string[] GetKeys(XmlElement eElement)
    {
      switch (eElement.LocalName)
      {
        case "IED": return new string[0]; //the sources describe parts of one IED, whatever their names
        case "LDevice": return new string[] { "inst" };
        case "LN": return new string[] { "prefix", "lnClass", "inst" };
        case "FCDA": return new string[] { "ldInst", "prefix", "lnClass", "lnInst", "doName", "daName", "fc" };
        case "ClientLN": return new string[] { "iedName", "ldInst", "prefix", "lnClass", "lnInst" };
        case "ExtRef": return new string[] { "iedName", "ldInst", "prefix", "lnClass", "lnInst", "doName", "daName", "intAddr" };
        case "ConnectedAP": return new string[] { "iedName", "apName" };
        case "GSE": case "SMV": return new string[] { "ldInst", "cbName" };
        case "DAI": case "SDI": return new string[] { "name", "ix" };
        case "Val": return new string[] { "sGroup" };
        case "Private": return new string[] { "type" };
        case "EnumVal": return new string[] { "ord" };
        case "LNodeType": case "DOType": case "DAType": case "EnumType": return ID_KEYS;
        default: return NAME_KEYS;
      }
    }//private static string[] GetKeys

    /// <summary>
    /// The first child of eParent with the local name of eLike and the same key attributes.
    /// </summary>
    private static XmlElement FindChild(XmlElement eParent, XmlElement eLike, string[] arrKeys)
    {
      foreach (XmlNode nChild in eParent.ChildNodes)
      {
        if (nChild.NodeType != XmlNodeType.Element || nChild.LocalName != eLike.LocalName)
          continue;
        bool bSame = true;
        foreach (string sKey in arrKeys)
          bSame = bSame && ((XmlElement)nChild).GetAttribute(sKey) == eLike.GetAttribute(sKey);
        if (bSame)
          return (XmlElement)nChild;
      }
      return null;
    }//private static XmlElement FindChild

    /// <summary>
    /// Adds a copy of eItem to eParent when eParent has no child like it; returns that child, or
    /// null when the copy was added.
    /// </summary>
    private static XmlElement AddMissing(XmlElement eParent, XmlElement eItem, string[] arrKeys)
    {
      XmlElement eLike = FindChild(eParent, eItem, arrKeys);
      if (eLike == null)
        InsertInOrder(eParent, eParent.OwnerDocument.ImportNode(eItem, true));
      return eLike;
    }//private static XmlElement AddMissing

    /// <summary>
    /// Adds a copy of each child of eSource that eTarget lacks, matched by element name and key
    /// attributes, and merges each child that it has the same way.
    /// </summary>
    private static void MergeChildren(XmlElement eTarget, XmlElement eSource)
    {
      foreach (XmlNode nSourceChild in eSource.ChildNodes)
      {
        if (nSourceChild.NodeType != XmlNodeType.Element)
          continue;
        XmlElement eTargetChild = AddMissing(eTarget, (XmlElement)nSourceChild, GetKeys((XmlElement)nSourceChild));
        if (eTargetChild != null)
          MergeChildren(eTargetChild, (XmlElement)nSourceChild);
      }
    }//private static void MergeChildren

    /// <summary>
    /// Adds to eParent a copy of each item that it lacks.
    /// </summary>
    private static void AddMissingChildren(XmlElement eParent, XmlNodeList ndsItems)
    {
      foreach (XmlNode nItem in ndsItems)
        if (nItem.NodeType == XmlNodeType.Element)
          AddMissing(eParent, (XmlElement)nItem, GetKeys((XmlElement)nItem));
    }//private static void AddMissingChildren

    /// <summary>
    /// Inserts nChild after the last sibling that SCL_ORDER puts before it or that shares its name,
    /// else first; an element that SCL_ORDER does not name goes last.
    /// </summary>
    private static void InsertInOrder(XmlElement eParent, XmlNode nChild)
    {
      int iOwn = Array.IndexOf(SCL_ORDER, nChild.LocalName);
      if (iOwn < 0)
        iOwn = SCL_ORDER.Length;
      XmlNode nAfter = null;
      foreach (XmlNode nSibling in eParent.ChildNodes)
        if (nSibling.NodeType == XmlNodeType.Element && Array.IndexOf(SCL_ORDER, nSibling.LocalName) <= iOwn)
          nAfter = nSibling;
      if (nAfter == null)
        eParent.PrependChild(nChild);
      else
        eParent.InsertAfter(nChild, nAfter);
    }//private static void InsertInOrder

    #endregion
  }
}
