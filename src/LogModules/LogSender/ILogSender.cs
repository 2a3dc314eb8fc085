/*
 * Contract for queuing logs, or sending them synchronously or with a completion callback.
 */
namespace LogModules.LogSender
{
	using System;
	using System.Collections.Generic;

	public interface ILogSender<T>
	{
		void Enqueue(List<T> logs);
		bool Send(List<T> logs);
		void SendAsync(List<T> logs, Action<bool> onDone);
	}
}
