/*
 * Starts the example at its first level and runs the engine's frames about 33 milliseconds apart,
 * while a background thread feeds console lines into a blocking collection. Between frames the
 * main loop takes at most one line without waiting and runs it through Command. It stops on quit,
 * or once input has ended and every line has been taken.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

/// <summary>
/// The start: builds the model screen and runs frames at about 30 a second, taking the typed
/// commands one at a time between frames.
/// </summary>
public static class Program
{
	public static void Main()
	{
		Scenes.Register();
		Engine.Load(Scenes.First);
		BlockingCollection<string> input = new BlockingCollection<string>();
		new Thread(() =>
		{
			string typed;
			while ((typed = Console.ReadLine()) != null) input.Add(typed);
			// Completing the collection at end of input is what lets IsCompleted become true once
			// the queue is empty, ending the main loop.
			input.CompleteAdding();
		}) { IsBackground = true }.Start();
		while (!input.IsCompleted)
		{
			// TryTake without a timeout returns at once, so frames keep running while nothing is
			// typed.
			if (input.TryTake(out string line) && !Command(line.Trim())) return;
			Frame();
		}
	}

	static void Frame()
	{
		Engine.Frame();
		Thread.Sleep(33);
	}

	static bool Command(string line)
	{
		string[] words = line.Split(' ', 2);
		string rest = words.Length > 1 ? words[1] : string.Empty;
		// The last space splits key and axis arguments, so names may hold spaces: "key mouse 1 on"
		// gives rest "mouse 1 on", last 7, name "mouse 1" and value "on". With no space, last is
		// -1 and Substring throws ArgumentOutOfRangeException, which is caught below.
		int last = rest.LastIndexOf(' ');
		try
		{
			switch (words[0])
			{
				case "show":
					for (int i = 0; i < Engine.Controls.Count; i++) Console.WriteLine(i + ": " + Engine.Controls[i]);
					break;
				case "click":
					Engine.Queue("click", rest);
					break;
				case "set":
				case "type":
					string[] target = rest.Split(' ', 2);
					Engine.Queue(words[0], target[0], target.Length > 1 ? target[1] : string.Empty);
					break;
				case "key":
					Input.SetKey(rest.Substring(0, last), rest.Substring(last + 1) == "on");
					break;
				case "axis":
					Input.SetAxis(rest.Substring(0, last), float.Parse(rest.Substring(last + 1), CultureInfo.InvariantCulture));
					break;
				case "wait":
					DateTime end = DateTime.Now.AddSeconds(double.Parse(rest, CultureInfo.InvariantCulture));
					while (DateTime.Now < end) Frame();
					break;
				case "quit":
					return false;
				case "":
					break;
				default:
					Console.WriteLine("commands: show, click N|TEXT, set N VALUE, type N TEXT, key NAME on|off, axis NAME VALUE, wait SECONDS, quit");
					break;
			}
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException)
		{
			Console.WriteLine("can't read: " + line);
		}
		return true;
	}
}
