namespace Peldevio.Afx.Services
{
	using System.Collections.Generic;

	/// <summary>
	/// The base of the workers that the service host loads: it fills Settings, runs the worker and reads TraceInfo.
	/// </summary>
	public abstract class Worker
	{
		/// <summary>
		/// Keys use the default comparer, so setting names are case-sensitive.
		/// </summary>
		public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>();

		public long UserID { get; set; }

		public string TraceInfo { get; set; }
	}
}
