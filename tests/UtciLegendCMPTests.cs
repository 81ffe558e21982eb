/*
 * Drives the UtciLegendCMP Grasshopper component the way the host does: the component is added to
 * a new document, its inputs are filled by index, and ExpireSolution(true) solves it before the
 * outputs are read by index. The tests cover colours and category names for UTCI and the PET
 * variants, the legend mesh and its place under a ground mesh, sensor disks, and per-vertex or
 * per-face mesh colouring. They also cover metric validation errors and the context-menu scale
 * mode, including its round trip through an archive chunk.
 */
using System.Drawing;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Radiance.CMP;
using Rhino.Geometry;
using Xunit;

public class UtciLegendCMPTests
{
    // Makes the component in a document, sets inputs by index, and solves, as the host does.
    static UtciLegendCMP Solve(params (int Input, object[] Data)[] inputs)
    {
        var component = new UtciLegendCMP();
        // The component must join a document before it solves; joining also switches the metric
        // input to list access, as a later test shows.
        new GH_Document().AddObject(component, false);
        // Inputs that are not listed stay empty, so each test sees the component's defaults for
        // them.
        foreach (var (input, data) in inputs) component.Params.Input[input].VolatileData.AddRange(data);
        // Passing true recomputes at once, so the outputs are filled by the time the helper
        // returns.
        component.ExpireSolution(true);
        return component;
    }

    /// <summary>
    /// In these tests, output 0 holds colours, 1 category names, 2 the legend mesh, 4 the label
    /// strings with the title first, 5 the coloured result mesh and 6 the text entities.
    /// </summary>
    static List<object> Output(UtciLegendCMP component, int index) => component.Params.Output[index].VolatileData;

    /// <summary>
    /// Boxes the doubles as objects so they can be added to volatile data.
    /// </summary>
    static object[] Values(params double[] values) => values.Cast<object>().ToArray();

    /// <summary>
    /// Points 3 units apart along x, one for each value.
    /// </summary>
    static object[] Points(int count) => Enumerable.Range(0, count).Select(i => (object)new Point3d(i * 3, 0, 0)).ToArray();

    static ToolStripMenuItem ScaleItem(UtciLegendCMP component)
    {
        var menu = new ToolStripDropDown();
        component.AppendMenuItems(menu);
        // Single throws if the item is missing or appears twice, so a change to the menu text
        // fails these tests.
        return menu.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == "Scale legend to actual values");
    }

    [Fact]
    public void UtciLegendWithSensorDisks()
    {
        // Three values at three points: 20 in the no-stress band, 41.7 in very strong heat stress,
        // and NaN as invalid.
        var component = Solve((0, Values(20, 41.7, double.NaN)), (8, Points(3)));

        Assert.Equal("Comfort bins", component.Message);
        // Smooth by default: 20 lies 2.5 of 11.5 from the no-stress anchor toward moderate heat.
        Assert.Equal(new[] { Color.FromArgb(255, 248, 181), Color.FromArgb(0, 128, 128, 128) },
            Output(component, 0).Cast<Color>().Where((_, i) => i != 1));
        Assert.Equal(new object[] { "no thermal stress", "very strong heat stress", "invalid value" }, Output(component, 1));
        var legend = (Mesh)Assert.Single(Output(component, 2));
        // Ten legend faces, one per UTCI band, and eleven items on output 3.
        Assert.Equal(10, legend.Faces.Count);
        Assert.Equal(11, Output(component, 3).Count);
        Assert.Equal("UTCI", Output(component, 4)[0]);
        Assert.Equal("9 to 26°C\nNo thermal\nStress", Output(component, 4)[6]);
        // One 16-segment disk per finite value.
        var disks = (Mesh)Assert.Single(Output(component, 5));
        // NaN gets no disk: two 16-segment disks have 2 × 17 vertices (the centre plus 16 rim
        // points) and 2 × 16 faces.
        Assert.Equal(34, disks.Vertices.Count);
        Assert.Equal(32, disks.Faces.Count);
        var texts = Output(component, 6).Cast<TextEntity>().ToList();
        Assert.Equal(11, texts.Count);
        Assert.Equal("UTCI", texts[0].PlainText);
        // The title text is twice the height of a band label.
        Assert.Equal(2 * texts[1].TextHeight, texts[0].TextHeight, 9);
        Assert.Empty(component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
    }

    [Fact]
    public void PetVariantsMoveTheCategoryEdges()
    {
        // Input 6 is false here instead of the smooth default, so 25 takes its band colour.
        // Temperate PET puts 18 in no thermal stress and 17.99 below it.
        var temperate = Solve((0, Values(25, 23, 18, 17.99)), (6, new object[] { false }), (10, new object[] { "PET (Temperate)" }));
        Assert.Equal(new object[] { "slight heat stress", "no thermal stress", "no thermal stress", "slight cold stress" }, Output(temperate, 1));
        Assert.Equal(Color.FromArgb(254, 224, 144), Output(temperate, 0)[0]);
        // PET has nine bands, so the legend has nine faces and ten labels, including the title.
        Assert.Equal(10, Output(temperate, 4).Count);
        Assert.Equal("PET", Output(temperate, 4)[0]);
        Assert.Equal(9, ((Mesh)Output(temperate, 2)[0]).Faces.Count);

        // With the humid edges, 25 already counts as slight cold stress.
        var humid = Solve((0, Values(25)), (10, new object[] { "PET (Humid)" }));
        Assert.Equal("slight cold stress", Assert.Single(Output(humid, 1)));
        Assert.Equal("< 14°C\nExtreme\nCold stress", Output(humid, 4)[1]);
    }

    [Fact]
    public void MeshIsColouredPerVertexOrGetsDisksPerFace()
    {
        var source = new Mesh();
        source.Vertices.Add(0, 0, 0); source.Vertices.Add(4, 0, 0); source.Vertices.Add(4, 4, 0); source.Vertices.Add(0, 4, 0);
        source.Faces.AddFace(0, 1, 2, 3);

        // Four values on a four-vertex mesh colour it per vertex.
        var perVertex = (Mesh)Output(Solve((0, Values(0, 10, 20, 30)), (3, new object[] { source })), 5)[0];
        Assert.Equal(4, perVertex.VertexColors.Count);

        // One value for one face, with input 7 set to 1, gives a disk of radius 1 centred on the
        // face at (2, 2, 0): 16 rim points plus the centre make 17 vertices.
        var perFace = (Mesh)Output(Solve((0, Values(20)), (3, new object[] { source }), (7, Values(1))), 5)[0];
        Assert.Equal(17, perFace.Vertices.Count);
        Assert.Equal(new Point3d(2, 2, 0), new Point3d(perFace.Vertices[0]));
        Assert.Equal(1, perFace.GetBoundingBox(true).Max.X - 2, 6);

        // Two values match neither the one face nor the four vertices, so output 5 stays empty
        // while the legend is still drawn.
        var unmapped = Solve((0, Values(20, 21)), (3, new object[] { source }));
        Assert.Equal("UTCI has 2 values, but Mesh has 1 faces and 4 vertices. Provide one value per face or per vertex.",
            Assert.Single(unmapped.RuntimeMessages(GH_RuntimeMessageLevel.Warning)));
        Assert.Empty(Output(unmapped, 5));
        Assert.Single(Output(unmapped, 2));
        // Without points or a mesh the values cannot be placed, which gives the connect warning.
        Assert.Equal("Connect Sensor Points (one per UTCI value) or a matching Mesh.",
            Assert.Single(Solve((0, Values(20))).RuntimeMessages(GH_RuntimeMessageLevel.Warning)));
    }

    [Fact]
    public void LegendSitsUnderTheGround()
    {
        var ground = new Mesh();
        ground.Vertices.Add(0, 0, 3); ground.Vertices.Add(100, 0, 3); ground.Vertices.Add(100, 50, 3);
        ground.Faces.AddFace(0, 1, 2);

        var legend = (Mesh)Output(Solve((0, Values(20)), (4, new object[] { ground })), 2)[0];

        // Ten blocks of twice the size (2) side by side, centred on x = 50, the top edge the
        // offset (5) below the ground.
        var box = legend.GetBoundingBox(true);
        // Ten blocks 4 wide span 40, from 30 to 70 around the ground centre x = 50. The top sits
        // at y = 0 - 5, the legend is 2.6 deep, and it keeps the ground's z of 3.
        Assert.Equal(new Point3d(30, -7.6, 3), box.Min);
        Assert.Equal(new Point3d(70, -5, 3), box.Max);
    }

    [Fact]
    public void MetricErrorsStopTheSolve()
    {
        // UTCI and PET (Humid) together count as mixed metrics, and the error leaves every output
        // empty.
        var mixed = Solve((0, Values(20)), (10, new object[] { "UTCI", " ", "PET (Humid)" }));
        Assert.Equal("Metric contains more than one metric type. Connect values from one Thermal Comfort metric.",
            Assert.Single(mixed.RuntimeMessages(GH_RuntimeMessageLevel.Error)));
        Assert.All(mixed.Params.Output, output => Assert.Empty(output.VolatileData));

        var unsupported = Solve((0, Values(20)), (10, new object[] { "WBGT" }));
        Assert.Equal("Unsupported metric 'WBGT'. Connect UTCI or PET Metric Type from Thermal Comfort.",
            Assert.Single(unsupported.RuntimeMessages(GH_RuntimeMessageLevel.Error)));

        // Case does not matter in the metric name: 'utci' and 'UTCI' count as one type.
        Assert.Empty(Solve((0, Values(20)), (8, Points(1)), (10, new object[] { "utci", "UTCI" })).RuntimeMessages(GH_RuntimeMessageLevel.Error));
    }

    [Fact]
    public void ScaleToActualValuesFromTheMenu()
    {
        var component = Solve((0, Values(20, 30)), (8, Points(2)));
        var item = ScaleItem(component);
        Assert.False(item.Checked);
        // The item starts unchecked; clicking it switches the mode and solves again, as the new
        // message shows.
        item.PerformClick();

        Assert.Equal("Actual values", component.Message);
        var labels = Output(component, 4);
        Assert.Equal("UTCI [°C]", labels[0]);
        // In actual-value mode the labels run from the lowest value, 20, to the highest, 30, in
        // steps of 1.0, filling labels 1 to 11 after the unit title.
        Assert.Equal(new object[] { "20.0", "21.0", "30.0" }, new[] { labels[1], labels[2], labels[11] });
        Assert.Equal(Color.FromArgb(49, 54, 149), Output(component, 0)[0]);
        // The continuous ramp gives a 120-face legend instead of the 10 bin faces.
        Assert.Equal(120, ((Mesh)Output(component, 2)[0]).Faces.Count);
        Assert.True(ScaleItem(component).Checked);

        // The mode survives the document archive.
        var chunk = new GH_LooseChunk("component");
        // Writing and reading the chunk must carry the scale mode, because only the inputs are
        // refilled afterwards.
        Assert.True(component.Write(chunk));
        var restored = new UtciLegendCMP();
        Assert.True(restored.Read(chunk));
        restored.Params.Input[0].VolatileData.AddRange(Values(20, 30));
        restored.Params.Input[6].VolatileData.Add(false);
        restored.ExpireSolution(true);
        Assert.Equal("Actual values", restored.Message);
        // With input 6 false, the restored legend has 10 faces, though the message still reads
        // actual values.
        Assert.Equal(10, ((Mesh)Output(restored, 2)[0]).Faces.Count);

        // A second click turns the mode off again.
        ScaleItem(component).PerformClick();
        Assert.Equal("Comfort bins", component.Message);
    }

    [Fact]
    public void ScaleWithoutFiniteValuesKeepsTheBins()
    {
        // NaN alone gives no range, so the scale request falls back to the bins and adds a
        // warning.
        var component = Solve((0, Values(double.NaN)));
        ScaleItem(component).PerformClick();

        Assert.Equal("Comfort bins", component.Message);
        Assert.Contains("Scaling to actual values needs at least one finite value. Showing the thermal-stress bins instead.",
            component.RuntimeMessages(GH_RuntimeMessageLevel.Warning));
        Assert.Equal("UTCI", Output(component, 4)[0]);
        Assert.Equal(11, Output(component, 4).Count);
    }

    [Fact]
    public void AddingToADocumentSwitchesMetricToListAccess()
    {
        var component = new UtciLegendCMP();
        // Access is set to item before the component is added; adding must switch it back to list,
        // which the check for mixed metric entries needs.
        component.Params.Input[10].Access = GH_ParamAccess.item;
        new GH_Document().AddObject(component, false);
        Assert.Equal(GH_ParamAccess.list, component.Params.Input[10].Access);
    }

    [Fact]
    public void IconIsDrawnWhenNoneIsEmbedded()
    {
        // With no embedded icon, one is drawn: a transparent corner, the cold colour on the left
        // of row 10 and the hot colour on the right.
        using var icon = new UtciLegendCMP().Icon_24x24;
        Assert.Equal(new Size(24, 24), icon.Size);
        Assert.Equal(0, icon.GetPixel(0, 0).A);
        Assert.Equal(Color.FromArgb(49, 54, 149).ToArgb(), icon.GetPixel(3, 10).ToArgb());
        Assert.Equal(Color.FromArgb(165, 0, 38).ToArgb(), icon.GetPixel(21, 10).ToArgb());
    }
}
