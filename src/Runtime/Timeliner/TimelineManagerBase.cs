using SeldaVik.API;
using SeldaVik.Runtime.Graph;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace SeldaVik.Runtime.Timeliner
{
	/// <summary>
	/// The linear timeline of the application: once a frame Evaluate moves the player by the
	/// frame's elapsed time and updates every track evaluator at the player's time.
	/// </summary>
	[ComVisible(false)]
	public class TimelineManagerBase : ClipManagerBase
	{
		private readonly IFlareContext context;
		private readonly TimelinePlayer player = new TimelinePlayer();

		public TimelinePlayer Player
		{
			get { return this.player; }
		}

		public int ThreadCount { get; set; }

		public event EventHandler BeginEvaluate;
		public event EventHandler EndEvaluate;

		public TimelineManagerBase(IFlareContext context)
		{
			this.context = context;
			ThreadCount = 1;
		}

		public ITrack RegisterTrack(HierarchyItem[] hierarchy, INode node, INodeParameter parameter)
		{
			return RegisterTrack(hierarchy, node, NodeProperty.AsParameter(node, parameter));
		}

		public ITrack RegisterTrack(HierarchyItem[] hierarchy, INode node, IDataSinkPinInstance pin)
		{
			return RegisterTrack(hierarchy, node, NodeProperty.AsPin(node, pin));
		}

		/// <summary>
		/// The track goes into the group of the node's patch hierarchy; null when no track serves
		/// the property's type.
		/// </summary>
		private ITrack RegisterTrack(HierarchyItem[] hierarchy, INode node, NodeProperty property)
		{
			var evaluator = TrackFactory.AddTrack(node, () => node.Title, this.Timeline.AddGroup(hierarchy), property);
			if (evaluator == null)
				return null;
			this.evaluators.Add(evaluator);
			return evaluator.Track;
		}

		public void Evaluate()
		{
			if (BeginEvaluate != null)
				BeginEvaluate(this, EventArgs.Empty);

			this.player.Advance(this.context.Elapsed);
			float time = (float)this.player.CurrentTime.TotalSeconds;
			if (ThreadCount > 1)
				Parallel.ForEach(evaluators, new ParallelOptions { MaxDegreeOfParallelism = ThreadCount }, e => e.Update(time));
			else
				foreach (var evaluator in evaluators)
					evaluator.Update(time);

			if (EndEvaluate != null)
				EndEvaluate(this, EventArgs.Empty);
		}
	}
}
