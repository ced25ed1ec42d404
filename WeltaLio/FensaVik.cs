/*
 * Writes timestamped, indented trace lines to a file and to the debug trace output, filtered by a
 * level, and can also build a tree of timed method calls. InitTraces creates the instance, picks
 * the file and writes a header line. Every TRACE overload compares its level with the current one
 * and hands the text to writeTrace, which opens, writes and closes the file on each call. With
 * method evaluation on, each enter or exit call also pushes or pops a MethodInfo node, charging
 * elapsed counter time to whichever node is current. CloseTraces ends file output and dumps that
 * tree as name;seconds lines.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace WeltaLio
{
	/// <summary>
	/// Node of the call tree built by FensaVik: FirstSon and NextBro form each node's child list in
	/// call order, and LastSon lets a new child be appended without walking that list. Inside
	/// WeltaLio this name wins over System.Reflection.MethodInfo imported above, so code here that
	/// needs the reflection type must qualify it.
	/// </summary>
	public class MethodInfo
	{
		public MethodInfo FirstSon;
		public MethodInfo LastSon;
		public MethodInfo Parent;
		public MethodInfo NextBro; 
		public string MethodName;
		/// <summary>
		/// Counter ticks at the start of the node's current running interval; it is reset when a
		/// child returns.
		/// </summary>
		public long Beginning;
		/// <summary>
		/// Seconds summed over all running intervals, so time spent in child nodes is not included.
		/// </summary>
		public double Duration; 
		public int StackLevel;
	}
	
	/// <summary>
	/// Higher values are more verbose. A message is kept only when its level is less than or equal
	/// to the current trace level, so NONE lets through only calls made at level NONE. The stored
	/// levels are 0 none, 1 synthetic traces, 3 detailed traces, 10 very detailed traces (methods
	/// entered and left, variables).
	/// </summary>
	public enum TRACELVL
	{
		NONE    = 0,
		ERROR   = 1,
		WARNING = 2,
		COMMENT = 3,
		POLL    = 10,
		TRACELEVEL_30   = 30,
		TRACELEVEL_100  = 100
	};


	public class FensaVik
	{
		private const TRACELVL DEFAULT_TRACE_LEVEL = TRACELVL.COMMENT;
		/// <summary>
		/// Stays true until a file open succeeds; until then the first write either truncates or
		/// appends depending on _append.
		/// </summary>
		private bool _firstWrite;
		private bool initialised = false;
		/// <summary>
		/// Two spaces per level; it changes only when an enter or exit message passes the level
		/// filter.
		/// </summary>
		private int indent;
		
		private bool _append;
		private TRACELVL _tracelevel;
		private string _filename;

		private string _appName;
		private bool _evalMethods;
		private MethodInfo _firstMethod;
		/// <summary>
		/// Node that elapsed time is charged to; AddMethod moves it down to a new child, StopMethod
		/// moves it back up to the parent.
		/// </summary>
		private MethodInfo _currentMethod;
		private string _methodEvalFile;
				
		public static FensaVik InitTraces(string file, string appName, TRACELVL tracelevel, bool append)
		{ 
			return InitTraces(file, appName, tracelevel, append, false, "");
		}
		
		public static FensaVik InitTraces(string file, string appName, TRACELVL tracelevel, bool append, bool methodsEval, string methodEvalFile)
		{ 
			FensaVik trace = new FensaVik();
			trace._firstWrite = true;
			trace._append     = append;
			trace._tracelevel = tracelevel;
			trace._appName    = appName;
			
			if(file != null && !file.Equals(""))
			{
				trace._filename = file;
			}
			else
			{
				if(tracelevel != TRACELVL.NONE)
				{
					// With no file given, for example an assembly in C:\app, the traces go to
					// C:\app\Traces.txt; at level NONE no file name is set.
					trace._filename = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)+@"\Traces.txt";
				}
			}
			
			// Must be set before the header TRACE, or the header would go only to the debug
			// output. _firstWrite is cleared by the first write to the file, so every later write
			// appends.
			trace.initialised = true;
			trace.TRACE("Traces of "+appName);
			
			trace._evalMethods  = methodsEval;
			if(trace._evalMethods)
			{
				trace._methodEvalFile = methodEvalFile;
				// The instance is new, so this is always null here; the root node is named App and
				// sits at level 0.
				if(trace._firstMethod == null)
				{
				    trace._firstMethod = new MethodInfo();
				    trace._firstMethod.Beginning = PerfCount.QueryPerformanceCounter();
				    trace._firstMethod.MethodName = "App";
				    trace._firstMethod.StackLevel = 0; 		
				    trace._currentMethod = trace._firstMethod; 	    
			    }		    
			}
			return trace; 
		}
		
		public TRACELVL CurrentTracelvl
		{
			get { return _tracelevel; }
			set { _tracelevel = value; }
		}
		
		public void CloseTraces()
		{
			TRACE("End of traces");
			// From here on writeTrace sends text only to the trace output, never to the file.
			initialised = false;
			if(_evalMethods)
			{
				WriteMethodsInfos();
			}
		}
		
		private void writeTrace(TRACELVL tracelevel, string text)
		{
			try
			{
				if(indent < 0)
					indent = 0;
				string indentString ="";
				
				if(!initialised)
				{
					for(int i=0;i<indent;i++)
						indentString += "  ";
				
					Trace.WriteLine( _appName + "-" + System.DateTime.Now.ToString() + " -- " + indentString + text);
				}
				else
				{
					// Reached when the level passed in is above the current one, as with
					// TRACE_ERROR(NONE, ...) at level NONE: it passes the filter, but writeTrace
					// gets ERROR (1) > NONE (0), so the text goes only to the trace output.
					if(tracelevel > _tracelevel)
					{
						for(int i=0;i<indent;i++)
							indentString += "  ";

						Trace.WriteLine( _appName + "-" + System.DateTime.Now.ToString() + " -- " + indentString + text);
					}
					else
					{
						FileStream fs;
						if(_firstWrite)
						{
							if(_append == true)
							{
								fs = new FileStream(_filename, FileMode.Append);
							}
							else
							{
								try
								{
									fs = new FileStream(_filename, FileMode.Create);
								}
								catch(DirectoryNotFoundException)
								{
									// The directory is the part before the last backslash, e.g.
									// logs\run\t.txt gives logs\run; CreateNew is then tried once.
									int length = _filename.LastIndexOf(@"\");
									string directory = _filename.Substring(0, length);

									if(!Directory.Exists(directory))
										Directory.CreateDirectory(directory);

									fs = new FileStream(_filename, FileMode.CreateNew);
								}
								catch(Exception)
								{
									// Any other open failure drops this message silently, and
									// _firstWrite stays true so the next write tries again.
									return;
								}
							}
							_firstWrite = false;
						}
						else
						{
							fs = new FileStream(_filename, FileMode.Append);
						}
						
						StreamWriter sw = new StreamWriter(fs);
						for(int i=0;i<indent;i++)
							indentString += "  ";
						
						sw.WriteLine( _appName + "-" + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss:fff") + " -- " + indentString + text);
						Trace.WriteLine( _appName + "-" + System.DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss:fff") + " -- " + indentString + text);
						
						sw.Close();
						fs.Close();
					}
				}
			}
			catch(Exception exc)
			{
				// Failures are reported to the trace output unless the message level is NONE.
				if(tracelevel != TRACELVL.NONE)
				{
					Trace.WriteLine("Problem with traces module -- " + exc.Message);
				}
			}
		}
		
		public void TRACE_ERROR(string text)
		{
			TRACE_ERROR(TRACELVL.COMMENT, text);
		}
		
		public void TRACE_ERROR(TRACELVL level, string text)
		{
			// The filter uses the caller's level, but the write is always made at ERROR.
			if(level > _tracelevel)
				return;
			
			writeTrace(TRACELVL.ERROR, "ERROR : " + text);
		}
		
		public void TRACE_DUMP(string text, byte[] binary)
		{
			TRACE_DUMP(TRACELVL.COMMENT, text, binary);
		}
		
		public void TRACE_DUMP(TRACELVL level, string text, byte[] binary)
		{
			if(level > _tracelevel)
				return;
			
			// binary must not be null, since its Length is read before any check.
			if(binary.Length == 0)
			{
				text+=" Nothing to dump";
			}
			else
			{
			
				string adhex = "";
				for(int i=0;i<binary.Length;i++)
				{
					// Each byte becomes two uppercase hex digits, e.g. 10 gives "A", padded to
					// "0A", and 255 gives "FF"; the digits follow the text with no separator.
					string val = binary[i].ToString("X");
					if(val.Length == 1)
						adhex = adhex + "0"+val;
					else
						adhex=adhex+val;
				}
				adhex = adhex.Replace("%","");
				text += adhex;
			}
			writeTrace(level, text);
		}
		
		public void TRACE(string text)
		{
			TRACE(TRACELVL.COMMENT, text);
		}
		
		public void TRACE(TRACELVL level, string text)
		{
			if(level > _tracelevel)
				return;
			
			writeTrace(level, text);
		}
		
		public void TRACE_ENTER()
		{
			TRACE_ENTER(TRACELVL.COMMENT);
		}
		
		public void TRACE_ENTER(TRACELVL level)
		{
			if(_evalMethods)
			{
				// Timing is recorded before the level filter, so the tree holds every entered
				// method even when its message is filtered out.
				AddMethod(GetCallingMethodName());
			}
			if(level > _tracelevel)
				return;
			
			writeTrace(level, "ENTERING " + GetCallingMethodName());
			indent++;
		}
		
		public void TRACE_ENTER(string text)
		{
			TRACE_ENTER(TRACELVL.COMMENT, text);
		} 
		
		public void TRACE_ENTER(TRACELVL level, string text)
		{
			if(_evalMethods)
			{
				AddMethod(GetCallingMethodName());
			}
			if(level > _tracelevel)
				return;
			
			writeTrace(level, "ENTERING " + GetCallingMethodName() + " : " + text);
			indent++;
		}
		
		public void TRACE_EXIT(string text)
		{
			TRACE_EXIT(TRACELVL.COMMENT, text);
		}
		
		public void TRACE_EXIT(TRACELVL level, string text)
		{
			if(_evalMethods)
			{
				// Nodes are popped by position, not by name: each exit closes whatever node is
				// current, so enter and exit calls must pair up.
				StopMethod(GetCallingMethodName());
			}
			if(level > _tracelevel)
				return;
			
			indent--;
			writeTrace(level, "EXITING " + GetCallingMethodName() + " : " + text);
		}

		
		public void TRACE_EXIT()
		{
			TRACE_EXIT(TRACELVL.COMMENT);
		}
		
		public void TRACE_EXIT(TRACELVL level)
		{
			if(_evalMethods)
			{
				StopMethod(GetCallingMethodName());
			}
			if(level > _tracelevel)
				return;
			
			indent--;
			writeTrace(level, "EXITING " + GetCallingMethodName());
		}
		
		public void TRACE_EXIT_ERROR()
		{
			TRACE_EXIT_ERROR(TRACELVL.COMMENT);
		}
		
		public void TRACE_EXIT_ERROR(TRACELVL level)
		{
			if(_evalMethods)
			{
				StopMethod(GetCallingMethodName());
			}
			if(level > _tracelevel)
				return;
			
			indent--;
			writeTrace(TRACELVL.ERROR, "EXITING WITH ERROR " + GetCallingMethodName());
		}
		
		public void TRACE_EXIT_ERROR(string text)
		{
			TRACE_EXIT_ERROR(TRACELVL.COMMENT, text);
		}
		
		public void TRACE_EXIT_ERROR(TRACELVL level, string text)
		{
			if(_evalMethods)
			{
				StopMethod(GetCallingMethodName());
			}
			if(level > _tracelevel)
				return;
			
			indent--;
			writeTrace(TRACELVL.ERROR, "EXITING WITH ERROR " + GetCallingMethodName() + " : " + text);
		}
		
		private string GetCallingMethodName()
		{
			try
			{
				StackTrace stackTrace = new StackTrace();
				// Frame 0 is this method and frame 1 its direct caller inside FensaVik.
				StackFrame stackFrame=stackTrace.GetFrame(2);
				MethodBase methodBase = stackFrame.GetMethod();
				
				int i = 1;
				// Skips every frame declared in this type, so any overload chain resolves to the
				// first outside method; running off the stack throws and yields "".
				while(methodBase.DeclaringType.Equals(this.GetType()))
				{
					i++;
					stackFrame = stackTrace.GetFrame(i);
					methodBase = stackFrame.GetMethod();
				}
				
				return methodBase.Name;
			}
			catch
			{
				return "";
			}
		}
		private void AddMethod(string methodName)
		{
			if(!_evalMethods)
				return;
			
		    MethodInfo m = new MethodInfo();
		    m.Beginning = PerfCount.QueryPerformanceCounter();
		    m.MethodName = methodName;
		    
		    // stop current method evaluation
		    long end = PerfCount.QueryPerformanceCounter();
		    // Closes the current node's running interval: with a frequency of 10,000,000 and
		    // 5,000,000 ticks elapsed, 0.5 s is added.
		    long pause = end - _currentMethod.Beginning;
		    _currentMethod.Duration += (double)pause/(double)PerfCount.QueryPerformanceFrequency();
		    
		    m.StackLevel = _currentMethod.StackLevel+1;
		    
		    // Each call adds a new node, so a method entered twice from the same parent appears as
		    // two siblings.
		    if(_currentMethod.FirstSon == null)
		    {
		        _currentMethod.FirstSon = m;
		    }
		    else
		    {
		    	// add method as brother of last son
		        _currentMethod.LastSon.NextBro = m;
		    }
		    
		    m.Parent = _currentMethod;
		    _currentMethod.LastSon = m;
		    _currentMethod = m;		    
		}
		
		private bool StopMethod(string methodName)
		{
			if(!_evalMethods)
				return false;
			
		    long end = PerfCount.QueryPerformanceCounter();
		    long pause = end - _currentMethod.Beginning;
		    _currentMethod.Duration += (double)pause/(double)PerfCount.QueryPerformanceFrequency();
		    
		    // At the root there is no parent, so the current node stays the root.
		    if(_currentMethod.Parent != null)
		    {
		        _currentMethod = _currentMethod.Parent;
		        _currentMethod.Beginning = PerfCount.QueryPerformanceCounter();
		    }
		    return true;
		}
		
		public void WriteMethodsInfos()
		{
			if(!_evalMethods)
				return;
		    
		    try
		    {
			    if(Path.GetDirectoryName(_methodEvalFile) != "" && !Directory.Exists(Path.GetDirectoryName(_methodEvalFile)))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(_methodEvalFile));
				}
		    	// Overwrites any earlier file; the tree is written depth first from the root.
		    	TextWriter writer = new StreamWriter(_methodEvalFile, false);
		    	WriteMeth(writer, _firstMethod);
		    	writer.Close();
		    }
		    catch
		    {
		    }
		}

		public void WriteMeth(TextWriter writer, MethodInfo meth)
		{
		    if(meth != null)
		    {
		    	try
		    	{
				    // Duration is formatted with the current culture, so the decimal separator can
				    // vary; a failed line is skipped but its children are still written.
				    writer.WriteLine(meth.MethodName + ";" + meth.Duration.ToString());
				}
				catch
				{
				}
			    // Children follow their parent in the order they were entered, giving a preorder
			    // listing.
			    for(MethodInfo son = meth.FirstSon; son!=null; son = son.NextBro)
			    {
			        WriteMeth(writer, son);
			    }
			}
		}
	}
}
