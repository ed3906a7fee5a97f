/*
 * Builds the XPath settings object for a content document. loadmetapaths looks in the document for
 * a meta element that refers to an external settings file and resolves a relative reference
 * against the base path. It reuses the held document when the resolved path equals
 * last_meta_path_url, or loads the file otherwise, and copies its settings in. Settings still
 * missing then come from the caller's arguments and finally from built-in defaults.
 */
using System;
using System.Xml ;

namespace Calviria
{
	internal class metapaths
	{
		public XmlDocument last_meta_path_doc = null;
		public string last_meta_path_url = "";
		public text_support textSupport = null;
		public xml_support xmlSupport = null;
		public string base_path = "";
		public metapaths(text_support in_ts, xml_support in_xs, string in_base_path)
		{
			textSupport = in_ts;
			xmlSupport = in_xs;
			base_path = in_base_path;
		}

		/// <summary>
		/// A path counts as relative when it has no scheme separator, no double backslash and no
		/// colon-backslash; for example docs/a.xml is relative and c:\docs\a.xml is not.
		/// </summary>
		public bool isrelativepath(string surl)
		{
			string str = surl.ToLower();
			if (str.IndexOf("://") == -1 && str.IndexOf("\\\\") == -1 && str.IndexOf(":\\") == -1)
				return true;
			return false;
		}

		public string getexternmetapathsref(XmlDocument doc)
		{
			string externref = "";
			XmlElement el;
			
			if (doc != null)
			{
				// Only the first matching meta element is read, and an empty content attribute
				// gives the same result as no element.
				el = (XmlElement) doc.SelectSingleNode("//meta[@mspress-internal-reference='searchmetapaths']");
				if (el != null)
				{
					externref = el.GetAttribute("content");
					if (externref != "")
						return externref;
				}

			}
			return "";
		}

		/// <summary>
		/// Returns null for a null document; otherwise the context titles, filter and context list
		/// of the result are never empty.
		/// </summary>
		internal metapathobj loadmetapaths(XmlDocument doc, string base_path, string in_url, string in_searchxpathtitle, string in_searchxpathelements) 
		{
			if (doc == null) return null;
			
			metapathobj r = new metapathobj();
			// Default id attribute name, kept unless a settings file replaces it.
			r.idattribute = "id";

			if (doc != null)
			{
				string tempext = getexternmetapathsref(doc);
				
				if (tempext != "")

				{
					if (isrelativepath(tempext) == true)
						tempext = base_path + "/" + tempext;
					
					XmlDocument doctemp = null;
					if (last_meta_path_doc != null)
						if (tempext == last_meta_path_url)
							doctemp = last_meta_path_doc;
					if (doctemp == null)
						doctemp = xmlSupport.xml_load(tempext);
					if (doctemp !=null)
						r.populatefromfile(doctemp, tempext);
				}
			}
			
			// Each setting is taken first from the settings file, then from the caller's argument,
			// then from the built-in XPath.
			if (r.searchcontexttitles == "" && in_searchxpathtitle != null) r.searchcontexttitles = in_searchxpathtitle;
			if (r.searchcontexttitles == "") r.searchcontexttitles = @"//title | //Title | //TITLE";
			
			if (r.searchfilter=="") r.searchfilter = @"//script | //Script | //SCRIPT";
			if (r.searchcontexts.Count == 0 && in_searchxpathelements !=null) r.searchcontexts.Add(in_searchxpathelements);
			// The last fallback selects every element named like the root, for example //html.
			if (r.searchcontexts.Count == 0) r.searchcontexts.Add("//" + doc.DocumentElement.Name);
			
			return r;
		}
	}
}
