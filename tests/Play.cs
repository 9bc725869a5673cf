// Runs the host's own scenes and commands on a fresh engine and data folder, and keeps what it printed.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Play
{
	public readonly string dataDir = Path.Combine(Path.GetTempPath(), "puzzle-tests", Guid.NewGuid().ToString("N"));
	readonly StringWriter output = new StringWriter();

	public Play()
	{
		Restart();
	}

	public string Output { get { return output.ToString(); } }

	/// <summary>A new start of the app on the same data folder.</summary>
	public void Restart()
	{
		Capture(() => Host.Start(dataDir));
	}

	/// <summary>Runs command lines as standard input would, and returns what they printed.</summary>
	public string Run(params string[] lines)
	{
		int from = output.GetStringBuilder().Length;
		Capture(() => {
			foreach (var line in lines) {
				Host.Run(line);
			}
		});
		return output.ToString().Substring(from);
	}

	void Capture(Action action)
	{
		var console = Console.Out;
		Console.SetOut(output);
		try {
			action();
		}
		finally {
			Console.SetOut(console);
		}
		Assert.DoesNotContain("[Exception]", Output);
	}

	public static T Find<T>(string path)
	{
		return Host.Find(path).GetComponent<T>();
	}
}
