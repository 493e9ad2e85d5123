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

// each job typed into the example as a user would; the view starts with world (x, z) at screen pixel (920 + 7.2x, 360 + 7.2z)
public class JobTests {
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
		Assert.Equal(0.5f, At(-40, -40).r);
		Assert.Equal(0.5f, At(30, 0).r);
	}

	[Fact]
	public void PinchInflateBrushAirbrushesAwayFromTheCentreAndTowardsItWithShift() {
		Program.Start();
		// held still at world (0, 0), then at (0, 25) with Shift
		Type("slider 1 1", "move 920 360", "key Alpha2", "down 920 360", "wait 10", "up 920 360",
			"move 920 540", "keydown LeftShift", "down 920 540", "wait 10", "up 920 540", "keyup LeftShift");
		Assert.True(At(5, 0).r > 0.55f);
		Assert.True(At(-5, 0).r < 0.45f);
		Assert.True(At(0, 5).g > 0.55f);
		Assert.True(At(5, 25).r < 0.45f);
		Assert.True(At(0, 30).g < 0.45f);
		Assert.Equal(0.5f, At(30, 0).r);
	}

	[Fact]
	public void VortexBrushSwirlsTheOtherWayWithShift() {
		Program.Start();
		Type("slider 1 1", "move 920 360", "key Alpha3", "down 920 360", "wait 10", "up 920 360",
			"move 920 540", "keydown LeftShift", "down 920 540", "wait 10", "up 920 540", "keyup LeftShift");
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
		// A held while the mouse moves; a middle drag past 50, then below 1; the radius slider
		string radius = Type("move 600 10", "keydown A", "move 1270 710", "keyup A", "show",
			"move 600 10", "down 600 10 2", "drag 1270 710 2", "up 1270 710 2", "show",
			"down 1270 710 2", "drag 600 10 2", "up 600 10 2", "show", "slider 0 30", "show");
		Assert.Equal(new[] { "24.956596", "50", "1", "30" }, Shown(radius, "Radius (Key A / MMB) : "));
		// a right drag past 1, the wheel below 0.05, S held while the mouse moves, the strength slider
		string strength = Type("down 600 10 1", "drag 1270 710 1", "up 1270 710 1", "show", "scroll 50", "show", "scroll 1000", "show",
			"move 600 10", "keydown S", "move 700 100", "keyup S", "show", "slider 1 0.5", "show");
		Assert.Equal(new[] { "1", "0.5", "0.05", "0.253125", "0.5" }, Shown(strength, "Strength (Key S/Scroll) : "));
	}
}
