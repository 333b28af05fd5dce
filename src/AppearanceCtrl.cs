/*
 * Presents an editable copy of a part's shape in an embedded 3D view and writes it back to the
 * part only when Apply is called. Clicks in the view fill _selection with body or face ids, or
 * with the -1 sentinel in whole-part mode. Each edit handler passes a per-id action to
 * UpdateShape, which runs it over _selection and redraws. SelectionChanged then reads the selected
 * ids back into the material, surface and texture-coordinate controls, with _isUpdating set so
 * those controls do not write back. Handlers on the shared MaterialManager events are added in the
 * constructor and removed when the handle is destroyed.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace RobotStudio.UI.Graphics
{
 public class AppearanceCtrl : UserControl, ABBInternal.GUISupport.IDialogPage, ABBInternal.GUISupport.IDialogPageBase
 {
  private Part _part;
  /// <summary>
  /// Working shape that every edit changes; set to null once Apply has handed it to the part or the
  /// handle is destroyed.
  /// </summary>
  private IGfxGeoShape _shape;
  private IApiGfxView _gfxView;
  private IApiGfxShapeModel _gfxModel;
  /// <summary>
  /// Ids that the edits act on. Holds body ids, face ids, or just -1 in whole-part mode.
  /// </summary>
  private List<int> _selection = new List<int>();
  /// <summary>
  /// True while SelectionChanged loads values into the controls, so their change handlers return
  /// instead of writing those values back to the shape.
  /// </summary>
  private bool _isUpdating;
  private IContainer components = null;
  private TabControl tabControl1;
  private TabPage tabPage1;
  private Button btnSaveMaterial;
  private Button btnApplyMaterial;
  private TabPage tabPage2;
  private GroupBox groupBoxTexCoords;
  private GroupBox groupBoxSurf;
  private Label label11;
  private Button btnShiftR;
  private Button btnShiftL;
  private Button btnShrink;
  private Button btnStretch;
  private CheckBox checkV;
  private Button btnFlip;
  private CheckBox checkU;
  private Button btnSwap;
  private Button btnNormalize;
  private Button buttonInvert;
  private CheckBox checkBoxRenderBackFaces;
  private Panel panelGfx;
  private ColorDialog colorDialog1;
  private FlowLayoutPanel flowLayoutPanel1;
  private Label label13;
  private RadioButton radioAll;
  private RadioButton radioBody;
  private RadioButton radioFace;
  private FlowLayoutPanel flowLayoutPanel2;
  private Label label14;
  private CheckBox checkAdvLighting;
  private CheckBox checkBoxHighLightBackFaces;
  private MaterialCtrl materialCtrl1;
  private Button buttonGenerateNormals;
  private Button buttonOptimizeGfx;
  private GroupBox groupBoxOptimize;
  private CheckBox checkMergeVertices;
  private CheckBox checkKeepWireframe;
  private CheckBox checkKeepTexCoords;
  private Label labelMeshInfo;
  private ToolTip toolTip1;

  public AppearanceCtrl()
  {
   this.InitializeComponent();
  }

  public AppearanceCtrl(Part part)
   : this()
  {
   this._part = part;
   // Edits go to the object returned by Clone, and the part's definition is left as it was until
   // Apply replaces its GfxPart.
   this._shape = ((PartDef) this._part.GetDefinition()).GfxPart.Shape.Clone() as IGfxGeoShape;
   this._gfxModel = ApiServices.Graphics.AcquireGfxModel(this._shape) as IApiGfxShapeModel;
   this._gfxView = ApiServices.Graphics.CreateGfxView((int) Options.GetValue("RobotStudio", "Graphics.MultiSampleCount"));
   this._gfxView.AddRenderList(this._gfxModel.NativeRenderList);
   this._gfxView.BackfaceCulling = true;
   this._gfxView.ShowCoordinateSystem = false;
   this._gfxView.ShowFloor = false;
   this._gfxView.ShowUCSFrame = false;
   this._gfxView.ShowUCSGrid = false;
   this._gfxView.RenderShadows = false;
   // When an active graphics window exists, the preview copies its background, navigation,
   // projection, culling and lighting so the part looks the same here. Otherwise the view's own
   // defaults stay.
   ABB.Robotics.RobotStudio.Stations.Forms.GraphicControl graphicControl = ABB.Robotics.RobotStudio.Stations.Forms.GraphicControl.ActiveGraphicControl;
   if (graphicControl != null)
   {
    this._gfxView.BackgroundColorBottom = graphicControl.GetView().BackgroundColorBottom;
    this._gfxView.BackgroundColorTop = graphicControl.GetView().BackgroundColorTop;
    this._gfxView.NavigationSensitivity = graphicControl.NavigationSensitivity;
    this._gfxView.Projection = graphicControl.Projection;
    this._gfxView.ScreenSizeThreshold = graphicControl.ScreenSizeCulling;
    this._gfxView.SimpleLighting = !graphicControl.AdvancedLighting;
   }
   this._gfxView.Control.Dock = DockStyle.Fill;
   this._gfxView.Control.Parent = this.panelGfx;
   this._gfxView.ViewAll(new ABB.Robotics.Math.Vector3(-1.0, 1.0, -1.0), 0.5);
   this._gfxView.Control.MouseDown += new MouseEventHandler(this.gfxView_MouseDown);
   // Changing radioAll from unchecked to checked fires radioSelMode_CheckedChanged, which seeds
   // _selection with -1 and enables the editing controls.
   this.radioAll.Checked = true;
   this.checkAdvLighting.Enabled = ApiServices.Graphics.Caps.SupportsAdvancedLighting;
   this.checkAdvLighting.Checked = !this._gfxView.SimpleLighting;
   this.radioAll.Checked = true;
   // Optimization is turned off for parts that report HasGeometry, with a tooltip giving the
   // reason.
   if (part.HasGeometry)
   {
    this.toolTip1.SetToolTip(this.groupBoxOptimize, GraphicCommandsResource.NotAvailableGeometry);
    this.toolTip1.SetToolTip(this.buttonOptimizeGfx, GraphicCommandsResource.NotAvailableGeometry);
    this.buttonOptimizeGfx.Enabled = false;
    this.checkMergeVertices.Enabled = false;
    this.checkKeepTexCoords.Enabled = false;
    this.checkKeepWireframe.Enabled = false;
   }
   this.UpdateMeshInfo();
   // These are shared static events, so each one must be removed again in OnHandleDestroyed or the
   // page would go on handling gallery buttons after it closes.
   MaterialManager.MaterialButtonExecute += new Action<NamedMaterial>(this.MaterialBtn_ExecuteCommand);
   MaterialManager.MaterialButtonUpdate += new Action<NamedMaterial>(this.MaterialBtn_UpdateCmdUI);
   // Makes the material gallery refresh its contents, so each button's enabled state comes from
   // MaterialBtn_UpdateCmdUI for this page.
   ABBInternal.EnvironmentAPI.EventDispatcher.RaiseUpdateContent(
    (CommandBarPopup)CommandBarGalleryPopup.FromID("MaterialGallery"));
  }
  
 protected override void OnHandleDestroyed(EventArgs e)
  {
   base.OnHandleDestroyed(e);
   MaterialManager.MaterialButtonExecute -= new Action<NamedMaterial>(this.MaterialBtn_ExecuteCommand);
   MaterialManager.MaterialButtonUpdate -= new Action<NamedMaterial>(this.MaterialBtn_UpdateCmdUI);
   // After Apply has run, _shape is already null, so the shape now owned by the part is neither
   // released nor disposed here.
   if (this._shape == null)
    return;
   ApiServices.Graphics.ReleaseGfxModel(this._shape);
   ((IDisposable) this._shape).Dispose();
   this._shape = null;
  }

  /// <summary>
  /// Stores the edited shape in the part's definition as a new GfxPart. It then releases the
  /// preview model and clears _shape, so that OnHandleDestroyed leaves the shape alone. Always
  /// reports success.
  /// </summary>
  public bool Apply()
  {
   ((PartDef) this._part.GetDefinition()).GfxPart = new GfxPart((IGfxShape) this._shape);
   ApiServices.Graphics.ReleaseGfxModel(this._shape);
   this._shape = null;
   return true;
  }

  public string Caption
  {
   get
   {
    return string.Format(GraphicCommandsResource.GraphicAppearance, this._part);
   }
  }

  public System.Drawing.Bitmap Icon
  {
   get
   {
    return null;
   }
  }

  public bool CanApply
  {
   get
   {
    return true;
   }
  }

  public event EventHandler CanApplyChanged;

  public event EventHandler Activated;

  /// <summary>
  /// Picks only in body or face mode. A plain click replaces the selection, and a click with Shift
  /// held adds to it. A miss gives -1, which is never added, so a plain click on empty space clears
  /// the selection.
  /// </summary>
  private void gfxView_MouseDown(object sender, MouseEventArgs e)
  {
   if (this.radioAll.Checked)
    return;
   if (!Control.ModifierKeys.HasFlag(Keys.Shift))
    this._selection.Clear();
   PickResult? hit = this._gfxView.SimplePick(this._gfxView.PickRayFromScreenPos(e.X, e.Y, 0.0), PickResultType.Model, true, false);
   // The hit's BodyID is used in body mode and its FaceID in face mode.
   int id = hit.HasValue ? (this.radioBody.Checked ? hit.Value.BodyID : hit.Value.FaceID) : -1;
   if (id != -1)
    this._selection.Add(id);
   this.SelectionChanged();
  }

  private void checkAdvLighting_CheckedChanged(object sender, EventArgs e)
  {
   this._gfxView.SimpleLighting = !this.checkAdvLighting.Checked;
  }

  /// <summary>
  /// Fires for each radio button whose state changes. In whole-part mode the selection becomes just
  /// -1, and in the other modes it is left empty until the user clicks.
  /// </summary>
  private void radioSelMode_CheckedChanged(object sender, EventArgs e)
  {
   this._selection.Clear();
   if (this.radioAll.Checked)
    this._selection.Add(-1);
   this.SelectionChanged();
  }

  /// <summary>
  /// Copies only the material parts named by filter from the editor to every selected id.
  /// </summary>
  private void materialCtrl1_MaterialChanged(GfxMaterialFilter filter)
  {
   if (this._isUpdating)
    return;
   this.UpdateShape(gfxId => this._shape.SetEffect(gfxId, filter, this.materialCtrl1.Material));
  }

  private void buttonInvert_Click(object sender, EventArgs e)
  {
   this.UpdateShape(gfxId => this._shape.ReverseNormals(gfxId));
  }

  private void checkBoxRenderBackFaces_CheckedChanged(object sender, EventArgs e)
  {
   if (this._isUpdating)
    return;
   this.UpdateShape(gfxId => this._shape.SetMeshFlag(gfxId, MeshFlags.RenderBackFaces, this.checkBoxRenderBackFaces.Checked));
  }

  private void btnTexCoords_Click(object sender, EventArgs e)
  {
   // Stretch multiplies by 0.5 and Shrink by 2. Shift left adds 0.1 and shift right adds -0.1. For
   // Swap, Normalize and Flip the amount stays at 1.
   GfxTexCoordOp op;
   float amount = 1f;
   if (sender == this.btnSwap)
    op = GfxTexCoordOp.Swap;
   else if (sender == this.btnNormalize)
    op = GfxTexCoordOp.Normalize;
   else if (sender == this.btnFlip)
    op = GfxTexCoordOp.Flip;
   else if (sender == this.btnStretch)
   {
    op = GfxTexCoordOp.Scale;
    amount = 0.5f;
   }
   else if (sender == this.btnShrink)
   {
    op = GfxTexCoordOp.Scale;
    amount = 2f;
   }
   else if (sender == this.btnShiftL)
   {
    op = GfxTexCoordOp.Translate;
    amount = 0.1f;
   }
   else
   {
    // Reached only by the eight texture-coordinate buttons wired to this handler; any other sender
    // throws.
    if (sender != this.btnShiftR)
     throw new InvalidOperationException();
    op = GfxTexCoordOp.Translate;
    amount = -0.1f;
   }
   // An axis that is not ticked gets 0. For example, with U ticked and V not, Shift left passes
   // (0.1, 0).
   this.UpdateShape(
    gfxId => this._shape.TransformTexCoords(gfxId, op, this.checkU.Checked ? amount : 0.0f, this.checkV.Checked ? amount : 0.0f));
  }

  /// <summary>
  /// Leaves the texture-coordinate buttons usable while at least one axis is ticked. Swap is not
  /// affected.
  /// </summary>
  private void checkUV_CheckedChanged(object sender, EventArgs e)
  {
   bool anyAxis = this.checkU.Checked || this.checkV.Checked;
   this.btnNormalize.Enabled = anyAxis;
   this.btnFlip.Enabled = anyAxis;
   this.btnStretch.Enabled = anyAxis;
   this.btnShrink.Enabled = anyAxis;
   this.btnShiftL.Enabled = this.btnShiftR.Enabled = anyAxis;
  }

  private void checkBoxHighLightBackFaces_CheckedChanged(object sender, EventArgs e)
  {
   this._gfxView.HighlightBackFaces = this.checkBoxHighLightBackFaces.Checked;
  }

  private void btnApplyMaterial_Click(object sender, EventArgs e)
  {
   System.Drawing.Point screen = this.btnApplyMaterial.PointToScreen(new System.Drawing.Point(this.btnApplyMaterial.Width, 0));
   CommandBarGalleryPopup.FromID("MaterialGallery").Show(screen.X, screen.Y);
  }

  /// <summary>
  /// Runs for each gallery button. Materials with a base texture or normal map are offered only
  /// when the texture-coordinate group is enabled, which SelectionChanged does when a selected id
  /// has texture coordinates. Plain materials are always enabled, and no button is shown as
  /// checked.
  /// </summary>
  private void MaterialBtn_UpdateCmdUI(NamedMaterial mat)
  {
   if (mat.Material.BaseTexture != null || mat.Material.NormalMap != null)
    mat.Enabled = this.groupBoxTexCoords.Enabled;
   else
    mat.Enabled = true;
   mat.Checked = false;
  }

  private void MaterialBtn_ExecuteCommand(NamedMaterial mat)
  {
   this.materialCtrl1.Material = mat.Material;
   // Applies the chosen material whole, colours and alpha included, to every selected id.
   this.UpdateShape(gfxId => this._shape.SetEffect(gfxId, GfxMaterialFilter.Ambient | GfxMaterialFilter.Diffuse | GfxMaterialFilter.Specular | GfxMaterialFilter.Emissive | GfxMaterialFilter.BaseTexture | GfxMaterialFilter.NormalMap | GfxMaterialFilter.SpecularExponent | GfxMaterialFilter.AmbientAlpha | GfxMaterialFilter.DiffuseAlpha | GfxMaterialFilter.SpecularAlpha | GfxMaterialFilter.EmissiveAlpha, mat.Material));
  }

  private void btnSaveMaterial_Click(object sender, EventArgs e)
  {
   SaveMaterialCtrl ctrl = new SaveMaterialCtrl(this.materialCtrl1.Material);
   if (ABBInternal.GUISupport.DialogBox.Show(this, ctrl) != DialogResult.OK)
    return;
   // The material is added to the user list only when the save dialog returns OK.
   MaterialManager.UserMaterials.Add(ctrl.GetMaterial());
  }

  private void buttonGenerateNormals_Click(object sender, EventArgs e)
  {
   // Normals are generated with an angle limit of PI/6 radians, which is 30 degrees.
   float maxAngle = (float) (Math.PI / 6.0);
   this.UpdateShape(gfxId => this._shape.GenerateNormals(gfxId, maxAngle));
  }

  /// <summary>
  /// This handler and the next one keep Merge vertices and Keep texture coordinates from both being
  /// ticked. Unticking the other box fires its handler, which returns at once, so the two never
  /// loop.
  /// </summary>
  private void checkMergeVertices_CheckedChanged(object sender, EventArgs e)
  {
   if (!this.checkMergeVertices.Checked)
    return;
   this.checkKeepTexCoords.Checked = false;
  }

  private void checkKeepTexCoords_CheckedChanged(object sender, EventArgs e)
  {
   if (!this.checkKeepTexCoords.Checked)
    return;
   this.checkMergeVertices.Checked = false;
  }

  /// <summary>
  /// Shows a progress dialog with no percentage while a Mesh built from _shape is optimized and
  /// rebuilt. Bodies are always merged and snap points always kept; the three checkboxes set the
  /// other options.
  /// </summary>
  private async void buttonOptimizeGfx_Click(object sender, EventArgs e)
  {
   ABBInternal.GUISupport.ProgressDialog progress = await ABBInternal.GUISupport.ProgressDialog.ShowThreaded(this);
   progress.SupportsProgress = false;
   OptimizeMeshParameters optimizeMeshParameters = OptimizeMeshParameters.Default;
   optimizeMeshParameters.MergeBodies = true;
   optimizeMeshParameters.MergeVertices = this.checkMergeVertices.Checked;
   optimizeMeshParameters.PreserveTextureCoordinates = this.checkKeepTexCoords.Checked;
   optimizeMeshParameters.PreserveWireframe = this.checkKeepWireframe.Checked;
   optimizeMeshParameters.PreserveSnapPoints = true;
   try
   {
    Mesh mesh = new Mesh(this._shape);
    mesh.Optimize(optimizeMeshParameters, (ProgressNotification) null);
    mesh.Rebuild();
   }
   catch (Exception ex)
   {
    ABB.Robotics.RobotStudio.Diagnostics.ApplicationLogger.LogException(ex);
   }
   progress.Close();
   // Re-reads the counts for the label and re-runs SelectionChanged so the controls match the
   // shape after optimizing.
   this.UpdateMeshInfo();
   this.SelectionChanged();
  }

  private void SelectionChanged()
  {
   // The -1 sentinel is left out of the highlight, so whole-part mode draws no selection
   // highlight.
   this._gfxModel.SetSelection(this._selection.Except(new[] { -1 }));
   this._gfxView.Redraw(true, false);
   if (this._selection.Count == 0)
   {
    this.btnApplyMaterial.Enabled = this.btnSaveMaterial.Enabled = false;
    this.materialCtrl1.Enabled = false;
    this.groupBoxSurf.Enabled = this.groupBoxTexCoords.Enabled = false;
   }
   else
   {
    this.btnApplyMaterial.Enabled = this.btnSaveMaterial.Enabled = true;
    this.materialCtrl1.Enabled = true;
    // The controls set below would otherwise fire their change handlers and write the values just
    // read straight back to every selected id.
    this._isUpdating = true;
    IEnumerable<Material> materials = this._selection.Select(gfxId => this._shape.GetEffect(gfxId, GfxMaterialFilter.Ambient | GfxMaterialFilter.Diffuse | GfxMaterialFilter.Specular | GfxMaterialFilter.Emissive | GfxMaterialFilter.BaseTexture | GfxMaterialFilter.NormalMap | GfxMaterialFilter.SpecularExponent)).Distinct();
    IEnumerable<Material> alphas = this._selection.Select(gfxId => this._shape.GetEffect(gfxId, GfxMaterialFilter.AmbientAlpha | GfxMaterialFilter.DiffuseAlpha | GfxMaterialFilter.SpecularAlpha | GfxMaterialFilter.EmissiveAlpha)).Distinct();
    // A single shared material is shown as it is, or as a new Material if that one is null. Mixed
    // materials also show a new Material.
    Material material = materials.Count() != 1 ? new Material() : materials.First() ?? new Material();
    // Alpha values are read separately from colours. If the selected ids differ only in alpha, the
    // shared colours are still shown, with every alpha set to 255.
    Material alphaMaterial = alphas.Count() == 1 ? alphas.First() : null;

    material.Ambient = System.Drawing.Color.FromArgb(alphaMaterial != null ? alphaMaterial.Ambient.A : 255, material.Ambient);

    material.Diffuse = System.Drawing.Color.FromArgb(alphaMaterial != null ? alphaMaterial.Diffuse.A : 255, material.Diffuse);

    material.Specular = System.Drawing.Color.FromArgb(alphaMaterial != null ? alphaMaterial.Specular.A : 255, material.Specular);

    material.Emissive = System.Drawing.Color.FromArgb(alphaMaterial != null ? alphaMaterial.Emissive.A : 255, material.Emissive);

    this.materialCtrl1.Material = material;
    // Texture-coordinate tools and textured materials are offered if any selected id has texture
    // coordinates.
    bool hasTexCoords = this._selection.Any(gfxId => this._shape.HasTexCoords(gfxId));
    this.materialCtrl1.TexCoords = hasTexCoords;
    this.groupBoxSurf.Enabled = true;
    this.groupBoxTexCoords.Enabled = hasTexCoords;
    this.checkBoxRenderBackFaces.CheckState = this.GetCheckState(this._selection.Select(gfxId => this._shape.GetMeshFlag(gfxId, MeshFlags.RenderBackFaces)).Distinct());
    this._isUpdating = false;
   }
  }

  /// <summary>
  /// Gives Checked or Unchecked only when the distinct flags hold exactly one non-null value. For
  /// example, {true} gives Checked, while {true, false} or {null} gives Indeterminate.
  /// </summary>
  private CheckState GetCheckState(IEnumerable<bool?> flags)
  {
   if (flags.Count() != 1 || !flags.First().HasValue)
    return CheckState.Indeterminate;
   return flags.First().Value ? CheckState.Checked : CheckState.Unchecked;
  }

  /// <summary>
  /// Runs the action once for each entry in _selection, including -1 in whole-part mode, then
  /// redraws once at the end. With an empty selection it only redraws.
  /// </summary>
  private void UpdateShape(Action<int> action)
  {
   foreach (int gfxId in this._selection)
    action(gfxId);
   this._gfxView.Redraw(true, false);
  }

  private void UpdateMeshInfo()
  {
   MeshInfo meshInfo = this._shape.GetMeshInfo();
   // Bytes are shown in kilobytes using integer division, so 5000 bytes shows as 4.
   this.labelMeshInfo.Text = string.Format(GraphicCommandsResource.MeshInfo, meshInfo.NumberOfDetailLevels, meshInfo.NumberOfFaces, meshInfo.NumberOfVertices, meshInfo.PersistentBytes / 1024);
  }

  protected override void Dispose(bool disposing)
  {
   if (disposing && this.components != null)
    this.components.Dispose();
   base.Dispose(disposing);
  }

  /// <summary>
  /// Builds the layout from resources and wires every handler. Merge vertices, U and V start
  /// ticked, so the texture-coordinate buttons start enabled.
  /// </summary>
  private void InitializeComponent()
  {
   this.components = new Container();
   ComponentResourceManager resources = new ComponentResourceManager(typeof (AppearanceCtrl));
   this.tabControl1 = new TabControl();
   this.tabPage1 = new TabPage();
   this.materialCtrl1 = new MaterialCtrl();
   this.btnSaveMaterial = new Button();
   this.btnApplyMaterial = new Button();
   this.tabPage2 = new TabPage();
   this.groupBoxOptimize = new GroupBox();
   this.labelMeshInfo = new Label();
   this.checkKeepWireframe = new CheckBox();
   this.checkKeepTexCoords = new CheckBox();
   this.checkMergeVertices = new CheckBox();
   this.buttonOptimizeGfx = new Button();
   this.groupBoxTexCoords = new GroupBox();
   this.label11 = new Label();
   this.btnShiftR = new Button();
   this.btnShiftL = new Button();
   this.btnShrink = new Button();
   this.btnStretch = new Button();
   this.checkV = new CheckBox();
   this.btnFlip = new Button();
   this.checkU = new CheckBox();
   this.btnSwap = new Button();
   this.btnNormalize = new Button();
   this.groupBoxSurf = new GroupBox();
   this.buttonGenerateNormals = new Button();
   this.buttonInvert = new Button();
   this.checkBoxRenderBackFaces = new CheckBox();
   this.panelGfx = new Panel();
   this.colorDialog1 = new ColorDialog();
   this.flowLayoutPanel1 = new FlowLayoutPanel();
   this.label13 = new Label();
   this.radioAll = new RadioButton();
   this.radioBody = new RadioButton();
   this.radioFace = new RadioButton();
   this.flowLayoutPanel2 = new FlowLayoutPanel();
   this.label14 = new Label();
   this.checkAdvLighting = new CheckBox();
   this.checkBoxHighLightBackFaces = new CheckBox();
   this.toolTip1 = new ToolTip(this.components);
   this.tabControl1.SuspendLayout();
   this.tabPage1.SuspendLayout();
   this.tabPage2.SuspendLayout();
   this.groupBoxOptimize.SuspendLayout();
   this.groupBoxTexCoords.SuspendLayout();
   this.groupBoxSurf.SuspendLayout();
   this.flowLayoutPanel1.SuspendLayout();
   this.flowLayoutPanel2.SuspendLayout();
   this.SuspendLayout();
   resources.ApplyResources(this.tabControl1, "tabControl1");
   this.tabControl1.Controls.Add(this.tabPage1);
   this.tabControl1.Controls.Add(this.tabPage2);
   this.tabControl1.Name = "tabControl1";
   this.tabControl1.SelectedIndex = 0;
   this.tabPage1.Controls.Add(this.materialCtrl1);
   this.tabPage1.Controls.Add(this.btnSaveMaterial);
   this.tabPage1.Controls.Add(this.btnApplyMaterial);
   resources.ApplyResources(this.tabPage1, "tabPage1");
   this.tabPage1.Name = "tabPage1";
   this.tabPage1.UseVisualStyleBackColor = true;
   resources.ApplyResources(this.materialCtrl1, "materialCtrl1");
   this.materialCtrl1.Name = "materialCtrl1";
   this.materialCtrl1.MaterialChanged += new Action<GfxMaterialFilter>(this.materialCtrl1_MaterialChanged);
   resources.ApplyResources(this.btnSaveMaterial, "btnSaveMaterial");
   this.btnSaveMaterial.Name = "btnSaveMaterial";
   this.btnSaveMaterial.UseVisualStyleBackColor = true;
   this.btnSaveMaterial.Click += new EventHandler(this.btnSaveMaterial_Click);
   resources.ApplyResources(this.btnApplyMaterial, "btnApplyMaterial");
   this.btnApplyMaterial.Name = "btnApplyMaterial";
   this.btnApplyMaterial.UseVisualStyleBackColor = true;
   this.btnApplyMaterial.Click += new EventHandler(this.btnApplyMaterial_Click);
   this.tabPage2.Controls.Add(this.groupBoxOptimize);
   this.tabPage2.Controls.Add(this.groupBoxTexCoords);
   this.tabPage2.Controls.Add(this.groupBoxSurf);
   resources.ApplyResources(this.tabPage2, "tabPage2");
   this.tabPage2.Name = "tabPage2";
   this.tabPage2.UseVisualStyleBackColor = true;
   resources.ApplyResources(this.groupBoxOptimize, "groupBoxOptimize");
   this.groupBoxOptimize.Controls.Add(this.labelMeshInfo);
   this.groupBoxOptimize.Controls.Add(this.checkKeepWireframe);
   this.groupBoxOptimize.Controls.Add(this.checkKeepTexCoords);
   this.groupBoxOptimize.Controls.Add(this.checkMergeVertices);
   this.groupBoxOptimize.Controls.Add(this.buttonOptimizeGfx);
   this.groupBoxOptimize.Name = "groupBoxOptimize";
   this.groupBoxOptimize.TabStop = false;
   resources.ApplyResources(this.labelMeshInfo, "labelMeshInfo");
   this.labelMeshInfo.Name = "labelMeshInfo";
   resources.ApplyResources(this.checkKeepWireframe, "checkKeepWireframe");
   this.checkKeepWireframe.Name = "checkKeepWireframe";
   this.checkKeepWireframe.UseVisualStyleBackColor = true;
   resources.ApplyResources(this.checkKeepTexCoords, "checkKeepTexCoords");
   this.checkKeepTexCoords.Name = "checkKeepTexCoords";
   this.checkKeepTexCoords.UseVisualStyleBackColor = true;
   this.checkKeepTexCoords.CheckedChanged += new EventHandler(this.checkKeepTexCoords_CheckedChanged);
   resources.ApplyResources(this.checkMergeVertices, "checkMergeVertices");
   this.checkMergeVertices.Checked = true;
   this.checkMergeVertices.CheckState = CheckState.Checked;
   this.checkMergeVertices.Name = "checkMergeVertices";
   this.checkMergeVertices.UseVisualStyleBackColor = true;
   this.checkMergeVertices.CheckedChanged += new EventHandler(this.checkMergeVertices_CheckedChanged);
   resources.ApplyResources(this.buttonOptimizeGfx, "buttonOptimizeGfx");
   this.buttonOptimizeGfx.Name = "buttonOptimizeGfx";
   this.buttonOptimizeGfx.UseVisualStyleBackColor = true;
   this.buttonOptimizeGfx.Click += new EventHandler(this.buttonOptimizeGfx_Click);
   resources.ApplyResources(this.groupBoxTexCoords, "groupBoxTexCoords");
   this.groupBoxTexCoords.Controls.Add(this.label11);
   this.groupBoxTexCoords.Controls.Add(this.btnShiftR);
   this.groupBoxTexCoords.Controls.Add(this.btnShiftL);
   this.groupBoxTexCoords.Controls.Add(this.btnShrink);
   this.groupBoxTexCoords.Controls.Add(this.btnStretch);
   this.groupBoxTexCoords.Controls.Add(this.checkV);
   this.groupBoxTexCoords.Controls.Add(this.btnFlip);
   this.groupBoxTexCoords.Controls.Add(this.checkU);
   this.groupBoxTexCoords.Controls.Add(this.btnSwap);
   this.groupBoxTexCoords.Controls.Add(this.btnNormalize);
   this.groupBoxTexCoords.Name = "groupBoxTexCoords";
   this.groupBoxTexCoords.TabStop = false;
   resources.ApplyResources(this.label11, "label11");
   this.label11.Name = "label11";
   resources.ApplyResources(this.btnShiftR, "btnShiftR");
   this.btnShiftR.Name = "btnShiftR";
   this.btnShiftR.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources(this.btnShiftL, "btnShiftL");
   this.btnShiftL.Name = "btnShiftL";
   this.btnShiftL.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources(this.btnShrink, "btnShrink");
   this.btnShrink.Name = "btnShrink";
   this.btnShrink.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources(this.btnStretch, "btnStretch");
   this.btnStretch.Name = "btnStretch";
   this.btnStretch.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources(this.checkV, "checkV");
   this.checkV.Checked = true;
   this.checkV.CheckState = CheckState.Checked;
   this.checkV.Name = "checkV";
   this.checkV.CheckedChanged += new EventHandler(this.checkUV_CheckedChanged);
   resources.ApplyResources(this.btnFlip, "btnFlip");
   this.btnFlip.Name = "btnFlip";
   this.btnFlip.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources(this.checkU, "checkU");
   this.checkU.Checked = true;
   this.checkU.CheckState = CheckState.Checked;
   this.checkU.Name = "checkU";
   this.checkU.CheckedChanged += new EventHandler(this.checkUV_CheckedChanged);
   resources.ApplyResources(this.btnSwap, "btnSwap");
   this.btnSwap.Name = "btnSwap";
   this.btnSwap.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources(this.btnNormalize, "btnNormalize");
   this.btnNormalize.Name = "btnNormalize";
   this.btnNormalize.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources(this.groupBoxSurf, "groupBoxSurf");
   this.groupBoxSurf.Controls.Add(this.buttonGenerateNormals);
   this.groupBoxSurf.Controls.Add(this.buttonInvert);
   this.groupBoxSurf.Controls.Add(this.checkBoxRenderBackFaces);
   this.groupBoxSurf.Name = "groupBoxSurf";
   this.groupBoxSurf.TabStop = false;
   resources.ApplyResources(this.buttonGenerateNormals, "buttonGenerateNormals");
   this.buttonGenerateNormals.Name = "buttonGenerateNormals";
   this.buttonGenerateNormals.UseVisualStyleBackColor = true;
   this.buttonGenerateNormals.Click += new EventHandler(this.buttonGenerateNormals_Click);
   resources.ApplyResources(this.buttonInvert, "buttonInvert");
   this.buttonInvert.Name = "buttonInvert";
   this.buttonInvert.UseVisualStyleBackColor = true;
   this.buttonInvert.Click += new EventHandler(this.buttonInvert_Click);
   resources.ApplyResources(this.checkBoxRenderBackFaces, "checkBoxRenderBackFaces");
   this.checkBoxRenderBackFaces.Name = "checkBoxRenderBackFaces";
   this.checkBoxRenderBackFaces.UseVisualStyleBackColor = true;
   this.checkBoxRenderBackFaces.CheckedChanged += new EventHandler(this.checkBoxRenderBackFaces_CheckedChanged);
   resources.ApplyResources(this.panelGfx, "panelGfx");
   this.panelGfx.Name = "panelGfx";
   resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
   this.flowLayoutPanel1.Controls.Add(this.label13);
   this.flowLayoutPanel1.Controls.Add(this.radioAll);
   this.flowLayoutPanel1.Controls.Add(this.radioBody);
   this.flowLayoutPanel1.Controls.Add(this.radioFace);
   this.flowLayoutPanel1.Name = "flowLayoutPanel1";
   resources.ApplyResources(this.label13, "label13");
   this.label13.Name = "label13";
   resources.ApplyResources(this.radioAll, "radioAll");
   this.radioAll.Name = "radioAll";
   this.radioAll.UseVisualStyleBackColor = true;
   this.radioAll.CheckedChanged += new EventHandler(this.radioSelMode_CheckedChanged);
   resources.ApplyResources(this.radioBody, "radioBody");
   this.radioBody.Name = "radioBody";
   this.radioBody.TabStop = true;
   this.radioBody.UseVisualStyleBackColor = true;
   this.radioBody.CheckedChanged += new EventHandler(this.radioSelMode_CheckedChanged);
   resources.ApplyResources(this.radioFace, "radioFace");
   this.radioFace.Name = "radioFace";
   this.radioFace.TabStop = true;
   this.radioFace.UseVisualStyleBackColor = true;
   this.radioFace.CheckedChanged += new EventHandler(this.radioSelMode_CheckedChanged);
   resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
   this.flowLayoutPanel2.Controls.Add(this.label14);
   this.flowLayoutPanel2.Controls.Add(this.checkAdvLighting);
   this.flowLayoutPanel2.Controls.Add(this.checkBoxHighLightBackFaces);
   this.flowLayoutPanel2.Name = "flowLayoutPanel2";
   resources.ApplyResources(this.label14, "label14");
   this.label14.Name = "label14";
   resources.ApplyResources(this.checkAdvLighting, "checkAdvLighting");
   this.checkAdvLighting.Name = "checkAdvLighting";
   this.checkAdvLighting.UseVisualStyleBackColor = true;
   this.checkAdvLighting.CheckedChanged += new EventHandler(this.checkAdvLighting_CheckedChanged);
   resources.ApplyResources(this.checkBoxHighLightBackFaces, "checkBoxHighLightBackFaces");
   this.checkBoxHighLightBackFaces.Name = "checkBoxHighLightBackFaces";
   this.checkBoxHighLightBackFaces.UseVisualStyleBackColor = true;
   this.checkBoxHighLightBackFaces.CheckedChanged += new EventHandler(this.checkBoxHighLightBackFaces_CheckedChanged);
   resources.ApplyResources(this, "$this");
   this.AutoScaleMode = AutoScaleMode.Font;
   this.Controls.Add(this.flowLayoutPanel2);
   this.Controls.Add(this.flowLayoutPanel1);
   this.Controls.Add(this.panelGfx);
   this.Controls.Add(this.tabControl1);
   this.Name = "AppearanceCtrl";
   this.tabControl1.ResumeLayout(false);
   this.tabPage1.ResumeLayout(false);
   this.tabPage2.ResumeLayout(false);
   this.groupBoxOptimize.ResumeLayout(false);
   this.groupBoxOptimize.PerformLayout();
   this.groupBoxTexCoords.ResumeLayout(false);
   this.groupBoxTexCoords.PerformLayout();
   this.groupBoxSurf.ResumeLayout(false);
   this.groupBoxSurf.PerformLayout();
   this.flowLayoutPanel1.ResumeLayout(false);
   this.flowLayoutPanel1.PerformLayout();
   this.flowLayoutPanel2.ResumeLayout(false);
   this.flowLayoutPanel2.PerformLayout();
   this.ResumeLayout(false);
  }
 }
}
