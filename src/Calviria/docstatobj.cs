/*
 * Holds one document's url, type and title, with token and word counts starting at zero; the
 * constructor normalizes and trims the title's spaces.
 */
namespace Calviria
{
	internal class docstatobj
	{
		public doctype doctype;
		public string url = "";
		public uint tokencount = 0;
		public uint wordcount = 0;
		public string title = "";
		public docstatobj(string in_url, doctype in_doctype, string in_title)
		{
			url = in_url;
			doctype = in_doctype;

			text_support ts = new text_support();
			title = ts.TrimSpaces(ts.normalspace(in_title));
		}
	}
}
