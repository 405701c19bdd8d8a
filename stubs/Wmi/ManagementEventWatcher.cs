// Stand-in for the WMI registry event watcher of System.Management (WqlEventQuery,
// ManagementEventWatcher, EventArrivedEventHandler, EventArrivedEventArgs, ManagementException):
// Mono's System.Management throws NotImplementedException. It serves the one query the service
// makes, a RegistryValueChangeEvent on Hive, KeyPath and ValueName, by polling that registry value on
// a thread of its own and raising EventArrived when the value changes.
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace System.Management
{
	public class WqlEventQuery
	{
		internal readonly string query;

		public WqlEventQuery(string queryOrEventClassName)
		{
			query = queryOrEventClassName;
		}
	}

	public class EventArrivedEventArgs : EventArgs
	{
		internal EventArrivedEventArgs()
		{
		}
	}

	public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

	public class ManagementException : SystemException
	{
		internal ManagementException(string message) : base(message)
		{
		}
	}

	public class ManagementEventWatcher
	{
		private const int PollInterval = 200;

		private readonly WqlEventQuery query;
		private readonly object sync = new object();
		private bool stopped;
		private Thread thread;

		public event EventArrivedEventHandler EventArrived;

		public ManagementEventWatcher(WqlEventQuery query)
		{
			this.query = query;
		}

		// Throws ManagementException for a query other than a RegistryValueChangeEvent on a value of
		// HKEY_LOCAL_MACHINE, the hive the service watches. WQL literals escape '\' as "\\".
		public void Start()
		{
			string hive = null, keyPath = null, valueName = null;
			if (Regex.IsMatch(query.query, @"^\s*SELECT\s+\*\s+FROM\s+RegistryValueChangeEvent\s+WHERE\s", RegexOptions.IgnoreCase))
			{
				foreach (Match m in Regex.Matches(query.query, @"(\w+)\s*=\s*'((?:[^'\\]|\\.)*)'"))
				{
					string value = Regex.Replace(m.Groups[2].Value, @"\\(.)", "$1");
					switch (m.Groups[1].Value.ToLowerInvariant())
					{
						case "hive": hive = value; break;
						case "keypath": keyPath = value; break;
						case "valuename": valueName = value; break;
					}
				}
			}
			RegistryKey root = Registry.LocalMachine;
			if (!string.Equals(hive, "HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase) || keyPath == null || valueName == null)
				throw new ManagementException("Unparsable query: " + query.query);

			lock (sync)
			{
				if (thread != null)
					return;
				stopped = false;
				// Changes from here on are events: the value is read before Start returns.
				object seen = Read(root, keyPath, valueName);
				thread = new Thread(() => Watch(root, keyPath, valueName, seen));
				thread.IsBackground = true;
				thread.Name = "ManagementEventWatcher";
				thread.Start();
			}
		}

		// Ends the polling thread and waits for it, unless called from an EventArrived handler.
		public void Stop()
		{
			Thread watcher;
			lock (sync)
			{
				stopped = true;
				Monitor.PulseAll(sync);
				watcher = thread;
				thread = null;
			}
			if (watcher != null && watcher != Thread.CurrentThread)
				watcher.Join();
		}

		private void Watch(RegistryKey root, string keyPath, string valueName, object last)
		{
			while (true)
			{
				lock (sync)
				{
					if (!stopped)
						Monitor.Wait(sync, PollInterval);
					if (stopped)
						return;
				}
				object now = Read(root, keyPath, valueName);
				if (StructuralComparisons.StructuralEqualityComparer.Equals(now, last))
					continue;
				last = now;
				EventArrivedEventHandler handler = EventArrived;
				if (handler != null)
				{
					try
					{
						handler(this, new EventArrivedEventArgs());
					}
					catch (Exception)
					{
						// WMI delivers events on a thread of its own; a handler's exception ends nothing.
					}
				}
			}
		}

		private static object Read(RegistryKey root, string keyPath, string valueName)
		{
			try
			{
				using (RegistryKey key = root.OpenSubKey(keyPath, false))
				{
					return key == null ? null : key.GetValue(valueName);
				}
			}
			catch (Exception)
			{
				// A key removed while it is read: seen as absent.
				return null;
			}
		}
	}
}
