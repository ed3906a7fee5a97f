/*
 * Folds text and rewrites it through per-language rules so that strings can be compared and
 * searched across spelling variants. load_mappings reads one map element for a language id from an
 * XML file into the shared map and nbs fields. Until that succeeds, map stays null and comp_locale
 * and locale_permutate hand their input back unchanged. case_fold lowers case and width character
 * by character with c_fold_c and then runs the result through comp_locale, while comp_locale in
 * grep mode and locale_permutate use each rule's third part to widen a term into its variants.
 * get_grep_bounds judges from a term's ends and the nbs list whether it is a bounded word, and the
 * kana helpers split the katakana listed in their switch comments into half-width base plus mark
 * and join such pairs back.
 */
using System;
using System.Collections;
using System.Xml;

namespace Calviria
{
	/// <summary>
	/// Holds at most one language's rules per instance: load_mappings fills map and nbs once and
	/// returns early on every later call, so rules for another language need a new instance.
	/// </summary>
	class LocaleMapper
	{
		string maps_file = "dicts.xml"; // this file contains the mappings for what gets converted to what
		/// <summary>
		/// One entry per child of the selected map element, each a string[] of that rule's child
		/// texts in document order; comp_locale and locale_permutate read indexes 0, 1 and 2, so
		/// every rule needs at least three parts. Null means no rules are loaded.
		/// </summary>
		object[] map = null;
		/// <summary>
		/// Prefixes and suffixes from the map's space-separated nbs attribute that stop
		/// get_grep_bounds from treating an end as a word boundary; null when the attribute is
		/// empty or absent, since GetAttribute gives an empty string then.
		/// </summary>
		string[] nbs = null;

		xml_support xs = new xml_support ();
		text_support ts = new text_support ();

		public LocaleMapper ()
		{
		}

		/// <summary>
		/// Loads the rules for in_breaker_id from dicts.xml under app_path. It returns without
		/// changing anything when rules are already loaded, when the id contains an apostrophe, or
		/// when no map element has a matching lang attribute; in that last case map stays null, so
		/// a later call may still load.
		/// </summary>
		public void load_mappings (string app_path, string in_breaker_id)
		{
			if (map != null)
				return;

			// The id is placed between single quotes in the XPath below, so an apostrophe would
			// end the literal early; such ids load nothing.
			if (in_breaker_id != null && in_breaker_id.IndexOf ('\'') >= 0)
				return;

			// A forward slash joins folder and file name, e.g. app_path "data" gives
			// "data/dicts.xml".
			XmlDocument maps_doc = xs.xml_load (app_path + "/" + maps_file);

			// The // axis searches the whole document and SelectSingleNode takes the first match
			// in document order; a null id concatenates as an empty string and so looks for
			// lang=''.
			XmlElement t_root = (XmlElement)maps_doc.DocumentElement.SelectSingleNode ("//map[@lang='" + in_breaker_id + "']");

			// now, load the grep_break string into an array

			if (t_root == null)
				return;

			// Sized to every child node of the map element, so each child must be an element
			// holding one rule for the cast in the loop below to hold.
			map = Array.CreateInstance (typeof(object), t_root.ChildNodes.Count) as object[];
			// there should be n of these maps, with n being how many rules there are

			string t_nbs = t_root.GetAttribute ("nbs");

			// Splitting on single spaces keeps empty entries, so "a  b" yields "a", "", "b"; an
			// empty entry counts as a prefix of any term in get_grep_bounds.
			if (t_nbs != "")
				nbs = t_nbs.Split (' ');

			for (int i = 0; i < t_root.ChildNodes.Count; i++) {
				// Each child is one rule; its own children are the rule's parts, read in order.
				XmlElement xe_t = (XmlElement)t_root.ChildNodes [i]; // gives us the current tag stuff
				string[] tn = (string[])Array.CreateInstance (typeof(string), xe_t.ChildNodes.Count);

				for (int j = 0; j < xe_t.ChildNodes.Count; j++) {
					// Only text content is kept, so any markup inside a part is flattened into one
					// string.
					tn [j] = xe_t.ChildNodes [j].InnerText;
				}

				map [i] = tn;
			}


		}


		/// <summary>
		/// Returns 0 when the first and last characters are both ASCII letters or digits and
		/// neither end is covered by an nbs entry, otherwise 4. An empty str throws
		/// IndexOutOfRangeException at str[0].
		/// </summary>
		public int get_grep_bounds (string str, string lang)
		{
			/* bounds are 
			 * 0 beginning and end of a string, ie, "word"
			 * 4 no bounds "word;"
			 */
			bool word_start = false;
			bool word_end = false;

			// 48–57, 65–90 and 97–122 are the ASCII digits, capitals and small letters; any other
			// first character, accented letters included, means no boundary at the start.
			if ((str [0] > 47 && str [0] < 58) || (str [0] > 64 && str [0] < 91) || (str [0] > 96 && str [0] < 123))
				word_start = true;

			if ((str [str.Length - 1] > 47 && str [str.Length - 1] < 58) || (str [str.Length - 1] > 64 && str [str.Length - 1] < 91) || (str [str.Length - 1] > 96 && str [str.Length - 1] < 123))
				word_end = true;

			// A term with non-alphanumeric characters at both ends, e.g. ";x;", returns 4 before
			// nbs is consulted.
			if (!word_start && !word_end)
				return 4;

			// Each nbs entry may clear one end: a term starting with it loses its start boundary,
			// one ending with it loses its end. The continue after a clear skips the end test for
			// that entry, so one entry clears at most one end; with nbs "ab", the term "abcd"
			// loses its start and yields 4.
			if (nbs != null)
				for (int i = 0; i < nbs.Length; i++) {
					string nb = nbs [i];

					if (word_start)
						if (str.IndexOf (nb) == 0) {
							word_start = false;
							continue;
						}
					
					if (word_end)
						if ((str.LastIndexOf (nb) == (str.Length - nb.Length)) && ((str.Length - nb.Length) > -1)) {
							word_end = false;
							continue;
						}
					
					// Once both ends are cleared no later entry can restore them, so the answer is
					// already 4.
					if (!word_start && !word_end)
						return 4;

				}


			// beginning and end of a string, ie, "word"
			if (word_start && word_end)
				return 0;

			// no bounds "word;"
			return 4;
		}

		/// <summary>
		/// Folds each UTF-16 code unit through c_fold_c, keeping the unit when it has no fold, then
		/// applies the loaded rules through comp_locale in replace mode. The output can be longer
		/// than the input, since some folds give two or three units; an id shorter than two
		/// characters skips the rule step.
		/// </summary>
		public string case_fold (string in_string, string in_breaker_id)
		{
			string t_output = "";
			
			for (int i = 0; i < in_string.Length; i++) {
				string t_char = in_string.Substring (i, 1);
				int t_range = Convert.ToInt32 (in_string [i]);
				string t_ch;
					
				// Full-width and half-width forms are folded twice, e.g. 65313 becomes 65313 -
				// 65248 = 65 and then 65 + 32 = 97. Half-width kana and their marks fold
				// separately, so 65398 followed by 65438 becomes 12459 then 12441 rather than one
				// composed character.
				if (t_range >= 0xFF01 && t_range <= 0xFFEE) {
					t_ch = c_fold_c (t_char);
					if (t_ch != "")
						t_char = t_ch;
				}
					
				// For code units outside that block this is the only fold.
				t_ch = c_fold_c (t_char);
				if (t_ch != "")
					t_output += t_ch;
				else t_output += t_char;
			}

			// Replace mode: rules rewrite part 0 to part 1.
			return comp_locale (t_output, in_breaker_id, false);

		}

		/// <summary>
		/// Expands in_string into every spelling the rules allow. Walking the string, at each
		/// position the first rule with an alternative that the remaining text starts with appends
		/// all of that rule's alternatives, multiplying the result list, and an unmatched character
		/// is appended to every entry. With matched spans of n1, n2, … alternatives the result has
		/// n1 × n2 × … entries, so three spans of three alternatives give 27.
		/// </summary>
		public string[] locale_permutate (string in_string, string in_breaker_id)
		{
			// Invariant culture; with CompareOptions.Ordinal below, matching is code unit by code
			// unit and culture has no effect.
			System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo ("", false);
			ArrayList ret_str = new ArrayList ();

			// A null id throws here; ids under two characters return the input alone.
			if (in_breaker_id.Length < 2)
				return new string[] { in_string }; // don't do any more on languages w/o breakers

			if (map == null)
				return new string[] { in_string };

			// The list starts with one empty prefix that every later step extends.
			if (ret_str.Count < 1)
				ret_str.Add ("");

			String t_in = in_string;

			for (int i = 0; i < in_string.Length; i++) {
				// Suffix from i; alternatives are tested against its start. i may jump ahead
				// inside the loop when a multi-character alternative matches.
				t_in = in_string.Substring (i);

				bool found = false;

				// compare to see if it has a ccc, as specified in the dictionary \/
				for (int k = 0; k < map.Length; k++) {
					// Only part 2 is used here: a list of alternatives wrapped in one pair of
					// outer characters.
					string[] j = (string[])map [k]; // gives us the current tag stuff

					string t_rep = j [2];
					string[] t_replacements = null;

					// Bracket form: the outer pair is dropped and each remaining character is an
					// alternative, e.g. "[abc]" gives a, b and c; all are single characters, so a
					// match here never advances i.
					if (t_rep.Substring (0, 1) == "[") { // this rep isn't to be split and "alted"
						t_rep = t_rep.Substring (1, t_rep.Length - 2);
						t_replacements = Array.CreateInstance (typeof(string), t_rep.Length) as string[];
						
						for (int l = 0; l < t_rep.Length; l++)
							t_replacements [l] = t_rep.Substring (l, 1);
					} else {
						// Otherwise the first and last characters are dropped and the rest is
						// split on '|', e.g. "(ab|c)" gives "ab" and "c". A part 2 shorter than
						// two characters throws in Substring.
						t_rep = t_rep.Substring (1, t_rep.Length - 2);
						t_replacements = t_rep.Split ('|');
					}

					bool t_done = false;

					for (int y = 0; y < t_replacements.Length; y++) {
						// Only a match at position 0 counts. Alternatives are tried in list order
						// and the first that is a prefix wins, so with "(a|ab)" the text "ab…"
						// matches "a" and the b is handled on the next pass.
						if (ci.CompareInfo.IndexOf (t_in, t_replacements [y], System.Globalization.CompareOptions.Ordinal) != 0)
							continue;

						// Moves i to the last matched character so the outer loop's i++ lands just
						// after the span, e.g. a match of "ab" at i = 3 sets i to 4 and the next
						// pass reads from 5.
						if (t_replacements [y].Length > 1)
							i += t_replacements [y].Length - 1;

						found = true;
						t_done = true;

						// we need loops for each replacement
						int last_count = ret_str.Count;

						// have to add the number of replacements to the permutate array
						for (int z = 0; z < (t_replacements.Length - 1); z++) {
							// Appends n - 1 copies of the first last_count entries, so the list
							// becomes n identical blocks; with x, y and three alternatives it
							// becomes x, y, x, y, x, y.
							for (int a = 0; a < last_count; a++) {
								ret_str.Add (ret_str [a]);
							}
						}

						// split up the existing array into parts for each new permutation
						for (int z = 0; z < ret_str.Count; z++) {
							// Block b gets alternative b: for the six entries above op runs 0, 0,
							// 1, 1, 2, 2, giving xa, ya, xb, yb, xc, yc. Every alternative is
							// appended, not just the one that matched.
							int op = z * t_replacements.Length / ret_str.Count;
							ret_str [z] = (string)ret_str [z] + t_replacements [op];
						}

						// Stops at the first matching alternative; the check after this loop then
						// ends the rule scan too, so at most one rule applies per position and
						// earlier rules take precedence.
						break;
					}
					if (t_done == true)
						break;
				}

				// No rule matched here, so the original character goes onto every entry.
				if (!found)
					for (int i2 = 0; i2 < ret_str.Count; i2++) {
						ret_str [i2] = (string)ret_str [i2] + in_string.Substring (i, 1);
					}


			}

			if (ret_str.Count < 1)
				ret_str.Add (in_string);

			// Copies entries in list order, where spans matched earlier vary fastest.
			string[] ret = Array.CreateInstance (typeof(string), ret_str.Count) as string[];

			for (int i = 0; i < ret_str.Count; i++) {
				ret [i] = (string)ret_str [i];
			}
			return ret;
		}

		/// <summary>
		/// Rewrites in_string through the loaded rules. At each position the rules are tried in
		/// order; the first hit appends its output and skips the matched characters, and a position
		/// with no hit copies its character. Replace mode (grep false) matches part 0 and writes
		/// part 1; grep mode matches part 0 or part 1 and writes part 2, the same alternative list
		/// locale_permutate reads.
		/// </summary>
		public string comp_locale (string in_string, string in_breaker_id, bool grep)
		{
			if (in_breaker_id.Length < 2)
				return in_string; // don't do any more on languages w/o breakers

			if (map != null) {
				// this maps a string to a tag in the mappings file

				string t_output = "";

				// For a rule ("ab", "c", "(ab|c)") replace mode turns "xaby" into "xcy": at i = 0
				// the slice "xa" fails and x is copied, at i = 1 "ab" matches, c is written and i
				// moves past b, then y is copied.
				for (int i = 0; i < in_string.Length; i++) {
					// found starts true and is set false on a match; true means no rule hit, so
					// the character is copied below.
					bool found = true;
					string t_t = in_string.Substring (i, 1);

					for (int k = 0; k < map.Length; k++) {
						// The slice compared is cut to part 0's length, so in grep mode part 1
						// only matches when it is just as long: grep on "xcdy" with ("ab", "cd",
						// "(ab|cd)") gives "x(ab|cd)y", but with ("ab", "c", …) the slice "cy"
						// never equals "c". When fewer characters remain than part 0 has, the
						// slice keeps whatever the previous rule left in it.
						string t_replace = ((string[])map [k]) [0];
						string t_with = ((string[])map [k]) [1];
						string t_char = ((string[])map [k]) [2];

						// t_t is whatever "current_t" is, if there's enough letters left...
						if (i + t_replace.Length <= in_string.Length)
							t_t = in_string.Substring (i, t_replace.Length);

						// if this is a case sensitive search, make the string lowercase
						if (!(t_replace.Length >= 2)) { // hack for now, too lazy to add a cs tag
							// A rule whose part 0 is one character compares ASCII letters
							// case-insensitively: the slice is lowered, so part 0 must be written
							// in lower case to match, e.g. part 0 "k" matches "K". Longer parts 0
							// compare exactly.
							int c3 = t_t [0];
							if ((c3 >= 48 && c3 <= 57) || (c3 >= 65 && c3 <= 90) || (c3 >= 97 && c3 <= 122))
								t_t = t_t.ToLower ();
						}

						if (!grep) { // comp_locale
							// Writes part 1 in place of the match and advances i by the slice
							// length minus one so the loop's i++ moves past it.
							if (t_t == t_replace) {
								t_output += t_with;
								found = false;
								i += (t_t.Length - 1);
								break;													
							}


						} else {
							// gotta use case to find matches in grep //
							if (t_t == t_replace || t_t == t_with) {
								// Writes part 2 whichever of part 0 or part 1 matched.
								t_output += t_char;

								// i'm just kinda keeping track of this for later code
								found = false;

								// skip how ever many characters we did find
								i += (t_t.Length - 1);

								// done
								break;
							}
						}
					}

					// didn't find anything, just append this character
					if (found)
						t_output += in_string.Substring (i, 1);
				}

				// make t_string the new formatted string
				in_string = t_output;
			}

			return in_string;
		}

		/// <summary>
		/// Returns the case- and width-folded form of the first UTF-16 code unit of c as one to
		/// three units, or an empty string when that unit has no fold; callers take empty to mean
		/// keep the original. Only c[0] is read and an empty c throws. Explicit case labels take
		/// precedence over the arithmetic ranges in default.
		/// </summary>
		public string c_fold_c (string c)
		{
			string t_str = "", t_to_add = "";
			int range = Convert.ToInt32 (c [0]);

			switch (range) {
			case 1: t_to_add = "" + Convert.ToChar (2) + Convert.ToChar (3); break;
			case 181: t_to_add = "" + Convert.ToChar (956); break;
			case 223: t_to_add = "" + Convert.ToChar (115) + Convert.ToChar (115); break;
			case 304:
			case 305: t_to_add = "" + Convert.ToChar (105); break;
			case 329: t_to_add = "" + Convert.ToChar (700) + Convert.ToChar (110); break;
			case 376: t_to_add = "" + Convert.ToChar (255); break;
			case 383: t_to_add = "" + Convert.ToChar (115); break;
			case 385: t_to_add = "" + Convert.ToChar (595); break;
			case 390: t_to_add = "" + Convert.ToChar (596); break;
			case 393: t_to_add = "" + Convert.ToChar (598); break;
			case 394: t_to_add = "" + Convert.ToChar (599); break;
			case 398: t_to_add = "" + Convert.ToChar (477); break;
			case 399: t_to_add = "" + Convert.ToChar (601); break;
			case 400: t_to_add = "" + Convert.ToChar (603); break;
			case 403: t_to_add = "" + Convert.ToChar (608); break;
			case 404: t_to_add = "" + Convert.ToChar (611); break;
			case 406: t_to_add = "" + Convert.ToChar (617); break;
			case 407: t_to_add = "" + Convert.ToChar (616); break;
			case 412: t_to_add = "" + Convert.ToChar (623); break;
			case 413: t_to_add = "" + Convert.ToChar (626); break;
			case 415: t_to_add = "" + Convert.ToChar (629); break;
			case 422: t_to_add = "" + Convert.ToChar (640); break;
			case 425: t_to_add = "" + Convert.ToChar (643); break;
			case 430: t_to_add = "" + Convert.ToChar (648); break;
			case 433: t_to_add = "" + Convert.ToChar (650); break;
			case 434: t_to_add = "" + Convert.ToChar (651); break;
			case 439: t_to_add = "" + Convert.ToChar (658); break;
			case 386:
			case 388:
			case 391:
			case 395:
			case 401:
			case 408:
			case 416:
			case 418:
			case 420:
			case 423:
			case 428:
			case 431:
			case 435:
			case 437:
			case 440:
			case 444:
			case 500:
			case 962:
			case 1152:
			case 1217:
			case 1219:
			case 1223:
			case 1227:
			// Each of these codes folds to the next code up, e.g. 962 gives 963; none of them lies
			// in the paired ranges handled in default.
			case 1272: t_to_add = "" + Convert.ToChar (range + 1); break;
			case 452:
			case 453: t_to_add = "" + Convert.ToChar (454); break;
			case 455:
			case 456: t_to_add = "" + Convert.ToChar (457); break;
			case 458:
			case 459: t_to_add = "" + Convert.ToChar (460); break;
			case 496: t_to_add = "" + Convert.ToChar (106) + Convert.ToChar (780); break;
			case 497:
			case 498: t_to_add = "" + Convert.ToChar (499); break;
			case 502: t_to_add = "" + Convert.ToChar (405); break;
			case 503: t_to_add = "" + Convert.ToChar (447); break;
			case 837: t_to_add = "" + Convert.ToChar (953); break;
			case 902: t_to_add = "" + Convert.ToChar (940); break;
			case 904: t_to_add = "" + Convert.ToChar (941); break;
			case 905: t_to_add = "" + Convert.ToChar (942); break;
			case 906: t_to_add = "" + Convert.ToChar (943); break;
			case 908: t_to_add = "" + Convert.ToChar (972); break;
			case 910: t_to_add = "" + Convert.ToChar (973); break;
			case 911: t_to_add = "" + Convert.ToChar (974); break;
			case 912: t_to_add = "" + Convert.ToChar (953) + Convert.ToChar (776) + Convert.ToChar (769); break;
			case 944: t_to_add = "" + Convert.ToChar (965) + Convert.ToChar (776) + Convert.ToChar (769); break;
			case 976: t_to_add = "" + Convert.ToChar (946); break;
			case 977: t_to_add = "" + Convert.ToChar (952); break;
			case 981: t_to_add = "" + Convert.ToChar (966); break;
			case 982: t_to_add = "" + Convert.ToChar (960); break;
			case 1008: t_to_add = "" + Convert.ToChar (954); break;
			case 1009: t_to_add = "" + Convert.ToChar (961); break;
			case 1010: t_to_add = "" + Convert.ToChar (963); break;
			case 1012: t_to_add = "" + Convert.ToChar (952); break;
			case 1013: t_to_add = "" + Convert.ToChar (949); break;
			case 1415: t_to_add = "" + Convert.ToChar (1381) + Convert.ToChar (1410); break;
			case 7830: t_to_add = "" + Convert.ToChar (104) + Convert.ToChar (817); break;
			case 7831: t_to_add = "" + Convert.ToChar (116) + Convert.ToChar (776); break;
			case 7832: t_to_add = "" + Convert.ToChar (119) + Convert.ToChar (778); break;
			case 7833: t_to_add = "" + Convert.ToChar (121) + Convert.ToChar (778); break;
			case 7834: t_to_add = "" + Convert.ToChar (97) + Convert.ToChar (702); break;
			case 7835: t_to_add = "" + Convert.ToChar (7777); break;
			case 8016: t_to_add = "" + Convert.ToChar (965) + Convert.ToChar (787); break;
			case 8018: t_to_add = "" + Convert.ToChar (965) + Convert.ToChar (787) + Convert.ToChar (768); break;
			case 8020: t_to_add = "" + Convert.ToChar (965) + Convert.ToChar (787) + Convert.ToChar (769); break;
			case 8022: t_to_add = "" + Convert.ToChar (965) + Convert.ToChar (787) + Convert.ToChar (834); break;
			case 8114: t_to_add = "" + Convert.ToChar (8048) + Convert.ToChar (953); break;
			case 8115: t_to_add = "" + Convert.ToChar (945) + Convert.ToChar (953); break;
			case 8116: t_to_add = "" + Convert.ToChar (940) + Convert.ToChar (953); break;
			case 8118: t_to_add = "" + Convert.ToChar (945) + Convert.ToChar (834); break;
			case 8119: t_to_add = "" + Convert.ToChar (945) + Convert.ToChar (834) + Convert.ToChar (953); break;
			case 8120: t_to_add = "" + Convert.ToChar (8112); break;
			case 8121: t_to_add = "" + Convert.ToChar (8113); break;
			case 8122: t_to_add = "" + Convert.ToChar (8048); break;
			case 8123: t_to_add = "" + Convert.ToChar (8049); break;
			case 8124: t_to_add = "" + Convert.ToChar (945) + Convert.ToChar (953); break;
			case 8126: t_to_add = "" + Convert.ToChar (953); break;
			case 8130: t_to_add = "" + Convert.ToChar (8052) + Convert.ToChar (953); break;
			case 8131: t_to_add = "" + Convert.ToChar (951) + Convert.ToChar (953); break;
			case 8132: t_to_add = "" + Convert.ToChar (942) + Convert.ToChar (953); break;
			case 8134: t_to_add = "" + Convert.ToChar (951) + Convert.ToChar (834); break;
			case 8135: t_to_add = "" + Convert.ToChar (951) + Convert.ToChar (834) + Convert.ToChar (953); break;
			case 8136: t_to_add = "" + Convert.ToChar (8050); break;
			case 8137: t_to_add = "" + Convert.ToChar (8051); break;
			case 8138: t_to_add = "" + Convert.ToChar (8052); break;
			case 8139: t_to_add = "" + Convert.ToChar (8053); break;
			case 8140: t_to_add = "" + Convert.ToChar (951) + Convert.ToChar (953); break;
			case 8146: t_to_add = "" + Convert.ToChar (953) + Convert.ToChar (776) + Convert.ToChar (768); break;
			case 8147: t_to_add = "" + Convert.ToChar (953) + Convert.ToChar (776) + Convert.ToChar (769); break;
			case 8150: t_to_add = "" + Convert.ToChar (953) + Convert.ToChar (834); break;
			case 8151: t_to_add = "" + Convert.ToChar (953) + Convert.ToChar (776) + Convert.ToChar (834); break;
			case 8152: t_to_add = "" + Convert.ToChar (8144); break;
			case 8153: t_to_add = "" + Convert.ToChar (8145); break;
			case 8154: t_to_add = "" + Convert.ToChar (8054); break;
			case 8155: t_to_add = "" + Convert.ToChar (8055); break;
			case 8162: t_to_add = "" + Convert.ToChar (965) + Convert.ToChar (776) + Convert.ToChar (768); break;
			case 8163: t_to_add = "" + Convert.ToChar (965) + Convert.ToChar (776) + Convert.ToChar (769); break;
			case 8164: t_to_add = "" + Convert.ToChar (961) + Convert.ToChar (787); break;
			case 8166: t_to_add = "" + Convert.ToChar (965) + Convert.ToChar (834); break;
			case 8167: t_to_add = "" + Convert.ToChar (965) + Convert.ToChar (776) + Convert.ToChar (834); break;
			case 8168: t_to_add = "" + Convert.ToChar (8160); break;
			case 8169: t_to_add = "" + Convert.ToChar (8161); break;
			case 8170: t_to_add = "" + Convert.ToChar (8058); break;
			case 8171: t_to_add = "" + Convert.ToChar (8059); break;
			case 8172: t_to_add = "" + Convert.ToChar (8165); break;
			case 8178: t_to_add = "" + Convert.ToChar (8060) + Convert.ToChar (953); break;
			case 8179: t_to_add = "" + Convert.ToChar (969) + Convert.ToChar (953); break;
			case 8180: t_to_add = "" + Convert.ToChar (974) + Convert.ToChar (953); break;
			case 8182: t_to_add = "" + Convert.ToChar (969) + Convert.ToChar (834); break;
			case 8183: t_to_add = "" + Convert.ToChar (969) + Convert.ToChar (834) + Convert.ToChar (953); break;
			case 8184: t_to_add = "" + Convert.ToChar (8056); break;
			case 8185: t_to_add = "" + Convert.ToChar (8057); break;
			case 8186: t_to_add = "" + Convert.ToChar (8060); break;
			case 8187: t_to_add = "" + Convert.ToChar (8061); break;
			case 8188: t_to_add = "" + Convert.ToChar (969) + Convert.ToChar (953); break;
			case 8486: t_to_add = "" + Convert.ToChar (969); break;
			case 8490: t_to_add = "" + Convert.ToChar (107); break;
			case 8491: t_to_add = "" + Convert.ToChar (229); break;
			case 64256: t_to_add = "" + Convert.ToChar (102) + Convert.ToChar (102); break;
			case 64257: t_to_add = "" + Convert.ToChar (102) + Convert.ToChar (105); break;
			case 64258: t_to_add = "" + Convert.ToChar (102) + Convert.ToChar (108); break;
			case 64259: t_to_add = "" + Convert.ToChar (102) + Convert.ToChar (102) + Convert.ToChar (105); break;
			case 64260: t_to_add = "" + Convert.ToChar (102) + Convert.ToChar (102) + Convert.ToChar (108); break;
			case 64261:
			case 64262: t_to_add = "" + Convert.ToChar (115) + Convert.ToChar (116); break;
			case 64275: t_to_add = "" + Convert.ToChar (1396) + Convert.ToChar (1398); break;
			case 64276: t_to_add = "" + Convert.ToChar (1396) + Convert.ToChar (1381); break;
			case 64277: t_to_add = "" + Convert.ToChar (1396) + Convert.ToChar (1387); break;
			case 64278: t_to_add = "" + Convert.ToChar (1406) + Convert.ToChar (1398); break;
			case 64279: t_to_add = "" + Convert.ToChar (1396) + Convert.ToChar (1389); break;
			case 65377: t_to_add = "" + Convert.ToChar (12290); break;
			case 65378: t_to_add = "" + Convert.ToChar (12300); break;
			case 65379: t_to_add = "" + Convert.ToChar (12301); break;
			case 65380: t_to_add = "" + Convert.ToChar (12289); break;
			case 65381: t_to_add = "" + Convert.ToChar (12539); break;
			case 65382: t_to_add = "" + Convert.ToChar (12530); break;
			case 65383: t_to_add = "" + Convert.ToChar (12449); break;
			case 65384: t_to_add = "" + Convert.ToChar (12451); break;
			case 65385: t_to_add = "" + Convert.ToChar (12453); break;
			case 65386: t_to_add = "" + Convert.ToChar (12455); break;
			case 65387: t_to_add = "" + Convert.ToChar (12457); break;
			case 65388: t_to_add = "" + Convert.ToChar (12515); break;
			case 65389: t_to_add = "" + Convert.ToChar (12517); break;
			case 65390: t_to_add = "" + Convert.ToChar (12519); break;
			case 65391: t_to_add = "" + Convert.ToChar (12483); break;
			case 65392: t_to_add = "" + Convert.ToChar (12540); break;
			case 65393: t_to_add = "" + Convert.ToChar (12450); break;
			case 65394: t_to_add = "" + Convert.ToChar (12452); break;
			case 65395: t_to_add = "" + Convert.ToChar (12454); break;
			case 65396: t_to_add = "" + Convert.ToChar (12456); break;
			case 65397: t_to_add = "" + Convert.ToChar (12458); break;
			case 65398: t_to_add = "" + Convert.ToChar (12459); break;
			case 65399: t_to_add = "" + Convert.ToChar (12461); break;
			case 65400: t_to_add = "" + Convert.ToChar (12463); break;
			case 65401: t_to_add = "" + Convert.ToChar (12465); break;
			case 65402: t_to_add = "" + Convert.ToChar (12467); break;
			case 65403: t_to_add = "" + Convert.ToChar (12469); break;
			case 65404: t_to_add = "" + Convert.ToChar (12471); break;
			case 65405: t_to_add = "" + Convert.ToChar (12473); break;
			case 65406: t_to_add = "" + Convert.ToChar (12475); break;
			case 65407: t_to_add = "" + Convert.ToChar (12477); break;
			case 65408: t_to_add = "" + Convert.ToChar (12479); break;
			case 65409: t_to_add = "" + Convert.ToChar (12481); break;
			case 65410: t_to_add = "" + Convert.ToChar (12484); break;
			case 65411: t_to_add = "" + Convert.ToChar (12486); break;
			case 65412: t_to_add = "" + Convert.ToChar (12488); break;
			case 65413: t_to_add = "" + Convert.ToChar (12490); break;
			case 65414: t_to_add = "" + Convert.ToChar (12491); break;
			case 65415: t_to_add = "" + Convert.ToChar (12492); break;
			case 65416: t_to_add = "" + Convert.ToChar (12493); break;
			case 65417: t_to_add = "" + Convert.ToChar (12494); break;
			case 65418: t_to_add = "" + Convert.ToChar (12495); break;
			case 65419: t_to_add = "" + Convert.ToChar (12498); break;
			case 65420: t_to_add = "" + Convert.ToChar (12501); break;
			case 65421: t_to_add = "" + Convert.ToChar (12504); break;
			case 65422: t_to_add = "" + Convert.ToChar (12507); break;
			case 65423: t_to_add = "" + Convert.ToChar (12510); break;
			case 65424: t_to_add = "" + Convert.ToChar (12511); break;
			case 65425: t_to_add = "" + Convert.ToChar (12512); break;
			case 65426: t_to_add = "" + Convert.ToChar (12513); break;
			case 65427: t_to_add = "" + Convert.ToChar (12514); break;
			case 65428: t_to_add = "" + Convert.ToChar (12516); break;
			case 65429: t_to_add = "" + Convert.ToChar (12518); break;
			case 65430: t_to_add = "" + Convert.ToChar (12520); break;
			case 65431: t_to_add = "" + Convert.ToChar (12521); break;
			case 65432: t_to_add = "" + Convert.ToChar (12522); break;
			case 65433: t_to_add = "" + Convert.ToChar (12523); break;
			case 65434: t_to_add = "" + Convert.ToChar (12524); break;
			case 65435: t_to_add = "" + Convert.ToChar (12525); break;
			case 65436: t_to_add = "" + Convert.ToChar (12527); break;
			case 65437: t_to_add = "" + Convert.ToChar (12531); break;
			case 65438: t_to_add = "" + Convert.ToChar (12441); break;
			case 65439: t_to_add = "" + Convert.ToChar (12442); break;
			case 65440: t_to_add = "" + Convert.ToChar (12644); break;
			case 65504: t_to_add = "" + Convert.ToChar (162); break;
			case 65505: t_to_add = "" + Convert.ToChar (163); break;
			case 65506: t_to_add = "" + Convert.ToChar (172); break;
			case 65507: t_to_add = "" + Convert.ToChar (175); break;
			case 65508: t_to_add = "" + Convert.ToChar (166); break;
			case 65509: t_to_add = "" + Convert.ToChar (165); break;
			case 65510: t_to_add = "" + Convert.ToChar (8361); break;
			case 65512: t_to_add = "" + Convert.ToChar (9474); break;
			case 65517: t_to_add = "" + Convert.ToChar (9632); break;
			case 65518: t_to_add = "" + Convert.ToChar (9675); break;
			// Codes in shifted runs fold by fixed offsets, e.g. 65 gives 97 and 1024 gives 1104.
			// In the paired ranges only the even code (or the odd one, in the second list) moves
			// up by one, so 256 gives 257 while 257 stays unfolded. 8072 gives 7936 + 8 % 8 = 7936
			// followed by 953, and 65281–65374 minus 65248 gives 33–126. A code in no range leaves
			// the result empty.
			default:
				// runs of capitals that sit a fixed distance from their small letters
				if ((range >= 65 && range <= 90) || (range >= 192 && range <= 214) || (range >= 216 && range <= 222)
					|| (range >= 913 && range <= 929) || (range >= 931 && range <= 939) || (range >= 1040 && range <= 1071))
					t_to_add = "" + Convert.ToChar (range + 32);
				else if (range >= 1024 && range <= 1039)
					t_to_add = "" + Convert.ToChar (range + 80);
				else if (range >= 1329 && range <= 1366)
					t_to_add = "" + Convert.ToChar (range + 48);
				else if (range % 2 == 0 && ((range >= 256 && range <= 302) || (range >= 306 && range <= 310) || (range >= 330 && range <= 374)
					|| (range >= 478 && range <= 494) || (range >= 504 && range <= 542) || (range >= 546 && range <= 562)
					|| (range >= 986 && range <= 1006) || (range >= 1120 && range <= 1150) || (range >= 1164 && range <= 1214)
					|| (range >= 1232 && range <= 1268) || (range >= 7680 && range <= 7828) || (range >= 7840 && range <= 7928)))
					t_to_add = "" + Convert.ToChar (range + 1);
				else if (range % 2 == 1 && ((range >= 313 && range <= 327) || (range >= 377 && range <= 381) || (range >= 461 && range <= 475)))
					t_to_add = "" + Convert.ToChar (range + 1);
				else if ((range >= 7944 && range <= 7951) || (range >= 7960 && range <= 7965) || (range >= 7976 && range <= 7983)
					|| (range >= 7992 && range <= 7999) || (range >= 8008 && range <= 8013) || (range >= 8040 && range <= 8047)
					|| (range % 2 == 1 && range >= 8025 && range <= 8031))
					t_to_add = "" + Convert.ToChar (range - 8);
				else if (range >= 8064 && range <= 8079)
					t_to_add = "" + Convert.ToChar (7936 + (range - 8064) % 8) + Convert.ToChar (953);
				else if (range >= 8080 && range <= 8095)
					t_to_add = "" + Convert.ToChar (7968 + (range - 8080) % 8) + Convert.ToChar (953);
				else if (range >= 8096 && range <= 8111)
					t_to_add = "" + Convert.ToChar (8032 + (range - 8096) % 8) + Convert.ToChar (953);
				else if (range >= 8544 && range <= 8559)
					t_to_add = "" + Convert.ToChar (range + 16);
				else if (range >= 9398 && range <= 9423)
					t_to_add = "" + Convert.ToChar (range + 26);
				else if (range >= 65281 && range <= 65374)
					t_to_add = "" + Convert.ToChar (range - 65248);
				else if (range >= 65441 && range <= 65470)
					t_to_add = "" + Convert.ToChar (range - 52848);
				else if (range >= 65474 && range <= 65479)
					t_to_add = "" + Convert.ToChar (range - 52851);
				else if (range >= 65482 && range <= 65487)
					t_to_add = "" + Convert.ToChar (range - 52853);
				else if (range >= 65490 && range <= 65495)
					t_to_add = "" + Convert.ToChar (range - 52855);
				else if (range >= 65498 && range <= 65500)
					t_to_add = "" + Convert.ToChar (range - 52857);
				else if (range >= 65513 && range <= 65516)
					t_to_add = "" + Convert.ToChar (range - 56921);
				break;
			}

			// t_str only ever receives t_to_add, so an unmatched code returns the empty string.
			t_str += t_to_add;
			return t_str;
		}

		/// <summary>
		/// Replaces each code unit by getvoicedhalfwidthkana's result, so each listed character
		/// becomes a half-width base plus a mark and the string grows by one unit for each; other
		/// units are copied. The table in mapvoicedhalfwidthkana is the inverse of this one.
		/// </summary>
		public string buildvoicehalfwidthkana (string in_string)
		{
			// make the composed string containing half-width kana and the combine char
			string t_re = "";
			
			for (int i = 0; i < in_string.Length; i++)
				t_re += getvoicedhalfwidthkana (Convert.ToInt32 (in_string [i]));
			
			return t_re;
		}
		
		
	/// <summary>
	/// Gives the half-width spelling of one code: the characters in the labels become their
	/// half-width base followed by 65438, or by 65439 in the last group, and any other code comes
	/// back as that single character.
	/// </summary>
	public string getvoicedhalfwidthkana(int c)
	{
		string t_str = "";

		switch (c) {
		  case 12532: // ヴ
		    t_str += Convert.ToChar(65395).ToString() + Convert.ToChar(65438);
		    break;
		case 12460: // ガ
			t_str += Convert.ToChar(65398).ToString() + Convert.ToChar(65438);
			break;
		case 12462: // ギ
			t_str += Convert.ToChar(65399).ToString() + Convert.ToChar(65438);
			break;
		case 12464: // グ
			t_str += Convert.ToChar(65400).ToString() + Convert.ToChar(65438);
			break;
		case 12466: // ゲ
			t_str += Convert.ToChar(65401).ToString() + Convert.ToChar(65438);
			break;
		case 12468: // ゴ
			t_str += Convert.ToChar(65402).ToString() + Convert.ToChar(65438);
			break;
		case 12470: // ザ
		t_str += Convert.ToChar(65403).ToString() + Convert.ToChar(65438);
			break;
		case 12472: // ジ
		t_str += Convert.ToChar(65404).ToString() + Convert.ToChar(65438);
			break;
		case 12474: // ズ
			t_str += Convert.ToChar(65405).ToString() + Convert.ToChar(65438);
			break;
		case 12476: // ゼ
			t_str += Convert.ToChar(65406).ToString() + Convert.ToChar(65438);
			break;
		case 12478: // ゾ
			t_str += Convert.ToChar(65407).ToString() + Convert.ToChar(65438);
			break;
		case 12480: // ダ
		t_str += Convert.ToChar(65408).ToString() + Convert.ToChar(65438);
			break;
		case 12482: // ヂ
		t_str += Convert.ToChar(65409).ToString() + Convert.ToChar(65438);
			break;
		case 12485: // ヅ
		t_str += Convert.ToChar(65410).ToString() + Convert.ToChar(65438);
			break;
		case 12487: // デ
			t_str += Convert.ToChar(65411).ToString() + Convert.ToChar(65438);
			break;
		case 12489: // ド
		t_str += Convert.ToChar(65412).ToString() + Convert.ToChar(65438);
			break;
		case 12496: // バ
			t_str += Convert.ToChar(65418).ToString() + Convert.ToChar(65438);
			break;
		case 12499: // ビ
			t_str += Convert.ToChar(65419).ToString() + Convert.ToChar(65438);
			break;
		case 12502: // ブ
			t_str += Convert.ToChar(65420).ToString() + Convert.ToChar(65438);
			break;
		case 12505: // ベ
			t_str += Convert.ToChar(65421).ToString() + Convert.ToChar(65438);
			break;
		case 12508: // ボ
			t_str += Convert.ToChar(65422).ToString() + Convert.ToChar(65438);
			break;
		// These reuse the bases of the group above (65418–65422); only the trailing mark differs.
		case 12497: // パ
			t_str += Convert.ToChar(65418).ToString() + Convert.ToChar(65439);
			break;
		case 12500: // ピ
			t_str += Convert.ToChar(65419).ToString() + Convert.ToChar(65439);
			break;
		case 12503: // プ
			t_str += Convert.ToChar(65420).ToString() + Convert.ToChar(65439);
			break;
		case 12506: // ペ
			t_str += Convert.ToChar(65421).ToString() + Convert.ToChar(65439);
			break;
		case 12509: // ポ
			t_str += Convert.ToChar(65422).ToString() + Convert.ToChar(65439);
			break;
		default :
			t_str += Convert.ToChar(c);
			break;
		}

		return t_str;

	}
	
	/// <summary>
	/// Joins a half-width base and a following 65438 or 65439 mark into the single composed
	/// character from its switch, scanning adjacent pairs left to right; a mark after any other
	/// character is replaced on its own by 12443 or 12444. Null and strings shorter than two
	/// characters come back unchanged. Example: 65398, 65438, 65393 becomes 12460, 65393.
	/// </summary>
	public string mapvoicedhalfwidthkana(string in_str)
	{
		string t_str = in_str;
		
		if (t_str == null)
			return t_str;

		if (t_str.Length < 2)
			return t_str;

		// i indexes the second unit of each pair; t_str.Length is read on every pass because the
		// string shrinks when a pair is joined.
		for (int i = 1; i < t_str.Length; i++)
		{
			uint com = 0;
			int t_c1 = Convert.ToInt32(t_str[i-1]);
			int t_c2 = Convert.ToInt32(t_str[i]);

			// com is 1 for mark 65438, 2 for 65439 and 0 otherwise; with 0 neither switch runs,
			// t_add stays empty and nothing changes.
			if (t_c2 == 65438)
				com = 1;
			if (t_c2 == 65439)
				com = 2;

			string t_add = "";

			// Only bases listed here take 65438; any other base leaves t_add empty and falls to
			// the stand-alone replacement.
			if (com == 1){
				switch (t_c1)
				{
				case 65395: // ヴ
					t_add += Convert.ToChar(12532);
					break;
				case 65398: // ガ
					t_add += Convert.ToChar(12460);
					break;
				case 65399: // ギ
					t_add += Convert.ToChar(12462);
					break;
				case 65400: // グ
					t_add += Convert.ToChar(12464);
					break;
				case 65401: // ゲ
					t_add += Convert.ToChar(12466);
					break;
				case 65402: // ゴ
					t_add += Convert.ToChar(12468);
					break;
				case 65403: // ザ
					t_add += Convert.ToChar(12470);
					break;
				case 65404: // ジ
					t_add += Convert.ToChar(12472);
					break;
				case 65405: // ズ
					t_add += Convert.ToChar(12474);
					break;
				case 65406: // ゼ
					t_add += Convert.ToChar(12476);
					break;
				case 65407: // ゾ
					t_add += Convert.ToChar(12478);
					break;
				case 65408: // ダ
					t_add += Convert.ToChar(12480);
					break;
				case 65409: // ヂ
					t_add += Convert.ToChar(12482);
					break;
				case 65410: // ヅ
					t_add += Convert.ToChar(12485);
					break;
				case 65411: // デ
					t_add += Convert.ToChar(12487);
					break;
				case 65412: // ド
					t_add += Convert.ToChar(12489);
					break;
				case 65418: // バ
					t_add += Convert.ToChar(12496);
					break;
				case 65419: // ビ
					t_add += Convert.ToChar(12499);
					break;
				case 65420: // ブ
					t_add += Convert.ToChar(12502);
					break;
				case 65421: // ベ
					t_add += Convert.ToChar(12505);
					break;
				case 65422: // ボ
					t_add += Convert.ToChar(12508);
					break;
				}
			}
			// 65439 joins only these five bases.
			if (com == 2){
				switch (t_c1)
				{
				case 65418: // パ
					t_add += Convert.ToChar(12497);
					break;
				case 65419: // ピ
					t_add += Convert.ToChar(12500);
					break;
				case 65420: // プ
					t_add += Convert.ToChar(12503);
					break;
				case 65421: // ペ
					t_add += Convert.ToChar(12506);
					break;
				case 65422: // ポ
					t_add += Convert.ToChar(12509);
					break;
				}
			}

			// if there's something to add, combine
			// if not, do a straight replacement
			if (t_add != "")
			{
				// Two characters become one here, so the string shrinks by one, and the loop's i++
				// moves on to the pair after the combined character.
				if (i - 1 == 0)
					t_str = t_add + t_str.Substring(i + 1);
				else t_str = t_str.Substring(0, i-1) + t_add + t_str.Substring(i + 1);
			}
			else
				{
				// The mark is replaced in place by one code, so the length is unchanged and the
				// pair scan carries on, e.g. 65393, 65439 becomes 65393, 12444.
				if (com == 1)
					t_str = t_str.Substring(0, i) + Convert.ToChar(12443) + t_str.Substring(i + 1);
				if (com == 2)
					t_str = t_str.Substring(0, i) + Convert.ToChar(12444) + t_str.Substring(i + 1);
			}
		}

		return t_str;
	}

	}
}
