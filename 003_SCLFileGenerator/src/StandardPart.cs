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

    // Child order of the elements that this part adds to, as the SCL schema puts them.
    private static readonly string[] SCL_ORDER = { "Text", "Private", "Header", "Substation", "Communication", "IED", "DataTypeTemplates" };
    private static readonly string[] SERVER_ORDER = { "Text", "Private", "Authentication", "LDevice", "Association" };
    private static readonly string[] LDEVICE_ORDER = { "Text", "Private", "LN0", "LN", "AccessControl" };
    private static readonly string[] LN_ORDER = { "Text", "Private", "DataSet", "ReportControl", "LogControl", "DOI", "Inputs", "Log", "GSEControl", "SampledValueControl", "SettingControl", "SCLControl" };
    private static readonly string[] LNODETYPE_ORDER = { "Text", "Private", "DO" };
    private static readonly string[] DATASET_ORDER = { "Text", "Private", "FCDA" };
    private static readonly string[] TEMPLATES_ORDER = { "LNodeType", "DOType", "DAType", "EnumType" };

    private static readonly string[] NAME_KEYS = { "name" };
    private static readonly string[] LN_KEYS = { "prefix", "lnClass", "inst" };
    private static readonly string[] FCDA_KEYS = { "ldInst", "prefix", "lnClass", "lnInst", "doName", "daName", "fc" };

    #endregion

    #region Scaffolding routines
    public StandardPart()
    {}
    #endregion

    #region Implementation

    /// <summary>
    /// Forgets the namespaces of an earlier CreateSCLFile call.
    /// </summary>
    public void Reset()
    {
      m_SourceNamespaceManager = null;
      m_TargetNamespaceManager = null;
      m_sSourceNSPrefix = "";
      m_sTargetNSPrefix = "";
      m_sSourceNameSpaceURI = "";
      m_sTargetNameSpaceURI = "";
    }//public void Reset

    /// <summary>
    /// The first source becomes the document; each later one is merged into it.
    /// </summary>
    public void AddStandardPart(ref XmlDocument aTargetSCL, ref XmlDocument aSourceSCL, ref XmlNodeList ndsLNDOIs)
    {
      if (aTargetSCL == null || aSourceSCL == null || aSourceSCL.DocumentElement == null)
        return;

      if (aTargetSCL.DocumentElement == null)
      {
        aTargetSCL.AppendChild(aTargetSCL.ImportNode(aSourceSCL.DocumentElement, true));
        foreach (XmlElement eLDevice in SelectTargetNodes(ref aTargetSCL, ndsLNDOIs != null, "SCL", "IED", "AccessPoint", "Server", "LDevice"))
          AddLNDOIs(eLDevice, ndsLNDOIs);
        return;
      }

      SetTargetNamespaceManager(ref aTargetSCL);
      m_sSourceNSPrefix = "";
      SetNamespaceManager(ref aSourceSCL, 1);
      string p = m_sSourceNSPrefix;

      //Merges the logical devices into the target's Server
      XmlElement eServer = (XmlElement)aTargetSCL.SelectSingleNode(TargetPath("SCL", "IED", "AccessPoint", "Server"), m_TargetNamespaceManager);
      if (eServer != null)
      {
        foreach (XmlElement eSourceLDevice in aSourceSCL.SelectNodes("/" + p + "SCL/" + p + "IED/" + p + "AccessPoint/" + p + "Server/" + p + "LDevice", m_SourceNamespaceManager))
        {
          XmlElement eLDevice = FindChild(eServer, eSourceLDevice, new string[] { "inst" });
          if (eLDevice == null)
          {
            eLDevice = (XmlElement)InsertInOrder(eServer, aTargetSCL.ImportNode(eSourceLDevice, true), SERVER_ORDER);
            AddLNDOIs(eLDevice, ndsLNDOIs);
          }
          else
          {
            foreach (XmlNode nSourceLN in eSourceLDevice.ChildNodes)
            {
              if (nSourceLN.LocalName != "LN")
                continue;
              XmlElement eLN = AddMissing(eLDevice, (XmlElement)nSourceLN, LN_KEYS, LDEVICE_ORDER);
              if (eLN != null)
                AddMissingChildren(eLN, ndsLNDOIs, NAME_KEYS, LN_ORDER);
            }
          }
        }
      }

      //Adds the data type templates that the target lacks
      XmlElement eSourceTemplates = (XmlElement)aSourceSCL.SelectSingleNode("/" + p + "SCL/" + p + "DataTypeTemplates", m_SourceNamespaceManager);
      if (eSourceTemplates != null)
      {
        XmlElement eTemplates = (XmlElement)aTargetSCL.SelectSingleNode(TargetPath("SCL", "DataTypeTemplates"), m_TargetNamespaceManager);
        if (eTemplates == null)
          InsertInOrder(aTargetSCL.DocumentElement, aTargetSCL.ImportNode(eSourceTemplates, true), SCL_ORDER);
        else
          AddTypes(eTemplates, eSourceTemplates.ChildNodes);
      }
    }//public void AddStandardPart

    public void SetHeaderAndIEDAttribute(ref XmlDocument dSCLDocument, string sHeaderId, string sIEDName, string sIEDType, string sIEDConfigVersion)
    {
      if (dSCLDocument == null || dSCLDocument.DocumentElement == null)
        return;

      SetTargetNamespaceManager(ref dSCLDocument);

      XmlElement eHeader = (XmlElement)dSCLDocument.SelectSingleNode(TargetPath("SCL", "Header"), m_TargetNamespaceManager);
      if (eHeader != null)
      {
        SetAttributeIfGiven(eHeader, "id", sHeaderId);
        SetAttributeIfGiven(eHeader, "toolID", m_sToolID);
      }

      XmlElement eIED = (XmlElement)dSCLDocument.SelectSingleNode(TargetPath("SCL", "IED"), m_TargetNamespaceManager);
      if (eIED != null)
      {
        SetAttributeIfGiven(eIED, "name", sIEDName);
        SetAttributeIfGiven(eIED, "type", sIEDType);
        SetAttributeIfGiven(eIED, "configVersion", sIEDConfigVersion);
      }
    }//public void SetHeaderAndIEDAttribute

    /// <summary>
    /// Declares xsi on the root and points the SCL namespace at SCL.xsd in sSchemaLocation.
    /// </summary>
    public void SetValidationAttributes(ref XmlDocument dSCLDocument, string sSchemaLocation)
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
    }//public void SetValidationAttributes

    public void SetLLN0DOIs(ref XmlDocument dSCLDocument, ref XmlNodeList ndsDOIs)
    {
      foreach (XmlElement eLN0 in SelectTargetNodes(ref dSCLDocument, ndsDOIs != null, "SCL", "IED", "AccessPoint", "Server", "LDevice", "LN0"))
        AddMissingChildren(eLN0, ndsDOIs, NAME_KEYS, LN_ORDER);
    }//public void SetLLN0DOIs

    /// <summary>
    /// Adds the DOs to each LNodeType of class LLN0 (bLLN0) or of any other class (!bLLN0).
    /// </summary>
    public void SetLNDOs(ref XmlDocument dSCLDocument, ref XmlNodeList ndsDOs, bool bLLN0)
    {
      foreach (XmlElement eLNodeType in SelectTargetNodes(ref dSCLDocument, ndsDOs != null, "SCL", "DataTypeTemplates", "LNodeType"))
        if ((eLNodeType.GetAttribute("lnClass") == "LLN0") == bLLN0)
          AddMissingChildren(eLNodeType, ndsDOs, NAME_KEYS, LNODETYPE_ORDER);
    }//public void SetLNDOs

    public void SetLLN0FCDAs(ref XmlDocument dSCLDocument, ref XmlNodeList ndsFCDAs)
    {
      foreach (XmlElement eDataSet in SelectTargetNodes(ref dSCLDocument, ndsFCDAs != null, "SCL", "IED", "AccessPoint", "Server", "LDevice", "LN0", "DataSet"))
        if (eDataSet.GetAttribute("name") == "StatUrg")
          AddMissingChildren(eDataSet, ndsFCDAs, FCDA_KEYS, DATASET_ORDER);
    }//public void SetLLN0FCDAs

    public void SetDOTypesAndEnumTypes(ref XmlDocument dSCLDocument, ref XmlNodeList ndsTypes)
    {
      foreach (XmlElement eTemplates in SelectTargetNodes(ref dSCLDocument, ndsTypes != null, "SCL", "DataTypeTemplates"))
        AddTypes(eTemplates, ndsTypes);
    }//public void SetDOTypesAndEnumTypes

    /// <summary>
    /// Adds the report control of each LN0 data set named in the table, unless the LN0 has one.
    /// </summary>
    public void SetReportControls(ref XmlDocument dSCLDocument, ref Hashtable reportControlDic)
    {
      foreach (XmlElement eDataSet in SelectTargetNodes(ref dSCLDocument, reportControlDic != null, "SCL", "IED", "AccessPoint", "Server", "LDevice", "LN0", "DataSet"))
      {
        XmlElement eReportControl = (XmlElement)reportControlDic[eDataSet.GetAttribute("name")];
        if (eReportControl != null)
          AddMissing((XmlElement)eDataSet.ParentNode, eReportControl, new string[] { "datSet" }, LN_ORDER);
      }
    }//public void SetReportControls

    #endregion

    #region Helpers

    private void SetTargetNamespaceManager(ref XmlDocument aDocument)
    {
      m_sTargetNSPrefix = "";
      SetNamespaceManager(ref aDocument, 2);
    }

    private string TargetPath(params string[] steps)
    {
      return "/" + m_sTargetNSPrefix + String.Join("/" + m_sTargetNSPrefix, steps);
    }

    /// <summary>
    /// The target elements at the path, none when there is nothing to add or no document root.
    /// </summary>
    private XmlNode[] SelectTargetNodes(ref XmlDocument dSCLDocument, bool bHasItems, params string[] steps)
    {
      if (!bHasItems || dSCLDocument == null || dSCLDocument.DocumentElement == null)
        return new XmlNode[0];

      SetTargetNamespaceManager(ref dSCLDocument);
      ArrayList nodes = new ArrayList();
      foreach (XmlNode node in dSCLDocument.SelectNodes(TargetPath(steps), m_TargetNamespaceManager))
        nodes.Add(node);
      return (XmlNode[])nodes.ToArray(typeof(XmlNode));
    }

    private static void SetAttributeIfGiven(XmlElement element, string sName, string sValue)
    {
      if (sValue != null && sValue != "")
        element.SetAttribute(sName, sValue);
    }

    /// <summary>
    /// The first child of parent with the local name of like and the same key attributes.
    /// </summary>
    private static XmlElement FindChild(XmlElement parent, XmlElement like, string[] keys)
    {
      foreach (XmlNode child in parent.ChildNodes)
      {
        if (child.NodeType != XmlNodeType.Element || child.LocalName != like.LocalName)
          continue;
        bool bSame = true;
        foreach (string key in keys)
          bSame = bSame && ((XmlElement)child).GetAttribute(key) == like.GetAttribute(key);
        if (bSame)
          return (XmlElement)child;
      }
      return null;
    }

    /// <summary>
    /// Adds a copy of item to parent when parent has no child like it; returns the copy, or null.
    /// </summary>
    private static XmlElement AddMissing(XmlElement parent, XmlElement item, string[] keys, string[] order)
    {
      if (FindChild(parent, item, keys) != null)
        return null;
      return (XmlElement)InsertInOrder(parent, parent.OwnerDocument.ImportNode(item, true), order);
    }

    /// <summary>
    /// Gives each LN (not LN0) of the logical device the DOIs that it lacks.
    /// </summary>
    private static void AddLNDOIs(XmlElement eLDevice, XmlNodeList ndsLNDOIs)
    {
      foreach (XmlNode nLN in eLDevice.ChildNodes)
        if (nLN.LocalName == "LN")
          AddMissingChildren((XmlElement)nLN, ndsLNDOIs, NAME_KEYS, LN_ORDER);
    }

    private static void AddMissingChildren(XmlElement parent, XmlNodeList items, string[] keys, string[] order)
    {
      if (items == null)
        return;
      foreach (XmlNode item in items)
        if (item.NodeType == XmlNodeType.Element)
          AddMissing(parent, (XmlElement)item, keys, order);
    }

    /// <summary>
    /// Adds each DOType, DAType and EnumType (and LNodeType) whose id the templates lack, in the
    /// schema's order.
    /// </summary>
    private static void AddTypes(XmlElement eTemplates, XmlNodeList types)
    {
      if (types == null)
        return;
      foreach (string sType in TEMPLATES_ORDER)
      {
        foreach (XmlNode type in types)
        {
          if (type.NodeType != XmlNodeType.Element || type.LocalName != sType)
            continue;
          bool bKnown = false;
          foreach (XmlNode known in eTemplates.ChildNodes)
            bKnown = bKnown || (known.NodeType == XmlNodeType.Element && ((XmlElement)known).GetAttribute("id") == ((XmlElement)type).GetAttribute("id"));
          if (!bKnown)
            InsertInOrder(eTemplates, eTemplates.OwnerDocument.ImportNode(type, true), TEMPLATES_ORDER);
        }
      }
    }

    /// <summary>
    /// Inserts child after the last sibling of its own name, else after the last sibling that the
    /// schema puts before it, else first.
    /// </summary>
    private static XmlNode InsertInOrder(XmlElement parent, XmlNode child, string[] order)
    {
      int iOwn = Array.IndexOf(order, child.LocalName);
      XmlNode after = null;
      foreach (XmlNode sibling in parent.ChildNodes)
        if (sibling.NodeType == XmlNodeType.Element && Array.IndexOf(order, sibling.LocalName) <= iOwn)
          after = sibling;
      if (after == null)
        return parent.PrependChild(child);
      return parent.InsertAfter(child, after);
    }

    #endregion
  }
}
