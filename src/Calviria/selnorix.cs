/*
 * Drives a timer-paced indexing run over a list of files and saves the result. start_indexing
 * resets any earlier run, creates a fresh error log and indexer, and starts a 150 ms timer. On
 * each tick, on_indexing_timer either ends the run or, once the previous worker has finished,
 * advances _pos and starts a background thread that indexes one file through
 * indexing_thread.handle_file. finalize_indexing stops the timer, interrupts or waits for the
 * worker, collects the log, sets the state and may raise Complete. save_index accepts only a
 * completed run and writes the index through the indexer.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading;


namespace Calviria
{
	public class selnorix
	{
		ResourceManager		rm;
		ResourceSet			rs;

		/// <summary>
		/// Messages for the current culture come from this resource set and end up in Message when
		/// save_index fails; base_path passes through text_support.getbasepath first.
		/// </summary>
		public selnorix(string in_lang_id, string in_base_path, string[] in_rel_paths, string in_log_path, bool in_is_html)
		{
			rm = new ResourceManager("selnorix.selnorix", GetType().Assembly);
			rs = rm.GetResourceSet(Thread.CurrentThread.CurrentCulture,true,true);
			lang_id = in_lang_id;
			log_path = in_log_path;
			base_path = ts.getbasepath(in_base_path);
			rel_paths = in_rel_paths;
			is_html = in_is_html;
		}

		private selnorix_complete_handler complete_handler;
		/// <summary>
		/// Add and remove run synchronized on the instance, so concurrent subscriptions do not lose
		/// each other's handlers.
		/// </summary>
		public event selnorix_complete_handler Complete
		{
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add
			{ 
				complete_handler = (selnorix_complete_handler)Delegate.Combine(complete_handler, value); 
			}
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove
			{ 
				complete_handler = (selnorix_complete_handler)Delegate.Remove(complete_handler, value); 
			}
		}

		protected virtual void OnComplete(EventArgs e) 
		{
			if (complete_handler != null)
				complete_handler(this,e); // in here we don't care who is listening anyway
		}

		private _state _the_state = _state.IDLE;
		/// <summary>
		/// Setting true makes the next tick end the run and passes the flag on to the indexer;
		/// setting false is ignored, and only start_indexing clears the flag.
		/// </summary>
		public bool Stopped
		{
			get 
			{
				return _stop;
			}
			set 
			{
				if (value == true)
				{ 
					_stop = value;
					if (indexer!=null)
						indexer.stop = value;
				}
			}
		}

		public _state state
		{
			get 
			{
				return _the_state;
			}
		}

		string _last_index = "";
		public string lastindex
		{
			get 
			{
				return _last_index;
			}
		}

		long _token_count = 0;
		public long tokencount
		{
			get 
			{
				return _token_count;
			}
		}

		string _msg = "";
		public string Message
		{
			get 
			{
				return _msg;
			}
		}

		string _log = "";
		public string Log
		{
			get 
			{
				return _log;
			}
		}

		public void start_indexing()
		{
			// A call made while a run is active does nothing.
			if (_the_state == _state.ACTIVE) return;
			_the_state = _state.ACTIVE;
			if (err!=null)
			{
				err.get_last_log_data();
				err.destroy();
				err = null;
			}

			// Reason 2 stops the timer and any worker without raising Complete or changing state,
			// then flushes a previous indexer's stack if it holds tokens.
			finalize_indexing(2);

			err = new errorlog(log_path);
			this.indexer = new indexer(lang_id, Assembly.GetAssembly(this.GetType()).Location);
			_stop = false;
			begin_indexing();
		
		}

		string log_path = "";
		string lang_id = "";
		string base_path = "";
		string[] rel_paths = null;
		bool is_html = false;
		/// <summary>
		/// Starts true; start_indexing clears it just before the timer is enabled.
		/// </summary>
		private	bool _stop = true;

		indexer indexer = null;
		
		/// <summary>
		/// Carries one file's work to a worker thread; the timer polls IsDone to know when the
		/// thread may be replaced.
		/// </summary>
		internal class indexing_thread
		{
			private string _file = "";
			public string FilePath
			{
				get 
				{
					return _file;
				}
				set 
				{
					_file = value;
				}
			}

			private string _basepath = "";
			public string basepath
			{
				get 
				{
					return _basepath;
				}
				set 
				{
					_basepath = value;
				}
			}

			private bool _xml = true;
			public bool IsXml
			{
				get 
				{
					return _xml;
				}
				set 
				{
					_xml = value;
				}
			}

			private bool _done = false;
			public bool IsDone
			{
				get 
				{
					return _done;
				}
			}

			private indexer _indexer;
			internal indexer indexer
			{
				get 
				{
					return _indexer;
				}
				set 
				{
					_indexer = value;
				}
			}


			/// <summary>
			/// Chooses the HTML or the plain indexing call from IsXml; any exception, including an
			/// interrupt, still sets IsDone, so the polling in the timer and in finalize_indexing
			/// can end.
			/// </summary>
			public void  handle_file()
			{
				try
				{
					Console.WriteLine("..................................................................................................................................\r\nIndexing : "+_basepath+"\\"+_file+"\r\n..................................................................................................................................");
					if (_xml == true)
						_indexer.run_ftindex_html(_basepath, _file);
					else
						_indexer.run_ftindex(_basepath, _file);
					_done = true;
				}
				catch (ThreadInterruptedException)
				{
					_done = true;
				}
				catch (Exception)
				{
					_done = true;
				}
			}
		}
		indexing_thread ind_thread = null;

		Thread thr = null;
		errorlog err = null;
		text_support ts = new text_support();
		public int Position{
			get{
				return _pos;
			}
		}
		private int _pos = -1;
		System.Timers.Timer indexing_timer = new System.Timers.Timer();
		private void  begin_indexing()
		{
			// The handler added by an earlier start is removed first, so each tick calls
			// on_indexing_timer once however many runs there were.
			indexing_timer.Elapsed -= new System.Timers.ElapsedEventHandler(on_indexing_timer);
			indexing_timer.Elapsed += new System.Timers.ElapsedEventHandler(on_indexing_timer);
			// A position of -1 means no file has started yet, and the first tick moves it to 0.
			_pos = -1;
			indexing_timer.Interval= 150;			
			indexing_timer.Enabled = true;
		}
		internal void on_indexing_timer(Object source, System.Timers.ElapsedEventArgs e)
		{
			// With no indexer or no paths, reason 0 ends the run as stopped.
			if (indexer == null || rel_paths == null )
			{
				finalize_indexing(0);
				return;
			}
			else if (rel_paths.Length < 1) 
			{
				finalize_indexing(0);
				return;
			}
			// A position past the last file means nothing is left to start.
			if (_pos > rel_paths.Length-1)
				return;
			// Once the last file's worker has started, the next tick finishes the run, and
			// finalize_indexing(1) waits for that worker. With three files, ticks start _pos 0, 1
			// and 2, and the tick after that sees 2 and completes.
			if (_pos == rel_paths.Length-1)
			{
				finalize_indexing(1);
				return;
			}
			if (_stop == true) 
			{
				finalize_indexing(0);
				return;
			}
			// Only one worker runs at a time, so the tick returns while the current file is still
			// being indexed.
			if (ind_thread!=null)
			{
				if  (ind_thread.IsDone == false)
				{
					return;
				}
			}
			// The token count is copied for the tokencount property before the next file starts.
			if (indexer.btree != null)
				_token_count = indexer.btree.tokencount;
			if (_pos == -1)
				_pos = 0;
			else
				_pos ++;
			ind_thread = new selnorix.indexing_thread();
			ind_thread.basepath = base_path;
			ind_thread.FilePath = rel_paths[_pos];
			// The word breaker is set to the language id before each file.
			indexer.wb.breaker_id = lang_id;
			ind_thread.indexer = indexer;
			ind_thread.IsXml = is_html;
			thr = new Thread(new ThreadStart(ind_thread.handle_file));
			thr.IsBackground = true;
			thr.Name = DateTime.Now.ToString();
			thr.Start();
		}

		/// <summary>
		/// reason 0 is a stop or an empty setup, 1 a finished run, and 2 a reset from
		/// start_indexing.
		/// </summary>
		private void finalize_indexing(uint reason)
		{
			indexing_timer.Enabled = false;
			if (thr != null)
			{
				if (reason != 1)
				{
					// Only an unfinished run interrupts the worker; a finished run instead polls
					// every 100 ms until the last file's thread exits.
					thr.Interrupt();
				}
				else
				{
					while (thr.IsAlive)
					{
						Thread.Sleep(100);
					}
				}
			}
			thr = null;
			if (ind_thread!=null)
			{
				// Waits for handle_file to set IsDone, which it does on success and on any
				// exception, the interrupt above included.
				while (ind_thread != null && ind_thread.IsDone == false)
				{
					Thread.Sleep(100);
				}
			}
			ind_thread = null;
			if (err!=null)
			{
				_log = err.get_last_log_data();
				err.destroy();
				err = null;
			}
			if (reason == 1)
			{
				// Statistics are computed from the tree root only when tokens were collected; the
				// IDLE_COMPLETE state that follows is the one save_index requires.
				if (indexer.btree.tokencount > 0)
					indexer.btree.setstats(indexer.btree.root);
				_the_state = _state.IDLE_COMPLETE;
				OnComplete(System.EventArgs.Empty);
			}
			else
			{
				// Reason 0 raises Complete with state IDLE, while reason 2 raises nothing.
				if (reason == 0)
				{
					_the_state = _state.IDLE;
					OnComplete(System.EventArgs.Empty);
				}
				if (indexer!=null)
				{
					if (indexer.btree.tokencount > 0)
					{
						indexer.btree.flushstack();
					}
				}
			}
			
		}
		/// <summary>
		/// Returns false with a resource message in Message at the first failed check, in this
		/// order: unfinished run, live worker, empty title, empty output path, non-relative base,
		/// missing folder, no indexer, no tokens.
		/// </summary>
		public bool save_index(
			string in_title,
			string in_aggregate_size,
			string in_out_path,
			string in_rel_base,
			string in_prefix,
			bool in_save_token_counts)
		{
			if (state != _state.IDLE_COMPLETE) 
			{
				_msg = rs.GetString("C_ERR_WAIT_INDEXING");
				return false;
			}
			if (ind_thread != null || thr != null)
			{
				_msg = rs.GetString("C_ERR_WAIT_INDEXING");
				return false;
			}
			if (in_title == "")
			{
				_msg = rs.GetString("C_ERR_NO_TITLE");
				return false;
			}
			if (in_out_path == "")
			{
				_msg = rs.GetString("C_ERR_NO_OUTPATH");
				return false;
			}
			if (ts.isrelativepath(in_rel_base) == false)
			{
				_msg = rs.GetString("C_ERR_BAD_RELBASE");
				return false;
			}
			DirectoryInfo result = new DirectoryInfo(in_out_path);
			if (result.Exists == false)
			{
				_msg = rs.GetString("C_ERR_SAVE_PATH_NO_EXIST");
				return false;
			}
			if (indexer == null)
			{
				_msg = rs.GetString("C_ERR_SAVE_NO_INDEX");
				return false;
			}
			if (indexer.btree.tokencount < 1)
			{
				_msg = rs.GetString("C_ERR_SAVE_NO_TOKENS");
				return false;
			}


			// The stack is flushed and then rebuilt from the root before writing.
			indexer.btree.flushstack();
			indexer.btree.makestack(indexer.btree.root);

			// The aggregate size falls back to 5 when it is not a number or lies outside 0 to 100,
			// so "150" gives 5 and "20" gives 20.
			double dblaggsize = 5;
			try 
			{
				dblaggsize = System.Convert.ToDouble(in_aggregate_size);
				if (dblaggsize < 0 || dblaggsize > 100) dblaggsize = 5;
			}
			catch (Exception e)
			{
				Console.Out.WriteLine("Outer Error save: aggregate size is invalid - " + in_aggregate_size + " :: " + e.Message);
				dblaggsize = 5;
			}

			try 
			{
				// On success Message keeps its old text, and lastindex holds what save_final_index
				// returned.
				_last_index = indexer.save_final_index(in_title,in_prefix,in_out_path,in_rel_base,dblaggsize, in_save_token_counts);
			}
			catch (Exception e)
			{
				Console.Out.WriteLine("Outer Error save: save final index - " + in_out_path + " :: " + e.Message);
				_msg = rs.GetString("C_ERR_CHECK_LOG");
				return false;
			}
			
			return true;
		}
	}
}
