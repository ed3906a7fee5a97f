/*
 * Gathers XPath settings for a document and runs them against it. populatefromfile reads the id
 * attribute, search filter, keywords, context titles and a list of search contexts from a loaded
 * settings document. getmetanodelistarray applies the context paths to a content document. It then
 * adds the HTML or XHTML head title, or the body's children, as special cases, appends nodes from
 * the context-titles path, and falls back to the document's top-level nodes when nothing matched.
 * getmetanodelist and getkeywords each run one path and return null instead of an empty list.
 */
using System;
using System.Collections;
using System.Xml ;

namespace Calviria
{
	internal class metapathobj
	{
		/// <summary>
		/// Entries are XPath strings taken from the value attributes of searchcontext elements.
		/// </summary>
		public ArrayList searchcontexts;
		public string url = "";
		public string idattribute = "";
		public string searchfilter="";
		public string searchkeywords="";
		public string searchcontexttitles="";
		public metapathobj()
		{
			searchcontexts = new ArrayList();
		}

		public XmlNodeList getmetanodelist(XmlDocument doc, string xpat)
		{
			// An empty path returns null before SelectNodes is called, so null covers both no path
			// and no match.
			if (xpat == "") return null;
			
			XmlNodeList allnodes = doc.SelectNodes(xpat);
			
			if (allnodes.Count > 0)
			{
				return allnodes;
			}

			return null;
		}

		/// <summary>
		/// Returns a list of XmlNodeList objects, one per matching path, not a flat list of nodes;
		/// the fallback at the end keeps it from being empty.
		/// </summary>
		public ArrayList getmetanodelistarray(XmlDocument doc, ArrayList xpat_array, string context_titles)
		{
			ArrayList r = new ArrayList();
			
			// loop around and collect up the matching elements
			for (int i=0; i < xpat_array.Count ; i ++)
			{ 
				// Each entry must be a string or the cast throws; a path that matches nothing adds
				// no list.
				XmlNodeList allnodes = doc.SelectNodes((string)xpat_array[i]);
				if (allnodes.Count > 0)
				{
					r.Add(allnodes);
				}
			}

			// Time to add the special cases
			if (doc.DocumentElement.Name.ToLower() == "html" || doc.DocumentElement.LocalName.ToLower() == "xhtml")
			{
				// Set once a non-empty title is found directly under a head element that is a
				// direct child of the root; later head elements are then skipped, and the body
				// check below discounts the title list.
				bool title_found_down_two_levels = false;
				for (int i=0;i<doc.DocumentElement.ChildNodes.Count;i++)
				{
					XmlNode xn = doc.DocumentElement.ChildNodes[i];
					if (title_found_down_two_levels == false && xn.NodeType == XmlNodeType.Element && xn.LocalName.ToLower() == "head")
					{
						for (int j=0;j<xn.ChildNodes.Count;j++)
						{
							XmlNode xn2 = xn.ChildNodes[j];
							if (xn2.NodeType == XmlNodeType.Element && xn2.LocalName.ToLower() == "title")
							{
								if (xn2.ChildNodes.Count > 0)
								{
									// Searches the whole head subtree for elements with the same
									// local name and namespace as the found title, so every
									// matching title in the head is included.
									XmlNodeList allnodes = ((XmlElement) xn).GetElementsByTagName(xn2.LocalName, xn2.NamespaceURI);
									if (allnodes.Count > 0)
									{
										r.Add(allnodes);
									}
									title_found_down_two_levels = true;
									break;
								}
							}
						}
					}
					// adj counts the collected lists other than the head title list, so the body
					// is used only when nothing else matched. For example, no configured path
					// matched and a title was found gives r.Count 1 and adj 0, so the body is
					// added.
					int adj = r.Count;
					if (title_found_down_two_levels == true) adj--;
					if (adj < 1 && xn.NodeType == XmlNodeType.Element && xn.LocalName.ToLower() == "body")
					{
						// Adds the body's direct children as one list and ends the scan of the
						// root's children.
						r.Add(xn.ChildNodes);
						break;
					}
				}
			}

			// Titles from the configured path are appended after the content lists; an empty
			// string skips the query.
			if (context_titles != "")
			{
				XmlNodeList allnodes = doc.SelectNodes(context_titles);
				if (allnodes.Count > 0)
				{
					r.Add(allnodes);
				}
			}
			
			// last case - if nothing found, then do a bit of backup
			if (r.Count == 0)
			{
				// The document's own child nodes include the root element, so callers always
				// receive at least one list.
				r.Add(doc.ChildNodes);
			}

			return r;
		}

		public XmlNodeList getkeywords(XmlDocument doc, string xpat)
		{
			XmlNodeList r = doc.SelectNodes(xpat);
			if (r.Count > 0)
			{
				return r;
			}

			return null;
		}

		/// <summary>
		/// A field keeps its earlier value when its element is absent from the settings document.
		/// </summary>
		public void populatefromfile(XmlDocument doc, string url)
		{
			// set the url
			this.url = url;
			
			string val;
			
			// GetAttribute returns an empty string for a missing attribute, so a root without
			// id_attribute sets idattribute to empty.
			val = doc.DocumentElement.GetAttribute("id_attribute");
			if (val != null)
				idattribute = val;
			val = null;

			XmlElement el = null;
			// The first searchfilter element anywhere in the document wins, and its value
			// attribute holds the XPath.
			el = (XmlElement)doc.SelectSingleNode("//searchfilter");
			if (el!=null)
			{
				val = el.GetAttribute("value");
				if (val!=null) 
					searchfilter = val;
			}
			val = null;
			
			el = null;
			el = (XmlElement)doc.SelectSingleNode("//searchkeywords");
			if (el!=null)
			{
				val = el.GetAttribute("value");
				if (val!=null) 
					searchkeywords = val;
			}
			val = null;
			
			el = null;
			el = (XmlElement)doc.SelectSingleNode("//searchcontexttitles");
			if (el!=null)
			{
				val = el.GetAttribute("value");
				if (val!=null) 
					searchcontexttitles = val;
			}
			val = null;

			el = null;
			XmlNodeList nl = null;
			// The list is cleared only when at least one searchcontext element exists, so earlier
			// entries survive a file that has none.
			nl = doc.SelectNodes("//searchcontext");
			if (nl.Count > 0)
			{
				for (int i = 0; i<nl.Count;i++)
				{
					if (i==0)
						searchcontexts.Clear();
					el = (XmlElement)nl[i];
					val = el.GetAttribute("value");
					if (val!=null) 
						searchcontexts.Add(val);
					val = null;
					el = null;
				}
			}
		}
	}
}
