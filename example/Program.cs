// Does the host's part for the UTCI/PET legend component: each argument is one probe,
// "AIR,RH,WIND,MRT" (°C, %, m/s, °C); with --actual the legend is then scaled to the values
// through the component's menu.
using System.Globalization;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Radiance;
using Radiance.CMP;
using Rhino.Geometry;

// "--actual" may stand anywhere among the arguments; the rest keep their order, so probes[i] pairs
// with values[i] below.
bool actual = args.Contains("--actual");
var probes = args.Where(arg => arg != "--actual").ToList();
var values = new List<double>();
foreach (string probe in probes)
{
    var parts = probe.Split(',');
    var numbers = new double[parts.Length];
    // Each part fills numbers[i] as All walks the parse results, using the invariant culture, so
    // "20.5,50,1,25" parses the same under any locale.
    if (parts.Length != 4 || !parts.Select((part, i) => double.TryParse(part, NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i])).All(ok => ok))
    {
        Console.Error.WriteLine($"'{probe}' is not AIR,RH,WIND,MRT.");
        return 1;
    }
    // The arguments go to Utci.CalcCorrectBounds in the order air, humidity, wind, MRT.
    values.Add(Utci.CalcCorrectBounds(numbers[0], numbers[1], numbers[2], numbers[3]));
}
// With only "--actual" or no arguments at all, there is nothing to show.
if (values.Count == 0)
{
    Console.Error.WriteLine("usage: Example [--actual] AIR,RH,WIND,MRT ...");
    return 1;
}

var component = new UtciLegendCMP();
// Adding the component to the document calls its AddedToDocument before any input is set.
new GH_Document().AddObject(component, false);
component.Params.Input[0].VolatileData.AddRange(values.Cast<object>());
// Input 8 gets one point per value, spaced 3 apart on x: value i sits at (3i, 0, 0).
component.Params.Input[8].VolatileData.AddRange(values.Select((_, i) => (object)new Point3d(i * 3, 0, 0)));
// Clears the outputs and messages and solves once with the inputs set above.
component.ExpireSolution(true);
if (actual)
{
    var menu = new ToolStripDropDown();
    component.AppendMenuItems(menu);
    // First throws if the menu has no item with exactly this text; the outputs read below are
    // whatever the click leaves.
    menu.Items.OfType<ToolStripMenuItem>().First(item => item.Text == "Scale legend to actual values").PerformClick();
}

var colors = component.Params.Output[0].VolatileData.Cast<System.Drawing.Color>().ToList();
var categories = component.Params.Output[1].VolatileData;
for (int i = 0; i < values.Count; i++)
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: UTCI {1:0.0} °C, {2}, colour {3},{4},{5}",
        probes[i], values[i], categories[i], colors[i].R, colors[i].G, colors[i].B));
// Line breaks inside each label become spaces, so all labels print on one line.
Console.WriteLine("Labels: " + string.Join(" | ", component.Params.Output[4].VolatileData.Select(label => label.ToString()!.Replace('\n', ' '))));
Console.WriteLine("Message: " + component.Message);
var mesh = component.Params.Output[5].VolatileData.OfType<Mesh>().FirstOrDefault();
Console.WriteLine(mesh == null ? "UTCI Mesh: none" : $"UTCI Mesh: {mesh.Vertices.Count} vertices, {mesh.Faces.Count} faces");
// Messages are printed by level in enum order: Remark, Warning, then Error.
foreach (var level in Enum.GetValues<GH_RuntimeMessageLevel>())
    foreach (string message in component.RuntimeMessages(level))
        Console.WriteLine($"{level}: {message}");
return 0;
