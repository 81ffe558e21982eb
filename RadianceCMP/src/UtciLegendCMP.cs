/*
 * Turns a list of UTCI or PET values into thermal-stress categories and colors, draws a matching
 * legend bar with labels, and colors either a mesh or a set of disks with the same colors.
 * SolveInstance reads the inputs and resolves the metric into a LegendProfile through
 * TryGetProfile. It then colors each value, by its category or, when the menu toggle _showValues
 * is on, by its position between the data's minimum and maximum. The category bar or the value bar
 * is appended to one legend mesh together with parallel label points and texts. BuildColoredMesh
 * then picks sensor-point disks, per-vertex colors or per-face disks by comparing counts. The
 * toggle is the only instance state; Write and Read persist it, and the menu handler flips it and
 * re-solves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Rhino.Geometry;
using GH_IO.Serialization;
using Radiance.GUI;

namespace Radiance.CMP
{
    public sealed class UtciLegendCMP : GH_Component
    {
        /// <summary>
        /// Alpha is zero, so non-finite values come out fully transparent in the Colors output, in
        /// mesh vertex colors and from ContinuousColor.
        /// </summary>
        private static readonly System.Drawing.Color InvalidColor = System.Drawing.Color.FromArgb(0, 128, 128, 128);
        /// <summary>
        /// Ten UTCI category codes, coldest first; position i matches Colors[i] and UtciLabels[i],
        /// and ColorForCategory finds that position with Array.IndexOf.
        /// </summary>
        private static readonly int[] UtciCategories = { -5, -4, -3, -2, -1, 0, 1, 2, 3, 4 };
        /// <summary>
        /// Nine PET category codes from -4 to 4; position i matches PetColors[i] and the PET label
        /// arrays.
        /// </summary>
        private static readonly int[] PetCategories = { -4, -3, -2, -1, 0, 1, 2, 3, 4 };
        /// <summary>
        /// One color per UTCI category, ordered from the coldest category to the hottest; the
        /// fallback icon also draws them as stripes.
        /// </summary>
        private static readonly System.Drawing.Color[] Colors =
        {
            System.Drawing.Color.FromArgb(49, 54, 149), System.Drawing.Color.FromArgb(69, 117, 180),
            System.Drawing.Color.FromArgb(116, 173, 209), System.Drawing.Color.FromArgb(171, 217, 233),
            System.Drawing.Color.FromArgb(224, 243, 248), System.Drawing.Color.FromArgb(255, 255, 191),
            System.Drawing.Color.FromArgb(254, 224, 144), System.Drawing.Color.FromArgb(253, 174, 97),
            System.Drawing.Color.FromArgb(244, 109, 67), System.Drawing.Color.FromArgb(165, 0, 38)
        };
        /// <summary>
        /// Reuses Colors but skips index 4, so PET's neutral code 0 (position 4) gets Colors[5],
        /// the same color as UTCI's no-stress code 0 (also position 5).
        /// </summary>
        private static readonly System.Drawing.Color[] PetColors =
        {
            Colors[0], Colors[1], Colors[2], Colors[3], Colors[5], Colors[6], Colors[7], Colors[8], Colors[9]
        };
        /// <summary>
        /// Legend text per UTCI category, index-aligned with UtciCategories; each "\n" breaks a
        /// label into three lines of centered text.
        /// </summary>
        private static readonly string[] UtciLabels =
        {
            "< -40°C\nExtreme\nCold stress", "-40 to -27°C\nVery strong\nCold stress", "-27 to -13°C\nStrong\nCold stress",
            "-13 to 0°C\nModerate\nCold stress", "0 to 9°C\nSlight\nCold stress", "9 to 26°C\nNo thermal\nStress",
            "26 to 32°C\nModerate\nHeat stress", "32 to 38°C\nStrong\nHeat stress", "38 to 46°C\nVery strong\nHeat stress",
            ">= 46°C\nExtreme\nHeat stress"
        };
        /// <summary>
        /// The ranges here match the temperate edges in PetCategory (4, 8, 13 … 41), one label per
        /// PET code.
        /// </summary>
        private static readonly string[] PetTemperateLabels =
        {
            "< 4°C\nExtreme\nCold stress", "4 to 8°C\nStrong\nCold stress", "8 to 13°C\nModerate\nCold stress", "13 to 18°C\nSlight\nCold stress",
            "18 to 23°C\nNo thermal\nStress", "23 to 29°C\nSlight\nHeat stress", "29 to 35°C\nModerate\nHeat stress",
            "35 to 41°C\nStrong\nHeat stress", "> 41°C\nExtreme\nHeat stress"
        };
        /// <summary>
        /// The ranges here match the humid edges in PetCategory (14, 18 … 42).
        /// </summary>
        private static readonly string[] PetHumidLabels =
        {
            "< 14°C\nExtreme\nCold stress", "14 to 18°C\nStrong\nCold stress", "18 to 22°C\nModerate\nCold stress", "22 to 26°C\nSlight\nCold stress",
            "26 to 30°C\nNo thermal\nStress", "30 to 34°C\nSlight\nHeat stress", "34 to 38°C\nModerate\nHeat stress",
            "38 to 42°C\nStrong\nHeat stress", "> 42°C\nExtreme\nHeat stress"
        };

        // Per-component toggle: instead of the fixed thermal-stress bins, span the legend across the
        // given values' minimum and maximum (derived per solve, so it follows the connected dataset).
        private bool _showValues;

        // Metric-specific legend definition: value -> discrete stress category, plus the
        // category's label and its ordered category codes (low to high).
        private sealed class LegendProfile
        {
            /// <summary>
            /// Stores the arrays as given, without copying or checking them; TryGetProfile passes
            /// the shared static arrays, so nothing may write into a profile's arrays.
            /// </summary>
            public LegendProfile(int[] categories, string[] labels, System.Drawing.Color[] colors, string title, double[] anchors, Func<double, int> category, Func<int, string> categoryName)
            {
                Categories = categories;
                Labels = labels;
                Colors = colors;
                Title = title;
                Anchors = anchors;
                Category = category;
                CategoryName = categoryName;
            }
            /// <summary>
            /// Categories, Labels, Colors and Anchors must all have the same length, because
            /// ContinuousColor and the bar builders index them with one shared position.
            /// </summary>
            public int[] Categories { get; }
            public string[] Labels { get; }
            public System.Drawing.Color[] Colors { get; }
            public string Title { get; }

            // Values at which the continuous ramp reaches each category's color, low to high
            // (one per category).
            public double[] Anchors { get; }
            /// <summary>
            /// Maps a finite value to one of the codes in Categories; ColorForCategory turns any
            /// code it cannot find into the first color.
            /// </summary>
            public Func<double, int> Category { get; }
            /// <summary>
            /// Turns a category code into the text written to the Categories output.
            /// </summary>
            public Func<int, string> CategoryName { get; }
        }

        /// <summary>
        /// Registers the display name, nickname, description, tab and subcategory shown in the
        /// Grasshopper toolbar.
        /// </summary>
        public UtciLegendCMP() : base("UTCI/PET Legend", "UTCIPETLegend",
            "Color UTCI or PET values by the selected thermal-stress categories and create a matching legend.",
            "Eddy3D", "13 | Comfort")
        { }
        /// <summary>
        /// Grasshopper uses this fixed GUID to identify the component in saved definitions, so
        /// changing it detaches existing instances.
        /// </summary>
        public override Guid ComponentGuid => new Guid("D37A8E42-6F19-4B83-A5C1-9E2470BD3F62");
        public override GH_Exposure Exposure => GH_Exposure.tertiary;

        /// <summary>
        /// Adds a checkable menu item whose check mark reflects _showValues; clicking it flips the
        /// flag and calls ExpireSolution(true) so every output is rebuilt at once.
        /// </summary>
        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            Menu_AppendSeparator(menu);
            var toggle = Menu_AppendItem(menu, "Scale legend to actual values", delegate
            {
                _showValues = !_showValues;
                ExpireSolution(true);
            }, true, _showValues);
            toggle.ToolTipText = "Spread the palette across the minimum and maximum of the connected values and label the legend " +
                "with those numbers, instead of the fixed thermal-stress bins. Use it when a study sits inside one comfort category " +
                "and would otherwise render as a single flat color; colors are then no longer comparable between studies.";
        }

        /// <summary>
        /// Saves the toggle under "UtciLegendShowValues", the same key that Read looks up, next to
        /// the base component data.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            bool result = base.Write(writer);
            writer.SetBoolean("UtciLegendShowValues", _showValues);
            return result;
        }

        /// <summary>
        /// Restores the toggle only when the key exists, so a file without it keeps the default of
        /// false (bins).
        /// </summary>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            bool result = base.Read(reader);
            if (reader.ItemExists("UtciLegendShowValues"))
                _showValues = reader.GetBoolean("UtciLegendShowValues");
            return result;
        }

        /// <summary>
        /// When an eleventh input exists and is not list access, switches it to list access, which
        /// is what SolveInstance expects when it reads index 10 with GetDataList;
        /// OnParametersChanged tells Grasshopper that the parameter changed.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            if (Params.Input.Count > 10 && Params.Input[10].Access != GH_ParamAccess.list)
            {
                Params.Input[10].Access = GH_ParamAccess.list;
                Params.OnParametersChanged();
            }
        }

        /// <summary>
        /// Looks up a shared icon by the component name and draws one only when that lookup returns
        /// null.
        /// </summary>
        protected override System.Drawing.Bitmap Icon =>
            Eddy3DIcons.For(Name) ?? FallbackIcon();

        /// <summary>
        /// Draws ten 2-pixel stripes, one per Colors entry, inside a gray frame; stripe x runs 3 +
        /// 2·i, so stripe 9 covers pixels 21–22, within the frame spanning 2 to 22.
        /// </summary>
        private System.Drawing.Bitmap FallbackIcon()
        {
            var bitmap = new System.Drawing.Bitmap(24, 24);
            using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
            {
                graphics.Clear(System.Drawing.Color.Transparent);
                for (int category = 0; category < Colors.Length; category++)
                    using (var brush = new System.Drawing.SolidBrush(Colors[category]))
                        graphics.FillRectangle(brush, 3 + category * 2, 4, 2, 16);
                graphics.DrawRectangle(System.Drawing.Pens.DimGray, 2, 3, 20, 17);
                return bitmap;
            }
        }

        /// <summary>
        /// SolveInstance reads these inputs by index 0–10, so their order must not change; every
        /// input is optional, and the defaults here match the fallback locals there.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Values", "Values", "UTCI or PET values to categorize and color.", GH_ParamAccess.list);
            pManager[0].Optional = true;
            pManager.AddPlaneParameter("Plane", "Plane", "Legend base plane.", GH_ParamAccess.item, Plane.WorldXY);
            pManager[1].Optional = true;
            pManager.AddNumberParameter("Size", "Size", "Width of each legend color block.", GH_ParamAccess.item, 2.0);
            pManager[2].Optional = true;
            pManager.AddMeshParameter("Mesh", "Mesh", "Optional mesh to color with the UTCI values. Supports one value per face or per vertex.", GH_ParamAccess.item);
            pManager[3].Optional = true;
            pManager.AddGeometryParameter("Ground Surface", "Ground", "Optional ground geometry used to place the legend at its bottom center.", GH_ParamAccess.list);
            pManager[4].Optional = true;
            pManager.AddNumberParameter("Offset", "Offset", "Distance between the bottom edge of the ground bounding box and the legend.", GH_ParamAccess.item, 5.0);
            pManager[5].Optional = true;
            pManager.AddBooleanParameter("Smooth Colors", "Smooth", "Use a continuous UTCI color ramp. Face values remain unchanged; vertex-based inputs interpolate naturally across the mesh. When the legend is scaled to actual values (right-click), this blends the ramp instead of quantizing it into discrete bands.", GH_ParamAccess.item, true);
            pManager[6].Optional = true;
            pManager.AddNumberParameter("Circle Radius", "Radius", "Radius of each colored UTCI sensor disk.", GH_ParamAccess.item, 0.75);
            pManager[7].Optional = true;
            pManager.AddPointParameter("Sensor Points", "Points", "Optional UTCI sensor points. When their count matches UTCI, one colored disk is created per point; the Mesh face/vertex count does not need to match.", GH_ParamAccess.list);
            pManager[8].Optional = true;
            pManager.AddNumberParameter("Scale", "Scale", "Uniform scale factor for the legend bar, label spacing, and centered text.", GH_ParamAccess.item, 1.0);
            pManager[9].Optional = true;
            pManager.AddTextParameter("Metric", "Metric", "Metric Type from Thermal Comfort: UTCI, PET (Temperate), or PET (Humid).", GH_ParamAccess.list, "UTCI");
            pManager[10].Optional = true;
        }

        /// <summary>
        /// Output order 0–6 matches the indices used by the SetData calls at the end of
        /// SolveInstance.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddColourParameter("Colors", "Colors", "Color drawn for every input value: the thermal-stress category color, or the ramp color when the legend is scaled to actual values.", GH_ParamAccess.list);
            pManager.AddTextParameter("Categories", "Categories", "Thermal-stress category for every UTCI value.", GH_ParamAccess.list);
            pManager.AddMeshParameter("Legend Mesh", "LM", "Legend bar: one block per thermal-stress category, or a value ramp when scaled to actual values.", GH_ParamAccess.item);
            pManager.AddPointParameter("Label Points", "LP", "Text anchors for the metric title followed by each legend block or tick.", GH_ParamAccess.list);
            pManager.AddTextParameter("Labels", "Labels", "Metric title followed by its ranges and thermal-stress labels, or by its numeric ticks when scaled to actual values.", GH_ParamAccess.list);
            pManager.AddMeshParameter("UTCI Mesh", "Mesh", "Colored sensor disks for face-based UTCI data, or a colored mesh for vertex-based data.", GH_ParamAccess.item);
            pManager.AddGeometryParameter("Centered Labels", "Text", "Centered metric title and thermal-stress label text.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess da)
        {
            // Values may contain NaN or infinities; these are kept in place so that every output
            // list stays index-aligned with the input.
            var values = new List<double>();
            da.GetDataList(0, values);
            Plane plane = Plane.WorldXY;
            da.GetData(1, ref plane);
            double size = 2.0;
            da.GetData(2, ref size);
            // Size takes its absolute value and a floor of 0.001, so -3 becomes 3 and 0 becomes
            // 0.001; this keeps the legend blocks from collapsing.
            size = Math.Max(0.001, Math.Abs(size));
            Mesh sourceMesh = null;
            da.GetData(3, ref sourceMesh);
            var grounds = new List<GeometryBase>();
            da.GetDataList(4, grounds);
            double offset = 5.0;
            da.GetData(5, ref offset);
            // Unlike size, a negative offset is clamped to 0 rather than mirrored.
            offset = Math.Max(0.0, offset);

            bool smooth = true;
            da.GetData(6, ref smooth);
            double circleRadius = 0.75;
            da.GetData(7, ref circleRadius);
            // The disk radius is normalized the same way as size: absolute value, then a minimum
            // of 0.001.
            circleRadius = Math.Max(0.001, Math.Abs(circleRadius));
            var sensorPoints = new List<Point3d>();
            da.GetDataList(8, sensorPoints);
            double scale = 1.0;
            da.GetData(9, ref scale);
            // Scale multiplies size for the block width, the height, the label spacing and the
            // text height, so it gets the same positive floor.
            scale = Math.Max(0.001, Math.Abs(scale));
            var metrics = new List<string>();
            da.GetDataList(10, metrics);
            // The first non-blank Metric entry decides the metric, and "UTCI" is used when all
            // entries are blank or missing.
            string metric = metrics.Find(value => !string.IsNullOrWhiteSpace(value)) ?? "UTCI";
            // Any other non-blank entry that differs from the chosen one, ignoring case, stops the
            // solve with no outputs; ["UTCI","utci"] passes, while ["PET (Humid)","PET
            // (Temperate)"] fails.
            if (metrics.Exists(value => !string.IsNullOrWhiteSpace(value) && !value.Equals(metric, StringComparison.OrdinalIgnoreCase)))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Metric contains more than one metric type. Connect values from one Thermal Comfort metric.");
                return;
            }
            // Metric names TryGetProfile does not accept stop the solve with an error and no
            // outputs.
            if (!TryGetProfile(metric, out LegendProfile profile))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Unsupported metric '{metric}'. Connect UTCI or PET Metric Type from Thermal Comfort.");
                return;
            }

            // A local copy, so falling back to bins for this solve does not change the persisted
            // toggle.
            bool actualValues = _showValues;
            // This first range lookup only checks that at least one finite value exists; the
            // bounds it finds are thrown away.
            if (actualValues && !TryGetValueRange(values, out _, out _))
            {
                // Nothing finite to scale against - keep the bins rather than guess a range.
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Scaling to actual values needs at least one finite value. Showing the thermal-stress bins instead.");
                actualValues = false;
            }
            // Shows under the component which mode was actually used, which can differ from the
            // toggle after the fallback above.
            Message = actualValues ? "Actual values" : "Comfort bins";
            double rangeMin = 0.0;
            double rangeMax = 0.0;
            // Fills the range used for both value coloring and tick labels; the range may have
            // been widened by ±0.5 when all finite values are equal.
            if (actualValues) TryGetValueRange(values, out rangeMin, out rangeMax);

            // All three lists get exactly one entry per input value, including invalid ones, so
            // BuildColoredMesh can match colors to values, vertices or faces by index.
            var colors = new List<System.Drawing.Color>(values.Count);
            var categories = new List<string>(values.Count);
            var meshColors = new List<System.Drawing.Color>(values.Count);
            foreach (double value in values)
            {
                // Non-finite values skip categorization and get the transparent color and the text
                // "invalid value".
                if (!double.IsFinite(value))
                {
                    colors.Add(InvalidColor);
                    meshColors.Add(InvalidColor);
                    categories.Add("invalid value");
                    continue;
                }
                // The category is computed in both modes, so the Categories output reports stress
                // categories even when colors follow the value ramp.
                int category = profile.Category(value);
                categories.Add(profile.CategoryName(category));
                if (actualValues)
                {
                    // Colors by position within the data range; for example, with min 10 and max
                    // 30, the value 20 gives t = 0.5, and with ten discrete colors RampColor picks
                    // index 5.
                    var color = RampColor(Normalize(value, rangeMin, rangeMax), profile.Colors, smooth);
                    colors.Add(color);
                    meshColors.Add(color);
                }
                else
                {
                    var color = ColorForCategory(category, profile);
                    colors.Add(color);
                    // With Smooth on, mesh colors blend between the anchor colors; with it off,
                    // each value takes its flat category color. meshColors is what reaches the
                    // Colors output and the mesh.
                    meshColors.Add(smooth ? ContinuousColor(value, profile) : color);
                }
            }

            var legendMesh = new Mesh();
            var labelPoints = new List<Point3d>(profile.Categories.Length + 1);
            // With size 2 and scale 1, blocks are 4 wide and 2.6 tall, so the ten-block UTCI bar
            // is 40 wide.
            double scaledSize = size * scale;
            double blockWidth = scaledSize * 2.0;
            double legendHeight = scaledSize * 0.65 * 2.0;
            // The bar lays one color block per category end to end.
            double legendWidth = blockWidth * profile.Categories.Length;
            // Ground bounds come from the union of all non-null geometry; with none, the box stays
            // invalid and the Plane input is used unchanged.
            var bounds = BoundingBox.Empty;
            foreach (GeometryBase geometry in grounds)
                if (geometry != null) bounds.Union(geometry.GetBoundingBox(true));
            // Centers the bar under the ground with its top edge offset below the box; for a box
            // spanning X 0..100 and Y 0..50, a bar 40 wide, offset 5 and height 2.6 give the
            // origin (30, -7.6, minZ). The resulting plane is world-aligned and ignores the
            // orientation of the input plane.
            if (bounds.IsValid)
            {
                Point3d legendOrigin = new Point3d(bounds.Center.X - legendWidth * 0.5,
                    bounds.Min.Y - offset - legendHeight, bounds.Min.Z);
                plane = new Plane(legendOrigin, Vector3d.XAxis, Vector3d.YAxis);
            }
            // The unit is added only in value mode, where the ticks are temperatures rather than
            // category labels.
            string title = actualValues ? $"{profile.Title} [°C]" : profile.Title;
            // Both builders append quads to legendMesh and points to labelPoints, and return one
            // text per label point: 10 category labels for UTCI, or segments + 1 ticks (11 for
            // UTCI) in value mode.
            string[] ticks = actualValues
                ? BuildValueBar(legendMesh, labelPoints, plane, profile.Colors, smooth, blockWidth, legendHeight, scaledSize, rangeMin, rangeMax)
                : BuildCategoryBar(legendMesh, labelPoints, plane, profile, blockWidth, legendHeight, scaledSize);
            // Normals are computed once after all blocks are added; Compact then tidies the mesh
            // before output.
            legendMesh.Normals.ComputeNormals();
            legendMesh.Compact();

            // The title and the block labels as centered text.
            var textLabels = new List<TextEntity>(ticks.Length + 1);
            // Tick text is 0.56 × scaledSize tall, and the title is drawn at twice that height.
            double labelHeight = scaledSize * 0.28 * 2.0;
            // Places the title centered over the bar, 0.85 × scaledSize above its top edge.
            Point3d titlePosition = plane.PointAt(legendWidth * 0.5, legendHeight + scaledSize * 0.85);
            // Plane is a struct, so this copy can take a new origin without moving the legend
            // plane.
            var titlePlane = plane;
            titlePlane.Origin = titlePosition;
            textLabels.Add(new TextEntity
            {
                Plane = titlePlane,
                PlainText = title,
                TextHeight = labelHeight * 2.0,
                Justification = TextJustification.MiddleCenter
            });
            // ticks and labelPoints come from the same builder loop, so index i of one matches
            // index i of the other.
            for (int index = 0; index < ticks.Length; index++)
            {
                var labelPlane = plane;
                labelPlane.Origin = labelPoints[index];
                textLabels.Add(new TextEntity
                {
                    Plane = labelPlane,
                    PlainText = ticks[index],
                    TextHeight = labelHeight,
                    Justification = TextJustification.MiddleCenter
                });
            }

            // The Colors output takes meshColors, so in bins mode the Smooth setting also changes
            // these colors.
            da.SetDataList(0, meshColors);
            da.SetDataList(1, categories);
            da.SetData(2, legendMesh);
            // The title's point comes first, matching the title-first order of the Labels output
            // below, so points and texts pair by index.
            var allPoints = new List<Point3d>(labelPoints.Count + 1) { titlePosition };
            allPoints.AddRange(labelPoints);
            da.SetDataList(3, allPoints);
            var allLabels = new List<string>(ticks.Length + 1) { title };
            allLabels.AddRange(ticks);
            da.SetDataList(4, allLabels);
            // Colors the mesh or the disks with the same colors as the Colors output; on a count
            // mismatch this output is null and a warning follows, while the other outputs still
            // hold data.
            da.SetData(5, BuildColoredMesh(sourceMesh, sensorPoints, values, meshColors, circleRadius, out string coloringError));
            da.SetDataList(6, textLabels);
            if (coloringError != null) AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, coloringError);
        }

        // One block per thermal-stress category, each labelled with its range.
        private static string[] BuildCategoryBar(Mesh mesh, List<Point3d> labelPoints, Plane plane, LegendProfile profile, double blockWidth, double height, double scaledSize)
        {
            // Each category gets a flat quad (same color on both edges) at x = i × blockWidth, and
            // a label anchor centered under it, 0.7 × scaledSize below the bar.
            for (int category = 0; category < profile.Categories.Length; category++)
            {
                double left = category * blockWidth;
                AddBlock(mesh, plane, left, left + blockWidth, height, profile.Colors[category], profile.Colors[category]);
                labelPoints.Add(plane.PointAt(left + blockWidth * 0.5, -scaledSize * 0.7));
            }
            // Returns the shared static label array itself, not a copy.
            return profile.Labels;
        }

        // An unbroken value ramp with one tick per palette segment boundary. Smooth subdivides
        // each segment so the blended ramp looks continuous.
        private static string[] BuildValueBar(Mesh mesh, List<Point3d> labelPoints, Plane plane, System.Drawing.Color[] palette, bool smooth, double blockWidth, double height, double scaledSize, double min, double max)
        {
            // One segment per palette color, so the tick spacing matches the discrete bands
            // RampColor uses for values.
            int segments = palette.Length;
            double legendWidth = blockWidth * segments;

            // Smooth splits each segment into 12 blocks (120 for UTCI) whose edge colors come from
            // the same blended ramp, so vertex colors shade it smoothly; otherwise each block is
            // flat in one palette color.
            int subdivisions = smooth ? segments * 12 : segments;
            for (int block = 0; block < subdivisions; block++)
            {
                var left = smooth ? RampColor((double)block / subdivisions, palette, true) : palette[block];
                var right = smooth ? RampColor((double)(block + 1) / subdivisions, palette, true) : palette[block];
                // Block edges are computed from indices rather than accumulated, so the last edge
                // lands exactly on legendWidth with no drift.
                double x0 = legendWidth * block / subdivisions;
                double x1 = legendWidth * (block + 1) / subdivisions;
                AddBlock(mesh, plane, x0, x1, height, left, right);
            }

            // segments + 1 ticks sit at the band boundaries and step evenly from min to max; with
            // min 10, max 30 and 10 segments they read 10.0, 12.0 … 30.0, always with one decimal
            // and a '.' separator.
            var ticks = new string[segments + 1];
            for (int tick = 0; tick <= segments; tick++)
            {
                labelPoints.Add(plane.PointAt(legendWidth * tick / segments, -scaledSize * 0.7));
                ticks[tick] = (min + (max - min) * tick / segments).ToString("0.0", CultureInfo.InvariantCulture);
            }
            return ticks;
        }

        private static void AddBlock(Mesh mesh, Plane plane, double x0, double x1, double height, System.Drawing.Color left, System.Drawing.Color right)
        {
            // Offsets the new face indices by the current vertex count, so blocks can be appended
            // to a mesh that already holds others.
            int baseIndex = mesh.Vertices.Count;
            // Corners go counter-clockwise in plane coordinates (x0,0), (x1,0), (x1,h), (x0,h);
            // the colors follow as left, right, right, left, so each vertical edge is one color
            // and the fill shades from left to right.
            mesh.Vertices.Add(plane.PointAt(x0, 0.0));
            mesh.Vertices.Add(plane.PointAt(x1, 0.0));
            mesh.Vertices.Add(plane.PointAt(x1, height));
            mesh.Vertices.Add(plane.PointAt(x0, height));
            mesh.Faces.AddFace(baseIndex, baseIndex + 1, baseIndex + 2, baseIndex + 3);
            mesh.VertexColors.Add(left);
            mesh.VertexColors.Add(right);
            mesh.VertexColors.Add(right);
            mesh.VertexColors.Add(left);
        }

        /// <summary>
        /// Scans only finite values for min and max.
        /// </summary>
        private static bool TryGetValueRange(IReadOnlyList<double> values, out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            foreach (double value in values)
            {
                if (!double.IsFinite(value)) continue;
                if (value < min) min = value;
                if (value > max) max = value;
            }
            // With no finite value, min is still double.MaxValue and max is double.MinValue, so
            // min > max signals an empty range; both are reset to zero and false is returned.
            if (min > max)
            {
                min = 0.0;
                max = 0.0;
                return false;
            }
            // A degenerate range would sample one colour for everything.
            // Widen it symmetric about the single value.
            if (max - min < 1e-9)
            {
                min -= 0.5;
                max += 0.5;
            }
            return true;
        }

        private static double Normalize(double value, double min, double max)
        {
            // A range narrower than 1e-12 maps to the middle (0.5) instead of dividing by near
            // zero.
            return max - min < 1e-12 ? 0.5 : (value - min) / (max - min);
        }

        // t along the legend's length, where the palette runs left (coldest) to right.
        // Discrete samples whichever band the position falls in; smooth blends neighbours.
        private static System.Drawing.Color RampColor(double t, System.Drawing.Color[] palette, bool smooth)
        {
            // Clamps t to 0..1, so out-of-range positions take the end colors instead of indexing
            // outside the palette.
            t = Math.Max(0.0, Math.Min(1.0, t));
            // Discrete: for ten colors and t = 0.37, (int)3.7 = 3; t = 1 would give 10, so the
            // index is capped at the last color.
            if (!smooth) return palette[Math.Min(palette.Length - 1, (int)(t * palette.Length))];
            // Smooth places the colors at t = i/(n-1); for t = 0.5 with ten colors, scaled = 4.5,
            // which blends colors 4 and 5 halfway. Capping left at n-2 lets t = 1 return the last
            // color with a fraction of 1, and needs at least two colors.
            double scaled = t * (palette.Length - 1);
            int left = Math.Min(palette.Length - 2, (int)scaled);
            return Blend(palette[left], palette[left + 1], scaled - left);
        }

        /// <summary>
        /// Interpolates each RGB channel linearly and rounds it; the three-argument FromArgb makes
        /// the result opaque. t must be between 0 and 1 to keep the channels within 0..255.
        /// </summary>
        private static System.Drawing.Color Blend(System.Drawing.Color a, System.Drawing.Color b, double t)
        {
            return System.Drawing.Color.FromArgb(
                (int)Math.Round(a.R + (b.R - a.R) * t),
                (int)Math.Round(a.G + (b.G - a.G) * t),
                (int)Math.Round(a.B + (b.B - a.B) * t));
        }
        private static System.Drawing.Color ColorForCategory(int category, LegendProfile profile)
        {
            // An unknown code gives -1 from IndexOf, which the clamp turns into 0, the coldest
            // color; the upper clamp guards against Categories being longer than Colors.
            int index = Array.IndexOf(profile.Categories, category);
            index = Math.Max(0, Math.Min(profile.Colors.Length - 1, index));
            return profile.Colors[index];
        }

        private static Mesh BuildColoredMesh(Mesh source, IReadOnlyList<Point3d> sensorPoints, IReadOnlyList<double> values, IReadOnlyList<System.Drawing.Color> colors, double circleRadius, out string error)
        {
            error = null;
            // With no values there is nothing to color, so this returns null without an error.
            if (values.Count == 0) return null;
            // Sensor points take priority: when their count equals the value count, disks are
            // drawn at the points and the mesh is ignored.
            if (sensorPoints.Count == values.Count) return BuildPointDisks(sensorPoints, values, colors, circleRadius);
            if (source == null)
            {
                error = "Connect Sensor Points (one per UTCI value) or a matching Mesh.";
                return null;
            }
            // Vertex matching is checked before face matching, so a mesh whose vertex and face
            // counts are equal gets vertex colors. Non-finite values keep their transparent color
            // here rather than being dropped.
            if (values.Count == source.Vertices.Count)
            {
                var colored = source.DuplicateMesh();
                colored.VertexColors.Clear();
                for (int index = 0; index < values.Count; index++) colored.VertexColors.Add(colors[index]);
                return colored;
            }
            // One value per face gives one disk per face, centered on that face.
            if (values.Count == source.Faces.Count) return BuildSensorDisks(source, values, colors, circleRadius);
            error = $"UTCI has {values.Count} values, but Mesh has {source.Faces.Count} faces and {source.Vertices.Count} vertices. Provide one value per face or per vertex.";
            return null;
        }

        // One colored horizontal disk per finite value, centered on its sensor point.
        private static Mesh BuildPointDisks(IReadOnlyList<Point3d> points, IReadOnlyList<double> values, IReadOnlyList<System.Drawing.Color> colors, double radius)
        {
            // Each disk is one center vertex plus 16 rim vertices, joined by 16 fan triangles.
            const int segments = 16;
            var mesh = new Mesh();
            for (int index = 0; index < points.Count; index++)
            {
                // Non-finite values get no disk, so the mesh can hold fewer disks than there are
                // points.
                if (!double.IsFinite(values[index])) continue;
                System.Drawing.Color color = colors[index];
                int baseIndex = mesh.Vertices.Count;
                mesh.Vertices.Add(points[index]);
                mesh.VertexColors.Add(color);
                for (int segment = 0; segment < segments; segment++)
                {
                    double angle = 2.0 * Math.PI * segment / segments;
                    // The rim lies in a horizontal plane at the point's Z, whatever the
                    // surrounding geometry.
                    mesh.Vertices.Add(points[index].X + radius * Math.Cos(angle), points[index].Y + radius * Math.Sin(angle), points[index].Z);
                    mesh.VertexColors.Add(color);
                }
                for (int segment = 0; segment < segments; segment++)
                    mesh.Faces.AddFace(baseIndex, baseIndex + 1 + segment, baseIndex + 1 + ((segment + 1) % segments));
            }
            mesh.Normals.ComputeNormals();
            mesh.Compact();
            return mesh;
        }

        private static Mesh BuildSensorDisks(Mesh source, IReadOnlyList<double> values, IReadOnlyList<System.Drawing.Color> colors, double radius)
        {
            const int segments = 16;
            var mesh = new Mesh();
            for (int faceIndex = 0; faceIndex < source.Faces.Count; faceIndex++)
            {
                // Faces with non-finite values are skipped, as in BuildPointDisks.
                if (!double.IsFinite(values[faceIndex])) continue;
                MeshFace face = source.Faces[faceIndex];
                // Mesh vertices are single-precision points; they are converted to double before
                // the center and normal are computed.
                Point3d a = new Point3d(source.Vertices[face.A]), b = new Point3d(source.Vertices[face.B]), c = new Point3d(source.Vertices[face.C]);
                // Triangles use their centroid and quads the average of all four corners.
                Point3d center = face.IsTriangle ? new Point3d((a.X + b.X + c.X) / 3.0, (a.Y + b.Y + c.Y) / 3.0, (a.Z + b.Z + c.Z) / 3.0)
                    : Average(a, b, c, new Point3d(source.Vertices[face.D]));
                // For quads, the normal comes only from the first three corners.
                Vector3d normal = Vector3d.CrossProduct(b - a, c - a);
                // Unitize fails on a zero-length vector (collinear corners), and the disk then
                // falls back to a horizontal orientation.
                if (!normal.Unitize()) normal = Vector3d.ZAxis;
                var plane = new Plane(center, normal);
                System.Drawing.Color color = colors[faceIndex];
                int baseIndex = mesh.Vertices.Count;
                mesh.Vertices.Add(center);
                mesh.VertexColors.Add(color);
                for (int segment = 0; segment < segments; segment++)
                {
                    double angle = 2.0 * Math.PI * segment / segments;
                    // Rim points are laid out in the face plane, so each disk lies flat on its
                    // face.
                    mesh.Vertices.Add(plane.PointAt(radius * Math.Cos(angle), radius * Math.Sin(angle)));
                    mesh.VertexColors.Add(color);
                }
                for (int segment = 0; segment < segments; segment++)
                    mesh.Faces.AddFace(baseIndex, baseIndex + 1 + segment, baseIndex + 1 + ((segment + 1) % segments));
            }
            mesh.Normals.ComputeNormals();
            mesh.Compact();
            return mesh;
        }

        private static Point3d Average(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            // The plain average of the four corners, used as the center of a quad face.
            return new Point3d((a.X + b.X + c.X + d.X) / 4.0, (a.Y + b.Y + c.Y + d.Y) / 4.0, (a.Z + b.Z + c.Z + d.Z) / 4.0);
        }

        // Piecewise-linear blend between category colors at the profile's anchors; values
        // beyond the first or last anchor take the end colors.
        private static System.Drawing.Color ContinuousColor(double value, LegendProfile profile)
        {
            // Each inner anchor is the midpoint of its category's range in the labels (for UTCI,
            // 4.5 for 0 to 9°C), so a value at an anchor gets exactly its category color; the
            // outer anchors lie beyond the outermost edges.
            double[] anchors = profile.Anchors;
            if (!double.IsFinite(value)) return InvalidColor;
            // Values at or below the first anchor take the coldest color, and values at or above
            // the last take the hottest, without blending.
            if (value <= anchors[0]) return ColorForCategory(profile.Categories[0], profile);
            if (value >= anchors[anchors.Length - 1]) return ColorForCategory(profile.Categories[profile.Categories.Length - 1], profile);
            // Finds the first segment whose upper anchor reaches the value; for UTCI 23, the
            // anchors 17.5 and 29 give a fraction of 5.5/11.5 ≈ 0.48 between Colors[5] and
            // Colors[6]. Anchors must strictly increase, or the division is by zero.
            for (int index = 0; index < anchors.Length - 1; index++)
            {
                if (value > anchors[index + 1]) continue;
                double fraction = (value - anchors[index]) / (anchors[index + 1] - anchors[index]);
                return Blend(ColorForCategory(profile.Categories[index], profile), ColorForCategory(profile.Categories[index + 1], profile), fraction);
            }
            return ColorForCategory(profile.Categories[profile.Categories.Length - 1], profile);
        }
        private static bool TryGetProfile(string metric, out LegendProfile profile)
        {
            // A null metric becomes an empty string, and leading or trailing spaces are ignored.
            string name = (metric ?? string.Empty).Trim();
            // UTCI must match the whole name, ignoring case, and it is the only profile that uses
            // the ten-color palette.
            if (name.Equals("UTCI", StringComparison.OrdinalIgnoreCase))
            {
                profile = new LegendProfile(UtciCategories, UtciLabels, Colors, "UTCI",
                    new double[] { -50.0, -33.5, -20.0, -6.5, 4.5, 17.5, 29.0, 35.0, 42.0, 50.0 },
                    Utci.ThermalStressCategory, Utci.CategoryName);
                return true;
            }
            // Any name starting with "PET" is accepted; only the substring "Humid" selects the
            // humid edges, so a bare "PET" gets the temperate profile.
            if (name.StartsWith("PET", StringComparison.OrdinalIgnoreCase))
            {
                // The grades of thermal sensation are shared: the two variants cross from
                // one category into the next at different temperatures.
                bool humid = name.Contains("Humid", StringComparison.OrdinalIgnoreCase);
                // Both PET profiles share the codes, colors, title and names; they differ in
                // labels, anchors and the edge set passed to PetCategory.
                profile = humid
                    ? new LegendProfile(PetCategories, PetHumidLabels, PetColors, "PET", new double[] { 10.0, 16.0, 20.0, 24.0, 28.0, 32.0, 36.0, 40.0, 44.0 }, value => PetCategory(value, true), PetCategoryName)
                    : new LegendProfile(PetCategories, PetTemperateLabels, PetColors, "PET", new double[] { 0.0, 6.0, 10.5, 15.5, 20.5, 26.0, 32.0, 38.0, 44.0 }, value => PetCategory(value, false), PetCategoryName);
                return true;
            }
            profile = null;
            return false;
        }

        // Grades of thermal sensation (thermoneutral, slightly warm, warm, hot, very hot,
        // and their negative counterparts) are the same, at different temperatures per category.
        private static int PetCategory(double value, bool humid)
        {
            // Eight edges split the scale into nine codes from -4 to 4; the arrays are rebuilt on
            // every call.
            double[] edges = humid
                ? new[] { 14.0, 18.0, 22.0, 26.0, 30.0, 34.0, 38.0, 42.0 }
                : new[] { 4.0, 8.0, 13.0, 18.0, 23.0, 29.0, 35.0, 41.0 };
            for (int index = 0; index < edges.Length; index++)
                if (value < edges[index] || (index >= 4 && value <= edges[index])) return index - 4;
            return 4;
        }

        /// <summary>
        /// Lowercase names for the Categories output; any code outside -4..4 becomes "unknown".
        /// </summary>
        private static string PetCategoryName(int category) => category switch
        {
            -4 => "extreme cold stress", -3 => "strong cold stress", -2 => "moderate cold stress",
            -1 => "slight cold stress", 0 => "no thermal stress", 1 => "slight heat stress",
            2 => "moderate heat stress", 3 => "strong heat stress", 4 => "extreme heat stress", _ => "unknown"
        };
    }
}
