using System;
using System.Collections;

namespace Calviria
{
	internal class statsobj
	{
		public tokenstat tokenstat = null;
		public uint urlindex = 0;
		public ArrayList tokendepths = new ArrayList();
		public statsobj(uint in_urlindex, uint doc_stat_token_depth)
		{
			tokenstat = new tokenstat();
			urlindex = in_urlindex;
			tokendepths.Add(doc_stat_token_depth);
		}
	}
	
	internal class tokenstat
	{
		public uint count = 0;
		public string rank = "";
		public tokenstat()
		{
			
		}
		public void calculate(uint documenttokencount)
		{
			// A zero count leaves rank as the empty string.
			if (documenttokencount < 1) return;
			// Percentage of the document's tokens; 3 of 200 gives 1.5.
			rank = ((double) count * 100 / documenttokencount).ToString();
			// Keeps at most three decimals by cutting, with no rounding: 33.33333 becomes 33.333.
			// A whole number such as "50" has no "." and comes out unchanged.
			string decimals = rank.Substring(rank.LastIndexOf(".")+1);
			string whole_part = rank.Substring(0,rank.LastIndexOf(".") + 1);
			if (decimals.Length > 3)
				decimals = decimals.Substring(0,3);
			rank = whole_part + decimals;
		}
	}
}
