// the start: builds the scene that the script paints on, then plays one frame for each typed command
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program {
	/// <summary>
	/// Set once by BuildScene; Run, Play and Frame all send messages to it, so Start must run
	/// before any command is played.
	/// </summary>
	private static VertexPaintRealTime painter;

	public static void Main() {
		Run(Console.In);
	}

	public static void Run(TextReader input) {
		Start();
		string line;
		while ((line = input.ReadLine()) != null) {
			Play(line.Trim());
		}
		// OnDisable is sent only after the input runs out, once the last command's frame has
		// finished.
		painter.SendMessage("OnDisable");
	}

	// an empty scene, then the painter's own
	public static void Start() {
		// With the invariant culture, float.Parse reads "1.5" with a dot, and numbers written by
		// show use a dot too, whatever the machine's locale.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// Every object from an earlier run is removed, and the input and clock are reset below, so
		// a second Start begins from the same empty state.
		foreach (GameObject g in GameObject.FindObjectsOfType<GameObject>()) {
			GameObject.DestroyImmediate(g);
		}
		Input.keys.Clear();
		Input.mousePosition = Vector3.zero;
		Time.time = 0;
		Time.frameCount = 0;
		BuildScene();
		// Awake goes out before the first frame, so the painter's setup sees a scene that is fully
		// built and wired.
		painter.SendMessage("Awake");
		// the engine draws the GUI once before any input reaches it
		Frame(NewEvent(EventType.Repaint));
	}

	private static void BuildScene() {
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.transform.position = new Vector3(0, 50, 0);
		cam.AddComponent<Camera>().orthographicSize = 50;

		// 100 x 100 world units, 101 x 101 vertices, normals up
		Vector3[] vertices = new Vector3[101 * 101], normals = new Vector3[101 * 101];
		// There are 100 x 100 quads, each split into two triangles of three indices.
		int[] triangles = new int[100 * 100 * 6];
		for (int z = 0; z <= 100; z++) {
			for (int x = 0; x <= 100; x++) {
				// Vertex x and z run from -50 to 50, so the plane is centred on the origin, and
				// the row-major index is z * 101 + x; for example, x = 0 and z = 0 gives index 0
				// at (-50, 0, -50).
				vertices[z * 101 + x] = new Vector3(x - 50, 0, z - 50);
				normals[z * 101 + x] = new Vector3(0, 1, 0);
				// The last column and row have no quad beyond them, so they add vertices but no
				// triangles.
				if (x == 100 || z == 100) continue;
				// Quads have only 100 per row, so t uses 100 where i uses 101; for x = 1 and z = 1
				// this gives i = 102 and t = 606.
				int i = z * 101 + x, t = (z * 100 + x) * 6;
				// Each quad's triangles use (x,z), (x,z+1), (x+1,z) and then (x+1,z), (x,z+1),
				// (x+1,z+1); the first two edges, (0,0,1) and (1,0,0), cross to (0,1,0), the same
				// way as the normals.
				triangles[t] = i; triangles[t + 1] = i + 101; triangles[t + 2] = i + 1;
				triangles[t + 3] = i + 1; triangles[t + 4] = i + 101; triangles[t + 5] = i + 102;
			}
		}
		Mesh mesh = new Mesh();
		mesh.vertices = vertices;
		mesh.normals = normals;
		mesh.triangles = triangles;
		GameObject plane = WithRenderer("Plane");
		plane.AddComponent<MeshFilter>().mesh = mesh;
		plane.AddComponent<MeshCollider>();

		WithRenderer("Cursor");
		WithRenderer("CursorStrength");
		GameObject arrows = new GameObject("ArrowsPinchInflate");
		for (int i = 0; i < 4; i++) {
			new GameObject("Arrow").transform.parent = arrows.transform;
		}
		GameObject overlay = WithRenderer("Overlay");

		GameObject rt = new GameObject("RenderCamera");
		rt.transform.position = new Vector3(0, 50, 0);
		Camera rtCam = rt.AddComponent<Camera>();
		rtCam.orthographicSize = 50;
		rtCam.enabled = false;

		// the script sits on the plane, as its mesh filter requires
		painter = plane.AddComponent<VertexPaintRealTime>();
		painter.targetObject = plane.transform;
		painter.arrowsPinchInflate = arrows.transform;
		painter.arrowsVortexCW = new GameObject("ArrowsVortexCW").transform;
		painter.arrowsVortexCCW = new GameObject("ArrowsVortexCCW").transform;
		painter.overlayObject = overlay.transform;
		painter.rtCam = rtCam;
		painter.vertexColorMat = new Material(Shader.Find("VertexColor"));
		painter.mat = new Material(Shader.Find("FlowLines"));
	}

	private static GameObject WithRenderer(string name) {
		GameObject g = new GameObject(name);
		g.AddComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
		return g;
	}

	public static void Play(string line) {
		// The line is split only once, so rest keeps its inner spaces for click and text.
		string[] w = line.Split(' ', 2);
		string rest = w.Length > 1 ? w[1] : string.Empty;
		// Empty entries are dropped, so repeated spaces between numbers do no harm; an empty line
		// leaves w[0] empty, and that goes to default.
		string[] args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		switch (w[0]) {
			case "move":
				Frame(MouseEvent(EventType.MouseMove, args));
				break;
			case "down":
				Frame(MouseEvent(EventType.MouseDown, args));
				break;
			case "drag":
				Frame(MouseEvent(EventType.MouseDrag, args));
				break;
			case "up":
				Frame(MouseEvent(EventType.MouseUp, args));
				break;
			case "scroll":
				Event scroll = NewEvent(EventType.ScrollWheel);
				scroll.delta = new Vector2(0, float.Parse(args[0]));
				Frame(scroll);
				break;
			case "keydown":
				// The key joins the held set before the frame, so Update's GetKey calls and
				// NewEvent's modifier flags already see it.
				Input.keys.Add(Key(args[0]));
				Frame(KeyEvent(EventType.keyDown, args[0]));
				break;
			case "keyup":
				Input.keys.Remove(Key(args[0]));
				Frame(KeyEvent(EventType.keyUp, args[0]));
				break;
			case "key":
				// Both events are handled in one frame while the held set stays unchanged, so
				// GetKey never reports this key.
				Frame(KeyEvent(EventType.keyDown, args[0]), KeyEvent(EventType.keyUp, args[0]));
				break;
			case "click":
				// The label is matched as a prefix by the next GUI control, and Frame clears it
				// afterwards, so it applies to one frame only.
				GUILayout.click = rest;
				Frame(NewEvent(EventType.Repaint));
				break;
			case "text":
				string[] field = rest.Split(' ', 2);
				// The first word is the field number and everything after it is kept whole as the
				// text, spaces included.
				GUILayout.texts[int.Parse(field[0])] = field.Length > 1 ? field[1] : string.Empty;
				Frame(NewEvent(EventType.Repaint));
				break;
			case "slider":
				GUILayout.sliders[int.Parse(args[0])] = float.Parse(args[1]);
				Frame(NewEvent(EventType.Repaint));
				break;
			case "wait":
				for (int i = 0; i < int.Parse(args[0]); i++) {
					Frame(NewEvent(EventType.Repaint));
				}
				break;
			case "show":
				// The repaint is done first, so shown lists what the GUI drew in this frame.
				Frame(NewEvent(EventType.Repaint));
				foreach (string shown in GUILayout.shown) {
					Console.WriteLine(shown);
				}
				break;
			default:
				Console.Error.WriteLine("unknown command: " + line);
				break;
		}
	}

	// a frame: time and input advance, then Update, LateUpdate, and OnGUI for each event
	private static void Frame(params Event[] events) {
		Time.frameCount++;
		// Each frame adds deltaTime (1/60 s), so after 60 frames time is close to 1.
		Time.time += Time.deltaTime;
		painter.SendMessage("Update");
		painter.SendMessage("LateUpdate");
		foreach (Event e in events) {
			Event.current = e;
			// Clearing before each OnGUI resets the text and slider counters, so the numbers stay
			// the same from call to call and shown keeps only the last event's controls.
			GUILayout.Clear();
			painter.SendMessage("OnGUI");
		}
		// The requests are dropped after the frame, so an unmatched click or value does not carry
		// over.
		GUILayout.click = null;
		GUILayout.texts.Clear();
		GUILayout.sliders.Clear();
	}

	private static KeyCode Key(string name) {
		// Enum.Parse is case-sensitive and throws on a name that is not defined.
		return (KeyCode)Enum.Parse(typeof(KeyCode), name);
	}

	// the mouse goes to screen pixel X,Y (origin bottom left) with button B
	private static Event MouseEvent(EventType type, string[] args) {
		Vector3 from = Input.mousePosition;
		Input.mousePosition = new Vector3(float.Parse(args[0]), float.Parse(args[1]), 0);
		Event e = NewEvent(type);
		e.button = args.Length > 2 ? int.Parse(args[2]) : 0;
		// The y delta is flipped to GUI coordinates; going from (100,100) to (110,90) gives a
		// delta of (10,10), where positive y is downward on screen.
		e.delta = new Vector2(Input.mousePosition.x - from.x, from.y - Input.mousePosition.y);
		return e;
	}

	private static Event KeyEvent(EventType type, string key) {
		Event e = NewEvent(type);
		e.keyCode = Key(key);
		return e;
	}

	private static Event NewEvent(EventType type) {
		Event e = new Event();
		e.type = type;
		// The screen y is flipped against the 720-pixel height, so y = 700 becomes 20.
		e.mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		e.shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		e.alt = Input.GetKey(KeyCode.LeftAlt);
		e.control = Input.GetKey(KeyCode.LeftControl);
		return e;
	}
}
