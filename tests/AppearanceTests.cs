/*
 * Xunit tests that drive the part appearance page and the GraphicAppearance command through
 * TestHost, the way a user would. Each test builds a fresh station with a box part, selects it or
 * opens an AppearanceCtrl on it, and clicks named controls or answers modal dialogs through
 * TestHost.Answer. It then calls Apply or closes the dialog and reads the result back from the
 * part's shape with TestHost.Shape. The helpers find controls by name, bring hidden tabs forward
 * before clicking, force a window handle, and click the preview at a fraction of its size. The
 * gallery and MaterialManager.UserMaterials are static and shared, so tests that add user
 * materials remove them again at their end.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using RobotStudio.UI.Graphics;
using Xunit;

namespace GraphicCommands.Tests
{
    public class AppearanceTests
    {
        /// <summary>
        /// Each call makes a new station with one box part, so no test sees parts from another.
        /// </summary>
        static Part NewPart() => TestHost.AddPart(TestHost.NewStation(), "Box", new Vector3(1, 1, 1), new Vector3());


        /// <summary>
        /// The search reaches nested controls, and Single throws if the name is missing or used
        /// twice, so a renamed control fails loudly rather than being skipped.
        /// </summary>
        static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        // brings the button's tab to front, as a person would, and clicks it
        static void Click(Control page, string name)
        {
            Button button = Find<Button>(page, name);
            // Each enclosing TabPage is made the selected tab of its TabControl. PerformClick does
            // nothing for a button that cannot be selected, such as one on a hidden tab.
            for (Control c = button; c != null; c = c.Parent)
                if (c is TabPage tab)
                    ((TabControl)tab.Parent).SelectedTab = tab;
            button.PerformClick();
        }

        /// <summary>
        /// Single throws when no entry has the caption, so this also checks that the gallery lists
        /// the material.
        /// </summary>
        static CommandBarButton GalleryButton(string caption) =>
            CommandBarGalleryPopup.FromID("MaterialGallery").Controls.OfType<CommandBarButton>().Single(b => b.Caption == caption);

        // with a handle, as in a dialog: disposing it destroys the handle and so lets go of the gallery
        static AppearanceCtrl Open(Part part)
        {
            var page = new AppearanceCtrl(part);
            // Reading Handle is done only to force the handle to be created.
            _ = page.Handle;
            return page;
        }

        static void ClickView(AppearanceCtrl page, double fx, double fy)
        {
            // The preview is taken to be the panel's first child control.
            var view = (GfxView.ViewControl)Find<Panel>(page, "panelGfx").Controls[0];
            // The fractions scale the client size. For example, on a 400 x 300 view, (0.5, 0.3)
            // clicks pixel (200, 90).
            view.RaiseMouseDown(new MouseEventArgs(MouseButtons.Left, 1, (int)(view.ClientSize.Width * fx), (int)(view.ClientSize.Height * fy), 0));
        }

        [Fact]
        public void GraphicAppearanceIsForOneSelectedPartOutsideALibrary()
        {
            Part part = NewPart(), other = new Part(), inLibrary = new Part();
            var library = new GraphicComponentLibrary();
            ((Station)part.Parent).GraphicComponents.Add(other);
            ((Station)part.Parent).GraphicComponents.Add(library);
            library.GraphicComponents.Add(inLibrary);
            // In turn: nothing selected, two parts, a part inside a library, and the library
            // itself. None of these may enable the command.
            foreach (object[] selection in new[] { new object[0], new object[] { part, other }, new object[] { inLibrary }, new object[] { library } })
            {
                TestHost.Select(selection);
                Assert.False(TestHost.Enabled("GraphicAppearance"));
            }
            // Only a single part directly in the station enables it.
            TestHost.Select(part);
            Assert.True(TestHost.Enabled("GraphicAppearance"));
        }

        [Fact]
        public void OkAppliesTheShapeCancelLeavesItAndTheClosedPageLeavesTheGallery()
        {
            Part part = NewPart();
            var plain = new NamedMaterial("Plain", new Material());
            MaterialManager.UserMaterials.Add(plain);
            TestHost.Select(part);
            // The shape is kept so that Cancel can be checked to leave the very same shape object,
            // not just an equal flag.
            GfxPart before = ((PartDef)StationsApiExtensionMethods.GetDefinition(part)).GfxPart;
            Action<Form> backFaces = f => Find<CheckBox>(f, "checkBoxRenderBackFaces").Checked = true;
            // The checkbox is ticked in the dialog, which is then closed with Cancel, so nothing
            // may reach the part.
            TestHost.Answer(DialogResult.Cancel, backFaces, () => TestHost.Execute("GraphicAppearance"));
            Assert.Same(before.Shape, TestHost.Shape(part));
            Assert.False(TestHost.Shape(part).GetMeshFlag(-1, MeshFlags.RenderBackFaces));

            bool enabledWhileOpen = false;
            // The gallery entry's state is read while the dialog is still open.
            TestHost.Answer(DialogResult.OK, f => { backFaces(f); enabledWhileOpen = TestHost.Enabled(GalleryButton("Plain").Id); },
                () => TestHost.Execute("GraphicAppearance"));
            Assert.True(TestHost.Shape(part).GetMeshFlag(-1, MeshFlags.RenderBackFaces));
            Assert.True(enabledWhileOpen);
            // Once the dialog closes, the same entry must be disabled again.
            Assert.False(TestHost.Enabled(GalleryButton("Plain").Id));
            // If an assertion above fails, this line is not reached and the material stays in the
            // shared list.
            MaterialManager.UserMaterials.Remove(plain);
        }

        [Fact]
        public void PreviewClicksSelectABodyOrAFaceAndBackFacesReadBack()
        {
            Part part = NewPart();
            part.AddBox(new Vector3(3, 0.2, 0.2));   // a second body, a bar through the cube
            using (AppearanceCtrl page = Open(part))
            {
                Assert.False(Find<Button>(page, "buttonOptimizeGfx").Enabled);   // the part has geometry
                var backFaces = Find<CheckBox>(page, "checkBoxRenderBackFaces");
                var surface = Find<GroupBox>(page, "groupBoxSurf");
                Find<RadioButton>(page, "radioFace").Checked = true;
                // In face mode, nothing is picked yet, so the surface group starts disabled.
                Assert.False(surface.Enabled);
                ClickView(page, 0.5, 0.3);   // the cube's top face
                backFaces.Checked = true;
                // Back faces were ticked for the top face only, so a side face must read back
                // unticked.
                ClickView(page, 0.4, 0.6);   // a side face
                Assert.Equal(CheckState.Unchecked, backFaces.CheckState);
                ClickView(page, 0.5, 0.3);
                Assert.Equal(CheckState.Checked, backFaces.CheckState);
                Find<RadioButton>(page, "radioBody").Checked = true;
                // In body mode, the cube mixes one ticked face with unticked ones, so the box
                // shows Indeterminate.
                ClickView(page, 0.5, 0.3);   // the cube, whose faces differ
                Assert.Equal(CheckState.Indeterminate, backFaces.CheckState);
                // Ticking the box with the whole cube picked sets every one of its faces.
                backFaces.Checked = true;
                // A click that hits nothing clears the pick, which disables both the surface group
                // and the material editor.
                ClickView(page, 0.02, 0.02);   // a miss
                Assert.False(surface.Enabled);
                Assert.False(Find<MaterialCtrl>(page, "materialCtrl1").Enabled);
                page.Apply();
            }
            Assert.True(TestHost.Shape(part).GetMeshFlag(1, MeshFlags.RenderBackFaces));
            Assert.False(TestHost.Shape(part).GetMeshFlag(8, MeshFlags.RenderBackFaces));
        }

        // chooses the file in the load button's file dialog; gives the dialogs shown after it
        static string[] LoadTexture(MaterialCtrl editor, string file)
        {
            var shown = new List<string>();
            TestHost.Answer(DialogResult.OK, f =>
            {
                // Forms whose type is nested in CommonDialog are treated as the file dialog. Any
                // other form, such as a message box, is only recorded and closed with OK.
                if (f.GetType().DeclaringType != typeof(CommonDialog))
                {
                    shown.Add(f.GetType().Name);
                    return;
                }
                // The file name box is the one control of exact type ComboBox with the DropDown
                // style. Single fails if the dialog layout gives none or more than one.
                TestHost.All(f).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                TestHost.All(f).OfType<Button>().Single(b => b.Text == "Open").PerformClick();
            }, () => Click(editor, "loadBaseTexture"));
            return shown.ToArray();
        }

        [Fact]
        public void TheEditorSetsOnePartAndASavedGalleryMaterialSetsItWhole()
        {
            Part part = NewPart();
            // Red with alpha 200, so the test can see which alpha values change.
            Color red = Color.FromArgb(200, 255, 0, 0);
            using (AppearanceCtrl page = Open(part))
            {
                MaterialCtrl editor = Find<MaterialCtrl>(page, "materialCtrl1");
                // Setting Material here is not an edit made through the controls.
                editor.Material = new Material { Ambient = red, Diffuse = red, Specular = red, Emissive = red };
                // Accepting the colour dialog unchanged still counts as editing the diffuse
                // colour.
                TestHost.Answer(DialogResult.OK, null, () => Click(editor, "diffuseColor"));
                Find<NumericUpDown>(editor, "specularAlpha").Value = 100;
                page.Apply();
            }
            Material m = TestHost.Shape(part).GetEffect(-1, (GfxMaterialFilter)2047);
            // The diffuse keeps its red but ends with alpha 255 rather than 200.
            Assert.Equal(Color.FromArgb(255, 255, 0, 0).ToArgb(), m.Diffuse.ToArgb());
            // Only the alpha control was touched, and the specular is expected as black with alpha
            // 100.
            Assert.Equal(Color.FromArgb(100, 0, 0, 0).ToArgb(), m.Specular.ToArgb());
            // Ambient was never edited, so the shape keeps the default material's ambient rather
            // than the red one.
            Assert.Equal(new Material().Ambient.ToArgb(), m.Ambient.ToArgb());

            // a 4 x 2 uncompressed 32-bit DDS texture, red, and a text file named as one
            string dds = Path.Combine(Path.GetTempPath(), "red.dds"), notDds = Path.Combine(Path.GetTempPath(), "text.dds");
            using (var w = new BinaryWriter(File.Create(dds)))
            {
                foreach (int v in new[] { 0x20534444, 124, 0x100F, 2, 4, 16, 0, 0 })
                    w.Write(v);
                w.Write(new byte[44]);
                foreach (int v in new[] { 32, 0x41, 0, 32, 0xFF0000, 0xFF00, 0xFF, unchecked((int)0xFF000000), 0x1000, 0, 0, 0, 0 })
                    w.Write(v);
                for (int i = 0; i < 8; i++)
                    w.Write(0xFFFF0000u);
            }
            // The file has the .dds extension but holds plain text.
            File.WriteAllText(notDds, "not a texture");
            using (AppearanceCtrl page = Open(part))
            {
                MaterialCtrl editor = Find<MaterialCtrl>(page, "materialCtrl1");
                Find<RadioButton>(page, "radioFace").Checked = true;
                ClickView(page, 0.5, 0.3);   // the top face
                // The text file is rejected with one message box, and no other dialog appears.
                Assert.Equal(new[] { "MessageBoxForm" }, LoadTexture(editor, notDds));
                // The valid file loads with no further dialog.
                Assert.Empty(LoadTexture(editor, dds));
                // The editor reports the texture size of 4 x 2.
                Assert.Contains(TestHost.All(editor).OfType<Label>(), l => l.Text.EndsWith(": 4 x 2"));
                page.Apply();
            }
            Texture texture = TestHost.Shape(part).GetEffect(6, (GfxMaterialFilter)2047).BaseTexture;
            // Pixel (3, 1) is the last pixel of the 4 x 2 image.
            Assert.Equal(Color.Red.ToArgb(), texture.Bitmap.GetPixel(3, 1).ToArgb());
            // Only the picked face got the texture, so another face's effect has none.
            Assert.Null(TestHost.Shape(part).GetEffect(2, (GfxMaterialFilter)2047).BaseTexture);

            var green = new Material { Ambient = Color.Green, Diffuse = Color.Lime, SpecularExponent = 40 };
            using (AppearanceCtrl page = Open(part))
            {
                MaterialCtrl editor = Find<MaterialCtrl>(page, "materialCtrl1");
                editor.Material = green;
                // The save dialog is answered with the name Green, which adds the material to the
                // user list.
                TestHost.Answer(DialogResult.OK, f => Find<TextBox>(f, "textName").Text = "Green", () => Click(page, "btnSaveMaterial"));
                // This edit comes after saving, so it must not be part of the saved entry.
                Find<NumericUpDown>(editor, "diffuseAlpha").Value = 10;
                Click(page, "btnApplyMaterial");   // shows the gallery, which now lists it
                // Picking the saved entry replaces the editor's material, undoing the alpha change
                // made above.
                GalleryButton("Green").Execute();
                Assert.Equal(green, editor.Material);
                page.Apply();
            }
            // Applied from the gallery, the whole material reaches the shape, ambient included.
            Assert.Equal(green, TestHost.Shape(part).GetEffect(-1, (GfxMaterialFilter)2047));
            MaterialManager.UserMaterials.RemoveAll(n => n.Name == "Green");
        }

        [Fact]
        public void TexturedGalleryEntriesNeedTexCoordsWhichOptimizingWithoutKeepingDrops()
        {
            Part part = NewPart();
            // Without geometry, the optimize button is enabled, unlike in the preview test.
            part.DeleteGeometry();
            var textured = new NamedMaterial("Textured", new Material(new Texture(new Bitmap(2, 2))));
            MaterialManager.UserMaterials.Add(textured);
            using (AppearanceCtrl page = Open(part))
            {
                Click(page, "btnApplyMaterial");
                // The textured entry is enabled while the mesh still has texture coordinates.
                Assert.True(TestHost.Enabled(GalleryButton("Textured").Id));
                var merge = Find<CheckBox>(page, "checkMergeVertices");
                var keep = Find<CheckBox>(page, "checkKeepTexCoords");
                keep.Checked = true;
                // Keeping texture coordinates and merging vertices exclude each other, so ticking
                // either one clears the other.
                Assert.False(merge.Checked);
                merge.Checked = true;
                Assert.False(keep.Checked);
                // The optimize runs with merging on and texture coordinates not kept, so the
                // coordinates are dropped.
                Click(page, "buttonOptimizeGfx");
                // With no texture coordinates left, the textured entry, the coordinate group and
                // texture loading are all disabled.
                Assert.False(TestHost.Enabled(GalleryButton("Textured").Id));
                Assert.False(Find<GroupBox>(page, "groupBoxTexCoords").Enabled);
                Assert.False(Find<Button>(page, "loadBaseTexture").Enabled);
                Assert.Equal("Mesh Information", Find<Label>(page, "labelMeshInfo").Text);
                page.Apply();
            }
            // Merging leaves one vertex per corner of the box.
            Assert.Equal(8, TestHost.Shape(part).GetMeshInfo().NumberOfVertices);
            MaterialManager.UserMaterials.Remove(textured);
        }

        [Fact]
        public void SurfaceButtonsAndTexCoordButtonsOnTheTickedAxes()
        {
            Part part = NewPart();
            // face 2 (+X) has the corner (1, 0); each button in turn, on U alone
            var steps = new[] { ("btnShiftL", 1.1, 0.0), ("btnNormalize", 1, 0), ("btnStretch", 0.5, 0), ("btnShrink", 1, 0),
                ("btnShiftR", 0.9, 0), ("btnFlip", 0.1, 0), ("btnSwap", 0, 0.1) };
            // Each step opens a new page on the same part, so the values carry over. Tracing u: 1
            // → 1.1 after ShiftL → 1 after Normalize → 0.5 after Stretch → 1 after Shrink → 0.9
            // after ShiftR → 0.1 after Flip, and then Swap moves it into v.
            foreach (var (button, u, v) in steps)
            {
                using (AppearanceCtrl page = Open(part))
                {
                    // With V unticked, the buttons act on U alone. Swap still exchanges the two
                    // coordinates.
                    Find<CheckBox>(page, "checkV").Checked = false;
                    Click(page, button);
                    page.Apply();
                }
                TestHost.Shape(part).GetFace(2, out bool reversed, out float? angle, out Vector2[] tex);
                // Compared to 5 decimal places, since the coordinates are floats.
                Assert.Equal(u, tex[1].u, 5);
                Assert.Equal(v, tex[1].v, 5);
            }
            using (AppearanceCtrl page = Open(part))
            {
                Click(page, "buttonInvert");
                Click(page, "buttonGenerateNormals");
                Find<CheckBox>(page, "checkV").Checked = false;
                Find<CheckBox>(page, "checkU").Checked = false;
                // With no axis ticked, the shift and normalize buttons are disabled, but swap
                // stays enabled.
                Assert.False(Find<Button>(page, "btnShiftL").Enabled || Find<Button>(page, "btnNormalize").Enabled);
                Assert.True(Find<Button>(page, "btnSwap").Enabled);
                page.Apply();
            }
            TestHost.Shape(part).GetFace(3, out bool isReversed, out float? maxAngle, out _);
            Assert.True(isReversed);
            // The generated normals record a maximum angle of π/6, which is 30 degrees.
            Assert.Equal(Math.PI / 6, maxAngle.Value, 5);
        }
    }
}
