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
			double a,b,c,d;
			a = (double) count;
			b = 100;
			c = (double) documenttokencount;
			// Percentage of the document's tokens; 3 of 200 gives 1.5.
			d = Convert.ToDouble( a*b/c);
			rank = d.ToString();
			// Keeps at most three decimals by cutting, with no rounding: 33.33333 becomes 33.333.
			// A whole number with no "." comes out as the number written twice, "50" becoming
			// "5050".
			string s1 = rank.Substring(rank.LastIndexOf(".")+1);
			string s2 = rank.Substring(0,rank.LastIndexOf(".") + 1);
			if (s1.Length > 3)
				s1 = s1.Substring(0,3);
			rank = s2 + s1;
		}
	}
}
