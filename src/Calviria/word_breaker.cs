using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections;
using System.Globalization;
namespace Calviria
{
	/// <summary>
	/// Breaks an input string into word tokens.
	/// </summary>
	class word_breaker
	{
		public static text_support Text = new text_support();
		public static xml_support Xml = new xml_support();
		/// <summary>
		/// a class to hold info about each string in each script in using within the breaker
		/// each script_run_obj contains a string with its break values and classes
		/// </summary>
		public class script_run_obj
		{
			public script_run_obj(dictionaries dicts, lang_string in_lang_string, LineBreakClassifier bc, CharClassifier cc, ArrayList _b_table, String in_breaker_id, LocaleMapper in_cf)
			{	
				/// copy the input parameters into local object storage
				str = in_lang_string.str;
				if(dicts != null)
				{
					// Case folding happens before the classes are computed, so BreakClasses,
					// CharClasses and Breaks are sized from the folded string, which may differ in
					// length from the original run.
					if(dicts.hasDictionary(in_breaker_id))
					str = in_cf.case_fold(str,in_breaker_id);
				}
				scid = in_lang_string.scid;
				/// create as many entries for "breaks" as there are chars in the script run
				Breaks = new Sign[str.Length];
				/// get the Unicode Character Class & Break Class tokens for each char
				BreakClasses = bc.get_brks(str);
				CharClasses = cc.get_ccs(str);
				/// if the first char is a "combining mark" it is treated as a letter
				///
				if(BreakClasses[0] == break_class.CombiningMark) BreakClasses[0] = break_class.Alphabetic;
				
				/// replace these breaking classes that are normally tied to languages
				/// with the main Letter class
				reassign_complex_classes(BreakClasses);
				/// Unicode Breaking Algorithm is designed to leave inter-ideograph line breaking
				///  	to East Asian language-sensitive resources
				///		we still need breaks inside ideographs
				///		so ideographs, syllables and full width letters and digits are
				///		treated as the main Letter class
				int ss = 0;
				while(ss < str.Length)
				{
					if(reassign_ideo_AL_syllable(str[ss]))
					{
						BreakClasses[ss] = break_class.Alphabetic;
					}
					ss++;
				}
			}
			/// <summary>
			/// Rewrites, in place, each class from the listed set to Alphabetic; every other class
			/// is left unchanged. The index only advances once per element on either path.
			/// </summary>
			void reassign_complex_classes(break_class[] cls)
			{
				int cc = 0;
				while(cc < cls.Length)
				{
					switch(cls[cc])
					{
						case break_class.Ambiguous:
						case break_class.ContingentBreak:
						case break_class.ComplexContext:
						case break_class.SurrogateCharacter:
						case break_class.UnknownBreak:
							break;
						default:
							cc++;
							continue;
					}
					cls[cc++] = break_class.Alphabetic;
				}
			}
			bool reassign_ideo_AL_syllable(char in_char)
			{
				int cs = System.Convert.ToInt32(in_char);
				// Hangul Jamo, CJK radicals, kana, Hangul compatibility, CJK ideographs and
				// extensions, Yi, and fullwidth digits and Latin letters. The ranges above 0xFFFF
				// can never match a single char, and the CJK radicals range appears twice.
				if( (cs >= 0x1100 && cs <= 0x1159)||
					(cs >= 0x2E80 && cs <= 0x2FFF)||
					(cs >= 0x3041 && cs <= 0x309E)||
					(cs >= 0x30A1 && cs <= 0x30FE)||
					(cs >= 0x3130 && cs <= 0x3163)||
					(cs >= 0x3165 && cs <= 0x318F)||
					(cs >= 0x3400 && cs <= 0x4DBF)||
					(cs >= 0x4E00 && cs <= 0x9FAF)||
					(cs >= 0xF900 && cs <= 0xFAFF)||
					(cs >= 0xAC00 && cs <= 0xD7AF)||
					(cs >= 0xA000 && cs <= 0xA48F)||
					(cs >= 0xA490 && cs <= 0xA4CF)||
					(cs >= 0x2E80 && cs <= 0x2FFF)||
					(cs >= 0xFF10 && cs <= 0xFF19)||
					(cs >= 0xFF21 && cs <= 0xFF3A)||
					(cs >= 0xFF41 && cs <= 0xFF5A)||
					(cs >= 0x20000 && cs <= 0x2A6D6)||
					(cs >= 0x2F800 && cs <= 0x2FA1D))
					return true;
				return false;
			}
			public String str = "";
			public script scid = script.id_scr_LATIN;
			/// a set of breaking values: see the standard for more info
			/// figured out using a combination of standard match tables, plus
			/// a word dictionary lookup
			///
			public Sign[] Breaks = null;
			/// a set of unicode based word breaking classes based on UAX-14 & UAX-29
			/// more info can be found in the standard
			///
			public break_class[] BreakClasses = null;
			/// a set of unicode based "category" classes, such as number, punctuation
			/// more info can be found in the standard
			public char_class[] CharClasses = null;
		}
		/// <summary>
		/// input parameters to the constructor is a path to the application
		/// we are going to search for our match dictionaries and grep templates
		/// based on this application path
		/// </summary>
		public String breaker_id = "";
		public String base_path = "";
		public word_breaker(string app_path)
		{
			/// a .net localization class
			/// for comparing 2 strings in ordinal terms
			Culture = new CultureInfo("",false);
			/// set the base_path variable on the base install
			/// of the selnorix application
			base_path = Text.getbasepath(app_path);
			/// create a new dictionaries object, based on the location of 
			/// dictionaries from the path of the application
			dicts = new dictionaries(Text,Xml,base_path);
			dicts.breaker_id = breaker_id;
			/// create the UAX-14 standard breaking table here, so it's independant of any 
			/// xml files changed or replaced
			/// "Positive" = break is allowed
			/// "Negative" = break is not allowed
			///
			_b_table = new ArrayList();
			// Row index is the class before a position and column index the class after it, both
			// taken from the integer value of break_class, so the enum order must match these 20
			// rows and 20 columns. Zero marks an indirect break, decided by
			// setup_standard_breakers.
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Negative	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Negative	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Negative	,Sign.Negative	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Negative	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Negative	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Negative	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Zero	,Sign.Positive	,Sign.Zero	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Negative	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Negative	,Sign.Negative	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Positive	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Negative	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			_b_table.Add(new Sign[]
			{
				Sign.Positive	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Negative	,Sign.Negative	,Sign.Negative	,Sign.Positive	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Zero	,Sign.Zero	,Sign.Zero	,Sign.Positive	,Sign.Positive	,Sign.Negative	,Sign.Zero
			});
			
		}
		ArrayList create_script_runs(string in_string)
		{
			ArrayList lang_runs = new ArrayList();
			if(in_string.Length == 0 ) return lang_runs;
			/// get the script class of each character
			///
			script[] scrs = ScriptSource.get_scrs(in_string);
			script curr_scr = scrs[0];
			/// our return object is a list of runs of strings with a common script type
			lang_runs.Add(new lang_string(in_string.Substring(0,1),curr_scr));
			int script_break = 0;
			ArrayList supported_cats = dicts.get_dictionary_scripts();
			/// we've previously setup curr_scr as [0] so we can start from [1] of in_string
			int sc = 1;
			while(sc < in_string.Length)
			{
				// Inherited and common characters (spaces, punctuation, combining marks) never
				// start a new run; they join whatever run is open, so "abc, def" stays one run.
				if(scrs[sc] == script.id_scr_INHERITED || scrs[sc] == curr_scr || scrs[sc] == script.id_scr_COMMON)
				{
					lang_string temp = (lang_string)lang_runs[script_break];
					temp.str += in_string.Substring(sc,1);
					lang_runs[script_break] = temp;
				}
				else
				{	
					bool is_supported_prev = false;
					bool is_supported_curr = false;
					int dd = 0;
					
					while(dd < supported_cats.Count)
					{
						// Two different scripts that both have dictionaries are merged into the
						// current run; only a change to or from an unsupported script splits runs.
						if(curr_scr == (script)supported_cats[dd])
							is_supported_prev = true;
						if(scrs[sc] == (script)supported_cats[dd])
							is_supported_curr = true;
						dd++;
					}
					if(is_supported_prev && is_supported_curr)
					{
						lang_string temp = (lang_string)lang_runs[script_break];
						temp.str += in_string.Substring(sc,1);
						lang_runs[script_break] = temp;
					}
					else
					{

						// script_break always indexes the last run in lang_runs, because a new run
						// is only ever appended here.
						script_break++;
						curr_scr = scrs[sc];
						lang_runs.Add(new lang_string(in_string.Substring(sc,1),curr_scr));
					}
				}
				sc++;
			}
			ArrayList scriptruns = new ArrayList();
			sc = 0;
			while(sc < lang_runs.Count)
			{
				/// replace leading and trailing spaces
				((lang_string)lang_runs[sc]).str = Text.TrimSpaces(((lang_string)lang_runs[sc]).str);
				scriptruns.Add(new script_run_obj(dicts,(lang_string)lang_runs[sc],BreakSource,CharSource,_b_table,breaker_id,CaseFolding));
				sc++;
			}
			return scriptruns;
		}
		/// <summary>
		/// Breaks[i] is the break decision between character i and i+1. Position 0 is forced to
		/// no-break and the last position to break, so every run ends a token.
		/// </summary>
		void setup_standard_breakers(script_run_obj scr_run)
		{
			break_class[] cls = scr_run.BreakClasses;
			char_class[] ccs = scr_run.CharClasses;
			int char_count = scr_run.str.Length;
			if(char_count < 1) return;
			/// a single previous_class which is intitalised 
			/// to the first class
			break_class prev_cls = cls[0];
			/// we then move across the break_class array, using 
			/// the break classes to lookup
			/// the break between 2 chars
			int dd = 1;
			while(dd < char_count)
			{
				// The space itself gets no decision here; its slot is filled when the next
				// non-space character is reached.
				if(cls[dd] == break_class.Space)
				{
					/// no break before a space
					///
					scr_run.Breaks[dd-1] = Sign.Negative;
				}
				else
				{
					int pb_cls1 = 0;
					int pb_cls2 = 0;
					/// a combining mark is never broken from the previous char;
					/// a combining mark following a space is treated as an ideograph
					/// 
					if(cls[dd] == break_class.CombiningMark)
					{
						// A mark after a space is reclassed as Ideographic, and the break before
						// the space is recomputed with Ideographic as the following class.
						if(cls[dd-1] == break_class.Space)
						{
							cls[dd] = break_class.Ideographic;
							prev_cls = cls[dd];
							if(dd > 1)
							{
								pb_cls1 = (int)cls[dd-2];
								pb_cls2 = (int)break_class.Ideographic;
								Sign[] bb = (Sign[])_b_table[pb_cls1];
								scr_run.Breaks[dd-2] = (bb[pb_cls2] == Sign.Positive) ? Sign.Positive : Sign.Negative;
							}
						}
						scr_run.Breaks[dd-1] = Sign.Negative;
					}
					else
					{
						// prev_cls is the class of the last character that is neither a space nor a
						// combining mark, so the row is the class before any spaces.
						pb_cls1 = (int)prev_cls;
						pb_cls2 = (int)cls[dd];
						Sign[] bb = (Sign[])_b_table[pb_cls1];
						Sign assign_break = bb[pb_cls2];
						// An indirect break is only allowed after a space; otherwise it becomes a
						// no-break.
						if(assign_break == Sign.Zero)
							scr_run.Breaks[dd-1] = (cls[dd-1] == break_class.Space) ? Sign.Zero : Sign.Negative;
						else
							scr_run.Breaks[dd-1] = assign_break;
						prev_cls = cls[dd];
					}
				}
				dd++;
			}
			scr_run.Breaks[0] = Sign.Negative;
			/// last breaking rule - we add a break to the end of the last chars of the string run
			scr_run.Breaks[dd-1]= Sign.Positive;
		}
		void setup_word_lookup_breakers(script_run_obj in_script_run)
		{
			/// check for dictionaries that match the script_run string possibly multiple times
			///
			/// get the dictionary ranges available for the language
			dictionaries.dict_ranges_obj dict_rngs = dicts.add_dict_rng(in_script_run.scid);
			/// get the pattern ranges available for the language
			dictionaries.pattern_ranges_obj pattern_rngs = dicts.add_pat_rng(in_script_run.scid);
			/// create a forward word offsets object to call the dictionary match routines with
			fwo_obj str = new fwo_obj(in_script_run.str,in_script_run.scid);
			/// get the offsets for dictionary matches
			str = dicts.match_dict_patterns(str,dict_rngs,pattern_rngs);
			// create a reverse set of matches to compare with 
			fwo_obj rev_str = new fwo_obj(in_script_run.str,in_script_run.scid);
			rev_str = dicts.match_dict_patterns_rev(rev_str,dict_rngs,pattern_rngs);

			/// compare the two sets of matches for overlapping dictionary matched objects
			/// remove any large dictionary matches that have a different boundary with
			/// the smaller matches
			///
			fwo_obj better = new fwo_obj(in_script_run.str,in_script_run.scid);
			// The reverse pass is only used when it found fewer matches than the forward pass. For
			// example, a forward "ab|cd" against a reverse "abcd" gives one longer match that may
			// replace the two shorter ones.
			if(	(str.offsets.Count > 0) && (rev_str.offsets.Count < str.offsets.Count))
			{
				/// if the reverse set of matches is smaller than the forward set of matches
				/// we have to filter and return the correct matches
				///
				int i_1 = 0,i_2 = 0;
				while(i_1 < str.offsets.Count)
				{
					offset_obj temp = (offset_obj)str.offsets[i_1];
					offset_obj temp_rev = null;
					///  make sure the index is within range
					if(i_2 < rev_str.offsets.Count)
						temp_rev = (offset_obj)rev_str.offsets[i_2];
					if(temp_rev != null)
					{	
					/// check to see if we got an overlap
					if((temp.start == temp_rev.start) && (temp.length < temp_rev.length) && (temp.in_dict > 1))
					{
						int fwo_index = i_1;
						int running_total = 0;
						bool just_match = false;
						/// for a positive overlap, we reprocess the forward offsets index 
						/// to make sure all lengths add to the total and make up the exact
						/// reverse offset
						while(true)
						{
							offset_obj temp_fwo = (offset_obj)str.offsets[fwo_index];
							running_total += temp_fwo.length;
							if(temp_fwo.in_dict < 2) just_match = true;
							// The last forward match ends the sum, even when it falls short.
							if(running_total >= temp_rev.length || fwo_index == str.offsets.Count - 1) break;
							fwo_index++;
						}
						if(just_match &&(running_total == temp_rev.length))
						{	
							System.Console.Out.WriteLine("\tdictionary match reverse override:"+in_script_run.str.Substring(temp_rev.start,temp_rev.length));
							better.add_word_offset(temp_rev.start,temp_rev.length,temp_rev.in_dict);
							i_1 = fwo_index+1;
							i_2++;
							continue;
						}
					}
					}
					/// no overlap, or no reverse override
					///
					if(temp_rev != null)
					{
						// Whichever list has the earlier start advances, and both advance when the
						// starts are equal, so the two sorted lists are walked together like a
						// merge.
						if(temp.start <= temp_rev.start) i_1++;
						if(temp_rev.start <= temp.start) i_2++;
						// A reverse match that starts earlier moves only the reverse index; the
						// forward match is added once, when its own index moves on.
						if(temp_rev.start < temp.start) continue;
					}
					else 
						i_1++;
					
					better.add_word_offset(temp.start,temp.length,temp.in_dict);
				}
			}
			// The filtered set is used only when it is smaller and not empty.
			if(better.offsets.Count < str.offsets.Count && better.offsets.Count != 0)
				str = better;
			if(str.offsets.Count != 0)
			{
			for(int ss = 0;ss < in_script_run.Breaks.Length;ss++)
			{
				if(in_script_run.Breaks[ss] == Sign.Positive)
				{
					/// add a no-break to all other positions within the dictionary match
					for(int rr = 0;rr < str.offsets.Count;rr++)
					{
						offset_obj dict_obj = (offset_obj)str.offsets[rr];
						int dd = dict_obj.start;
						int ff = dict_obj.start+dict_obj.length-1;
						// Inside a match only the last character keeps its break; every earlier
						// position in the span becomes a no-break.
						if(ss >= dd && ss < ff )
						{
							in_script_run.Breaks[ss] = Sign.Negative;
						}
					}
				}
				else
				{
					/// add a break just before the first dictionary match
					offset_obj first_obj = (offset_obj)str.offsets[0];
					// Only the first match gets a forced break before it. A match starting at 0
					// gives -1, which never matches.
					if(ss == first_obj.start-1)
					{
						in_script_run.Breaks[ss] = Sign.Positive;
					}
					else 
					{
						/// if it is the last char in the dictionary match, add a break
						for(int cc = 0;cc < str.offsets.Count;cc++)
						{
							offset_obj dict_obj = (offset_obj)str.offsets[cc];
							int ff = dict_obj.start+dict_obj.length-1;
							if(ss == ff && ss != in_script_run.Breaks.Length-1)
								in_script_run.Breaks[ss] = Sign.Positive;
						}
					}
				}
			}
			/// consecutive number characters are kept together
			/// by removing the breaks between them
			int index = 0;
			for(int ss = 0;ss < in_script_run.str.Length;ss++)
			{
				/// we're looking for number types of characters
				if(in_script_run.CharClasses[ss] == char_class.DecimalDigitNumber||
					in_script_run.CharClasses[ss] == char_class.LetterNumber||
					in_script_run.CharClasses[ss] == char_class.OtherNumber)
					index++;
				else index = 0;
				// When two number characters follow each other, the break between them is cleared.
				// Resetting the counter to 1 lets the next digit in a run clear its own break, so
				// "2024" stays one token.
				if(index == 2)
				{
					in_script_run.Breaks[ss-1] = Sign.Negative;
					index--;
				}
			}
			}
		}
		ArrayList split_on_breakers(script_run_obj in_script_run)
		{
			string in_str = in_script_run.str;
			Sign[] brks = in_script_run.Breaks;
			break_class[] bcls = in_script_run.BreakClasses;
			char_class[] ccs = in_script_run.CharClasses;
			///
			/// we split the string apart at the break indexes to give us a set of tokens
			ArrayList tokens = new ArrayList();
			bool first_token = true;
			
			for(int ss = 0;ss < in_str.Length;ss++)
			{
				if(first_token)
				{
					tokens.Add("");
					first_token = false;
				}
				// Each punctuation character becomes its own token and closes the current token.
				// It replaces a pending empty token rather than leaving an empty one behind.
				switch(ccs[ss])
				{
					case char_class.ConnectorPunctuation:
					case char_class.DashPunctuation:
					case char_class.ClosingPunctuation:
					case char_class.FinalQuotePunctuation:
					case char_class.InitialQuotePunctuation:
					case char_class.OtherPunctuation:
					case char_class.OpeningPunctuation:
					{
						int res = Culture.CompareInfo.Compare((string)tokens[tokens.Count-1],"",CompareOptions.Ordinal);
						if(res == 0)
							tokens[tokens.Count-1] = in_str.Substring(ss,1);
						else
							tokens.Add(in_str.Substring(ss,1));
						first_token = true;
						break;
					}
					default:
					{
						if(bcls[ss] == break_class.Space)
						{
							/// if the space is the first character or if the previous
							/// character is a break, ignore the space
							if(ss-1 > -1)
							{
								// A space ends the current token only when it is not empty and no
								// break was already recorded before it, so double spaces do not
								// create empty tokens.
								if(brks[ss-1] != Sign.Positive)
								{
									int res = Culture.CompareInfo.Compare((string)tokens[tokens.Count-1],"",CompareOptions.Ordinal);
									if(res != 0)
										first_token = true;

								}
							}
						}
						else
						{
							// The final character never opens a new token, so no trailing empty
							// token is added.
							if(brks[ss] == Sign.Positive && ss < in_str.Length-1)
								first_token = true;
							string app_str = (string)tokens[tokens.Count-1];
							app_str += in_str.Substring(ss,1);
							tokens[tokens.Count-1] = app_str;
						}
					}
					break;
				}
			}
			return tokens;
		}	

		/// <summary>
		/// Breaks the input string into case folded tokens.
		/// </summary>
		/// <param name="input_string">An input string.</param>
		/// <param name="out_scids">An array that the breaker returns the script ids of the tokens in.</param>
		/// <param name="out_mixed_case">A string array the breaker returns the unfolded tokens in.</param>
		/// <param name="out_tok_exp_ops">An array that the breaker returns the token expression operators in.</param>
		/// <returns>An array full of string tokens.</returns>
		public ArrayList create_tokens(string input_string, ref ArrayList out_scids, ref ArrayList out_mixed_case, ref ArrayList out_tok_exp_ops)
		{
			// Returns null, not an empty list, for empty input or input that is empty after
			// trimming; callers must check for null.
			if(input_string.Length == 0 ) return null;
			ArrayList out_tokens = new ArrayList();
			/// remove leading and trailing whitespace chars
			String in_string = CaseFolding.mapvoicedhalfwidthkana(Text.TrimSpaces(Text.normalspace(input_string)));
			if(in_string.Length == 0 ) return null;

			// Mappings are loaded on every call, before create_script_runs folds the runs.
			CaseFolding.load_mappings(base_path,breaker_id);
			/// script runs, for processing specific characters against a a specific character 
			/// breaking table
			ArrayList scriptruns = create_script_runs(in_string);
			int tok_count = 0;
			for(int ss = 0;ss < scriptruns.Count;ss++)
			{
				System.Console.Out.WriteLine("script run:" + ((script_run_obj)scriptruns[ss]).str + " is id "+((script_run_obj)scriptruns[ss]).scid);
				setup_standard_breakers(((script_run_obj)scriptruns[ss]));	
				setup_word_lookup_breakers(((script_run_obj)scriptruns[ss]));
				ArrayList tokens = split_on_breakers(((script_run_obj)scriptruns[ss]));
				string[] ret_toks = new string[tokens.Count];
				int aa = 0;
				int bb = 0;
				while(bb < tokens.Count)
				{
					out_mixed_case.Add(tokens[bb]);
					ret_toks[bb] = CaseFolding.case_fold((string)tokens[bb],breaker_id);
					out_tokens.Add(ret_toks[bb]);
					System.Console.Out.WriteLine("final token:"+ret_toks[bb]);
					script_run_obj sr = (script_run_obj)scriptruns[ss];
					out_scids.Add(sr.scid);
					// aa tracks the run offset where the token starts, so the class of the token's
					// first character decides its join operator. A single leading space is
					// skipped. Offsets assume the tokens, plus the skipped spaces, cover the run
					// in order.
					break_class cls =  sr.BreakClasses[aa];
					if(cls == break_class.Space && ((aa < sr.BreakClasses.Length-1)))
					{	
						++aa;
						cls =  sr.BreakClasses[aa];
					}
					aa += ((string)tokens[bb]).Length;
					token_expr_op op = (token_expr_op)CaseFolding.get_grep_bounds((string)tokens[bb],breaker_id);
					// These class checks run after get_grep_bounds, so punctuation classes
					// override the dictionary bounds, and the last matching check wins.
					if(cls == break_class.InfixSeparator) op = token_expr_op.NOBOUNDS;
					if(cls == break_class.Exclamation) op = token_expr_op.NOBOUNDS;
					if(cls == break_class.Hyphen) op = token_expr_op.NOBOUNDS;
					if(cls == break_class.OpenPunctuation) op = token_expr_op._JOIN_L;
					if(cls == break_class.ClosePunctuation) op = token_expr_op._JOIN_R;
					if(cls == break_class.Quotation) op = token_expr_op._JOIN_ALL;
					out_tok_exp_ops.Add(op);
					bb++;
				}
			}
			if(out_tokens.Count > 0) return out_tokens;
			return null;
		}
		public dictionaries dicts;
		public ArrayList _b_table;
		public System.Globalization.CultureInfo Culture;
		public ScriptLookup ScriptSource = new ScriptLookup();
		public LineBreakClassifier BreakSource = new LineBreakClassifier();
		public LocaleMapper CaseFolding = new LocaleMapper();
		public CharClassifier CharSource = new CharClassifier();
	}
}
