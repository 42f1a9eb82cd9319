using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

// The start: plays the Unity player's part (the first scene, the frames, the player's finger) and
// prints the log, each state change of the game and each label text that changes.
public static class Program
{
	const int START_FRAMES = 600;

	static string ms_sState = "";
	static readonly Dictionary<UILabel, string> ms_oLabels = new Dictionary<UILabel, string>();

	public static int Main(string[] args)
	{
		TextReader oInput = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
		Scenes.Start();
		Frames(START_FRAMES);

		string sLine;
		while ((sLine = oInput.ReadLine()) != null && !EngineLoop.QuitRequested)
		{
			Console.WriteLine("> " + sLine);
			string[] aWords = sLine.Trim().Split(new[] { ' ' }, 2);
			string sArg = aWords.Length > 1 ? aWords[1] : "";
			switch (aWords[0])
			{
				case "click": Scenes.Click(sArg); Frames(30); break;
				case "type": TypeText(sArg); Frames(30); break;
				case "drag": Drag(sArg); break;
				case "at": At(sArg); break;
				case "tap": GameObject.Find(sArg)?.SendMessage("OnClick"); Frames(30); break;
				case "pause": EngineLoop.SendApplicationPause(sArg != "end"); Frames(30); break;
				case "relaunch": Scenes.Start(); Frames(START_FRAMES); break;
				case "wait": Frames(int.Parse(sArg)); break;
				case "state": Console.WriteLine("state: " + Scenes.GameState()); break;
				case "calls": foreach (string sCall in Upsight.Calls.Concat(KontagentBinding.Calls)) Console.WriteLine("call: " + sCall); break;
				case "": break;
				default: Console.WriteLine("unknown command: " + sLine); break;
			}
		}
		EngineLoop.SendApplicationQuit();
		ParseServer.Stop();
		System.Environment.Exit(0);
		return 0;
	}

	static void Frames(int nFrames)
	{
		for (int i = 0; i < nFrames && !EngineLoop.QuitRequested; i++)
		{
			EngineLoop.Frame();
			Report();
		}
	}

	// the state changes and the label texts that changed this frame
	static void Report()
	{
		string sState = Scenes.GameState();
		if (sState != ms_sState)
		{
			ms_sState = sState;
			Console.WriteLine("state: " + sState);
		}
		foreach (UILabel oLabel in UnityEngine.Object.FindObjectsOfType<UILabel>())
		{
			string sText;
			if (oLabel.gameObject.activeInHierarchy && (!ms_oLabels.TryGetValue(oLabel, out sText) || sText != oLabel.text))
			{
				ms_oLabels[oLabel] = oLabel.text;
				Console.WriteLine("label " + Path(oLabel.transform) + ": " + oLabel.text);
			}
		}
	}

	static void TypeText(string sText)
	{
		UIInput oInput = UnityEngine.Object.FindObjectsOfType<UIInput>().FirstOrDefault(i => i.gameObject.activeInHierarchy);
		if (oInput == null)
		{
			Console.WriteLine("no active input");
			return;
		}
		oInput.Submit(sText);
	}

	// the finger goes down at the first point, moves through the others a frame each, and lifts
	static void Drag(string sPoints)
	{
		foreach (string sPoint in sPoints.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] aXY = sPoint.Split(',');
			Input.SimulateTouch(new Vector2(float.Parse(aXY[0]), float.Parse(aXY[1])));
			Frames(1);
		}
		Input.SimulateRelease();
		Frames(2);
	}

	static void At(string sPath)
	{
		// every active object of that name or path
		Transform[] aFound = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => ("/" + Path(t)).EndsWith("/" + sPath.TrimStart('/'))).ToArray();
		if (aFound.Length == 0)
		{
			Console.WriteLine("no object: " + sPath);
		}
		foreach (Transform t in aFound)
		{
			Camera oCamera = NGUITools.FindCameraForLayer(t.gameObject.layer) ?? Camera.main;
			Vector3 vPoint = oCamera.WorldToScreenPoint(t.position);
			Console.WriteLine("at " + Path(t) + ": " + Mathf.RoundToInt(vPoint.x) + "," + Mathf.RoundToInt(vPoint.y));
		}
	}

	static string Path(Transform t)
	{
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}
}
