/*
 * Moves messages from a shared queue to a handler. Enqueue and Drain both lock the queue object,
 * so additions and removals never overlap, and each Drain is capped by message count and by
 * elapsed time.
 */
using System;
using System.Diagnostics;

[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Class: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Because of some type skipping settings.")]
[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Namespace: Obfuscator Free is used.")]
public static class NetworkMessagePump
{
	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static void Enqueue(MyVector queue, Message message)
	{
		lock (queue) queue.addElement(message);
	}

	[OPS.Obfuscator.Attribute.NotObfuscatedCauseAttribute("Because of some type skipping settings.")]
	public static int Drain(MyVector queue, Action<Message> handle, Func<bool> paused,
		Action<Exception> report, int maxMessages = 128, int maxMilliseconds = 4)
	{
		long timestamp = Stopwatch.GetTimestamp();
		// With a 10 MHz Stopwatch and 4 ms, the budget is 40000 ticks; Math.Max keeps it at least
		// 1.
		long maxTicks = Math.Max(1L, Stopwatch.Frequency * maxMilliseconds / 1000L);
		int count = 0;
		while (count < maxMessages && !paused())
		{
			Message message;
			lock (queue)
			{
				if (queue.size() == 0) break;
				message = queue.elementAt(0) as Message;
				queue.removeElementAt(0);
			}
			++count;
			if (message != null)
			{
				// The handler runs outside the lock, so producers are not blocked while it works;
				// an exception goes to report and draining continues.
				try { handle(message); }
				catch (Exception error) { report(error); }
			}
			// Time is checked after handling, so one message is still processed when the budget is
			// tiny, as long as the queue is not paused and maxMessages is positive.
			if (Stopwatch.GetTimestamp() - timestamp >= maxTicks) break;
		}
		return count;
	}
}
