/*
 * Fans each logged message out to every attached sink, in the order the sinks were attached. A
 * single lock guards both delivery and the sink list, so attaching or detaching from another
 * thread never changes the list while a message is being pushed.
 */
using System;
using System.Collections.Generic;

namespace SeldaVik.Core.Application
{
	public sealed class CompositeLogger : ILogger, ILogSource
	{
		private List<ILogEventSink> loggerEventSinks = new List<ILogEventSink>();
		private object syncRoot = new object();

		public void Log(NotificationSeverity severity, string message)
		{
			// A null message is rejected before any sink is called, so sinks never receive null.
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}
			object obj = this.syncRoot;
			lock (obj)
			{
				for (int i = 0; i < this.loggerEventSinks.Count; i++)
				{
					ILogEventSink iLogEventSink = this.loggerEventSinks[i];
					iLogEventSink.Push(severity, message);
				}
			}
		}

		void ILogSource.AttachSink(ILogEventSink sink)
		{
			if (sink == null)
			{
				throw new ArgumentNullException("sink");
			}
			object obj = this.syncRoot;
			lock (obj)
			{
				this.loggerEventSinks.Add(sink);
			}
		}

		void ILogSource.DetachSink(ILogEventSink sink)
		{
			if (sink == null)
			{
				throw new ArgumentNullException("logger");
			}
			object obj = this.syncRoot;
			lock (obj)
			{
				// List.Remove drops only the first match, so a sink attached twice still gets each
				// message once more after one detach.
				this.loggerEventSinks.Remove(sink);
			}
		}
	}
}
