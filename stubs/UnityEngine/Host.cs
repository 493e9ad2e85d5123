// stand-in for Unity's engine, so that the script runs here: input, time, the screen, the GUI record and the web;
// the host (example/Program.cs) sets their state each frame
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine {
	public enum KeyCode {
		None, A, C, F, R, S, X, Z, Alpha1, Alpha2, Alpha3,
		LeftShift, RightShift, LeftAlt, LeftControl
	}

	public enum EventType {
		MouseDown, MouseUp, MouseMove, MouseDrag, keyDown, keyUp, ScrollWheel, Repaint
	}

	public static class Input {
		public static Vector3 mousePosition;
		// the keys held down
		public static HashSet<KeyCode> keys = new HashSet<KeyCode>();

		public static bool GetKey(KeyCode key) {
			return keys.Contains(key);
		}
	}

	// the mouse position and delta are in GUI coordinates: origin top left
	public class Event {
		public static Event current;
		public EventType type;
		public int button;
		public KeyCode keyCode;
		public Vector2 mousePosition, delta;
		public bool alt, shift, control;
		public float pressure;

		public bool isMouse {
			get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; }
		}
		public bool isKey { get { return type == EventType.keyDown || type == EventType.keyUp; } }
	}

	public static class Time {
		public static float time;
		public static float deltaTime = 1 / 60f;
		public static int frameCount;
	}

	public static class Screen {
		public const int width = 1280, height = 720;
	}

	public class GUILayoutOption { }

	// no drawing: each control is written down as a line of what it shows
	public static class GUILayout {
		// what the last OnGUI showed
		public static List<string> shown = new List<string>();
		// what the host has the next OnGUI click, and the text fields and sliders it sets, by their number
		public static string click;
		public static Dictionary<int, string> texts = new Dictionary<int, string>();
		public static Dictionary<int, float> sliders = new Dictionary<int, float>();
		private static int textCount, sliderCount;

		// the host calls it before each OnGUI
		public static void Clear() {
			shown.Clear();
			textCount = sliderCount = 0;
		}

		private static bool Clicked(string text) {
			if (click == null || !text.StartsWith(click)) return false;
			click = null;
			return true;
		}

		public static void Label(string text, params GUILayoutOption[] options) {
			shown.Add(text);
		}

		public static bool Button(string text, params GUILayoutOption[] options) {
			shown.Add("[" + text + "]");
			return Clicked(text);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) {
			if (Clicked(text)) value = !value;
			shown.Add((value ? "[x] " : "[ ] ") + text);
			return value;
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) {
			int n = sliderCount++;
			float set;
			if (sliders.TryGetValue(n, out set)) value = set;
			value = Mathf.Clamp(value, leftValue, rightValue);
			shown.Add("slider " + n + ": " + value);
			return value;
		}

		public static string TextField(string text, params GUILayoutOption[] options) {
			int n = textCount++;
			string set;
			if (texts.TryGetValue(n, out set)) text = set;
			shown.Add("text " + n + ": " + text);
			return text;
		}

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption(); }
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
	}

	public static class Application {
		// the folder that the program is started in
		public static string dataPath { get { return Environment.CurrentDirectory; } }

		public static void OpenURL(string url) {
			Console.WriteLine("OpenURL: " + url);
		}
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}
	}

	// fetches the url at once; text is the body, or empty when the fetch fails
	public class WWW {
		public string text = string.Empty;

		public WWW(string url) {
			try {
				using (HttpClient client = new HttpClient()) {
					HttpResponseMessage response = client.GetAsync(url).Result;
					if (response.IsSuccessStatusCode) text = response.Content.ReadAsStringAsync().Result;
				}
			} catch (AggregateException) { }
		}
	}
}
