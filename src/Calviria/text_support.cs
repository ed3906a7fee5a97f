using System;

using System.Collections;




namespace Calviria{
class
text_support
	{
	public		text_support() //constr
		{
		
		}//constr	


	/// <summary>
	/// Every character in the list becomes an underscore, e.g. "a:b*c" gives "a_b_c"; an empty
	/// string is returned unchanged.
	/// </summary>
	public string
make_valid_sys_id(string str)
		{
		if(str.Length<1) return str;
		string non_valid_chars = "\\/:*?\"'<>|#";
		int first_ch = str.IndexOfAny(non_valid_chars.ToCharArray());
		if(first_ch>-1)
		while(first_ch>-1)
			{
			if(str.Length==1) str = "_";
			// Replace swaps every copy of the found character at once, so each pass removes one
			// distinct bad character and the loop ends once IndexOfAny finds none.
			str = str.Replace(str.Substring(first_ch, 1), "_");
			first_ch = str.IndexOfAny(non_valid_chars.ToCharArray());
			}
		return str;
		}
		
		
		/// <summary>
		/// Returns the part before the last forward or back slash, e.g. "C:\dir\file.txt" gives
		/// "C:\dir"; the input is trimmed first.
		/// </summary>
		public string getbasepath (string str)
			{
			str = str.Trim();
			if(str.Length<2) return str;
			
			int slash = str.LastIndexOf("/");
			int backslash = str.LastIndexOf ("\\");
			// Whichever slash kind comes last decides the split, so mixed separators still work.
			if(slash<backslash) slash = backslash;
			
			// A slash at index 0 is not cut, so "/file" comes back whole rather than empty.
			if(slash >0) str = str.Substring(0, slash);
			return str;
			}
		
		
		
		
		/// <summary>
		/// Unlike getbasepath, the input is not trimmed, so surrounding spaces stay in the result.
		/// </summary>
		public string getfilename (string str)
			{
			if(str.Length<2) return str;
			int slash = str.LastIndexOf("/");
			int backslash = str.LastIndexOf ("\\");
			if(slash<backslash) slash = backslash;
			
			// "dir/file.txt" gives "file.txt"; with no slash, or one only at index 0, the string
			// is returned as is.
			if(slash >0) str = str.Substring(slash+1);
			return str;
			}
		
		
		
		/// <summary>
		/// A path counts as relative only when it has no "://" scheme, no double backslash and no
		/// drive-style ":\"; null gives false.
		/// </summary>
		public bool
		isrelativepath(string surl)
			{
			if(surl == null) return false;
			string su = surl.ToLower();
					if(su.IndexOf("://")==-1 && su.IndexOf("\\\\")==-1 && su.IndexOf(":\\")==-1) return true; 
					return false;
			}


		//Reduces each run of space-like characters, many of them rare, to a single space.
		public string
		normalspace (string str)
			{
			// Each run of space-like characters, including a run at either end, becomes one space,
			// e.g. "a\t\t b" gives "a b".
			string output; output = "";
			bool have_space = false;
			
			for(int i=0; i<str.Length; ++i)  
				{
			    int ch = System.Convert.ToInt32(str [i]);
				
				switch(ch)                                                                    
			      {
			      case 9:
			      case 10:
			      case 11:
			      case 12:
			      case 13:
			      case 14:
			      case 32:
			      case 160:
			      case 8232:
			      case 8233:
			      case 4447:
			      case 4448:
			      case 8192:
			      case 8193:
			      case 8194:
			      case 8195:
				  case 8196:
				  case 8197:
				  case 8198:
				  case 8199:
				  case 8200:
				  case 8201:
				  case 8202:
				  case 8203:
				  case 12288:
				  case 12644:
				  case 65440:
				         //Many high-ANSI characters are showing up from Word copy-pasting, so they are backed off here.
					if(!have_space)                                    
					   { output +=  " "; have_space = true;}
			        break;
				
				default:
				    output += System.Convert.ToChar(ch); 
					// Any other character ends the run, so the next space-like character starts a
					// new single space.
					have_space = false;
					break;
				} //end of switch

			        
			    } //end of for loop

			  return output;
		      } //end of function
		 

		
		//Removes spaces and allied horizontal whitespace characters from the beginnings and ends of strings.
		public string TrimSpaces (string instr)
			{
			if(instr.Length<1) return "";
			
			
			string outstr = instr; int pass = 0; int ch;
			while(pass<2)
				{
				// Pass 1 reads the last character of the untouched input, which still matches the
				// end of outstr because pass 0 only shortened the front.
				if(pass == 0) ch = System.Convert.ToInt32(instr[0]);
				else ch = System.Convert.ToInt32(instr[instr.Length-1]);
				
				while
				(
				 ch == 9 || ch == 10 || ch == 11 || ch == 12 || ch == 13 ||ch == 14 || ch == 32 || ch == 160 ||ch == 8232 ||ch == 8233 ||ch == 4447 ||ch == 4448 ||ch == 8192 ||ch == 8193 ||ch == 8194 ||ch == 8195 ||ch == 8196 ||ch == 8197 ||ch == 8198 ||ch == 8199 ||ch == 8200 ||ch == 8201 ||ch == 8202 ||ch == 8203 ||ch == 8232 ||ch == 8233 ||ch == 12288 ||ch == 12644 || ch == 65440
				 )
				 {
				 // Returning here handles a string made only of space characters, which would
				 // otherwise be cut to nothing and then indexed.
				 if(outstr.Length==1) return "";
				 if(pass == 0) 
					{
					outstr = outstr.Substring(1);
					ch = System.Convert.ToInt32(outstr[0]);
				 	}
				 else
				 	{
				 	outstr = outstr.Substring(0, outstr.Length-1);	
					ch = System.Convert.ToInt32(outstr[outstr.Length-1]);
				 	}
				 }
				 ++pass;
				}
			return outstr;
			}//end of function
		
		
		
		/// <summary>
		/// Counts 16 bits per char and divides by 8192 bits per KB, so 512 chars give 1.0.
		/// </summary>
		public double //Survey size of a representative UTF-16 bible string.
		getUTF16stringkbsize(string str)
			{
			double length = str.Length;
			double chunk = 16; //UTF-16 characters require 16 bits each.
			double szbits = length*chunk; //total bits for all the characters in the string.
				   
			return szbits/8192;
			}
			
			
			
			
		/// <summary>
		/// Counts one byte per char, so 1024 chars give 1.0; characters that take more bytes in
		/// UTF-8 are not counted extra.
		/// </summary>
		public double //Survey size of a UTF-8 bible string.
		getUTF8stringkbsize(string str)
			{
			double length = str.Length;
			double chunk = 8; //single-byte chars are the base for UTF-8.
			double szbits = length*chunk; //total bits for all the characters in the string.
				   
			return szbits/8192;
			}
				
		private string
		white_space_expression()
			{
			return  "[" + white_string() + "]+";
			}
		
		
		public string
		white_string()
			{
			return 
			System.Convert.ToString((char)9)+
			System.Convert.ToString((char)10)+
			System.Convert.ToString((char)11)+
			System.Convert.ToString((char)12)+
			System.Convert.ToString((char)13)+
			System.Convert.ToString((char)14)+
			System.Convert.ToString((char)32)+
			System.Convert.ToString((char)160)+
			System.Convert.ToString((char)8232)+
			System.Convert.ToString((char)8233)+
			System.Convert.ToString((char)4447)+
			System.Convert.ToString((char)4448)+
			System.Convert.ToString((char)8192)+
			System.Convert.ToString((char)8193)+
			System.Convert.ToString((char)8194)+
			System.Convert.ToString((char)8195)+
			System.Convert.ToString((char)8196)+
			System.Convert.ToString((char)8197)+
			System.Convert.ToString((char)8198)+
			System.Convert.ToString((char)8199)+
			System.Convert.ToString((char)8200)+
			System.Convert.ToString((char)8201)+
			System.Convert.ToString((char)8202)+
			System.Convert.ToString((char)8203)+
			System.Convert.ToString((char)12288)+
			System.Convert.ToString((char)12644)+
			System.Convert.ToString((char)65440);
			}//end of function

		public bool
		is_white_space(int v)
		{
      switch(v)
        {
        case 9:
        case 10:
	    case 11:
	    case 12:
	    case 13:
	    case 14:
	    case 32:
	    case 160:
	    case 8232:
	    case 8233:
	    case 4447:
	    case 4448:
	    case 8192:
	    case 8193:
	    case 8194:
	    case 8195:
	    case 8196:
	    case 8197:
	    case 8198:
	    case 8199:
	    case 8200:
	    case 8201:
	    case 8202:
	    case 8203:
	    case 12288:
	    case 12644:
	    case 65440:
	    return true;
	    default:
	    return false;
	    } //end of switch
    } //end of is_white_space


		public ArrayList white_array()
			{
			ArrayList a = new ArrayList();
			a.Add(System.Convert.ToString((char)9));
			a.Add(System.Convert.ToString((char)10));
			a.Add(System.Convert.ToString((char)11));
			a.Add(System.Convert.ToString((char)12));
			a.Add(System.Convert.ToString((char)13));
			a.Add(System.Convert.ToString((char)14));
			a.Add(System.Convert.ToString((char)32));
			a.Add(System.Convert.ToString((char)160));
			a.Add(System.Convert.ToString((char)8232));
			a.Add(System.Convert.ToString((char)8233));
			a.Add(System.Convert.ToString((char)4447));
			a.Add(System.Convert.ToString((char)4448));
			a.Add(System.Convert.ToString((char)8192));
			a.Add(System.Convert.ToString((char)8193));
			a.Add(System.Convert.ToString((char)8194));
			a.Add(System.Convert.ToString((char)8195));
			a.Add(System.Convert.ToString((char)8196));
			a.Add(System.Convert.ToString((char)8197));
			a.Add(System.Convert.ToString((char)8198));
			a.Add(System.Convert.ToString((char)8199));
			a.Add(System.Convert.ToString((char)8200));
			a.Add(System.Convert.ToString((char)8201));
			a.Add(System.Convert.ToString((char)8202));
			a.Add(System.Convert.ToString((char)8203));
			a.Add(System.Convert.ToString((char)12288));
			a.Add(System.Convert.ToString((char)12644));
			a.Add(System.Convert.ToString((char)65440));
			return a;
			}//end of function
		
		
		//Removes spaces but looks ahead for whitespace and allied horizontal whitespace characters within the string.The regular expression generated stands for a variable amount of whitespaces.
		public string risswwe(string in_string)
			{
			string out_regxstr = "";
			ArrayList waa = white_array();
		 	string inputstr = TrimSpaces(in_string); //Don't process spaces at the beginning or end.
			bool gave_w_expr = false;
			
			for(int c=0; c<inputstr.Length; ++c)  
				{
				string ch = inputstr.Substring(c,1);
				bool matched_space = false;
				
				for(int wa =0; wa<waa.Count; ++wa)
					{
					if((string)waa[wa]==ch) //match
						{
						// gave_w_expr stays true through a run, so a run of any length adds the
						// pattern only once.
						if(!gave_w_expr) out_regxstr += white_space_expression();
						matched_space = true;
						gave_w_expr = true;
						break;
						}
					 else continue;  //look through all the white_strings for a match.
					}//end of for agains white strings
					
				if(!matched_space)   //we don't want to give non-space characters to the regular expression
					{
					// A non-space character resets the flag, so the next run gets its own pattern.
					// It is escaped, so a period or bracket matches itself.
					gave_w_expr = false;
					out_regxstr += System.Text.RegularExpressions.Regex.Escape(ch);
					}
				} //end of for across the input string
			return out_regxstr;
			}//end of risswwe function
		
		
		/// <summary>
		/// Tells whether a code is an ASCII digit or letter; the first two letters of lang,
		/// lower-cased, choose any language rule.
		/// </summary>
		public bool
		is_ascii_alpha_val(int v, string lang)
			{
			if(lang.Length>1) 
				{
				lang = lang.Substring(0,2).ToLower(); 
			
				// For "de", the codes listed below return false even though they fall in the
				// ranges accepted later.
				if(lang == "de") //Deal with vow- and cons-mutations.
					{
					switch(v)
						{
						case 65: case 79: case 85: case 97: case 111: case 117: return false;
						default: break;
						}
					} //end of German-specific treatment.
				} //end of mutation detection
				
			switch(v)
     			{
     			case 48: case 49:   case 50: case 51: case 52:
			        case 53: case 54: case 55:case 56: case 57: //digits

			        case 65:case 66:case 67:case 68: case 69:
			        case 70:case 71:case 72:case 73:case 74:       //caps A-Z

			         case 75: case 76: case 77: case 78: case 79:
			         case 80: case 81: case 82: case 83: case 84:
			         case 85: case 86: case 87: case 88: case 89: case 90:

			         case 97:  case 98:  case 99: case 100: case 101: //lowercase a-z
			         case 102: case 103: case 104: case 105:
			         case 106: case 107: case 108: case 109: case 110:
			         case 111: case 112: case 113: case 114: case 115:
			         case 116: case 117: case 118: case 119: case 120: case 121:
			         case 122: return true; //eyz
			         
			         default: return false; 
			         }//end of index switch
			 }//end of is_ascii_alpha_val
			
			
			
		/// <summary>
		/// Gives one lower-case hex string per UTF-16 code unit, padded to four digits, e.g. "A"
		/// gives "0041"; a surrogate pair gives two entries.
		/// </summary>
		public ArrayList
		get_unicode_value_array(string str)
			{
			ArrayList outar = new ArrayList();
			for(int i=0; i<str.Length; ++i)
				{
				int ch = str[i];
				string hex = System.Convert.ToString(ch, 16);
				while(hex.Length<4) hex = "0"+hex;
				outar.Add(hex);				
				}
				return outar;				
			} //end of func get_unicode.......
	} //end of class

} //end of namespace
