/*
 * Creates worker threads that remember the account epoch they were made under. While tabs are
 * enabled, their work is skipped once that epoch is no longer active, and MaySend lets them check
 * again later.
 */
using System;
using System.Threading;

namespace Assets.src.g;

public static class AccountWorkerContext
{
	[ThreadStatic]
	private static bool tracked;

	[ThreadStatic]
	private static int epoch;

	public static bool MaySend
	{
		get
		{
			if (IOSAccountTabs.Enabled && tracked)
			{
				return Main.IsAccountEpochActive(epoch);
			}
			return true;
		}
	}

	public static Thread Create(ThreadStart work)
	{
		if (!IOSAccountTabs.Enabled)
		{
			return new Thread(work);
		}
		// A worker started from a tracked thread inherits its parent's epoch, not the current one.
		int captured = (tracked ? epoch : Main.AccountEpoch);
		return new Thread(delegate()
		{
			tracked = true;
			epoch = captured;
			try
			{
				if (MaySend)
				{
					work();
				}
			}
			finally
			{
				tracked = false;
			}
		})
		{
			IsBackground = true
		};
	}
}
