/*
 * Splits a string into word spans by combining pattern files and dictionary files that dicts.xml
 * lists for each breaker id. dictionaries loads dicts.xml once and, per script id, hands out a
 * cached dict_ranges_obj and pattern_ranges_obj built from the dict_location entry that matches
 * breaker_id. match_dict_patterns and match_dict_patterns_rev scan an fwo_obj's text with both
 * objects and fill its offsets list with one offset_obj per span. Each range object maps a lookup
 * string to a range file through ordinal "low - high" bounds, then loads and caches that file by
 * URL.
 */
using System;
using System.Xml;
using System.Collections;
using System.Runtime.InteropServices; 
using System.Globalization;

namespace Calviria
{
	/// <summary>
	/// One span of fwo_obj.str: start index, length in characters, and a flag that the matchers set
	/// to 1 for a plain single character and to 2 for a dictionary word or an unmatched
	/// pattern-start character.
	/// </summary>
	internal class offset_obj
	{
		public offset_obj(int in_start,int in_length,int in_in_dict)
		{
			start = in_start;
			length = in_length;
			in_dict = in_in_dict;
		}

		public int start = 0;
		public int length = 0;
		public int in_dict = 0;
	}
	/// <summary>
	/// Text to be broken, with its script id and the list of spans; start and length begin as the
	/// whole string.
	/// </summary>
	internal class fwo_obj
	{
		public fwo_obj(string in_string,script in_scid)
		{
			str = in_string;
			scid = in_scid;
			start = 0;
			length = in_string.Length;
		}

		public void add_word_offset(int in_start,int in_length,int in_in_dict)
		{
			offsets.Add(new offset_obj(in_start,in_length,in_in_dict));
		}

		/// <summary>
		/// Prepending lets the reverse matcher, which finds spans from the end of the string
		/// backwards, leave the list in ascending start order.
		/// </summary>
		public void add_word_offset_begin(int in_start,int in_length,int in_in_dict)
		{
			offsets.Insert(0,new offset_obj(in_start,in_length,in_in_dict));
		}

		public string str = "";
		public script scid = script.id_scr_LATIN;
		public ArrayList offsets = new ArrayList();
		public int start = 0;
		public int length = 0;
	}

	internal class dictionaries
	{
		public dictionaries(text_support in_ts,xml_support in_xs,string in_base_path)
		{
			TextSupport = in_ts;
			XmlSupport = in_xs;
			base_path = in_base_path;
			// Invariant culture, used here only for ordinal comparisons in the range lookups.
			Culture = new CultureInfo("",false);
			// dicts_doc may stay null, and every query below then returns an empty list, false, 2
			// or null.
			dicts_doc = XmlSupport.xml_load(base_path+"/"+dicts_file);
		}

		/// <summary>
		/// Collects the name attribute of the first item under the dict_location for breaker_id and
		/// of each sibling after it, skipping empty names.
		/// </summary>
		public ArrayList get_dictionary_scripts_names()
		{
			ArrayList als = new ArrayList();
			if (dicts_doc == null) return als;
			XmlNode xn = dicts_doc.DocumentElement.SelectSingleNode("./dict_location[@lang='"+breaker_id+"']/item");
			if (xn == null) return als;
			XmlElement xe = (XmlElement) xn;
			while (true)
			{
				string s = xe.GetAttribute("name");
				if (s != "")
					als.Add(s);
				
				if (xe.NextSibling != null)
					xe = (XmlElement) xe.NextSibling;
				else
					break;
			}

			return als;
		}

		public bool hasDictionary(string sBreakerID)
		{
			if (dicts_doc == null) return false;
			XmlNode xn = dicts_doc.DocumentElement.SelectSingleNode("./dict_location[@lang='"+sBreakerID+"']/item");
			if (xn == null) return false;
			return true;
		}

		/// <summary>
		/// Starts at 2, drops to 0 when in_lang has a dictionary, and a non-empty hlof attribute on
		/// a map element for in_lang overrides both; for example, with a dictionary and hlof="1"
		/// the result is 1.
		/// </summary>
		public int getHlof(string in_lang)
		{
			int hlof = 2;
			if (hasDictionary(in_lang)) hlof=0;
			if (dicts_doc == null) return hlof;

			XmlNode xn = dicts_doc.DocumentElement.SelectSingleNode("//map[@lang='"+in_lang+"']");
			if (xn != null)
			{
				string hlof_string = ((XmlElement) xn).GetAttribute("hlof");
				if (hlof_string !=null)
				{
					if (hlof_string!="")
					{
						try
						{
							// A value that does not parse is logged, and the earlier default is
							// kept.
							hlof = Convert.ToInt32(hlof_string);

						}
						catch (Exception ex)
						{
							System.Console.Out.WriteLine(ex.Message);
						}
					}
				}
			}
			return hlof;
		}

		/// <summary>
		/// Same sibling walk as get_dictionary_scripts_names, but keeps scid values as ints in
		/// 0..41; a non-numeric scid throws FormatException from Convert.ToInt32.
		/// </summary>
		public ArrayList get_dictionary_scripts()
		{
			ArrayList als = new ArrayList();
			if (dicts_doc == null) return als;
			XmlNode xn = dicts_doc.DocumentElement.SelectSingleNode("./dict_location[@lang='"+breaker_id+"']/item");
			if (xn == null) return als;
			XmlElement xe = (XmlElement) xn;
			while (true)
			{
				string s = xe.GetAttribute("scid");
				if (s != "")
				{
					int i = Convert.ToInt32(s);
					if (i > -1 && i<42)
						als.Add(i);
				}
				
				if (xe.NextSibling != null)
					xe = (XmlElement) xe.NextSibling;
				else
					break;
			}

			return als;
		}
		/// <summary>
		/// Returns null unless the breaker's dict_location has an item for this script; otherwise
		/// reuses any cached object whose scids contain it, or builds one.
		/// </summary>
		public dict_ranges_obj add_dict_rng(script in_scid)
		{
			if (dicts_doc == null) return null;
			string scid = System.Convert.ToString((uint) in_scid);
			XmlNode xn = dicts_doc.DocumentElement.SelectSingleNode("./dict_location[@lang='"+breaker_id+"']/item[@scid='"+scid+"']");
			if (xn == null)  return null;
			
			for (int i=0;i<dict_ranges.Count;i++)
			{
				dict_ranges_obj db_obj = (dict_ranges_obj) dict_ranges[i];
				for (int j = 0;j<db_obj.scids.Count;j++)
				{
					string in_scid2 = (string) db_obj.scids[j];
					if (in_scid2 == scid) return (dict_ranges_obj) dict_ranges[i];
				}
			}

			// The new object reads every item scid under the breaker's dict_location, so later
			// calls for any of those scripts return this same instance.
			dict_ranges.Add(new dict_ranges_obj(dicts_doc,breaker_id,Culture,TextSupport,XmlSupport,base_path));
			return (dict_ranges_obj) dict_ranges[dict_ranges.Count-1];

		}

		/// <summary>
		/// Same caching as add_dict_rng, with an extra early null when breaker_id is empty.
		/// </summary>
		public pattern_ranges_obj add_pat_rng(script in_scid)
		{
			if (dicts_doc == null) return null;
			if (breaker_id == "") return null;
			string scid = System.Convert.ToString((uint) in_scid);
			XmlNode xn = dicts_doc.DocumentElement.SelectSingleNode("./dict_location[@lang='"+breaker_id+"']/item[@scid='"+scid+"']");
			if (xn == null)  return null;
			
			for (int i=0;i<pattern_ranges.Count;i++)
			{
				pattern_ranges_obj db_obj = (pattern_ranges_obj) pattern_ranges[i];
				for (int j = 0;j<db_obj.scids.Count;j++)
				{
					string in_scid2 = (string) db_obj.scids[j];
					if (in_scid2 == scid) return (pattern_ranges_obj) pattern_ranges[i];
				}
			}

			pattern_ranges.Add(new pattern_ranges_obj(dicts_doc,breaker_id,Culture,TextSupport,XmlSupport,base_path));
			return (pattern_ranges_obj) pattern_ranges[pattern_ranges.Count-1];
		}

	
		/// <summary>
		/// Right-to-left pass: each position yields either a one-character span or a dictionary
		/// word ending there, and spans are prepended so the list reads left to right.
		/// </summary>
		public fwo_obj match_dict_patterns_rev(fwo_obj in_fwo,dict_ranges_obj dr,pattern_ranges_obj pr)
		{
			if (dr == null | pr == null) return in_fwo;

			in_fwo.offsets.Clear();
			int i = 0;
			int lkw = pr.MaxLookupLength();
			for (i=in_fwo.str.Length-1;i>-1;i--)

			{
				int start_i = 1;
				int start_length = 1;
				
				// Keeps the window inside the string; at i=9 with lkw 50 the window becomes
				// str[0..9]. lkw only shrinks, and i only falls, so this stays correct.
				if ((i+1) < lkw) lkw = i + 1;
				string word = in_fwo.str.Substring(i+1-lkw,lkw);

				// A dictionary word is only tried when the window ends on an end-pattern
				// character.
				if (pr.is_end_pattern(word.Substring(word.Length-1)))
				{
					while (word.Length>1)
					{
						// Drops leading characters until the window starts on a start-pattern
						// character or is one character long.
						while (!pr.is_start_pattern(word.Substring(0,1)) && word.Length>1)
							word = word.Substring(1);

						if (word.Length<=1) break;
						XmlElement xe = (XmlElement) pr.get_pattern_node(word.Substring(0,1),XmlSupport);
						if (xe == null) break;
						string pattern = xe.GetAttribute("e");
						if (pattern != "")
						{
							// The pattern's "e" attribute must contain the window's last character
							// before the dictionary is checked.
							if (pattern.IndexOf(word[word.Length-1])>-1)
							{
								if (dr.test_word_node(word,XmlSupport) != null)
								{
									// Moves i back to the word's first character; the loop's i--
									// then continues just before the word.
									i -= word.Length-1;
									start_length = word.Length;
									start_i = 2;
									break;
								}
							}
						}
						
						// On any failure the front character is dropped, so shorter windows that
						// end at i are tried next.
						word = word.Substring(1);
					}
				}

				in_fwo.add_word_offset_begin(i,start_length,start_i);
			}

			return in_fwo;
		}


		/// <summary>
		/// Left-to-right pass with the longest dictionary word first; each position yields either a
		/// single-character span or a word span, after which i skips past the word.
		/// </summary>
		public fwo_obj match_dict_patterns(fwo_obj in_fwo,dict_ranges_obj dr,pattern_ranges_obj pr)
		{
			if (dr == null | pr == null) return in_fwo;

			in_fwo.offsets.Clear();
			int i = 0;
			int lkw = pr.MaxLookupLength();
			for (i=0;i<in_fwo.str.Length;i++)

			{
				// Near the end the window shrinks; with a 10-character string and lkw 50, i=7
				// gives a 3-character window.
				if ((in_fwo.str.Length-i) < lkw) lkw = in_fwo.str.Length-i;
				string word = in_fwo.str.Substring(i,lkw);

				if (!pr.is_start_pattern(word.Substring(0,1)))
				{
					// A non-start character is skipped without a span only when the last span ends
					// before i.
					if (in_fwo.offsets.Count>0)
					{
						offset_obj ofo_a = (offset_obj) in_fwo.offsets[in_fwo.offsets.Count-1];
						if ((ofo_a.start+ofo_a.length) < i) continue;
					}

					in_fwo.add_word_offset(i,1,1);
					continue;
				}

				XmlElement xe = (XmlElement) pr.get_pattern_node(word.Substring(0,1),XmlSupport);
				if (xe == null) 
				{
					in_fwo.add_word_offset(i,1,1);
					continue;
				}

				string pattern = xe.GetAttribute("e");
				// A start character whose pattern has no "e" list, or a one-character window,
				// becomes a single span flagged 2.
				if (pattern == "" || (word.Length-1) <= 0)
				{
					in_fwo.add_word_offset(i,1,2);
					continue;
				}

				bool matched = false;
				// Tries end positions from the longest candidate down, so the first dictionary hit
				// is the longest one.
				for (int j=word.Length-1;j>0;j--)
				{
					if (pr.is_end_pattern(word.Substring(j,1)))
					{

						// The end character matches if it is the pattern's first character, or
						// appears in "e" followed by or preceded by a space.
						if (System.Convert.ToInt32(pattern[0])==System.Convert.ToInt32(word[j]) || pattern.IndexOf(word.Substring(j,1)+" ") >-1 || pattern.IndexOf(" "+word.Substring(j,1)) >-1)
						{
							string sing_word = word.Substring(0,j+1);

							if (dr.test_word_node(sing_word,XmlSupport) != null)
							{
								System.Console.Out.WriteLine("\tdictionary match forward:"+sing_word);
								in_fwo.add_word_offset(i,sing_word.Length,2);
								// Skips the rest of the word; the loop's i++ lands on the
								// character after it.
								i += sing_word.Length-1;
								matched = true;
								break;
							}
						}
					}
				}

				if (!matched) in_fwo.add_word_offset(i,1,1);
			}

			return in_fwo;
		}


		/// <summary>
		/// Looks up whole words: a ranges document maps ordinal ranges of words to dictionary
		/// files, which are loaded when first needed.
		/// </summary>
		public class dict_ranges_obj
		{
			public dict_ranges_obj(XmlDocument dicts_doc,string in_breaker_id,CultureInfo in_cu,text_support ts, xml_support xs,string in_basepath)
			{
				Culture = in_cu;
				path = "";
				basepath = in_basepath;
				// Must run before basepath is replaced, because path is built from the base path
				// passed in.
				set_dict_range_path(in_breaker_id,dicts_doc);
				basepath = ts.getbasepath(path);
				dictranges = xs.xml_load(path);
			}

			public void set_dict_range_path(string in_breaker_id,XmlDocument xml_doc)
			{
				if (in_breaker_id.Trim() == "") return;
				
				if (xml_doc != null) 
				{
					XmlNode xn = xml_doc.DocumentElement.SelectSingleNode("./dict_location[@lang='"+in_breaker_id+"']");
					if (xn == null) return;
					XmlElement tmp_xn = (XmlElement) xn;
					string term_relpath = tmp_xn.GetAttribute("term_relpath");
					path = basepath+"/"+term_relpath;
					scids = new ArrayList();
					for (int i=0;i<tmp_xn.ChildNodes.Count;i++)
					{
						scids.Add(((XmlElement) tmp_xn.ChildNodes[i]).GetAttribute("scid"));
					}
				}
			}

			/// <summary>
			/// Returns the dictionary node whose text equals in_text, or null when no range covers
			/// it or no entry matches.
			/// </summary>
			public System.Xml.XmlNode test_word_node(string in_text,xml_support xs)
			{
				string url = lookup_range_url(in_text);
				if (url == "") 	return null;
				if (basepath != "") url = basepath+"/"+url;
				int index = load_range_url(url,xs);
				XmlDocument range_doc = (XmlDocument) doms[index];
				// Text with a backslash, quote, double quote or asterisk is matched by an ordinal
				// scan of the root's children instead of being put inside the XPath literal.
				if (in_text.IndexOf("\\") > -1 ||
					in_text.IndexOf("'") > -1 ||
					in_text.IndexOf("\"") > -1 ||
					in_text.IndexOf("*") > -1) 
				{
					for (int i=0;i<range_doc.DocumentElement.ChildNodes.Count;i++)
					{
						XmlNode xn = range_doc.DocumentElement.ChildNodes[i];

						if ( Culture.CompareInfo.Compare(xn.InnerText,in_text, CompareOptions.Ordinal) == 0)
						{
							return xn;
						}
					}

					return null;
				}
				else
				{
					XmlNode xn = range_doc.SelectSingleNode("//e[text()='"+in_text+"']");
					if (xn != null) return xn;
					return null;
				}

			}

			/// <summary>
			/// Returns the s attribute of the first rng whose v bounds contain in_text, or an empty
			/// string.
			/// </summary>
			private string lookup_range_url(string in_text)
			{
				XmlNodeList xnl = dictranges.SelectNodes("//rng");
				string rng = "";
				for (int i=0;i<xnl.Count;i++)
				{
					XmlElement xe = (XmlElement) xnl[i];
					string range = xe.GetAttribute("v");
					if (range == "") continue;
					// The split is on the last " - ": v="ba - bz" gives bounds "ba" and "bz", and
					// "bat" falls between them with ordinal comparison.
					int split = range.LastIndexOf(" - ");
					int split_start = split+3;
					string[]  srng = new string[2];
					srng[0] = range.Substring(0,split);
					srng[1] = range.Substring(split_start);
					
					int compare_start = Culture.CompareInfo.Compare(in_text,srng[0], CompareOptions.Ordinal);
					int compare_end = Culture.CompareInfo.Compare(in_text,srng[1], CompareOptions.Ordinal);
					
					if (compare_start > -1 && compare_end <1)
					{
						return xe.GetAttribute("s");
					}
				}

				return rng;
			}

			/// <summary>
			/// Returns the index of the document for url in doms, loading and appending it only on
			/// first use.
			/// </summary>
			private int load_range_url(string url,xml_support xs)
			{
				for (int i =0;i<doms.Count;i++)
				{
					if ((string) urls[i] == url) return i;
				}
				doms.Add(xs.xml_load(url));
				urls.Add(url);
				return doms.Count-1;
			}

			/// <summary>
			/// doms and urls are parallel lists: the same index holds a loaded document and its
			/// URL.
			/// </summary>
			public ArrayList doms = new ArrayList();
			public ArrayList urls = new ArrayList();

			public ArrayList scids = new ArrayList();

			public string path = "";
			public string basepath = "";

			public System.Xml.XmlDocument dictranges = null;
			public CultureInfo Culture = null;
		}
	
		/// <summary>
		/// Pattern counterpart of dict_ranges_obj: its root attributes give the window length and
		/// the start and end character sets, and its range files hold p nodes keyed by a start
		/// character.
		/// </summary>
		public class pattern_ranges_obj
		{
			public pattern_ranges_obj(XmlDocument dicts_doc,string in_breaker_id,CultureInfo in_cu,text_support ts,xml_support xs,string in_basepath)
			{
				path = "";
				Culture = in_cu;
				basepath = in_basepath;
				set_pattern_range_path(in_breaker_id,dicts_doc);

				basepath = ts.getbasepath(path);
				patternranges = xs.xml_load(path);
			}

			public void set_pattern_range_path(string in_breaker_id,XmlDocument xml_doc)
			{
				if (in_breaker_id.Trim() == "") return;
				
				if (xml_doc != null) 
				{
					XmlNode xn = xml_doc.DocumentElement.SelectSingleNode("./dict_location[@lang='"+in_breaker_id+"']");
					if (xn == null) return;
					XmlElement tmp_xn = (XmlElement) xn;
					string pattern_relpath = tmp_xn.GetAttribute("pattern_relpath");
					path = basepath+"/"+pattern_relpath;
					scids = new ArrayList();
					for (int i=0;i<tmp_xn.ChildNodes.Count;i++)
					{
						scids.Add(((XmlElement) tmp_xn.ChildNodes[i]).GetAttribute("scid"));
					}
				}
			}

			/// <summary>
			/// Window length used by both matchers, from the root's lkw attribute; 50 when it is
			/// absent.
			/// </summary>
			public int MaxLookupLength()
			{
				string lkw = patternranges.DocumentElement.GetAttribute("lkw");
				if (lkw == "") lkw = "50";
				return Convert.ToInt32(lkw);
			}
			/// <summary>
			/// True when e occurs anywhere in the root's ends string; an empty or missing ends
			/// gives false for every input.
			/// </summary>
			public bool is_end_pattern(string e)
			{
				string ends = patternranges.DocumentElement.GetAttribute("ends");
				if (ends == "") return false;
				if (ends.IndexOf(e)>-1) return true;
				return false;
			}

			public bool is_start_pattern(string e)
			{
				string starts = patternranges.DocumentElement.GetAttribute("starts");
				if (starts == "") return false;
				if (starts.IndexOf(e)>-1) return true;
				return false;
			}

			/// <summary>
			/// Finds the range file for the character, then the p element whose id is "id_"
			/// followed by that character.
			/// </summary>
			public System.Xml.XmlNode get_pattern_node(string in_text,xml_support xs)
			{
				string url = lookup_range_url(in_text);
				if (url == "") 	return null;
				if (basepath != "") url = basepath+"/"+url;
				int index = load_range_url(url,xs);
				string id = "id_"+in_text;
				XmlDocument range_doc = (XmlDocument) doms[index];
			    XmlNode xn = range_doc.SelectSingleNode("//p[@id='"+id+"']");
				if (xn != null) return xn;
				return null;
			}
			
			private string lookup_range_url(string in_text)
			{
				XmlNodeList xnl = patternranges.SelectNodes("//rng");
				for (int i=0;i<xnl.Count;i++)
				{
					XmlElement xe = (XmlElement) xnl[i];
					string range = xe.GetAttribute("v");
					if (range == "") continue;
					int split = range.LastIndexOf(" - ");
					int split_start = split+3;
					string[]  srng = new string[2];
					srng[0] = range.Substring(0,split);
					srng[1] = range.Substring(split_start);
					
					int compare_start = Culture.CompareInfo.Compare(in_text,srng[0], CompareOptions.Ordinal);
					int compare_end = Culture.CompareInfo.Compare(in_text,srng[1], CompareOptions.Ordinal);
					if (compare_start > -1 && compare_end <1) return xe.GetAttribute("s");
				}

				return "";

			}

			private int load_range_url(string url,xml_support xs)
			{
				for (int i =0;i<doms.Count;i++)
				{
					if ((string) urls[i] == url) return i;
				}
				doms.Add(xs.xml_load(url));
				urls.Add(url);
				return doms.Count-1;
			}

			public ArrayList doms = new ArrayList();
			public ArrayList urls = new ArrayList();

			public ArrayList scids = new ArrayList();

			public string path = "";
			public string basepath = "";

			public System.Xml.XmlDocument patternranges = null;
			public CultureInfo Culture = null;
		}



		public static string dicts_file = "dicts.xml";

		public ArrayList dict_ranges = new ArrayList();
		public ArrayList pattern_ranges = new ArrayList();
		
		public text_support TextSupport = null;
		public xml_support XmlSupport = null;

		public string base_path = "";
		public CultureInfo Culture = null;
		public XmlDocument dicts_doc = null;

		/// <summary>
		/// Selects the dict_location entry that every lookup keyed by the breaker uses; it starts
		/// empty and is set by the caller.
		/// </summary>
		public string breaker_id = "";


	}
}
