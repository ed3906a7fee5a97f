using System;
using System.IO;
using System.Text;
namespace Calviria
{
	/// <summary>
	/// Hack logging of console.out
	/// </summary>
	class errorlog
	{
		public errorlog(string out_file_path)
		{
			try
			{
				log = new FileStream(out_file_path,FileMode.Create);
				// Console output is only redirected when an original writer exists, so destroy can
				// restore it.
				if(Console.Out != null)
				{
					temp_out = Console.Out;
					sw = new StreamWriter(log);
					// Because AutoFlush is off, log text may still be held in the writer's buffer;
					// get_last_log_data flushes the console first so the file holds it before
					// reading.
					sw.AutoFlush = false;
					Console.SetOut(sw);
				}
			}
			catch(Exception ex)
			{
				Console.Out.WriteLine(ex.Message);
			}
		}
		public void destroy()
		{
			if(sw != null)
				sw.Close();
			if(log != null)
				log.Close();
			sw = null;
			log = null;
			
			if(temp_out != null)
				Console.SetOut(temp_out);
		}
		string header = ".......................last log..........................";
		public string get_last_log_data()
		{
			Console.Out.Flush();
			// A log no longer than the header string, or one that could not be created, counts as
			// empty and returns "".
			if(log == null || log.Length < header.Length+1)
				return "";
			else
			{
				UTF8Encoding enc = new UTF8Encoding();
				Byte[] bytes = new Byte[log.Length];
				// The read position is saved and put back afterwards so later writes continue at
				// the end of the file.
				long fpos = log.Position;
				log.Position = 0;
				int reads = log.Read(bytes,0,(int)(log.Length));
				log.Position = fpos;
				return enc.GetString(bytes);
			}
		}
		text_support ts = new text_support();
		/// a tempoary reference to console.out
		TextWriter temp_out = null;
		/// the logfile fs
		FileStream log = null;
		/// the streamwriter flushing logs to a file
		StreamWriter sw = null;
	}
}
