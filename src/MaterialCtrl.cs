/*
 * Builds its controls in code and keeps them in step with a private Material. LoadControls copies
 * the material into the controls. Each edit handler writes one part back and then calls Changed,
 * which reloads the controls and raises MaterialChanged. The _loading flag stops that reload from
 * feeding back through ValueChanged. SaveMaterialCtrl also uses Copy, so that later edits do not
 * reach a saved material.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.Graphics
{
    /// <summary>
    /// Edits a copy of a material: a colour button and an alpha value for each of the four colours,
    /// the specular exponent and, when TexCoords allows, the base texture and normal map. Each
    /// control changes one part of the material and raises MaterialChanged with that part.
    /// </summary>
    class MaterialCtrl : UserControl
    {
        /// <summary>
        /// The four colour arrays share one index, 0 for Ambient through 3 for Emissive, matching
        /// GetColor and SetColor; the index of the clicked or changed control picks the entry in
        /// each array.
        /// </summary>
        private static readonly string[] ColorNames = { "Ambient", "Diffuse", "Specular", "Emissive" };
        private static readonly GfxMaterialFilter[] ColorParts = { GfxMaterialFilter.Ambient, GfxMaterialFilter.Diffuse, GfxMaterialFilter.Specular, GfxMaterialFilter.Emissive };
        private static readonly GfxMaterialFilter[] AlphaParts = { GfxMaterialFilter.AmbientAlpha, GfxMaterialFilter.DiffuseAlpha, GfxMaterialFilter.SpecularAlpha, GfxMaterialFilter.EmissiveAlpha };
        private static readonly string[] TextureNames = { "Texture", "Normal map" };
        /// <summary>
        /// Index 0 is the base texture and index 1 the normal map, as in GetTexture and SetTexture.
        /// </summary>
        private static readonly GfxMaterialFilter[] TextureParts = { GfxMaterialFilter.BaseTexture, GfxMaterialFilter.NormalMap };

        private Material _material = new Material();
        private bool _texCoords = true;
        // true while the controls are loaded from the material, so they do not write back
        private bool _loading;
        private readonly Button[] _colorButtons = new Button[4];
        private readonly NumericUpDown[] _alphas = new NumericUpDown[4];
        private readonly NumericUpDown _exponent;
        private readonly Label[] _textureLabels = new Label[2];
        // the two load buttons, then the two clear buttons
        private readonly Button[] _textureButtons = new Button[4];
        private readonly ColorDialog _colorDialog = new ColorDialog();

        public event Action<GfxMaterialFilter> MaterialChanged;

        public MaterialCtrl()
        {
            this.Size = new Size(280, 300);
            this.Controls.Add(new Label { Text = "Alpha", AutoSize = true, Location = new Point(180, 4) });
            for (int i = 0; i < 4; i++)
            {
                // Rows start at 22 and step by 28, so the four colours sit at 22, 50, 78 and 106,
                // above the exponent row at 140.
                int y = 22 + 28 * i;
                AddLabel(ColorNames[i], y);
                _colorButtons[i] = AddButton(ColorNames[i].ToLower() + "Color", 90, y, 80, colorButton_Click);
                // Alpha boxes run from 0 to 255, the range of a colour's alpha byte.
                _alphas[i] = AddNumeric(ColorNames[i].ToLower() + "Alpha", y, 255, alpha_ValueChanged);
            }
            AddLabel("Specular exponent", 140);
            // The exponent box runs from 0 to 128, and LoadControls clamps the material's value
            // into that range.
            _exponent = AddNumeric("specularExponent", 140, 128, exponent_ValueChanged);
            for (int i = 0; i < 2; i++)
            {
                int y = 176 + 30 * i;
                AddLabel(TextureNames[i], y);
                _textureLabels[i] = AddLabel("", y);
                _textureLabels[i].Left = 90;
                // Load buttons go in slots 0 and 1 and clear buttons in slots 2 and 3, so the
                // clear handler subtracts 2 to get the texture index.
                _textureButtons[i] = AddButton("load" + TextureParts[i], 200, y, 30, textureLoad_Click);
                _textureButtons[i].Text = "...";
                _textureButtons[i + 2] = AddButton("clear" + TextureParts[i], 235, y, 30, textureClear_Click);
                _textureButtons[i + 2].Text = "X";
            }
            // Runs last, because it reads every array filled above.
            LoadControls();
        }

        /// <summary>
        /// Setting loads a copy into the controls; the getter gives that copy with the edits.
        /// </summary>
        public Material Material
        {
            get { return _material; }
            set
            {
                // A null value starts from a new Material. Because the value is copied, edits here
                // never change the caller's object; the getter returns the edited copy itself.
                _material = Copy(value ?? new Material());
                LoadControls();
            }
        }

        /// <summary>
        /// Whether textures may be chosen (the edited surface has texture coordinates).
        /// </summary>
        public bool TexCoords
        {
            get { return _texCoords; }
            set
            {
                _texCoords = value;
                // Disabling covers both the load and the clear buttons, and the labels still show
                // the current textures.
                foreach (Button btn in _textureButtons)
                    btn.Enabled = value;
            }
        }

        internal static Material Copy(Material m)
        {
            // Sets these nine properties from m on a new Material; any other property keeps the
            // new Material's default.
            return new Material
            {
                Ambient = m.Ambient, Diffuse = m.Diffuse, Specular = m.Specular, Emissive = m.Emissive,
                BaseTexture = m.BaseTexture, NormalMap = m.NormalMap, SpecularExponent = m.SpecularExponent,
                BlendMode = m.BlendMode, TextureLuminosity = m.TextureLuminosity
            };
        }

        private Label AddLabel(string text, int y)
        {
            Label label = new Label { Text = text, AutoSize = true, Location = new Point(6, y + 4) };
            this.Controls.Add(label);
            return label;
        }

        private Button AddButton(string name, int x, int y, int width, EventHandler click)
        {
            Button btn = new Button { Name = name, Location = new Point(x, y), Size = new Size(width, 23) };
            btn.Click += click;
            this.Controls.Add(btn);
            return btn;
        }

        private NumericUpDown AddNumeric(string name, int y, int max, EventHandler changed)
        {
            NumericUpDown num = new NumericUpDown { Name = name, Location = new Point(180, y), Width = 60, Maximum = max };
            num.ValueChanged += changed;
            this.Controls.Add(num);
            return num;
        }

        private Color GetColor(int i)
        {
            // Any index above 2 reads Emissive, the same way SetColor writes it.
            return i == 0 ? _material.Ambient : i == 1 ? _material.Diffuse : i == 2 ? _material.Specular : _material.Emissive;
        }

        private void SetColor(int i, Color c)
        {
            if (i == 0)
                _material.Ambient = c;
            else if (i == 1)
                _material.Diffuse = c;
            else if (i == 2)
                _material.Specular = c;
            else
                _material.Emissive = c;
        }

        private Texture GetTexture(int i)
        {
            return i == 0 ? _material.BaseTexture : _material.NormalMap;
        }

        private void SetTexture(int i, Texture texture)
        {
            if (i == 0)
                _material.BaseTexture = texture;
            else
                _material.NormalMap = texture;
            // Setting a texture reports its part at once, both on load and on clear.
            Changed(TextureParts[i]);
        }

        private void LoadControls()
        {
            _loading = true;
            for (int i = 0; i < 4; i++)
            {
                // The button shows the colour fully opaque; its alpha appears in the numeric box
                // beside it.
                _colorButtons[i].BackColor = Color.FromArgb(255, GetColor(i));
                // Setting Value raises ValueChanged, which returns early while _loading is set.
                _alphas[i].Value = GetColor(i).A;
            }
            // NumericUpDown rejects values outside its 0 to 128 range, so the exponent is clamped
            // for display: 200 shows as 128 and, because it is set while loading, is not written
            // back.
            _exponent.Value = Math.Max(0, Math.Min(_exponent.Maximum, (decimal)_material.SpecularExponent));
            for (int i = 0; i < 2; i++)
            {
                Texture texture = GetTexture(i);
                // A texture shows its bitmap size after the TextureSize text, for example 512 x
                // 256.
                _textureLabels[i].Text = texture == null ? GraphicCommandsResource.TEXTURE_NONE
                    : string.Format("{0}: {1} x {2}", GraphicCommandsResource.TextureSize, texture.Bitmap.Width, texture.Bitmap.Height);
            }
            _loading = false;
        }

        private void Changed(GfxMaterialFilter part)
        {
            // Reloads before raising the event, so listeners find the controls already in step
            // with the material.
            LoadControls();
            MaterialChanged?.Invoke(part);
        }

        private void colorButton_Click(object sender, EventArgs e)
        {
            int i = Array.IndexOf(_colorButtons, sender);
            // The dialog opens on the current colour; Cancel leaves both the material and the
            // event untouched.
            _colorDialog.Color = GetColor(i);
            if (_colorDialog.ShowDialog(this) != DialogResult.OK)
                return;
            // the colour part keeps the alpha part as it was
            SetColor(i, Color.FromArgb(GetColor(i).A, _colorDialog.Color));
            Changed(ColorParts[i]);
        }

        private void alpha_ValueChanged(object sender, EventArgs e)
        {
            if (_loading)
                return;
            // The sender's index in _alphas picks the colour: the box at index 1 sets Diffuse's
            // alpha and reports DiffuseAlpha.
            int i = Array.IndexOf(_alphas, sender);
            // Color.FromArgb(alpha, colour) keeps red, green and blue and replaces only the alpha.
            SetColor(i, Color.FromArgb((int)_alphas[i].Value, GetColor(i)));
            Changed(AlphaParts[i]);
        }

        private void exponent_ValueChanged(object sender, EventArgs e)
        {
            if (_loading)
                return;
            _material.SpecularExponent = (float)_exponent.Value;
            Changed(GfxMaterialFilter.SpecularExponent);
        }

        private void textureLoad_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = GraphicCommandsResource.TEXTURE_DLG_FILTER })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                Texture texture;
                try
                {
                    // Only an ArgumentException or IOException shows the not-found message and
                    // leaves the material unchanged; any other exception passes on.
                    texture = Texture.FromFile(dlg.FileName);
                }
                catch (Exception ex) when (ex is ArgumentException || ex is IOException)
                {
                    MessageBox.Show(this, GraphicCommandsResource.TextureNotFound);
                    return;
                }
                // Load buttons sit at indices 0 and 1, which are the texture indices themselves.
                SetTexture(Array.IndexOf(_textureButtons, sender), texture);
            }
        }

        private void textureClear_Click(object sender, EventArgs e)
        {
            SetTexture(Array.IndexOf(_textureButtons, sender) - 2, null);
        }
    }
}
