/*
 * Loads a named list of tasks from an XML test-set file and turns each child element into the Task
 * subclass chosen by its type attribute. It keeps only tasks whose own Parse accepts the element.
 * Callers then take tasks round-robin by how many have completed, deep-copy the set with Clone, or
 * wipe every task's results with ClearData. Parsing happens in the path constructor, so that
 * constructor shows a message box and throws when the file is missing or malformed.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Welsaro.Datum.Utils;
using System.Windows.Forms;
using System.IO;

namespace Datum
{
	public class TestSet
	{
    public bool isLocal()
    {
      return  this.guid.ToString().Equals("00000000-0000-0000-0000-000000000000");
    }

    /// <summary>
    /// Filled by ParseFile in file order, which is also the round-robin order GetCurrentTask hands
    /// out.
    /// </summary>
    public List<Task> Tasks = new List<Task>();

		private string name = "";
		private string filespec = "";
    private Guid guid;
    private int repeat;

		/// <summary>
		/// Leaves the set empty with no file read; Clone relies on this to build its copy.
		/// </summary>
		public TestSet() {}

		/// <summary>
		/// Reads the file at once, so this constructor can throw after showing a message box. The
		/// exceptions are FileNotFoundException for a missing file and Exception for any other
		/// failure.
		/// </summary>
		public TestSet(string filespec)
		{
			this.filespec = filespec;
			ParseFile();
		}

		/// <summary>
		/// Taken from the required name attribute of the task-list node when the file is parsed.
		/// </summary>
		public string Name 
		{
			get {  return name; }
			set { name = value; }
		}

    public Guid Id
    {
      get { return this.guid; }
      set { this.guid = value; }
    }

    /// <summary>
    /// Comes from the optional repeat attribute; it stays 0 on a fresh set when the attribute is
    /// absent.
    /// </summary>
    public int Repeat
    {
      get { return this.repeat; }
      set { this.repeat = value; }
    }

		public string FileSpec
		{
			get {  return filespec; }
			set { filespec = value; }
		}

		/// <summary>
		/// Cycles through Tasks by remainder: with 3 tasks, tasksCompleted 7 gives index 1. An
		/// empty list returns null. A negative count gives a negative remainder (-1 % 3 is -1), and
		/// the resulting index error is logged and also returns null.
		/// </summary>
		public Task GetCurrentTask(int tasksCompleted)
		{
			Task task = null;
			try
			{
				if (Tasks.Count > 0)
				{
					int index = tasksCompleted % Tasks.Count;
					task = Tasks[index];
				}
			}
			catch (Exception e)
			{
				DebugConsole.WriteLine(GetType(), LogLevel.Error, "GetCurrentTask()-Exception: " + e);
			}
			return task;
		}

		/// <summary>
		/// Copies name, file path, guid, repeat count and cloned tasks.
		/// </summary>
		public TestSet Clone()
		{
			// Each task's Clone decides what it carries over. UdpDownloadTask copies only its
			// settings, so a cloned set starts without results.
			TestSet copy = new TestSet();
			copy.Name = name;
			copy.FileSpec = filespec;
			copy.Id = guid;
			copy.Repeat = repeat;

			foreach (Task task in Tasks)
			{
				Task taskCopy = task.Clone();
				copy.Tasks.Add(taskCopy);
			}

			return copy;
		}

		public void ClearData()
		{
			// Delegates to each task; the base Task.ClearData does nothing, so only subclasses
			// that override it lose data.
			for (int i = 0; i < Tasks.Count; i++)
			{
				Tasks[i].ClearData();
			}
		}

		/// <summary>
		/// Rebuilds Tasks from the XML file, which is only read; any failure shows a message box and
		/// rethrows.
		/// </summary>
		private void ParseFile()
		{
			try
			{
				// Clearing first means a parse that fails partway leaves only the tasks added
				// before the failure.
				Tasks.Clear();
				
				//Parse data-set
				XmlDocument doc = new XmlDocument();
				doc.Load(filespec);

				// The name attribute is required here: if it is absent, GetNamedItem returns null,
				// and the exception is turned into the generic parse-failure message below.
				XmlNode taskListNode = TestSetHelper.GetFirstTaskListNode(doc);
				name = taskListNode.Attributes.GetNamedItem("name").Value;

        Guid guid;
        XmlNode guidNode = taskListNode.Attributes.GetNamedItem("guid");
        // A missing attribute and an unparseable value both fall back to new Guid() rather than
        // failing the load.
        this.guid = guidNode == null ? new Guid() :  (Guid.TryParse(guidNode.Value, out guid) ? guid: new Guid());

        // Optional; a value Convert.ToInt32 cannot read throws and rejects the whole file.
        XmlNode repeatNode = taskListNode.Attributes.GetNamedItem("repeat");
        if (repeatNode != null)
          this.repeat = Convert.ToInt32(repeatNode.Value);
        
        //Delete uploaded http files
        if (Directory.Exists(App.DefaultDataFilesPath))
        {
          // Runs on every parse, before any task is built, and only when the folder exists. A file
          // that cannot be deleted throws into the generic catch and rejects the set.
          string[] files = Directory.GetFiles(App.DefaultDataFilesPath, "*.uploadedhttp");
          foreach (string file in files)
          {
            File.Delete(file);
          }
        }
     
        List<string> skippedTaskNames = new List<string>();

				foreach (XmlNode node in taskListNode.ChildNodes)
				{
					Task t = null;

					// Each child must be an element with a type attribute. A non-element child has
					// no Attributes collection, so the lookup throws and the whole file is
					// rejected.
					string taskName = node.Attributes.GetNamedItem("type").Value;
					// Matching is exact and case-sensitive. A type with no case and no match in
					// the default branch leaves t null.
					switch (taskName)
					{
						case "PING":
							t = new PingTask();
							break;
						case "FTP_DOWNLOAD":
							t = new FtpDownloadTask();
							break;
						case "FTP_UPLOAD":
							t = new FtpUploadTask();
							break;
						case "UDP_DOWNLOAD":
							t = new UdpDownloadTask();
							break;
						case "UDP_UPLOAD":
							t = new UdpUploadTask();
							break;
						case "HTTP_DOWNLOAD":
							t = new HttpDownloadTask();
							break;
						case "HTTP_UPLOAD":
							t = new HttpUploadTask();
							break;
						case "WAIT":
							t = new WaitTask();
							break;
            case "WEBBROWSER_TASK":
              t = new WebBrowserTask();
              break;
            case "FTP_SIM_DU":
							t = new SimultaneousFtpUploadDownloadTask();
							break;
						case "UDP_SIM_DU":
							t = new SimultaneousUdpUploadDownloadTask();
							break;
            case "HTTP_SIM_DOWNLOAD":
              t = new SimultaneousHTTPDownloadTask();
              break;
						case "BANDWIDTH_DOWNLINK_HTTP":
							t = new Classes.BandwidthDownlinkHTTPTask();
							break;
						case "BANDWIDTH_UPLINK_HTTP":
							t = new Classes.BandwidthUploadHTTPTask();
							break;
            case "BANDWIDTH_DOWNLINK_UDP":
              t = new BandwidthDownlinkUdpTask();
              break;
            case "BANDWIDTH_UPLINK_UDP":
              t = new BandwidthUplinkUdpTask();
              break;
            default:
              // The secure variants reuse the plain classes: both HTTPS_DOWNLOAD and HTTPS_UPLOAD
              // create an HttpTask, and the bandwidth HTTPS types create the same classes as their
              // HTTP counterparts. Any difference must come from each task's Parse reading the
              // type attribute.
              if (node.Attributes.GetNamedItem("type").Value.Equals("HTTPS_DOWNLOAD"))
                  t = new HttpTask();
              else if (node.Attributes.GetNamedItem("type").Value.Equals("HTTPS_UPLOAD"))
                  t = new HttpTask();
              else if (node.Attributes.GetNamedItem("type").Value.Equals("BANDWIDTH_DOWNLINK_HTTPS"))
                  t = new Classes.BandwidthDownlinkHTTPTask();
              else if (node.Attributes.GetNamedItem("type").Value.Equals("BANDWIDTH_UPLINK_HTTPS"))
                  t = new Classes.BandwidthUploadHTTPTask();
              else if (node.Attributes.GetNamedItem("type").Value.Equals("BANDWIDTH_SIMULTANEOUS_UDP"))
                  t = new BandwidthSimultaneousUdpTask();
              else if (node.Attributes.GetNamedItem("type").Value.Equals("BANDWIDTH_SIMULTANEOUS_HTTP"))
                  t = new BandwidthSimultaneousHTTPTask();
              else if (node.Attributes.GetNamedItem("type").Value.Equals("BANDWIDTH_DOWNLINK_FTP"))
                  t = new BandwidthDownlinkFTPTask();
              else if (node.Attributes.GetNamedItem("type").Value.Equals("BANDWIDTH_UPLINK_FTP"))
                  t = new BandwidthUplinkFTPTask();
              break;
					}

					// Unknown types and elements the task's Parse rejects are both left out
					// silently; neither stops the rest of the file from loading.
					if (t != null && t.Parse(node))
					{
						Tasks.Add(t);
					}
					else if (!skippedTaskNames.Contains(taskName))
					{
						// Each distinct rejected type name is recorded once, however many elements
						// carry it.
						skippedTaskNames.Add(taskName);
					}
				}
			}
			catch (FileNotFoundException e)
			{
				// A missing file is logged, reported in a box naming the path, then rethrown as a
				// new FileNotFoundException that wraps the original as its inner exception.
				DebugConsole.WriteLine(GetType(), LogLevel.Error, "ParseFile()-Exception: " + e);
				MessageBox.Show(
					string.Format("{0} not found.  Please check that is has not moved or become otherwise unavailable.",
												filespec),
					"Miroria Umetrix Data",
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				throw new FileNotFoundException("Unable to locate file", e);
			}
			catch (Exception e)
			{
				// Every other failure is handled here: bad XML, missing attributes, bad numbers,
				// and delete errors. The original message reaches the user only through the box
				// and the log. Callers get a plain Exception with a fixed text and no inner
				// exception.
				DebugConsole.WriteLine(GetType(), LogLevel.Error, "ParseFile()-Exception: " + e);
				MessageBox.Show(
					"Unable to parse test-set file.  Please check that it is formatted correctly.\n" + e.Message,
					"Miroria Umetrix Data",
					MessageBoxButtons.OK, 
					MessageBoxIcon.Error);
				throw new Exception("Unable to parse test-set file");
			}
		}
	}
}
