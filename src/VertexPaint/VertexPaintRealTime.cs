/*
 * Lets the user paint a flow map at runtime into the vertex colors of a target mesh, storing a 2D
 * direction per vertex in red and green around a neutral 0.5, and can bake the result to a PNG
 * file. Each GUI event, OnGUI calls EventChecking, which handles hotkeys, camera pan and zoom, and
 * brush adjustment, then raycasts the mouse into the viewport on the right and calls
 * PaintVertices. OnGUI then clamps the settings and draws the control panel on the left. Update
 * eases the camera toward targets set by those events, and LateUpdate records the mouse position
 * that Update turns into mouseDelta. Whole color arrays are snapshotted into an undo list before
 * each stroke or clear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

#region Vertex Paint Inspector

/// <summary>
/// The required MeshFilter is on this object, but painting reads and writes the MeshFilter of
/// targetObject, fetched in Awake.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
public class VertexPaintRealTime : MonoBehaviour {
	// Types of channels to store data
	private enum channels {
		RGBA = 0,
		R = 1,
		G = 2,
		B = 3,
		A = 4
	};
	// Mixing mode
	private enum paintModes {
		Mix = 0,
		Dodge = 1,
		Multiply = 2
	};
	

	// Default colours
	private Color vColor = Color.white; // vertex paint colour, modified by primary paint colour
	private Color bgColor = Color.black; // background colour, modified by secondary paint colour
	
	private Color paintColor; // temp

	// How much color to apply and extent of color
	private float radius = 10.0f; 
	/// <summary>
	/// ClampValues holds strength in [minStrength, maxStrength] after every event, so the lower
	/// bound the scroll wheel allows is raised back to 0.05.
	/// </summary>
	private float strength = 0.1f;
	private float minStrength = 0.05f;
	private float maxStrength = 1f;
	
	public Transform targetObject; // the object to paint on
	private MeshFilter meshFilter; // target mesh of object
	private MeshCollider mc; // mesh collider
	private RaycastHit hit; // hit registers
	private Vector3 mousePos; // 3D ray from cursor

	// Adjusting brush
	private Vector3 oldMousePos;
	private bool adjustBrush;
	private bool adjustStrength;
	
	private bool[] channelsToggle = new bool[]{true, true, true, false};
	private channels channel;
	
	/// <summary>
	/// If not assigned, this is looked up by name in Awake; EventChecking moves it to the hit point
	/// and scales it to the brush diameter.
	/// </summary>
	public Transform cursor; // the brush cursor
	/// <summary>
	/// Scaled to the cursor's scale times strength, so its size relative to the cursor shows
	/// strength: 0.5 draws it at half the cursor size.
	/// </summary>
	public Transform cursorStrength; // the strength of cursor (red -> blue/white) class
	
	// Vertex paint settings
	private float maxBrushRadius = 50f;
	/// <summary>
	/// Range for radius, enforced by both the radius slider and ClampValues.
	/// </summary>
	private float minBrushRadius = 1f;
	private float brushRadius;
	private float brushSizeMod = 1f;
	private paintModes paintMode;
	
	// falloff mode
	private enum eFalloffPresets {
		Soft,
		Hard,
		Sharp,
		Custom
	}
	
	private bool previewVertexColors;
	private Shader oldShader;
	private Rect screenGrabRect;
	private RenderTexture screenGrabRT;
	private Texture2D screenGrab;
	/// <summary>
	/// Each curve maps normalized distance from the brush centre (0 at the centre, 1 at the edge)
	/// to a weight, and each getter builds a new curve on every call. In Hard, AddKey keeps keys
	/// sorted by time, so index 1 is the 0.5 key that SmoothTangents flattens into a plateau.
	/// </summary>
	protected struct FalloffPresets {
		public static AnimationCurve Soft { get { return AnimationCurve.EaseInOut(0f, 1f, 1f, 0f); } }
		public static AnimationCurve Hard {
			get {
				AnimationCurve curve = new AnimationCurve();
				curve.AddKey(0f, 1f);
				curve.AddKey(1f, 0f);
				curve.AddKey(0.5f, 1f);
				curve.SmoothTangents(1, 1f);
				return curve;
			}
		}
		public static AnimationCurve Sharp {
			get {
				AnimationCurve curve = new AnimationCurve();
				curve.AddKey(0f, 1f);
				curve.AddKey(1f, 0f);
				curve.AddKey(0.2f, 0.45f);
				curve.AddKey(0.5f, 0.1f);
				return curve;
			}
		}
	}
	private eFalloffPresets eFalloffPreset;
	/// <summary>
	/// OnGUI reassigns the Soft preset on every pass, so this is the curve PaintVertices evaluates.
	/// </summary>
	private AnimationCurve falloff = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
	
	// vertex paint options
	private bool vertexPaintOptions;
	
	// Color pie menu
	private bool pieMenuColor;
	private double pieMenuColorTime;
	private Color oldColor;
	
	#endregion
	
	// airbrush
	private bool airBrush;
	private bool airBrushActive;
	private float airBrushFlow = 0.1f;
	private bool adjustFlow;
	private double airBrushTime;
	private double timer;
	
	#region Vertex Paint Methods
	
	#region realtime-paint-methods
	
	/// <summary>
	/// Each entry is a full vertex color array taken before a stroke or clear; its indices match
	/// the mesh's vertex order.
	/// </summary>
	private List<Color[]> undoColors = new List<Color[]>();
	/// <summary>
	/// Index of the snapshot the next undo restores; -1 means there is nothing to undo, and
	/// ClampValues keeps it in [-1, undoMaxSteps - 1].
	/// </summary>
	private int undoCurrentStep=-1;
	private int undoMaxSteps;
	
	// Stores current colors to a list so we can undo to it later
	private void RegisterUndo() {
		// Once the list holds undoMaxSteps entries (50), the oldest is dropped before a new one is
		// added.
		if (undoColors.Count > undoMaxSteps - 1){ undoColors.RemoveAt(0); } // remove oldest undo stored
		
		// Discards snapshots above the current step, so registering after an undo removes the redo
		// history.
		while (undoCurrentStep < undoColors.Count -1){undoColors.RemoveAt(undoColors.Count-1); }
		
		undoColors.Add (meshFilter.mesh.colors);
		undoCurrentStep = undoColors.Count - 1;
		
	}
	
	// undo to previous state
	private void PerformUndo() {
		// Restores the snapshot at the current step, then steps back. Because snapshots are taken
		// before edits, one undo returns to the state before the last stroke.
		if (undoCurrentStep > -1) {
			meshFilter.mesh.colors = undoColors[undoCurrentStep];
			undoCurrentStep --;
		}
	}
	
	// redo previous state
	private void PerformRedo() {
		// Steps forward first, then applies that snapshot, mirroring PerformUndo's order.
		if (undoCurrentStep < undoColors.Count - 1) {
			undoCurrentStep++;
			meshFilter.mesh.colors = undoColors[undoCurrentStep];
		}
	}
	
	#endregion
	

	
	// Initialization of vertex color bounding box & pressing play button inside Unity Editor
	void Awake() {
		
		// hide arrows
		arrowsPinchInflate.localScale = Vector3.zero;
		arrowsVortexCW.localScale = Vector3.zero;
		arrowsVortexCCW.localScale = Vector3.zero;
		
		
		
		// The starting camera zoom and position are kept as targets for the R reset and for easing
		// back when zooming out.
		origCamZoom = Camera.main.orthographicSize;
		origCamPos = Camera.main.transform.position;
			
		camZoom = origCamZoom;
		camPos = origCamPos;
		
		brush = brushes.Normal;
		// Sets the undo cap before any snapshot is registered.
		undoMaxSteps = 50;
		
		// grab mesh filter data from target object
		meshFilter = targetObject.GetComponent<MeshFilter>();
		
		// create smoothing array to smooth out user drag-paint
		smoothing = 10;
		// Ring buffer of per-frame drag offsets that PaintVertices averages into a directional
		// brush stroke.
		delta = new Vector3[smoothing];
		
		// bake image parameters
		bakeWidth = 10;
		// These are powers of two, not pixel sizes: 10 means 1024 pixels, and the panel slider
		// limits them to 8 to 12.
		bakeHeight = 10;

		#region Vertex Paint Init
		// If not hooked up to cursor
		if(cursor == null) {
			// If either object cannot be found, reading .transform on the null result throws.
			cursor = GameObject.Find("Cursor").transform;
			cursorStrength = GameObject.Find("CursorStrength").transform;
		}
		// Resize the "Scene View" to 1:1 ratio so that it fits the texture
		Camera.main.pixelRect = new Rect(Screen.width-Screen.height,0,Screen.width,Screen.height);
		#endregion
		
		// Texture baking
		path = Application.dataPath; // default path is project folder
		// Bake output folder; the Bake button does nothing unless Directory.Exists accepts the
		// folder.
		bakedTextureFilename = "flowmap";
		userTexturePath = string.Empty;
		overlayTexturePath = string.Empty;
		
		overlayAlpha = 0.5f;
		
		// The material the object starts with, restored whenever the vertex-color preview is off.
		oldMat = targetObject.renderer.sharedMaterial;
		
		tiling = 4;
		
		// Needs meshFilter from above; fills every vertex with a neutral, zero-length flow.
		ClearFlowMap();

		// Runs in the background; when it finishes it sets needUpdate, which makes OnGUI show an
		// update button and move the help box down.
		StartCoroutine(VersionCheck());
	}
	
	// swap colors
	void SwapColors() {
		// Three-way swap through paintColor as a temporary.
		paintColor = bgColor;
		bgColor = vColor;
		vColor = paintColor;
	}
	
	private Vector2 lastMousePos;
	private Vector2 mouseDelta;
	
	/// <summary>
	/// Runs after Update, so the next Update's mouseDelta is the cursor movement over one frame.
	/// </summary>
	void LateUpdate() {
		lastMousePos = new Vector2(Input.mousePosition.x,Input.mousePosition.y);
	}
	
	void Update() {
		// Read by EventChecking, called from OnGUI, to resize the brush or change strength while a
		// value is locked.
		mouseDelta = new Vector2(Input.mousePosition.x, Input.mousePosition.y) - lastMousePos;
		
		// Keeps the targets within zoom [10, 50] and x,z [-40, 40] whatever the events asked for.
		camZoom = Mathf.Clamp(camZoom, 10, 50);
		camPos.x = Mathf.Clamp(camPos.x, -40, 40);
		camPos.z = Mathf.Clamp(camPos.z, -40, 40);
		
		// Moves 12.5% of the remaining gap each frame, so zoom and pan settle smoothly rather than
		// jumping.
		Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, camZoom, 0.125f);
		Camera.main.transform.position = Vector3.Lerp(Camera.main.transform.position, camPos, 0.125f);
		
		// brush
		
		if (!hideBrush) {
			// Shows only the arrow gizmo matching the current brush; the Normal brush shows none.
			switch (brush) { 
				case brushes.Normal:
					arrowsPinchInflate.localScale = Vector3.zero;
					arrowsVortexCW.localScale = Vector3.zero;
					arrowsVortexCCW.localScale = Vector3.zero;
					break;
				case brushes.PinchInflate:
					arrowsVortexCW.localScale = Vector3.zero;
					arrowsVortexCCW.localScale = Vector3.zero;
					if (eraseFlow) {
						arrowsPinchInflate.localScale = Vector3.zero;
					} else {
						arrowsPinchInflate.localScale = Vector3.one;
					}
					break;
				case brushes.Vortex:
					arrowsPinchInflate.localScale = Vector3.zero;
					
					// CCW
					if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
						arrowsVortexCCW.localScale = Vector3.one;
						arrowsVortexCW.localScale = Vector3.zero;
					} else {
						arrowsVortexCW.localScale = Vector3.one;
						arrowsVortexCCW.localScale = Vector3.zero;
					}
					
					
					break;
			}
		}
		// Invert inflate/pinch brush if hot keys for inflating for inverting front/back directions
		if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) {
			// Shift flips the sign of each arrow child's z scale, reversing the arrows to match
			// the pinch flag EventChecking sets from Shift.
			foreach (Transform t in arrowsPinchInflate) {
				t.localScale = new Vector3(0.1f,0.1f,0.1f);
			}
		} else {
			foreach (Transform t in arrowsPinchInflate) {
				t.localScale = new Vector3(0.1f,0.1f,-0.1f);
			}
		}
	}
	
	void OnDisable() {
		// Puts the original main texture back on the shared material, which may have been replaced
		// through the custom texture button.
		targetObject.renderer.sharedMaterial.mainTexture = oldMat.mainTexture;
	}

	/// <summary>
	/// Run after each event, so slider, hotkey and drag changes are all bounded in one place.
	/// </summary>
	void ClampValues() {
		strength = Mathf.Clamp(strength, minStrength, maxStrength);
		
		radius = Mathf.Clamp(radius, minBrushRadius, maxBrushRadius);
		
		undoCurrentStep = Mathf.Clamp(undoCurrentStep, -1, undoMaxSteps - 1);
		
		tiling = Mathf.Clamp (tiling, 1, 16);
	}

	// Inside the Unity Editor GUI to control basic brush and texture variables
	void OnGUI () {

		// Input runs before clamping and drawing, so values changed by hotkeys are bounded before
		// the sliders show them.
		EventChecking(Event.current);
		ClampValues();
		
		if (previewFlowNormals) {
			ShowFlowNormals();
		}
		
		// DISPLAY HOTKEY INFO
		GUILayout.BeginArea(new Rect(250,needUpdate ? 275 : 180, 400,400));
		// The Shift line is added only for the PinchInflate and Vortex brushes, since only they
		// react to it.
		GUILayout.Label("Quick Help" + 
			"\n\tAlt +" +
			"\n\t\tLMB: drag view" + 
			"\n\t\tScroll: zoom" +
			// only show when modifier is used
			(brush != brushes.Normal ? "\n\tShift: Toggle " + 
			(brush == brushes.PinchInflate ? "Pinch/Inflate" : 
			brush == brushes.Vortex ? "Swirl Clockwise/CCW" : string.Empty)
			: string.Empty) + 
			"\n\tCtrl-Z: Undo" +	
			"\n\tR: Reset view" 
		);
		GUILayout.EndArea();

		// DISPLAY EDITOR INTERFACE
		GUILayout.BeginArea(new Rect(20, 20, Screen.width-Screen.height - 50, Screen.height));
		
		// IF WE ARE OUT OF DATE
		if (needUpdate) {
			if (GUILayout.Button("NEW VERSION (" + latestVersionNumber + ") AVAILABLE.\nClick to visit page\n" + "\n(" + updateURL + ")", GUILayout.Height(90))) {
				Application.OpenURL(updateURL+"?ref=Update");
			}
		}
		#region Display
		
		// Set again on every pass, so EventChecking always follows its FlowMapPaint branches: X
		// toggles erase and F toggles flow lines.
		modeType = modeTypes.FlowMapPaint;
		
		GUILayout.BeginHorizontal();
		// Display current brush mode
		GUILayout.Label ("Paint Mode (Key 1,2,3): " + (brush == brushes.Normal ? "Directional" : brush == brushes.PinchInflate ? "Pinch/Inflate" : "Vortex"));
		
		// Display toggle for erase flow
		eraseFlow = GUILayout.Toggle(eraseFlow, "Erase flow mode (X)");
		GUILayout.EndHorizontal();
		
		// Display slider for brush radius -(min 1, max 50)
		GUILayout.Label ("Radius (Key A / MMB) : " + radius);
		// The label above shows the value from before this slider's change in the same pass.
		radius = GUILayout.HorizontalSlider (radius, minBrushRadius, maxBrushRadius);
		
		// Display slider for brush strength - (min 0.05, max 1)
		GUILayout.Label ("Strength (Key S/Scroll) : " + strength);
		strength = GUILayout.HorizontalSlider (strength, minStrength, maxStrength);
		
		// Soft falloff
		falloff = FalloffPresets.Soft;
			
		// previews
		previewFlowNormals = GUILayout.Toggle(previewFlowNormals, "Show Flow Lines (F)");
		previewVertexColors = GUILayout.Toggle(previewVertexColors, "Show VertColor (C)");
		
		// fill flow map
		if (GUILayout.Button("Clear flow map (flood fill)", GUILayout.Height(50))) {
			// Snapshot first, so a flood fill can be undone with Ctrl-Z.
			RegisterUndo();
			ClearFlowMap();
		}
		
		#region Texture baking options
		squareBake = true;
		
		// Output Resolution
		GUILayout.Label ("Output Texture Size:");
		GUILayout.BeginHorizontal();
		// The cast truncates the slider to 8 to 12, and copying it into bakeHeight keeps the bake
		// square, from 256x256 up to 4096x4096.
		bakeWidth = (int)GUILayout.HorizontalSlider (bakeWidth, 8, 12, GUILayout.Width (100));
		bakeHeight = bakeWidth;
		GUILayout.Label ("" + Mathf.Pow(2,bakeWidth) + "x" + Mathf.Pow (2,bakeHeight));
		GUILayout.EndHorizontal();
		
		// Texture folder path
		GUILayout.Label ("Save to:");
		path = GUILayout.TextField (path, GUILayout.MaxWidth(Screen.width-Screen.height - 50));
		
		// Texture name
		GUILayout.BeginHorizontal();
		bakedTextureFilename = GUILayout.TextField (bakedTextureFilename);
		GUILayout.Label (".png", GUILayout.Width(25));
		GUILayout.EndHorizontal();
		// Texture button
		if (GUILayout.Button("Bake to Texture", GUILayout.Height(50)) && !bake && Directory.Exists(path)) {
			// During a bake the object must show the vertex-color material so rtCam renders the
			// flow colors, and the bake flag stops a second bake from starting until the coroutine
			// clears it.
			if (targetObject.renderer.sharedMaterial != vertexColorMat) {
				swapMat = true;
			}
			targetObject.renderer.sharedMaterial = vertexColorMat;
			bake = true;
			StartCoroutine(BakeTexture(path +"/"+ bakedTextureFilename + ".png"));
			Application.OpenURL(path);
		}
		#endregion
		
		// load other textures
		GUILayout.Label ("Custom Texture Path:");
		userTexturePath = GUILayout.TextField (userTexturePath);
		if (GUILayout.Button("Load Custom Tiling Texture", GUILayout.Height(40))) {
			// Replaces the main texture of the starting material; a missing path makes
			// File.ReadAllBytes throw.
			oldMat.mainTexture = LoadUserTexture(userTexturePath);
		}
		GUILayout.BeginHorizontal(GUILayout.Width(100));
		GUILayout.Label("Tiling");
		int parsedTiling;
		// Text that is not a number leaves tiling unchanged, and ClampValues keeps it between 1
		// and 16.
		if (int.TryParse(GUILayout.TextField(tiling.ToString()), out parsedTiling)) {
			tiling = parsedTiling;
		}
		GUILayout.EndHorizontal();
		// Applied to whichever material is on the object, original or preview.
		targetObject.renderer.sharedMaterial.SetFloat("_Tiling", tiling);

		// load overlay
		GUILayout.Label("Overlay Texture Path:");
		overlayTexturePath = GUILayout.TextField (overlayTexturePath);
		if (GUILayout.Button("Load Overlay Texture", GUILayout.Height(40))) {
			overlayObject.renderer.material.mainTexture = LoadUserTexture(overlayTexturePath);
		}
		// The opacity slider appears only after an overlay texture has been loaded.
		if (overlayObject.renderer.sharedMaterial.mainTexture != null) {
			GUILayout.Label("Overlay Texture Opacity: "+ (overlayAlpha*100).ToString());
			overlayAlpha = GUILayout.HorizontalSlider(overlayAlpha, 0, 1);
			overlayObject.renderer.material.SetFloat("_Alpha", overlayAlpha);
		}
		GUILayout.EndArea();
		
		// Footer area 70 pixels above the bottom of the left panel.
		GUILayout.BeginArea(new Rect(20, Screen.height-70,Screen.width-Screen.height - 50, 40));
		GUILayout.BeginHorizontal();
		
		GUILayout.Label ("Flowmap Painter v"+versionNumber + "\nJordan Blake");
		
		if (GUILayout.Button("Feedback/Bug Report", GUILayout.Height(32), GUILayout.Width(200))) {
			Application.OpenURL("mailto:support@flowpainter.example?Subject=FlowMap%20Painter%20Feedback/Support");
		}
		if (GUILayout.Button("?", GUILayout.Width(32), GUILayout.Height(32)) ) {
			// Strips the last path segment, then appends the readme name: a path of C:/Proj/Assets
			// becomes C:/Proj/ and then C:/Proj/readme.txt.
			string docPath = Regex.Replace(path, "[^/]*$", string.Empty);
			docPath = Regex.Replace(docPath, "[^/]*$", "readme.txt");
			Application.OpenURL(docPath);
			Debug.Log(docPath);
		}
		
		GUILayout.EndHorizontal();
		GUILayout.EndArea();
		
		#endregion
		
		// Show vertex colors
		if (previewVertexColors || bake){
			// Previewing and baking both need the vertex-color material; otherwise the original
			// one is restored below.
			if (targetObject.renderer.sharedMaterial != vertexColorMat) {
				targetObject.renderer.sharedMaterial = vertexColorMat;
			}
			
		} 
		// Restore to original
		else {
			// restore regular renderer
			if (oldMat != null && targetObject.renderer.sharedMaterial == vertexColorMat) {
				// Restores only when the preview material is present, leaving any other material
				// alone.
				targetObject.renderer.sharedMaterial = oldMat;
			}
		}
		
		if (targetObject.renderer.sharedMaterial == vertexColorMat) {
			// Set on each pass while the preview material is shown; the flow itself is stored only
			// in the red and green channels.
			targetObject.renderer.sharedMaterial.SetVector("cRGB", new Vector3(1,1,0));
			targetObject.renderer.sharedMaterial.SetFloat("showAlpha",0f);
		}
	}
	
	private void ShowFlowNormals() {
		// Draws one line per vertex with immediate GL calls on each OnGUI pass, which assumes the
		// colors array has one entry per vertex, as ClearFlowMap provides.
		Vector3[] vertices = meshFilter.mesh.vertices;
		Vector3[] normals = meshFilter.mesh.normals;
		Color[] colors = meshFilter.mesh.colors;
		
		GL.PushMatrix();
		
		mat.SetPass(0);
		GL.Begin(GL.LINES);
		for (int i = 0; i < vertices.Length; i ++) {
			Vector3 v = targetObject.TransformPoint(vertices[i]);
			Vector3 n = targetObject.TransformDirection(normals[i]);
			
			// With a normal of (0,1,0) and color r 0.75, g 0.5: off is (1,-2,0) after scaling by
			// 2, n+off is (1,-1,0), times 2 gives (2,-2,0), and the height override gives (2, 0.1,
			// 0).
			Vector3 off = new Vector3(colors[i].r, 0, colors[i].g) * 2 - Vector3.one; // remap [0,1] to [-1,1]
			off *= flowLineScale;
			n = n + off;
			n = n * flowLineScale;
			// Replacing y keeps every line just above a flat surface, whatever the normal.
			n.y = flowLineHeight;
			
			GL.Color(new Color(1,1,1,0.25f));
			GL.Vertex(v);
			GL.Vertex(v + n);
		}
		
		GL.End();
		GL.PopMatrix();
	}
	
	private void HighlightVertices (Vector3 pos, Vector3 n, float strength, float brushRadius) {
	}
	
	private float pressure;
	// pos = world position of the hit, n = hit normal
	private void PaintVertices (Vector3 pos, Vector3 n, float strength, float brushRadius) {
		// Works in world space: vertices are transformed by targetObject and compared with the
		// world hit point.
		Vector3[] vertices = meshFilter.mesh.vertices;
		Color[] colors = meshFilter.mesh.colors;
		
		if (modeType == modeTypes.FlowMapPaint) {
			// smooth out dragdata
			delta[Time.frameCount % smoothing] = (pos - lastPos);
			
			// The slot is picked by frame count, so several calls in one frame overwrite the same
			// slot, and avg is the mean over the last ten frames.
			avg = Vector3.zero;
			foreach (Vector3 d in delta) {
				avg += d;
			}
			avg = avg / smoothing;
			avg.y = 0;
			
			// Scales by frame time so a faster drag gives a longer vector; dragging 0.4 units per
			// frame at 0.02 s per frame gives x 0.2.
			avg *= 25* Time.deltaTime;
			
			// Limits the vector to length 1 and maps it from [-1,1] to [0,1]; the x of 0.2 above
			// becomes 0.6 while z stays 0.5.
			avg = Vector3.ClampMagnitude(avg, 1);
			avg.x = avg.x * 0.5f + 0.5f;
			avg.z = avg.z * 0.5f + 0.5f;
		}
		// Comparing squared distances avoids a square root for vertices outside the brush.
		float sqrBrushRadius = brushRadius*brushRadius;
		for (int i = 0; i < vertices.Length; i ++) {
			Vector3 v = targetObject.TransformPoint(vertices[i]);
			float sqrMag = (v - pos).sqrMagnitude;
			
			if(sqrMag <= sqrBrushRadius) {
				// calculate the brush effect percentage
				float dist = Mathf.Sqrt(sqrMag);
				float lerp = dist/brushRadius;
				// With radius 10 and a vertex 5 units away, lerp is 0.5, the soft curve gives 0.5,
				// and strength 0.1 makes a weight of 0.05. In erase mode this weight pulls r and g
				// toward the neutral 0.5.
				float lerpValue = Mathf.Clamp01(falloff.Evaluate(lerp))*strength;
				
				// erase flow map
				if (eraseFlow) {
					// move flow map to center
					colors[i] = Color.Lerp(colors[i], new Color(0.5f,0.5f,colors[i].b,colors[i].a), lerpValue);
				} else {
					// directional
					
					Vector3 col = Vector3.zero;
					switch (brush) {
						// NORMAL - DIRECTIONAL
						case brushes.Normal:
							// Directional: blends red and green toward the smoothed drag
							// direction, leaving blue and alpha as they were.
							colors[i].r = Mathf.Lerp (colors[i].r, avg.x, lerpValue);
							colors[i].g = Mathf.Lerp (colors[i].g, avg.z, lerpValue);
							colors[i].b = colors[i].b;
						break;
						// PINCH + INFLATE
						case brushes.PinchInflate:
							// flip
							if(pinch) {
								// pinch, set from Shift, turns the vector toward the centre;
								// otherwise it points outward from the brush.
								col = (pos - v)/brushRadius;
							} else {
								col = (v - pos)/brushRadius;
							}
								
							// The cosine term is 1 at the centre and 0 at the edge. For a vertex 5
							// units along +x, radius 10 and strength 0.5: col.x is 0.5, the factor
							// is 0.5, so col.x becomes 0.25 and red moves toward 0.625.
							col *= (Mathf.Cos(lerp*Mathf.PI) * 0.5f + 0.5f) * 2 * strength;
							
						
							colors[i].r = Mathf.Lerp (colors[i].r, col.x*0.5f+0.5f, lerpValue);
							colors[i].g = Mathf.Lerp (colors[i].g, col.z*0.5f+0.5f, lerpValue);
							colors[i].b = colors[i].b;
						break;
						// VORTEX
						case brushes.Vortex:
							
							if(pinch) {
								col = (pos - v)/brushRadius;
							} else {
								col = (v - pos)/brushRadius;
							}
							
							col *= (Mathf.Cos(lerp*Mathf.PI) * 0.5f + 0.5f) * 2 * strength;
							
							// Using (z, -x) turns the radial vector 90 degrees, giving a swirl;
							// pinch reverses its direction.
							colors[i].r = Mathf.Lerp (colors[i].r, col.z*0.5f+0.5f, lerpValue);
							colors[i].g = Mathf.Lerp (colors[i].g, -col.x*0.5f+0.5f, lerpValue);
							colors[i].b = colors[i].b;
						break;
					}
					
				}
				
			}
		}
		
		// The whole array is written back in one assignment, and lastPos becomes the start of the
		// next drag offset.
		meshFilter.mesh.colors = colors;
		lastPos = pos;
	}
	
	void GlobalHotkeys(Event e) {
	}

	private int smoothing;
	private Vector3 lastPos;
	private Vector3[] delta;
	private Vector3 avg;
	
	private void EventChecking(Event e) {
		pressure = e.pressure;
		
		// BRUSH ADJUSTMENT
		if (e.isMouse || e.type == EventType.ScrollWheel) {
			
			
			// Alt is reserved for camera navigation, so brush adjustment ignores it.
			if (!e.alt) {
				// ADJUST BRUSH
				if (e.type == EventType.MouseDown) {
					// Adjust Size
					if (e.button == 2) {
						// Middle button locks the cursor in place and resizes the brush with mouse
						// movement until release.
						if (adjustBrush == false) {
							adjustBrush = true;
							oldMousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y,0);
						}
					}
					
					// Adjust Strength
					if (e.button == 1) {
						// Right button sets both flags, so the lock adjusts strength instead of
						// radius.
						if (adjustStrength == false) {
							adjustBrush = true;
							adjustStrength = true;
							oldMousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y,0);
						}
					}
				}
				
				// FINISH ADJUSTING
				if (e.type == EventType.MouseUp && (e.button == 2 || e.button == 1)) {
					adjustStrength = false;
					adjustBrush = false;
				}
				
				if (e.type == EventType.ScrollWheel) {
					// Scrolling 100 units changes strength by 1.
					strength = Mathf.Clamp(strength - e.delta.y/100, 0.01f, maxStrength);
				}
			}
		}
		
		// adjust brush on value lock
		if(adjustBrush) {
			// While locked, the ray keeps using the point where adjusting began, so the brush
			// stays put while the mouse moves.
			mousePos = oldMousePos;
			if (adjustStrength) {
				// Moving up or right raises strength; crossing the whole screen height adds 1.
				strength += mouseDelta.y / Screen.height + mouseDelta.x / Screen.width;
			} else if (adjustFlow) {
				airBrushFlow += mouseDelta.y / Screen.height + mouseDelta.x / Screen.width;
			} else {
				// Growth is proportional to the current radius: moving right by a tenth of the
				// screen width turns 20 into 22.
				radius += (mouseDelta.y / Screen.height + mouseDelta.x / Screen.width) * radius * brushSizeMod;
			}
		} else {
			mousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y,0);
		}
		
		#region VertexPaintOnMesh
		// The ray and hit are reused below for painting, cursor placement and zoom targeting.
		Ray ray = Camera.main.ScreenPointToRay(mousePos);
		
		// Acts only on a mesh hit to the right of the GUI strip, which is Screen.width -
		// Screen.height pixels wide.
		if(Physics.Raycast(ray,out hit) && !pieMenuColor && e.mousePosition.x > Screen.width - Screen.height) { 
			#region Vertex Paint Main
			Vector3 pos = hit.point; 
			Vector3 n = hit.normal;
			
			
			// Holding Alt hides the brush and turns scroll and left-drag into camera controls.
			if (e.alt) {
				hideBrush = true;
				cursor.renderer.enabled = false;
				cursorStrength.renderer.enabled = false;
				arrowsPinchInflate.localScale = Vector3.zero;
				arrowsVortexCW.localScale = Vector3.zero;
				arrowsVortexCCW.localScale = Vector3.zero;
				if (e.type == EventType.ScrollWheel) {
					// Only the targets change here; Update clamps and eases toward them.
					camZoom += e.delta.y;
					
					if (e.delta.y < 0) {
						// zoom in
						if (camZoom > 10) {
							// Zooming in pulls the camera 10% toward the point under the cursor,
							// keeping its height.
							Vector3 targetPosition = hit.point;
							targetPosition.y = camPos.y;
							camPos = Vector3.Lerp (camPos, targetPosition, 0.1f);
						}
					} else {
						if (camZoom < 50) {
							// Zooming out eases the position back toward its start.
							camPos = Vector3.Lerp(camPos, origCamPos, 0.1f);
						}
					}
				}
				if (e.type == EventType.MouseDrag && e.button == 0) {
					// Pan speed is scaled by orthographic size over 50, so dragging moves the view
					// less when zoomed in.
					camPos += new Vector3(-e.delta.x * Time.deltaTime*camDragMul * (Camera.main.orthographicSize/50), 0, e.delta.y * Time.deltaTime*camDragMul * (Camera.main.orthographicSize/50)) ;
				}
			} else {
				hideBrush = false;
				// R sets the targets back to the starting view, and Update eases there.
				if (e.isKey && e.type == EventType.keyUp  && e.keyCode == KeyCode.R) {
					
					camZoom = origCamZoom;
					camPos = origCamPos;
						
				}
				
				// Switch tools
				if (e.isKey && e.type == EventType.keyUp  && e.keyCode == KeyCode.Alpha1) {
					// Keys 1 to 3 pick the brush; 2 and 3 turn on airbrush so they keep painting
					// while the mouse is held still.
					brush = brushes.Normal;
					airBrush = false;
				}
				if (e.isKey && e.type == EventType.keyUp  && e.keyCode == KeyCode.Alpha2) {
					brush = brushes.PinchInflate;
					airBrush = true;
				}
				if (e.isKey && e.type == EventType.keyUp  && e.keyCode == KeyCode.Alpha3) {
					brush = brushes.Vortex;
					airBrush = true;
				}
				
				// Shown again whenever the cursor is over the mesh without Alt.
				cursor.renderer.enabled = true;
				cursorStrength.renderer.enabled = true;


				// hotkey for color pie menu
				if (e.isKey && e.type == EventType.keyDown  && e.keyCode == KeyCode.X && !pieMenuColor && modeType == modeTypes.VertexPaint) {
					pieMenuColorTime = Time.time;
					oldColor = vColor;
					oldMousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y,0);
					pieMenuColor = true;
				} 
				// Hotkey for color pie menu
				if (e.isKey && e.type == EventType.keyUp  && e.keyCode == KeyCode.X) {
					// In flow-map mode, releasing X toggles erase mode.
					if (modeType == modeTypes.VertexPaint) {
						if (Time.time - pieMenuColorTime < 0.2) {
							SwapColors();
						}
					} else if (modeType == modeTypes.FlowMapPaint) {
						eraseFlow = !eraseFlow;
					}
					pieMenuColor = false;
					
				}
			
				// ADJUST BRUSH FLOW
				
				if (e.isKey && e.type == EventType.keyDown  && e.keyCode == KeyCode.F && !adjustBrush) {
					// In flow-map mode, pressing F toggles the flow-line preview.
					if (modeType == modeTypes.VertexPaint) {
							
						airBrushTime = Time.time;
						adjustFlow = true;
						adjustBrush = true;
						oldMousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y,0);
					} else if (modeType == modeTypes.FlowMapPaint) {
						previewFlowNormals = !previewFlowNormals;
					}

				} else if (e.isKey && e.type == EventType.keyUp  && e.keyCode == KeyCode.F) {
					// Releasing F also clears both lock flags.
					if (Time.time - airBrushTime < 0.2) {
						airBrush = !airBrush;
					}
						adjustFlow = false;
						adjustBrush = false;

				}
				
				// ADJUST RADIUS
				if (e.isKey && e.type == EventType.keyDown  && e.keyCode == KeyCode.A && !adjustBrush) {
					// A locks the brush and resizes it while held, unless another adjustment is
					// already running.
					adjustBrush = true;
					oldMousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y,0);
				} else if (e.isKey && e.type == EventType.keyUp  && e.keyCode == KeyCode.A) {
					adjustBrush = false;
				}
				
				// ADJUST BRUSH STRENGTH
				if (e.isKey && e.type == EventType.keyDown  && e.keyCode == KeyCode.S && !adjustStrength && !adjustBrush) {
					// S locks the brush for strength adjustment while held.
					adjustStrength = true;
					adjustBrush = true;
					oldMousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y,0);
				} else if (e.isKey && e.type == EventType.keyUp  && e.keyCode == KeyCode.S) {
					adjustStrength = false;
					adjustBrush = false;
				}
				
				// Hotkey for toggling vertex color preview
				if (e.isKey && e.type == EventType.keyUp  && e.keyCode == KeyCode.C) {
					// C toggles the vertex-color preview that OnGUI applies.
					previewVertexColors = !previewVertexColors;
				}
				
				// The cursor's scale is the diameter, radius * 2.
				cursor.position = pos;
				cursor.localScale = Vector3.one * radius*2;
				
				// Magenta marks erase mode.
				cursor.renderer.sharedMaterial.color = eraseFlow ? Color.magenta : Color.white;
			
				// cursor for strength
				cursorStrength.position = pos;
				cursorStrength.localScale = cursor.localScale*strength;
			
				// start painting so as to not mess up adjusting radius
			
			
				if(e.isMouse && e.button == 0) {
					if ( e.type == EventType.MouseDown || e.type == EventType.MouseDrag) {

						if (e.type == EventType.MouseDown) {
							// A new stroke resets the drag history, so offsets from the last
							// stroke do not leak in, and snapshots colors for undo.
							lastPos = pos;
							for (int i = 0; i < delta.Length; i ++) {
								delta[i] = Vector3.zero;
							}
							RegisterUndo();
						}
						// airbrush
						if (airBrush) {
							// airbushing
							airBrushActive = true;
							timer = Time.time;
						}
						
						// otherwise just paint
						if (e.type != EventType.MouseDown || modeType == modeTypes.VertexPaint) {
							// In flow-map mode the MouseDown itself does not paint; with delta
							// just zeroed, avg would be 0.5,0.5 and the brush would flatten flow
							// to neutral.
							PaintVertices(pos, n, strength, radius);
						}
					}
				}
				
				if (airBrushActive) {
					
					// Repaints at intervals of (1 - airBrushFlow) * 0.05 s; at the default flow of
					// 0.1 that is every 0.045 s, as long as GUI events keep arriving.
					if (Time.time - timer > ((1 - airBrushFlow)*.05f)) {
						PaintVertices(pos, n, strength, radius);
						timer = Time.time;
					}
				
				}
			}
			// End Paint
			#endregion
		} else {
			// Off the mesh or over the GUI strip, the cursor and arrows are hidden.
			hideBrush = true;
			cursor.renderer.enabled = false;
			cursorStrength.renderer.enabled = false;
			arrowsPinchInflate.localScale = Vector3.zero;
			arrowsVortexCW.localScale = Vector3.zero;
			arrowsVortexCCW.localScale = Vector3.zero;
		}
		
		if (e.isMouse && e.button == 0 && e.type == EventType.MouseUp) {
			// Releasing the left button ends airbrushing even when the cursor is off the mesh.
			airBrushActive = false;
		}
		
	
		
		#endregion
		
		
		if (e.shift) {
			// pinch is updated after painting, so this event's paint used the value from the event
			// before.
			pinch = true;
		} else {
			pinch = false;
		}
		if (e.control) {
			
			// Ctrl-Z on key down steps back one snapshot.
			if (e.type == EventType.keyDown && e.keyCode == KeyCode.Z) {
				PerformUndo();
			}
		
		}
	}
	#endregion
	
	// Convert a screen point to world space
	protected Vector3 ScreenToWorld(Vector3 pos) {
		return Camera.main.ScreenToWorldPoint(pos);
	}
	
	// Convert a vector to 3D world space
	protected Vector3 ViewToWorld(Vector3 pos) {
		// The input is in viewport coordinates, 0 to 1 across the view, with z as the distance
		// from the camera.
		return Camera.main.ViewportToWorldPoint(pos);
	}
	
	
	private void EyeDropper() {
	}
	
	#region Mesh Baker
	IEnumerator BakeTexture(string filePath) {
		// rtCam is enabled only while baking, and the first yield waits for the frame in which
		// OnGUI swapped in the vertex-color material.
		rtCam.enabled = true;
		
		yield return new WaitForEndOfFrame();
		
		// Turns the stored exponents into pixel sizes: 10 gives 1024.
		int w = (int)Mathf.Pow(2,bakeWidth);
		int h = (int)Mathf.Pow(2,bakeHeight);
		
		Texture2D tex = new Texture2D(w, h);
		
		if (rtCam.targetTexture != null) {
			
			// Releases the previous target before replacing it.
			rtCam.targetTexture.Release();
		}
		
		rtCam.targetTexture = new RenderTexture(w, h, 0);
		
		rtCam.Render();
		RenderTexture.active = rtCam.targetTexture;
		// ReadPixels reads from the active render texture, which is why rtCam's target is made
		// active first.
		tex.ReadPixels(new Rect(0,0, w, h), 0,0);
		tex.Apply();
		
		yield return 0;

		byte[] bytes = tex.EncodeToPNG();
		
		// File.WriteAllBytes overwrites any existing file of that name.
		File.WriteAllBytes (filePath, bytes);
		
		DestroyImmediate (tex);
		
		// Clearing bake lets OnGUI restore the original material and allows another bake.
		bake = false;
		
		rtCam.enabled = false;
	}
	
	#endregion
	
	
	
	#region Version Checker
	IEnumerator VersionCheck() {
		WWW www = new WWW(versionURL);
		yield return www;
		
		// The fetched text is split on dots and compared with versionNumber to decide needUpdate.
		latestVersionNumber = www.text;
		string [] latestVersion = latestVersionNumber.Split(new char[]{'.'});
		string [] currentVersion = versionNumber.Split(new char[]{'.'});
		if (latestVersion.Length > currentVersion.Length) {
			needUpdate = true;
		} else {
			for (int i = 0; i < Mathf.Min(latestVersion.Length, currentVersion.Length) - 1; i ++) {
				if (int.Parse (latestVersion[i]) > int.Parse (currentVersion[i])) {
					needUpdate=true;
				}
			}
		}
	}
	#endregion
	
	private Texture2D LoadUserTexture(string texPath) {
		// The 4x4 size is replaced by the image's own size when LoadImage decodes the file.
		byte[] imageData = File.ReadAllBytes (texPath);
		Texture2D image = new Texture2D(4,4);
		image.LoadImage(imageData);
		
		return image;
	}
	
	private void ClearFlowMap() {
		// Builds a new array with one entry per vertex, replacing any existing colors.
		Color[] c = new Color[meshFilter.mesh.vertices.Length];
		
		for (int i = 0; i < c.Length; i ++) {
			// 0.5 in red and green is zero flow once mapped to [-1,1]; blue is 0 and alpha is 1.
			c[i] = new Color(0.5f,0.5f,0,1);
		}
		meshFilter.mesh.colors = c;
	}
	
	#region Variables
	private float overlayAlpha;
	
	// vertex color material
	public Material vertexColorMat;
	
	// helper
	private Material oldMat;
	
	// flow map material
	public Material mat;
	
	/// <summary>
	/// Also used to find the readme, which is looked for next to this folder.
	/// </summary>
	private string path;
	private string bakedTextureFilename;
	
	private string userTexturePath;
	
	private string overlayTexturePath;
	
	// tiling of texture
	private int tiling;
	
	// bake the baby
	private bool bake;
	
	// swap material
	private bool swapMat;
	
	// Update business
	private string versionNumber = "0.9.1";
	private string versionURL = "http://flowpainter.example/ToolsnStuff/FlowMapPainterVersion.txt";
	private string latestVersionNumber;
	private string updateURL = "http://flowpainter.example/?page_id=107";
	private bool needUpdate;
	
	// Overlay
	public Transform overlayObject;
	
	#region Texture Baking
	[SerializeField]
	private int bakeWidth;

	[SerializeField]
	private int bakeHeight;

	private bool squareBake = true;

	/// <summary>
	/// Camera whose render becomes the baked image; it is enabled only during BakeTexture.
	/// </summary>
	public Camera rtCam;
	#endregion
	
	#endregion
	
	#region FlowMap
	
	// vertex paint or flow map paint
	private enum modeTypes {
		VertexPaint,
		FlowMapPaint
	};
	/// <summary>
	/// Chooses the FlowMapPaint or VertexPaint branches; OnGUI sets FlowMapPaint on every pass.
	/// </summary>
	private modeTypes modeType;
	
	// normal, pinch & inflate, vortex
	enum brushes {
		Normal,
		PinchInflate,
		Vortex
	};
	brushes brush;
	
	// camera zoom
	private float camZoom;
	/// <summary>
	/// Targets that Update clamps and eases the main camera toward.
	/// </summary>
	private Vector3 camPos;
	private float origCamZoom;
	private Vector3 origCamPos;
	
	// preview stuff
	private bool previewFlowNormals;
	
	// scale of flow arrows
	private float flowLineScale = 2;
	/// <summary>
	/// Fixed y of each flow-line tip drawn by ShowFlowNormals.
	/// </summary>
	private float flowLineHeight = 0.1f;
	
	#region Vertex Position Modifications
	
	// arrows
	public Transform arrowsPinchInflate;
	public Transform arrowsVortexCW;
	public Transform arrowsVortexCCW;
	/// <summary>
	/// Set by EventChecking when the cursor is off the mesh or Alt is held; Update then leaves the
	/// arrow gizmos alone.
	/// </summary>
	bool hideBrush;
	
	// erase what was done by pinching etc
	private bool eraseFlow;
	
	// switched pinch icon for the pinch mode
	private bool pinch = true;
	#endregion
	#endregion
	
	// speed of camera drag
	private float camDragMul = 10;
	
}
