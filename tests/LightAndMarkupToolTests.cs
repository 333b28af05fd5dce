/*
 * Drives the light-preset, light-editing and markup commands through their command buttons and
 * tool panels, then checks the station's lights and markups. Each test starts from a fresh station
 * through TestHost.NewStation and runs commands by id. When a command opens a tool in the
 * ObjectBrowser host, the test finds the tool's controls by type through TestHost.All and sets
 * them as a user would. Modal dialogs are answered through TestHost.Answer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.Stations.Forms;
using Xunit;
using static GraphicCommands.Tests.TestHost;

namespace GraphicCommands.Tests
{
    public class LightAndMarkupToolTests
    {
        /// <summary>
        /// Display lists the saved presets as pairs: Item1 is compared for uniqueness, and Item2 is
        /// passed back to Execute to apply that preset.
        /// </summary>
        static CommandBarButtonGroup Presets => CommandBarButtonGroup.FromID("LightPresets");
        /// <summary>
        /// Evaluated on each access, so it returns whichever tool is active in the ObjectBrowser
        /// host at that moment.
        /// </summary>
        static Control Tool => ToolControlManager.FindToolHost("ObjectBrowser").ActiveTool;

        [Fact]
        public void SaveLightPresetStoresACopyUnderAUniqueName()
        {
            Station station = TestHost.NewStation();
            Light light = station.Lights[0];
            TestHost.Execute("SaveLightPreset");
            TestHost.Execute("SaveLightPreset");
            var items = Presets.Display();
            // Saving twice must not give two presets the same name, so the count of distinct Item1
            // values must equal the item count.
            Assert.Equal(items.Count, items.Select(i => i.Item1).Distinct().Count());
            // The light changes after the save, so restoring the newest preset must bring back the
            // value held at save time, 0.2, and must do it on a new Light object rather than the
            // one changed here.
            light.AmbientIntensity = 0.9;
            Presets.Execute(items[items.Count - 1].Item2);
            Assert.NotSame(light, station.Lights[0]);
            Assert.Equal(0.2, station.Lights[0].AmbientIntensity);
        }

        [Fact]
        public void ChoosingAPresetReplacesTheLightsWithCopiesWithinTheMaxima()
        {
            Station station = TestHost.NewStation();
            for (int i = 0; i < 2; i++)
                station.Lights.Add(new Light { Name = "L" + i, CastShadows = true });
            TestHost.Execute("SaveLightPreset");
            object preset = Presets.Display().Last().Item2;
            station.Lights.ResetLights();
            Presets.Execute(preset);
            // The default light plus L0 and L1: applying the preset brings back all three, in
            // order, after ResetLights.
            Assert.Equal(new[] { "DefaultLight", "L0", "L1" }, station.Lights.Select(l => l.Name));
            // All three were saved casting shadows, yet only Light.MaxShadowCount of them cast
            // shadows once the preset is applied.
            Assert.Equal(Light.MaxShadowCount, station.Lights.Count(l => l.CastShadows));
            Light first = station.Lights[2];
            // Applying the same preset a second time puts a different Light at index 2, so each
            // application makes fresh copies.
            Presets.Execute(preset);
            Assert.NotSame(first, station.Lights[2]);
        }

        [Fact]
        public void EditLightPresetsDeletesOnOkOnly()
        {
            TestHost.NewStation();
            TestHost.Execute("SaveLightPreset");
            int count = Presets.Display().Count;
            // Acts inside the edit dialog: it selects the first preset in the dialog's only list
            // box and clicks Delete. Whether that deletion is kept depends on how the dialog is
            // then answered.
            Action<Form> delete = f =>
            {
                All(f).OfType<ListBox>().Single().SelectedIndex = 0;
                All(f).OfType<Button>().First(b => b.Text == "Delete").PerformClick();
            };
            // Cancel discards the deletion made in the dialog. OK below keeps it, leaving one
            // preset fewer.
            Answer(DialogResult.Cancel, delete, () => TestHost.Execute("EditLightPresets"));
            Assert.Equal(count, Presets.Display().Count);
            Answer(DialogResult.OK, delete, () => TestHost.Execute("EditLightPresets"));
            Assert.Equal(count - 1, Presets.Display().Count);
        }

        [Fact]
        public void EditLightWritesTheSelectedLight()
        {
            Station station = TestHost.NewStation();
            TestHost.Execute("CreatePointLight");
            Light point = station.Lights.Last();
            // Creating a point light opens the EditLight tool for that new light, and the tool's
            // first number box sets the ambient intensity.
            Assert.Equal("EditLight", Tool.GetType().Name);
            All(Tool).OfType<NumericUpDown>().First().Value = 0.5m;
            Assert.Equal(0.5, point.AmbientIntensity);

            Light light = station.Lights[0];
            TestHost.Select(light);
            TestHost.Execute("LightProperties");
            // In this tool numbers[0] is the ambient intensity and numbers[1] the specular
            // intensity, and the single check box is cast-shadows.
            var numbers = All(Tool).OfType<NumericUpDown>().ToList();
            numbers[0].Value = 0.4m;
            numbers[1].Value = 0.3m;
            All(Tool).OfType<CheckBox>().Single().Checked = false;
            // The tool's only button opens a colour dialog. The test sets the back colour of the
            // dialog's first plain Panel to red and answers OK, and that red must become the
            // light's colour.
            Answer(DialogResult.OK, f => All(f).First(k => k.GetType() == typeof(Panel)).BackColor = Color.Red,
                () => All(Tool).OfType<Button>().Single().PerformClick());
            Assert.Equal(new object[] { 0.4, 0.3, false, Color.Red.ToArgb() },
                new object[] { light.AmbientIntensity, light.SpecularIntensity, light.CastShadows, light.Color.ToArgb() });
            // Editing the default light leaves the point light edited earlier unchanged.
            Assert.Equal(0.5, point.AmbientIntensity);
        }

        [Fact]
        public void CreateMarkupMakesASelectedMarkupAtTheMarker()
        {
            Station station = TestHost.NewStation();
            // The pick sets the marker at (1, 2, 3), which CreateMarkup uses as the new markup's
            // position, hence z == 3 below.
            GraphicPicker.RaisePick(null, new Vector3(1, 2, 3));
            TestHost.Execute("CreateMarkup");
            TextBox text = All(Tool).OfType<TextBox>().Single();
            Button create = All(Tool).OfType<Button>().Single();
            create.PerformClick();
            // A click with empty text creates nothing. The two clicks after the text is set create
            // Markup_1 and Markup_2, in that order.
            Assert.Equal(0, station.Markups.Count);
            text.Text = "Note";
            create.PerformClick();
            create.PerformClick();
            Assert.Equal(new[] { "Markup_1", "Markup_2" }, station.Markups.Select(m => m.Name));
            Markup markup = station.Markups[1];
            Assert.Equal("Note", markup.Text);
            Assert.Equal(3, markup.Position.z);
            // The newest markup ends up as the only selected object.
            Assert.Same(markup, Selection.SelectedObjects.SingleSelectedObject);
        }

        [Fact]
        public void ModifyMarkupChangesTheText()
        {
            Station station = TestHost.NewStation();
            var markup = new Markup { Name = "M", Text = "old" };
            station.Markups.Add(markup);
            TestHost.Select(markup);
            TestHost.Execute("ModifyMarkup");
            TextBox text = All(Tool).OfType<TextBox>().Single();
            // The tool opens filled with the selected markup's text. Its button writes the new
            // text back to that same markup instead of adding another one.
            Assert.Equal("old", text.Text);
            text.Text = "new";
            All(Tool).OfType<Button>().Single().PerformClick();
            Assert.Equal("new", markup.Text);
            Assert.Equal(0, station.Markups.Count(m => m != markup));
        }
    }
}
