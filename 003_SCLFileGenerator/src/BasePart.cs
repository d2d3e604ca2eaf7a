/*
 * Holds namespace state shared by the part classes and builds an XmlNamespaceManager for a loaded
 * document, so subclasses can run prefixed XPath queries against it. SetNamespaceManager fills
 * either the source fields (type 1) or the target fields (type 2), and they stay in force until
 * the next call for the same side.
 */
using System;
using System.Xml;
using System.Xml.XPath;

namespace SCLFileGenerator
{
  //<summary>
  // Base class for general use. Includes common data.
  //</summary>
  public class BasePart
  {

    #region Class variables

        protected System.Xml.XmlNamespaceManager m_SourceNamespaceManager;
        protected System.Xml.XmlNamespaceManager m_TargetNamespaceManager;

        /// <summary>
        /// Prefix bound to a document's default namespace, because XPath 1.0 cannot match elements
        /// in a default namespace without a prefix.
        /// </summary>
        protected const string LOCAL_NS = "local";

        protected string m_sToolID = "SCLFileGenerator ver 1.0.6";
						
        /// <summary>
        /// Either empty or "local:", ready to put before each XPath step; a root with xmlns="urn:a"
        /// gives queries such as "/local:SCLElements".
        /// </summary>
        protected string m_sSourceNSPrefix = "";
        protected string m_sTargetNSPrefix = "";

        protected string m_sSourceNameSpaceURI = "";
        protected string m_sTargetNameSpaceURI = "";
    #endregion
        public BasePart()
        {
        }

        #region Implementation

    protected void SetNamespaceManager(ref System.Xml.XmlDocument aDocument, short shType)
    {
        string sPrefix = null;

        if (aDocument != null)
        {
            System.Xml.XmlNamespaceManager nsmgr = null;

            // Resetting prefix and URI here keeps a default namespace from an earlier document out
            // of queries on a document that has none.
            if (shType == 1) // Source
            {
                m_SourceNamespaceManager = new System.Xml.XmlNamespaceManager(aDocument.NameTable);
                nsmgr = m_SourceNamespaceManager;
                m_sSourceNSPrefix = m_sSourceNameSpaceURI = "";
            }
            else if (shType == 2) // Target
            {
                m_TargetNamespaceManager = new System.Xml.XmlNamespaceManager(aDocument.NameTable);
                nsmgr = m_TargetNamespaceManager;
                m_sTargetNSPrefix = m_sTargetNameSpaceURI = "";
            }

            XPathNavigator nav = aDocument.DocumentElement.CreateNavigator();
            if (nav.MoveToFirstNamespace())
            {
                do
                {
                    // Skips the built-in xml namespace that the navigator also reports; any prefix
                    // beginning with "xml" is skipped as well.
                    if (!nav.Name.StartsWith("xml"))
                    {
                        if (nav.Name == "")
                        {
                            sPrefix = LOCAL_NS;

                            if (shType == 1) // Source
                            {
                                m_sSourceNSPrefix = LOCAL_NS;
                                m_sSourceNSPrefix += ":";

                                m_sSourceNameSpaceURI = nav.Value;
                            }
                            else if (shType == 2) // Target
                            {
                                m_sTargetNSPrefix = LOCAL_NS;
                                m_sTargetNSPrefix += ":";

                                m_sTargetNameSpaceURI = nav.Value;
                            }
                        }
                        else
                            sPrefix = nav.Name;

                        // Explicit prefixes are registered under their own names, so they stay
                        // usable in queries alongside "local".
                        nsmgr.AddNamespace(sPrefix, nav.Value);
                    }
                }
                while (nav.MoveToNextNamespace());
            }
        }
    }//public void SetNamespaceManager

    #endregion
  }
}
