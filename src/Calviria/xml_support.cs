using System;
using System.Collections;
using System.Xml ;

namespace Calviria
{
	internal class xml_support
	{
		public xml_support()
		{
		
		}

		private ArrayList nodearray = new ArrayList();
		// One generator for every call, so calls close together in time give different strings.
		private static Random random = new Random();

		public XmlDocument getxmlobject()
		{
			XmlDocument xmldoc = new XmlDocument();
			return xmldoc;
		}

		/// <summary> loads an xml file </summary>
		/// <returns> the loaded document or null on failure </returns>
		public XmlDocument xml_load(string srcfile)
		{
			XmlDocument xmldoc = null;
			try
			{
				xmldoc = getxmlobject();
				// With no resolver, external DTDs and entities are not fetched.
				xmldoc.XmlResolver = null;
				xmldoc.PreserveWhitespace = false;
				xmldoc.Load(srcfile);
			}
			catch(Exception e)
			{
				// A file that is missing or can't be read fails like one that doesn't parse.
				Console.Out.WriteLine("Inner Error xml_load error: " + srcfile + " :: "  + e.Message);
				return null;
			}
			return xmldoc;
		}
		/// <summary> adds the node to the node array unless it is already there </summary>
		/// <returns> true if the node was unique </returns>
		public bool xml_push_uniquenode(XmlNode node)
		{
			bool retbool = true;
			for(int cnt=0; cnt<nodearray.Count; cnt++)
			{
				XmlNode thenode = (XmlNode)(nodearray[cnt]);
				// Compares references, so an equal node from another document counts as new.
				if(node == thenode)
				{
					retbool = false;
					break;
				}
			}
			if(retbool == true) nodearray.Add(node);
			return retbool;

		}
		/// <summary> 
		///clears the collected nodes</summary>
		public void xml_flush_nodes()
		{
			nodearray.Clear();
		}

		public string rndHexStr(int iCnt)
		{
			string szRet = "";
			string iCur;
			int iRandom;
			int i=1;

			while(i <=iCnt)
			{
				// generate a range, get rand
				iCur = "";
				iRandom = random.Next(0,16);
				if(9<iRandom && iRandom < 16)
				{
					// 55 plus 10 to 15 gives 'A' to 'F'; smaller values are written as the digits
					// 0 to 9.
					iCur+= Convert.ToChar(55+iRandom);
				}
				else
					iCur+= iRandom;

				szRet += iCur;
				i++;
			}
			return(szRet);
		}

	}
}
