using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AncientWarfare3.Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace AncientWarfare3.Tests
{
	// Screens the game loads by path (the host's prefabs, the shipped tutorial battles and built-in maps), opened as the game opens them.
	public class ScreensTests
	{
		static string Start()
		{
			EngineLoop.Reset();
			string data = Path.Combine(Path.GetTempPath(), "aw3-screens-" + Guid.NewGuid().ToString("N"));
			Program.UseDataFolder(data);
			Program.Register();
			new GameObject("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<StandaloneInputModule>();
			return data;
		}

		[Fact]
		public void AConsoleCommandTypedWithItsSuggestionClickedRunsAndPrintsItsOutput()
		{
			Start();
			// As GameManager.Init makes the console
			DebugConsole console = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/DebugConsole")).GetComponent<DebugConsole>();
			EngineLoop.RunFrame();
			Assert.False(console.IsOpen);
			Input.PressKey(console.activationKey);
			EngineLoop.RunFrame();
			Assert.True(console.IsOpen);

			InputField input = console.consoleInputField;
			input.Select();
			input.GetComponent<ConsoleInputField>().OnPointerClick(null);
			input.text = "info.sys";
			EngineLoop.RunFrame();
			ConsoleSuggestionItem suggestion = Assert.Single(console.consoleSuggestionList.GetComponentsInChildren<ConsoleSuggestionItem>());
			Assert.StartsWith("info.systemspecs", suggestion.text.text);
			suggestion.OnPointerClick(null);
			Assert.Equal("info.systemspecs", input.text);

			Input.PressKey(KeyCode.Return);
			EngineLoop.RunFrame();
			Assert.Contains("System specs:", console.consoleText.text);
			Assert.Equal("", input.text);
			EngineLoop.Reset();
		}
	}
}
