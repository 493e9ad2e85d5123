using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using StbImageSharp;
using UnityEngine;
using Xunit;

// the stand-in's state is static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// the painter played through the example as a user would; the view starts with world (x, z) at screen pixel (920 + 7.2x, 360 + 7.2z)
public class VertexPaintRealTimeTests {
	// plays the lines and returns what the program printed
	private static string Type(params string[] lines) {
		StringWriter output = new StringWriter();
		TextWriter stdout = Console.Out, stderr = Console.Error;
		Console.SetOut(output);
		Console.SetError(output);
		try {
			foreach (string line in lines) {
				Program.Play(line);
			}
		} finally {
			Console.SetOut(stdout);
			Console.SetError(stderr);
		}
		return output.ToString();
	}

	private static GameObject Plane { get { return GameObject.Find("Plane"); } }

	// the flow colour of the plane's vertex at world x, z
	private static Color At(int x, int z) {
		return Plane.GetComponent<MeshFilter>().mesh.colors[(z + 50) * 101 + x + 50];
	}

	private static string[] Shown(string output, string label) {
		return Regex.Matches(output, Regex.Escape(label) + "(.*)").Select(m => m.Groups[1].Value).ToArray();
	}

	// a left drag from world (-10, z) to (5, z)
	private static readonly string[] strokeRight = { "down 848 360", "drag 884 360", "drag 920 360", "drag 956 360", "up 956 360" };

	[Fact]
	public void StartClearsTheMapAndShowsThePanel() {
		Program.Start();
		string shown = Type("move 900 360", "show");
		Assert.All(Plane.GetComponent<MeshFilter>().mesh.colors, c => Assert.Equal(new Color(0.5f, 0.5f, 0, 1), c));
		Assert.StartsWith("Quick Help\n\tAlt +", shown);
		Assert.Contains("Paint Mode (Key 1,2,3): Directional\n[ ] Erase flow mode (X)\n", shown);
		Assert.Contains("[Clear flow map (flood fill)]", shown);
		Assert.Contains("[Bake to Texture]", shown);
		Assert.DoesNotContain("NEW VERSION", shown);
	}

	[Fact]
	public void DirectionalBrushFollowsTheDrag() {
		Program.Start();
		Type(strokeRight);
		Assert.True(At(0, 0).r > 0.51f);
		Assert.Equal(0.5f, At(0, 0).g, 4);
		Assert.Equal(0.5f, At(-10, 0).g, 4);
		Assert.Equal(0.5f, At(-40, -40).r);
		Assert.Equal(0.5f, At(30, 0).r);
	}

	// the brush held still at world (0, 0), then at (0, 25) with Shift
	private static void HoldBrush(string key) {
		Program.Start();
		Type("slider 1 1", "move 920 360", "key " + key, "down 920 360", "wait 10", "up 920 360",
			"move 920 540", "keydown LeftShift", "down 920 540", "wait 10", "up 920 540", "keyup LeftShift");
	}

	[Fact]
	public void PinchInflateBrushAirbrushesAwayFromTheCentreAndTowardsItWithShift() {
		HoldBrush("Alpha2");
		Assert.True(At(5, 0).r > 0.55f);
		Assert.True(At(-5, 0).r < 0.45f);
		Assert.True(At(0, 5).g > 0.55f);
		Assert.True(At(5, 25).r < 0.45f);
		Assert.True(At(0, 30).g < 0.45f);
		Assert.Equal(0.5f, At(30, 0).r);
		// let go over the panel, the brush stops too
		Type("down 920 360", "drag 400 360", "up 400 360", "move 1100 360", "wait 10");
		Assert.Equal(0.5f, At(30, 0).r);
	}

	[Fact]
	public void VortexBrushSwirlsTheOtherWayWithShift() {
		HoldBrush("Alpha3");
		Assert.True(At(0, 5).r > 0.55f);
		Assert.True(At(5, 0).g < 0.45f);
		Assert.True(At(0, 30).r < 0.45f);
		Assert.True(At(5, 25).g > 0.55f);
	}

	[Fact]
	public void EraseBringsTheFlowBackToTheCentre() {
		Program.Start();
		Type("slider 1 1");
		Type(strokeRight);
		float painted = At(0, 0).r;
		Assert.Contains("[x] Erase flow mode (X)", Type("move 920 360", "key X", "show"));
		Type(strokeRight);
		Assert.True(painted > 0.55f);
		Assert.True(Math.Abs(At(0, 0).r - 0.5f) < 0.01f);
	}

	[Fact]
	public void BrushSizeAndStrengthFollowTheirKeysAndStayInBounds() {
		Program.Start();
		// A held while the mouse moves; a middle drag past 50; the radius slider
		string radius = Type("move 600 10", "keydown A", "move 1270 710", "keyup A", "show",
			"move 600 10", "down 600 10 2", "drag 1270 710 2", "up 1270 710 2", "show", "slider 0 30", "show");
		Assert.Equal(new[] { "24.956596", "50", "30" }, Shown(radius, "Radius (Key A / MMB) : "));
		// a right drag past 1, the wheel below 0.05, S held while the mouse moves, the strength slider
		string strength = Type("down 600 10 1", "drag 1270 710 1", "up 1270 710 1", "show", "scroll 50", "show", "scroll 1000", "show",
			"move 600 10", "keydown S", "move 700 100", "keyup S", "show", "slider 1 0.5", "show");
		Assert.Equal(new[] { "1", "0.5", "0.05", "0.253125", "0.5" }, Shown(strength, "Strength (Key S/Scroll) : "));
	}

	[Fact]
	public void CtrlZUndoesStrokesNewestFirstAndTheClear() {
		Program.Start();
		Type("slider 1 1");
		Type(strokeRight);
		Type("down 848 504", "drag 884 504", "drag 920 504", "up 920 504");
		Assert.True(At(0, 20).r > 0.55f);
		Type("keydown LeftControl", "key Z");
		Assert.Equal(0.5f, At(0, 20).r);
		Assert.True(At(0, 0).r > 0.55f);
		Type("key Z", "keyup LeftControl");
		Assert.Equal(0.5f, At(0, 0).r);
		Type(strokeRight);
		Type("click Clear flow map");
		Assert.All(Plane.GetComponent<MeshFilter>().mesh.colors, c => Assert.Equal(0.5f, c.r));
		Type("keydown LeftControl", "key Z", "keyup LeftControl");
		Assert.True(At(0, 0).r > 0.55f);
	}

	[Fact]
	public void AltZoomsAndPansTheViewWithinBoundsAndRResetsIt() {
		Program.Start();
		Camera cam = Camera.main;
		// zoom in towards world (25, 25), then past the bound
		Type("move 1100 540", "keydown LeftAlt", "scroll -10", "wait 60");
		Assert.Equal(40, cam.orthographicSize, 1);
		Assert.True(cam.transform.position.x > 2 && cam.transform.position.z > 2);
		Type("scroll -100", "wait 60");
		Assert.Equal(10, cam.orthographicSize, 1);
		// drag right and down twice: the view pans left and up, stopping at 40
		Type("down 570 710", "drag 1270 10", "up 1270 10", "move 570 710", "down 570 710", "drag 1270 10", "up 1270 10", "wait 100");
		Assert.Equal(-40, cam.transform.position.x, 1);
		Assert.Equal(40, cam.transform.position.z, 1);
		Type("keyup LeftAlt", "key R", "wait 100");
		Assert.Equal(50, cam.orthographicSize, 1);
		Assert.Equal(0, cam.transform.position.x, 1);
		Assert.Equal(0, cam.transform.position.z, 1);
	}

	[Fact]
	public void PreviewKeysSwapTheVertexColourMaterialAndTickFlowLines() {
		Program.Start();
		Renderer renderer = Plane.GetComponent<Renderer>();
		Material original = renderer.sharedMaterial;
		Type("move 920 360", "key C");
		Assert.Same(Plane.GetComponent<VertexPaintRealTime>().vertexColorMat, renderer.sharedMaterial);
		Type("key C");
		Assert.Same(original, renderer.sharedMaterial);
		Assert.Contains("[x] Show Flow Lines (F)", Type("key F", "show"));
	}

	[Fact]
	public void BakeWritesThePaintedFlowToAPngInTheFolder() {
		string folder = Directory.CreateTempSubdirectory().FullName;
		Program.Start();
		Type("slider 1 1");
		Type(strokeRight);
		string output = Type("text 0 " + folder, "text 1 baked", "slider 2 8", "click Bake to Texture");
		Assert.Contains("OpenURL: " + folder, output);
		ImageResult png = ImageResult.FromMemory(File.ReadAllBytes(Path.Combine(folder, "baked.png")), ColorComponents.RedGreenBlueAlpha);
		Assert.Equal(256, png.Width);
		Assert.Equal(256, png.Height);
		// world (0, 0) at the centre, world (-40, 40) near the top left corner
		int centre = (128 * 256 + 128) * 4, corner = (26 * 256 + 26) * 4;
		Assert.True(png.Data[centre] > 140);
		Assert.InRange(png.Data[centre + 1], 127, 129);
		Assert.Equal(new byte[] { 128, 128, 0, 255 }, png.Data.Skip(corner).Take(4));
		Assert.Empty(Type("text 0 " + folder + "/missing", "click Bake to Texture", "wait 1"));
		Assert.Single(Directory.GetFiles(folder));
		Assert.NotSame(Plane.GetComponent<VertexPaintRealTime>().vertexColorMat, Plane.GetComponent<Renderer>().sharedMaterial);
		Directory.Delete(folder, true);
	}

	// an 8 x 2 png
	private static string WritePng() {
		string file = Path.GetTempFileName();
		File.WriteAllBytes(file, new Texture2D(8, 2).EncodeToPNG());
		return file;
	}

	[Fact]
	public void CustomTextureLoadsOntoThePlaneAndTilingStaysAWholeNumberFrom1To16() {
		Program.Start();
		string error = Type("click Load Custom Tiling Texture", "show");
		Assert.Contains("ArgumentException", error);
		Assert.Contains("[Load Custom Tiling Texture]", error);
		string file = WritePng();
		Renderer renderer = Plane.GetComponent<Renderer>();
		Type("text 2 " + file, "click Load Custom Tiling Texture");
		Assert.Equal(8, renderer.sharedMaterial.mainTexture.width);
		Assert.Equal(2, renderer.sharedMaterial.mainTexture.height);
		// the texture stays through the vertex colour preview, and one loaded under it shows after it
		Texture first = renderer.sharedMaterial.mainTexture;
		Type("move 920 360", "key C", "key C");
		Assert.Same(first, renderer.sharedMaterial.mainTexture);
		Type("key C", "click Load Custom Tiling Texture", "key C");
		Assert.NotSame(first, renderer.sharedMaterial.mainTexture);
		Assert.Equal(8, renderer.sharedMaterial.mainTexture.width);
		Assert.Contains("text 3: 4\n", Type("text 3 many", "show"));
		Assert.Contains("text 3: 16\n", Type("text 3 40", "show"));
		File.Delete(file);
	}

	[Fact]
	public void OverlayTextureLoadsAndShowsItsOpacitySlider() {
		Program.Start();
		Assert.DoesNotContain("Overlay Texture Opacity", Type("show"));
		string file = WritePng();
		string shown = Type("text 4 " + file, "click Load Overlay Texture", "slider 3 0.25", "show");
		Assert.Equal(8, GameObject.Find("Overlay").GetComponent<Renderer>().sharedMaterial.mainTexture.width);
		Assert.Contains("Overlay Texture Opacity: 25\nslider 3: 0.25\n", shown);
		File.Delete(file);
	}

	// answers the version url through the framework's proxy setting, on this machine
	private static string StartWithVersionServed(string version) {
		TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
		proxy.Start();
		Task<string> answer = Task.Run(() => {
			using (TcpClient client = proxy.AcceptTcpClient()) {
				NetworkStream stream = client.GetStream();
				string request = new StreamReader(stream).ReadLine();
				byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + version.Length + "\r\nConnection: close\r\n\r\n" + version);
				stream.Write(response, 0, response.Length);
				return request;
			}
		});
		IWebProxy before = HttpClient.DefaultProxy;
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port);
		try {
			Program.Start();
		} finally {
			HttpClient.DefaultProxy = before;
			proxy.Stop();
		}
		Assert.StartsWith("GET http://flowpainter.example/ToolsnStuff/FlowMapPainterVersion.txt ", answer.Result);
		return Type("show", "click NEW VERSION");
	}

	[Fact]
	public void ANewerVersionShowsItsButtonThatOpensTheUpdatePage() {
		string output = StartWithVersionServed("1.0.0");
		Assert.Contains("[NEW VERSION (1.0.0) AVAILABLE.", output);
		Assert.Contains("OpenURL: http://flowpainter.example/?page_id=107?ref=Update", output);
		Assert.DoesNotContain("NEW VERSION", StartWithVersionServed("0.9.1"));
	}

	[Fact]
	public void FeedbackAndHelpOpenTheMailLinkAndTheReadme() {
		Program.Start();
		string output = Type("click Feedback", "click ?");
		Assert.Contains("OpenURL: mailto:support@flowpainter.example?Subject=FlowMap%20Painter%20Feedback/Support\n", output);
		Assert.Contains("OpenURL: " + Path.GetDirectoryName(Application.dataPath) + "/readme.txt\n", output);
	}

	[Fact]
	public void OverTheGuiPanelNothingPaintsAndOnlyCtrlZActs() {
		Program.Start();
		Transform cursor = GameObject.Find("Cursor").transform;
		Type("slider 1 1", "move 920 360");
		Assert.True(cursor.renderer.enabled);
		Type(strokeRight);
		// zoomed in, the plane lies under the panel too
		Type("keydown LeftAlt", "scroll -100", "keyup LeftAlt", "wait 60", "move 500 360");
		Assert.False(cursor.renderer.enabled);
		Type("down 500 360", "drag 540 300", "drag 550 200", "up 550 200", "key X", "key Alpha2", "key C", "key R", "wait 60");
		Assert.Equal(10, Camera.main.orthographicSize, 1);
		Assert.Contains("Paint Mode (Key 1,2,3): Directional\n[ ] Erase flow mode (X)\n", Type("show"));
		Assert.Equal(0.5f, At(-15, -5).r);
		Assert.True(At(0, 0).r > 0.55f);
		Type("keydown LeftControl", "key Z", "keyup LeftControl");
		Assert.Equal(0.5f, At(0, 0).r);
	}
}
