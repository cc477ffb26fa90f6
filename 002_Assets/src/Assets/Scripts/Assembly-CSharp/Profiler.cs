/*
 * Times repeated code sections with a Stopwatch and writes averaged results to a log file under
 * Application.persistentDataPath, also keeping them in memory as LogContent. Each StartRecording
 * and StopRecording pair adds one sample; every reportInterval samples, the mean milliseconds and
 * ticks and the per-sample mean of each custom counter are written, then sums and counters reset.
 * If the file cannot be opened, recording and reporting do nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class Profiler : IDisposable
{
	public class CustomData
	{
		public string name;
		public object data;
		public CustomDataType dataType;

		public CustomData(string name, object data, CustomDataType dataType)
		{
			this.name = name;
			this.data = data;
			this.dataType = dataType;
		}
	}

	public enum CustomDataType
	{
		Int,
		Long,
		Float,
		Double
	}

	/// <summary>
	/// Appended to the profiler name: a profiler named Physics writes PhysicsProfiler.log.
	/// </summary>
	private const string fileName = "Profiler.log";
	public string LogContent { get { return builder.ToString(); } }
	private bool isValid = false;
	private List<CustomData> customData = new List<CustomData>();
	/// <summary>
	/// Samples per report; the constructor turns zero or negative values into 1.
	/// </summary>
	private int reportInterval = 1;
	private string name;
	private string path;
	private StreamWriter writer = null;
	private Stopwatch sw;
	private StringBuilder builder;
	/// <summary>
	/// Running sums for the current interval; Report divides them by intervalCount.
	/// </summary>
	private double intervalAverage;
	private long intervalTickAverage;
	private long intervalCount = 0;

	public Profiler(string name, int reportInterval = 100)
	{
		this.name = name;
		this.reportInterval = reportInterval > 0 ? reportInterval : 1;
		path = Application.persistentDataPath + "/" + name + fileName;
		Debug.Log("Created profiler - " + path);
		// An existing file is truncated, so each run starts a fresh log; if creating or opening it
		// fails, the profiler stays invalid with no stopwatch or buffer.
		if (!File.Exists(path)) {
			try {
				writer = File.CreateText(path);
			} catch {
				isValid = false;
				return;
			}
		} else {
			try {
				writer = new StreamWriter(new FileStream(path, FileMode.Truncate));
			} catch {
				isValid = false;
				return;
			}
		}
		sw = new Stopwatch();
		builder = new StringBuilder(1024);
		isValid = true;
	}

	/// <summary>
	/// A matching name and type adds the value into the stored entry; otherwise the passed object
	/// itself is stored and later reports accumulate into it, so the same name with another type
	/// becomes a separate entry.
	/// </summary>
	public void ReportCustomData(CustomData data)
	{
		for (int i = 0; i < customData.Count; i++) {
			if (customData[i].name == data.name && customData[i].dataType == data.dataType) {
				switch (data.dataType) {
					case CustomDataType.Int:
						// data must be boxed as exactly the declared type, because unboxing to any
						// other numeric type throws InvalidCastException.
						int oldInt = (int)customData[i].data;
						oldInt += (int)data.data;
						customData[i].data = oldInt;
						break;
					case CustomDataType.Long:
						long oldLong = (long)customData[i].data;
						oldLong += (long)data.data;
						customData[i].data = oldLong;
						break;
					case CustomDataType.Float:
						float oldFloat = (float)customData[i].data;
						oldFloat += (float)data.data;
						customData[i].data = oldFloat;
						break;
					case CustomDataType.Double:
						double oldDouble = (double)customData[i].data;
						oldDouble += (double)data.data;
						customData[i].data = oldDouble;
						break;
					default:
						Debug.Log("Missing switch label!");
						break;
				}
				return;
			}
		}
		customData.Add(data);
	}

	public void StartRecording()
	{
		if (!isValid) {
			return;
		}
		// Restart zeroes and starts the stopwatch, so only time since the last StartRecording
		// counts.
		sw.Restart();
	}

	public void StopRecording()
	{
		if (!isValid) {
			return;
		}
		sw.Stop();
		// ElapsedMilliseconds is whole milliseconds, so a sub-millisecond sample adds 0 here while
		// the tick sum keeps the finer timing.
		intervalAverage += sw.ElapsedMilliseconds;
		intervalTickAverage += sw.ElapsedTicks;
		intervalCount++;
		// With an interval of 100, the 100th sample writes the averages of those 100 samples, then
		// every sum and counter returns to zero.
		if (intervalCount % reportInterval == 0) {
			Report();
			intervalAverage = 0;
			intervalTickAverage = 0;
			intervalCount = 0;
			ResetCustomData();
		}
	}

	/// <summary>
	/// Each counter gets a zero boxed as its own type, so later unboxing in ReportCustomData and
	/// Report still succeeds.
	/// </summary>
	private void ResetCustomData()
	{
		for (int i = 0; i < customData.Count; i++) {
			switch (customData[i].dataType) {
				case CustomDataType.Int:
					customData[i].data = 0;
					break;
				case CustomDataType.Long:
					customData[i].data = 0L;
					break;
				case CustomDataType.Float:
					customData[i].data = 0f;
					break;
				case CustomDataType.Double:
					customData[i].data = 0d;
					break;
				default:
					Debug.Log("Missing switch label!");
					break;
			}
		}
	}

	/// <summary>
	/// Custom counters are averaged per sample: an Int total of 250 over 100 samples prints 2.5.
	/// </summary>
	private void Report()
	{
		string customMsg = "";
		for (int i = 0; i < customData.Count; i++) {
			string value = "";
			switch (customData[i].dataType) {
				case CustomDataType.Int:
					value = Math.Round((int)customData[i].data/(double)intervalCount, 2).ToString();
					break;
				case CustomDataType.Long:
					value = Math.Round((long)customData[i].data/(double)intervalCount, 2).ToString();
					break;
				case CustomDataType.Float:
					value = Math.Round((float)customData[i].data/(double)intervalCount, 2).ToString();
					break;
				case CustomDataType.Double:
					value = Math.Round(((double)customData[i].data / intervalCount), 2).ToString();
					break;
				default:
					Debug.Log("Missing switch label!");
					break;
			}
			// Entries are separated by commas, with none after the last.
			customMsg += customData[i].name + ": " + value + (i < customData.Count - 1 ? ", " : "");
		}
		var ms = Math.Round(intervalAverage/intervalCount, 2);
		var ticks = Math.Round(intervalTickAverage/(double)intervalCount, 2);
		Report(string.Format("[Profiler: {0}] {1}ms ({2} ticks) ({3})", name, ms, ticks, customMsg));
	}
	
	/// <summary>
	/// Flushing after every line keeps the file current between reports.
	/// </summary>
	public void Report(string message)
	{
		if (!isValid) {
			return;
		}
		writer.WriteLine(message);
		builder.AppendLine(message);
		writer.Flush();
	}

	/// <summary>
	/// After this, Report writes to a closed StreamWriter, which throws.
	/// </summary>
	public void Dispose()
	{
		if (isValid && writer != null) {
			writer.Flush();
			writer.Close();
		}
	}
}
