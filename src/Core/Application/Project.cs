/*
 * Holds the parts of one open project: the main graph built by the factory, the global control
 * layout, the application context, and the timeline and clip managers. Only the project path
 * changes after construction. Its setter raises OnPathChanged so dependants can follow the project
 * to a new folder.
 */
using SeldaVik.API;
using SeldaVik.Runtime.ControlLayout;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Timeliner;
using System;
using System.IO;

namespace SeldaVik.Core.Application
{
	public class Project
	{
		private string currentProjectPath = "";
		private readonly MainGraphFactory mainGraphFactory;
		private readonly TimelineManagerBase timeline;
		private readonly ClipManagerBase clips;
		private readonly GlobalControlLayout globalLayout;
		private readonly IFlareContext applicationContext;
		private MainGraph mainGraph;

		/// <summary>
		/// Created once in the constructor; no member here replaces it.
		/// </summary>
		public MainGraph MainGraph { get { return mainGraph; } }
		public IFlareContext Context { get { return applicationContext; } }
		public GlobalControlLayout GlobalLayout { get { return globalLayout; } }
		public TimelineManagerBase Timeline { get { return timeline; } }
		public ClipManagerBase Clips { get { return clips; } }
		private string projectpath = "";

		public string ProjectPath
		{
			get
			{
				return projectpath;
			}
			set
			{
				projectpath = value;
				// Raised on every assignment, even when the new path equals the old one.
				if (OnPathChanged != null)
					OnPathChanged(this, EventArgs.Empty);
			}
		}

		public event EventHandler OnPathChanged;

		public Project(GlobalControlLayout globalLayout, IFlareContext applicationContext, MainGraphFactory mainGraphFactory, TimelineManagerBase tm, ClipManagerBase cm)
		{
			this.globalLayout = globalLayout;
			this.applicationContext = applicationContext;
			this.mainGraphFactory = mainGraphFactory;
			this.timeline = tm;
			this.clips = cm;
			currentProjectPath = Path.GetTempPath();
			// Starts in the system temp folder; handlers subscribed after construction never see
			// this first change.
			ProjectPath = Path.GetTempPath();
			this.mainGraph = mainGraphFactory.Create();
		}
	}
}
