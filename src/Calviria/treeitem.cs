/*
 * Binary tree node for one token, with left and right children and a list of stats.
 */
using System.Collections;

namespace Calviria
{
	internal class treeitem
	{
		public ArrayList stats;
		public treeitem left;
		public treeitem right;
		public string Token = "";
		public int in_dict = 0;
		
		public treeitem()
		{
			stats = new ArrayList();
		}
		
	}
}
