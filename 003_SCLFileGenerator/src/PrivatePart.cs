using System;
using System.Xml;
using System.Text;

namespace SCLFileGenerator
{
  //<summary>
  // Manages all aspects of a private part.
  //</summary>
	public class PrivatePart : BasePart
	{
    #region Scaffolding routines
    public PrivatePart()
    {}
    #endregion

    #region Implementation
    public bool AddPrivatePart(ref System.Xml.XmlDocument aTargetSCL, ref System.Xml.XmlDocument aSourcePrivate)
    {
      // This overload ignores its inputs and always returns false.
      return false;
    }//public bool AddPrivatePart END

    /// <summary>
    /// Inserts a deep copy of the given Private element into SCL/IED just before
    /// Services/AccessPoint; returns true once it is inserted.
    /// </summary>
    public bool AddPrivatePart(ref System.Xml.XmlDocument aTargetSCL, ref System.Xml.XmlElement ePrivatePart)
    {
      bool bSuccess = false;
      System.Xml.XmlElement eIED;
      System.Xml.XmlElement eAccessPoint;
      string[] arrNavigateNodes = null;
      string sXPath = "";

      
      if (aTargetSCL != null && ePrivatePart != null)
      {
        //Sets namespace manager for target document
        SetNamespaceManager(ref aTargetSCL, 2);

        //Gets SCL/IED node as XmlElement
        sXPath = "/" + m_sTargetNSPrefix + "SCL/" + m_sTargetNSPrefix + "IED";
        // The target manager is rebuilt from the target document on each call, so its prefix
        // reflects that document's root.
        eIED = (System.Xml.XmlElement)aTargetSCL.SelectSingleNode(sXPath, m_TargetNamespaceManager);

        if (eIED != null)
        {
          //Adds commonSA namespace for target document 
          m_TargetNamespaceManager.AddNamespace("commonSA", "commonSA.dravevio.com");

          //Creates a place in IED/Services/AccessPoint.
          arrNavigateNodes = new String[] { "Services", "AccessPoint" };
          // eAccessPoint is used as the reference node, so a null result appends the private part
          // as the last child of IED.
          eAccessPoint = XmlUtils.GetElement(ref eIED, ref arrNavigateNodes, ref m_TargetNamespaceManager, ref m_sTargetNSPrefix);
          //Adds the private part
          eIED.InsertBefore(aTargetSCL.ImportNode(ePrivatePart, true), eAccessPoint);
          bSuccess = true;
        }
      }
      
      return bSuccess;
    }//internal bool AddPrivatePart

    /// <summary>
    /// Declares the commonSA namespace on the root and appends its pair to any existing schema
    /// location; false only when there is no document or root.
    /// </summary>
    internal bool SetValidationAttributes(ref XmlDocument dSCLDocument, string sSchemaLocation)
    {
      bool bSuccess = false;
      System.Text.StringBuilder sbSchemaLocation = new System.Text.StringBuilder();
      string sOriginalSchemaLocation = "";

      if (dSCLDocument != null)
      {
        if (dSCLDocument.DocumentElement != null)
        {
          //Sets the target namespace related to commonSA.
          dSCLDocument.DocumentElement.SetAttribute("xmlns:commonSA", "commonSA.dravevio.com");

          //Sets the schemlocation attribute related to commonSA.
          sOriginalSchemaLocation = dSCLDocument.DocumentElement.GetAttribute("xsi:schemaLocation");
          // An empty original value leaves a leading space before the appended pair.
          sbSchemaLocation.Append(sOriginalSchemaLocation);
          // sSchemaLocation is expected to end with a separator, since "commonSA.xsd" is appended
          // directly.
          sbSchemaLocation.Append(" commonSA.dravevio.com " + sSchemaLocation + "commonSA.xsd");

          dSCLDocument.DocumentElement.SetAttribute("xsi:schemaLocation", sbSchemaLocation.ToString());

          bSuccess = true;
        }
      }

      return bSuccess;
    }//internal bool SetValidationAttributes
    #endregion

  }//public class PrivatePart : BasePart
}
