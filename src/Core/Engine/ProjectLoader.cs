/*
 * Fills a Project from files read through a Zio file system. Load sets the project path, parses
 * the main patch file, runs Begin tasks, then loads clips, the root patch, the global layout and
 * the timeline, and finally runs End tasks. LoadInPatch follows the same order, but it first
 * creates a new node in a given patch and loads the patch file into that node's inner patch.
 * Clips, layout and timeline come from fixed root files and are skipped when absent. The patch
 * file itself is required.
 */
using SeldaVik.Core.Application.Serialization;
using SeldaVik.Core.Application;
using SeldaVik.Core.Serialization.Graph;
using SeldaVik.Core.Serialization.Timeliner;
using Newtonsoft.Json;
using SharpDX;
using System;
using System.Collections.Generic;
using Zio;
using SeldaVik.Core.DTO.ControlLayout;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Runtime.Graph;
using Newtonsoft.Json.Linq;
using SeldaVik.Runtime;
using SeldaVik.Core.Logging;

namespace SeldaVik.Core.Engine
{
	public class ProjectLoader
	{
		readonly ILogger logger;
		public readonly Project project;
		readonly IVersionRenamer versionRenamer;
		readonly IGlobalNodeLister nodeLister;
		readonly IReadOnlyList<IProjectLoadTask> loadTasks;
		readonly ISystemNotification systemNotifications;
		/// <summary>
		/// project, logger, versionRenamer and nodeLister are checked for null. loadTasks is
		/// iterated by both load methods, so it must be non-null as well.
		/// </summary>
		public ProjectLoader(Project project, IGlobalNodeLister nodeLister, ILogger logger, IVersionRenamer versionRenamer, IReadOnlyList<IProjectLoadTask> loadTasks, ISystemNotification systemNotifications)
		{
			if (project == null)
			{
				throw new ArgumentNullException("project");
			}
			if (logger == null)
			{
				throw new ArgumentNullException("logger");
			}
			if (versionRenamer == null)
			{
				throw new ArgumentNullException("versionRenamer");
			}
			if (nodeLister == null)
			{
				throw new ArgumentNullException("nodeLister");
			}
			this.project = project;
			this.logger = logger;
			this.versionRenamer = versionRenamer;
			this.nodeLister = nodeLister;
			this.loadTasks = loadTasks;
			this.systemNotifications = systemNotifications;
		}

		/// <summary>
		/// Loads a project to the Application.
		/// </summary>
		/// <param name="path">Path to the main patch (patch.json)</param>
		/// <param name="rootPath">The root path of the project.</param>
		public void Load(IFileSystem fileSytem, string path, string rootPath, string mergedAssemblyName)
		{
			// Set before anything is read, so Project.OnPathChanged handlers run before the patch
			// file is parsed.
			project.ProjectPath = rootPath;
			PatchDTO dto = LoadPatch(fileSytem, path);
			// Version.Parse throws on a missing or malformed version string; "0.6" parses equal to
			// PatchLoaderVersion.Current.
			var version = Version.Parse(dto.Version);

			// Begin tasks see the project before clips, patch, layout or timeline are loaded.
			foreach (var task in loadTasks)
			{
				if (task.TaskOrder == LoadTaskOrder.Begin)
					task.Load(project, fileSytem, version);
			}

			logger.Log(NotificationSeverity.Info, "Loading clips");
			LoadClips(fileSytem, logger);

			logger.Log(NotificationSeverity.Info, "Loading root patch");
			PatchLoader.LoadPatch(dto, project.MainGraph.RootPatch, project, nodeLister, versionRenamer, logger, systemNotifications, fileSytem, mergedAssemblyName);
			logger.Log(NotificationSeverity.Info, "Loading ui layout ");
			LoadGlobalLayout(fileSytem, logger);
			logger.Log(NotificationSeverity.Info, "Loading timeline");
			// Passes true for the clear flag, whereas LoadInPatch passes false for the same
			// timeline load.
			LoadTimeline(fileSytem, logger, true, versionRenamer);

			// End tasks run last, after patch, layout and timeline are all loaded.
			foreach (var task in loadTasks)
			{
				if (task.TaskOrder == LoadTaskOrder.End)
					task.Load(project, fileSytem, version);
			}
		}

		/// <summary>
		/// Loads a node and it's patch into the specified patch.
		/// </summary>
		/// <param name="path">The patch.json path</param>
		/// <param name="currentPatch">The patch where should it be created.</param>
		/// <param name="location">The source location.</param>
		public Node LoadInPatch(IFileSystem fileSytem, string name, string path, IPatch currentPatch, Vector2 location, Guid uid, string systemName, string mergedAssemblyName)
		{
			// The file is parsed before any task runs or any node is created, so a parse failure
			// leaves currentPatch untouched.
			PatchDTO dto = LoadPatch(fileSytem, path);
			var version = Version.Parse(dto.Version);

			foreach (var task in loadTasks)
			{
				if (task.TaskOrder == LoadTaskOrder.Begin)
					task.Load(project, fileSytem, version);
			}

			// The node starts with no params or pins, and its location is truncated to int, for
			// example (10.7, -3.2) becomes (10, -3).
			var patchDTO = new NodeDTO()
			{
				Name = name,
				SystemName = systemName,
				Id = uid,
				X = (int)location.X,
				Y = (int)location.Y,
				Params = new ParameterDTO[0],
				Pins = new ParameterDTO[0]
			};

			// currentPatch must be an AbstractPatch, otherwise the cast throws before anything is
			// added.
			Node node = PatchLoader.LoadNode(patchDTO, (AbstractPatch)currentPatch, project, nodeLister, fileSytem, true, mergedAssemblyName);
			LoadClips(fileSytem, logger);
			logger.Log(NotificationSeverity.Info, "Loading patch");
			// Fills the new node's inner patch, so node.AsPatch must be non-null for the created
			// node.
			PatchLoader.LoadPatch(dto, (AbstractPatch)node.AsPatch.Patch, project, nodeLister, versionRenamer, logger, systemNotifications, fileSytem, mergedAssemblyName);
			LoadGlobalLayout(fileSytem, logger);
			logger.Log(NotificationSeverity.Info, "Loading timeline");
			LoadTimeline(fileSytem, logger, false, versionRenamer);

			foreach (var task in loadTasks)
			{
				if (task.TaskOrder == LoadTaskOrder.End)
					task.Load(project, fileSytem, version);
			}

			return node;
		}

		private void LoadClips(IFileSystem fs, ILogger logger)
		{
			// Root-relative path inside the given file system; a missing file is silently skipped.
			string path = "/clips.json";
			if (fs.FileExists(path))
			{
				TimelineLoader.Load(fs.ReadAllText(path), project.Clips, project, logger);
			}
		}

		private void LoadGlobalLayout(IFileSystem fs, ILogger logger)
		{
			string layoutPath = "/globallayout.json";
			if (fs.FileExists(layoutPath))
			{
				var dto = JsonConvert.DeserializeObject<ControlLayoutDTO>(fs.ReadAllText(layoutPath));
				// The layout DTO is applied to the main layout against the whole main graph, even
				// when LoadInPatch is loading only a sub-patch.
				ControlLayoutLoader.LoadLayout(project.GlobalLayout.MainLayout, project.MainGraph, dto);
			}
		}

		private void LoadTimeline(IFileSystem fs, ILogger logger, bool clear, IVersionRenamer versionRenamer)
		{
			string timelinePath = "/timeline.json";
			if (fs.FileExists(timelinePath))
			{
				TimelineLoader.Load(fs.ReadAllText(timelinePath), project.Timeline, project, logger, clear, versionRenamer);
			}
		}

		private PatchDTO LoadPatch(IFileSystem fs, string path)
		{
			// Unlike the optional files, this path is not checked for existence before it is read.
			return PatchDTO.LoadFromString(fs.ReadAllText(path));
		}
	}
}
