/*
 * Serves as the per-frame context: each of BeginFrame, EndEvaluate, TimeSet and EndFrame raises
 * its matching event, and EndFrame first runs every action queued through RegisterEndFrameAction.
 * Setting Time keeps the previous value, so Elapsed gives the step between the last two
 * assignments. The host decides the order of these calls; nothing here enforces it. Logging goes
 * to the logger given at construction.
 */
using System;
using SeldaVik.API;
using SeldaVik.Core.Collections;
using SeldaVik.Runtime;

namespace SeldaVik.Core.Application
{
	public class FlareApplicationContext : IFlareContext
	{
		private readonly ActionQueue endFrameActions;
		private readonly ILogger logger;
		private TimeSpan lastTime;
		private TimeSpan currentTime;
		public bool IsTimeExternallyControlled { get; set; }

		public event EventHandler OnBeginFrame;
		public event EventHandler OnEndFrame;
		public event EventHandler OnTimeSet;
		public event EventHandler OnEndEvaluate;

		public FlareApplicationContext(ILogger logger, AppMode mode = AppMode.Standalone)
		{
			if (logger == null)
				throw new ArgumentNullException("logger");
			this.logger = logger;
			this.endFrameActions = new ActionQueue();
			AppMode = mode;
		}

		/// <summary>
		/// Set until the first Time assignment, so that assignment fills both timestamps and
		/// Elapsed starts at zero.
		/// </summary>
		private bool firstFrame = true;

		public void BeginFrame()
		{
			if (OnBeginFrame != null)
				OnBeginFrame(this, EventArgs.Empty);
		}

		public void EndEvaluate()
		{
			if (OnEndEvaluate != null)
				OnEndEvaluate(this, EventArgs.Empty);
		}

		public void TimeSet()
		{
			if (OnTimeSet != null)
				OnTimeSet(this, EventArgs.Empty);
		}

		public void EndFrame()
		{
			// Queued actions run before OnEndFrame handlers, so those handlers already see their
			// effects.
			endFrameActions.Flush();

			if (OnEndFrame != null)
				OnEndFrame(this, EventArgs.Empty);
		}

		public void RegisterEndFrameAction(Action action)
		{
			this.endFrameActions.Push(action);
		}

		public TimeSpan Elapsed
		{
			// Example: Time set to 2.0 s and then 2.5 s gives 0.5 s; after only the first
			// assignment it gives zero.
			get { return currentTime - lastTime; }
		}

		public AppMode AppMode { get; private set; }

		public TimeSpan EvaluationTime { get; set; }

		public TimeSpan Time
		{
			get
			{
				return this.currentTime;
			}
			set
			{
				if (firstFrame)
				{
					firstFrame = false;
					this.currentTime = value;
					this.lastTime = value;
				}
				else
				{
					this.lastTime = this.currentTime;
					this.currentTime = value;
				}
			}
		}

		public ILogger LogConsole
		{
			get
			{
				return this.logger;
			}
		}
	}
}
