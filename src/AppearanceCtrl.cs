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
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RobotStudio.UI.Graphics
{
 public class AppearanceCtrl : UserControl, ABBInternal.GUISupport.IDialogPage, ABBInternal.GUISupport.IDialogPageBase
 {
  private ABB.Robotics.RobotStudio.Stations.Part _part;
  /// <summary>
  /// Working shape that every edit changes; set to null once Apply has handed it to the part or the
  /// handle is destroyed.
  /// </summary>
  private RobotStudio.API.Internal.IGfxGeoShape _shape;
  private RobotStudio.API.Internal.IApiGfxView _gfxView;
  private RobotStudio.API.Internal.IApiGfxShapeModel _gfxModel;
  /// <summary>
  /// Ids that the edits act on. Holds body ids, face ids, or just -1 in whole-part mode.
  /// </summary>
  private System.Collections.Generic.List<int> _selection = new System.Collections.Generic.List<int>();
  /// <summary>
  /// True while SelectionChanged loads values into the controls, so their change handlers return
  /// instead of writing those values back to the shape.
  /// </summary>
  private bool _isUpdating;
  private IContainer components = (IContainer)null;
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

  public AppearanceCtrl(ABB.Robotics.RobotStudio.Stations.Part part)
   : this()
  {
   this._part = part;
   // Edits go to the object returned by Clone, and the part's definition is left as it was until
   // Apply replaces its GfxPart.
   this._shape = (((RobotStudio.API.Internal.PartDef) RobotStudio.API.Internal.StationsApiExtensionMethods.GetDefinition((GraphicComponent) this._part)).GfxPart.Shape.Clone() as RobotStudio.API.Internal.IGfxGeoShape);
   this._gfxModel = RobotStudio.API.Internal.ApiServices.Graphics.AcquireGfxModel((object) this._shape) as RobotStudio.API.Internal.IApiGfxShapeModel;
   this._gfxView = RobotStudio.API.Internal.ApiServices.Graphics.CreateGfxView((int) ABB.Robotics.RobotStudio.Options.GetValue("RobotStudio", "Graphics.MultiSampleCount"));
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
   this._gfxView.Control.Parent = (Control) this.panelGfx;
   this._gfxView.ViewAll(new ABB.Robotics.Math.Vector3(-1.0, 1.0, -1.0), 0.5);
   this._gfxView.Control.MouseDown += new MouseEventHandler(this.gfxView_MouseDown);
   // Changing radioAll from unchecked to checked fires radioSelMode_CheckedChanged, which seeds
   // _selection with -1 and enables the editing controls.
   this.radioAll.Checked = true;
   this.checkAdvLighting.Enabled = RobotStudio.API.Internal.ApiServices.Graphics.Caps.SupportsAdvancedLighting;
   this.checkAdvLighting.Checked = !this._gfxView.SimpleLighting;
   this.radioAll.Checked = true;
   // Optimization is turned off for parts that report HasGeometry, with a tooltip giving the
   // reason.
   if (part.HasGeometry)
   {
    this.toolTip1.SetToolTip((Control) this.groupBoxOptimize, GraphicCommandsResource.NotAvailableGeometry);
    this.toolTip1.SetToolTip((Control) this.buttonOptimizeGfx, GraphicCommandsResource.NotAvailableGeometry);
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
   RobotStudio.API.Internal.ApiServices.Graphics.ReleaseGfxModel((object) this._shape);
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
   ((RobotStudio.API.Internal.PartDef) RobotStudio.API.Internal.StationsApiExtensionMethods.GetDefinition((GraphicComponent) this._part)).GfxPart = new RobotStudio.API.Internal.GfxPart((RobotStudio.API.Internal.IGfxShape) this._shape);
   RobotStudio.API.Internal.ApiServices.Graphics.ReleaseGfxModel((object) this._shape);
   this._shape = null;
   return true;
  }

  public string Caption
  {
   get
   {
    return string.Format(GraphicCommandsResource.GraphicAppearance, (object) this._part);
   }
  }

  public System.Drawing.Bitmap Icon
  {
   get
   {
    return (System.Drawing.Bitmap) null;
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
   if (!Control.ModifierKeys.HasFlag((Enum) Keys.Shift))
    this._selection.Clear();
   RobotStudio.API.Internal.PickResult? nullable = this._gfxView.SimplePick(this._gfxView.PickRayFromScreenPos((double) e.X, (double) e.Y, 0.0), RobotStudio.API.Internal.PickResultType.Model, true, false);
   // The hit's BodyID is used in body mode and its FaceID in face mode.
   int num = nullable.HasValue ? (this.radioBody.Checked ? nullable.Value.BodyID : nullable.Value.FaceID) : -1;
   if (num != -1)
    this._selection.Add(num);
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
  private void materialCtrl1_MaterialChanged(RobotStudio.API.Internal.GfxMaterialFilter filter)
  {
   if (this._isUpdating)
    return;
   this.UpdateShape((System.Action<int>) (gfxId => this._shape.SetEffect(gfxId, filter, this.materialCtrl1.Material)));
  }

  private void buttonInvert_Click(object sender, EventArgs e)
  {
   this.UpdateShape((System.Action<int>) (gfxId => this._shape.ReverseNormals(gfxId)));
  }

  private void checkBoxRenderBackFaces_CheckedChanged(object sender, EventArgs e)
  {
   if (this._isUpdating)
    return;
   this.UpdateShape((System.Action<int>) (gfxID => this._shape.SetMeshFlag(gfxID, MeshFlags.RenderBackFaces, this.checkBoxRenderBackFaces.Checked)));
  }

  private void btnTexCoords_Click(object sender, EventArgs e)
  {
   // Stretch multiplies by 0.5 and Shrink by 2. Shift left adds 0.1 and shift right adds -0.1. For
   // Swap, Normalize and Flip the amount stays at 1.
   RobotStudio.API.Internal.GfxTexCoordOp op;
   float amount = 1f;
   if (sender == this.btnSwap)
    op = RobotStudio.API.Internal.GfxTexCoordOp.Swap;
   else if (sender == this.btnNormalize)
    op = RobotStudio.API.Internal.GfxTexCoordOp.Normalize;
   else if (sender == this.btnFlip)
    op = RobotStudio.API.Internal.GfxTexCoordOp.Flip;
   else if (sender == this.btnStretch)
   {
    op = RobotStudio.API.Internal.GfxTexCoordOp.Scale;
    amount = 0.5f;
   }
   else if (sender == this.btnShrink)
   {
    op = RobotStudio.API.Internal.GfxTexCoordOp.Scale;
    amount = 2f;
   }
   else if (sender == (object) this.btnShiftL)
   {
    op = RobotStudio.API.Internal.GfxTexCoordOp.Translate;
    amount = 0.1f;
   }
   else
   {
    // Reached only by the eight texture-coordinate buttons wired to this handler; any other sender
    // throws.
    if (sender != (object) this.btnShiftR)
     throw new global::System.InvalidOperationException();
    op = RobotStudio.API.Internal.GfxTexCoordOp.Translate;
    amount = -0.1f;
   }
   // An axis that is not ticked gets 0. For example, with U ticked and V not, Shift left passes
   // (0.1, 0).
   this.UpdateShape(
    (System.Action<int>) (gfxId => this._shape.TransformTexCoords(gfxId, op, this.checkU.Checked ? amount : 0.0f, this.checkV.Checked ? amount : 0.0f)));
  }

  /// <summary>
  /// Leaves the texture-coordinate buttons usable while at least one axis is ticked. Swap is not
  /// affected.
  /// </summary>
  private void checkUV_CheckedChanged(object sender, EventArgs e)
  {
   bool flag1 = this.checkU.Checked || this.checkV.Checked;
   this.btnNormalize.Enabled = flag1;
   bool flag2 = flag1;
   this.btnFlip.Enabled = flag2;
   bool flag3 = flag2;
   this.btnStretch.Enabled = flag3;
   bool flag4 = flag3;
   this.btnShrink.Enabled = flag4;
   this.btnShiftL.Enabled = this.btnShiftR.Enabled = flag4;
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
   this.UpdateShape((System.Action<int>) (gfxID => this._shape.SetEffect(gfxID, RobotStudio.API.Internal.GfxMaterialFilter.Ambient | RobotStudio.API.Internal.GfxMaterialFilter.Diffuse | RobotStudio.API.Internal.GfxMaterialFilter.Specular | RobotStudio.API.Internal.GfxMaterialFilter.Emissive | RobotStudio.API.Internal.GfxMaterialFilter.BaseTexture | RobotStudio.API.Internal.GfxMaterialFilter.NormalMap | RobotStudio.API.Internal.GfxMaterialFilter.SpecularExponent | RobotStudio.API.Internal.GfxMaterialFilter.AmbientAlpha | RobotStudio.API.Internal.GfxMaterialFilter.DiffuseAlpha | RobotStudio.API.Internal.GfxMaterialFilter.SpecularAlpha | RobotStudio.API.Internal.GfxMaterialFilter.EmissiveAlpha, mat.Material)));
  }

  private void btnSaveMaterial_Click(object sender, EventArgs e)
  {
   SaveMaterialCtrl ctrl = new SaveMaterialCtrl(this.materialCtrl1.Material);
   if (ABBInternal.GUISupport.DialogBox.Show((IWin32Window) this, (Control) ctrl) != DialogResult.OK)
    return;
   // The material is added to the user list only when the save dialog returns OK.
   MaterialManager.UserMaterials.Add(ctrl.GetMaterial());
  }

  private void buttonGenerateNormals_Click(object sender, EventArgs e)
  {
   // Normals are generated with an angle limit of PI/6 radians, which is 30 degrees.
   float maxAngle = (float) (Math.PI / 6.0);
   this.UpdateShape((System.Action<int>) (gfxId => this._shape.GenerateNormals(gfxId, maxAngle)));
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
   ABBInternal.GUISupport.ProgressDialog progress = await ABBInternal.GUISupport.ProgressDialog.ShowThreaded((IWin32Window) this);
   progress.SupportsProgress = false;
   OptimizeMeshParameters optimizeMeshParameters = OptimizeMeshParameters.Default;
   optimizeMeshParameters.MergeBodies = true;
   optimizeMeshParameters.MergeVertices = this.checkMergeVertices.Checked;
   optimizeMeshParameters.PreserveTextureCoordinates = this.checkKeepTexCoords.Checked;
   optimizeMeshParameters.PreserveWireframe = this.checkKeepWireframe.Checked;
   optimizeMeshParameters.PreserveSnapPoints = true;
   try
   {
    Mesh obj = new Mesh(this._shape);
    obj.Optimize(optimizeMeshParameters, (ProgressNotification) null);
    obj.Rebuild();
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
   this._gfxModel.SetSelection((System.Collections.Generic.IEnumerable<int>) System.Linq.Enumerable.Except<int>((System.Collections.Generic.IEnumerable<int>) this._selection, (System.Collections.Generic.IEnumerable<int>) new int[1]{ -1 }));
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
    System.Collections.Generic.IEnumerable<Material> materials = System.Linq.Enumerable.Distinct<Material>(System.Linq.Enumerable.Select<int, Material>((System.Collections.Generic.IEnumerable<int>) this._selection, (System.Func<int, Material>) (gfxID => this._shape.GetEffect(gfxID, RobotStudio.API.Internal.GfxMaterialFilter.Ambient | RobotStudio.API.Internal.GfxMaterialFilter.Diffuse | RobotStudio.API.Internal.GfxMaterialFilter.Specular | RobotStudio.API.Internal.GfxMaterialFilter.Emissive | RobotStudio.API.Internal.GfxMaterialFilter.BaseTexture | RobotStudio.API.Internal.GfxMaterialFilter.NormalMap | RobotStudio.API.Internal.GfxMaterialFilter.SpecularExponent))));
    System.Collections.Generic.IEnumerable<Material> alphas = System.Linq.Enumerable.Distinct<Material>(System.Linq.Enumerable.Select<int, Material>((System.Collections.Generic.IEnumerable<int>) this._selection, (System.Func<int, Material>) (gfxID => this._shape.GetEffect(gfxID, RobotStudio.API.Internal.GfxMaterialFilter.AmbientAlpha | RobotStudio.API.Internal.GfxMaterialFilter.DiffuseAlpha | RobotStudio.API.Internal.GfxMaterialFilter.SpecularAlpha | RobotStudio.API.Internal.GfxMaterialFilter.EmissiveAlpha))));
    // A single shared material is shown as it is, or as a new Material if that one is null. Mixed
    // materials also show a new Material.
    Material material1 = System.Linq.Enumerable.Count<Material>(materials) != 1 ? new Material() : System.Linq.Enumerable.First<Material>(materials) ?? new Material();
    // Alpha values are read separately from colours. If the selected ids differ only in alpha, the
    // shared colours are still shown, with every alpha set to 255.
    Material material2 = System.Linq.Enumerable.Count<Material>(alphas) == 1 ? System.Linq.Enumerable.First<Material>(alphas) : (Material) null;

    material1.Ambient = System.Drawing.Color.FromArgb((material2 != null ? (int) material2.Ambient.A : 255), material1.Ambient);

    material1.Diffuse = System.Drawing.Color.FromArgb((material2 != null ? (int) material2.Diffuse.A : 255), material1.Diffuse);

    material1.Specular = System.Drawing.Color.FromArgb((material2 != null ? (int) material2.Specular.A : 255), material1.Specular);

    material1.Emissive = System.Drawing.Color.FromArgb((material2 != null ? (int) material2.Emissive.A : 255), material1.Emissive);

    this.materialCtrl1.Material = material1;
    // Texture-coordinate tools and textured materials are offered if any selected id has texture
    // coordinates.
    bool flag = System.Linq.Enumerable.Any<int>((System.Collections.Generic.IEnumerable<int>) this._selection, (System.Func<int, bool>) (gfxID => this._shape.HasTexCoords(gfxID)));
    this.materialCtrl1.TexCoords = flag;
    this.groupBoxSurf.Enabled = true;
    this.groupBoxTexCoords.Enabled = flag;
    this.checkBoxRenderBackFaces.CheckState = this.GetCheckState((System.Collections.Generic.IEnumerable<bool?>) System.Linq.Enumerable.Distinct<bool?>(System.Linq.Enumerable.Select<int, bool?>((System.Collections.Generic.IEnumerable<int>) this._selection, (System.Func<int, bool?>) (gfxID => this._shape.GetMeshFlag(gfxID, MeshFlags.RenderBackFaces)))));
    this._isUpdating = false;
   }
  }

  /// <summary>
  /// Gives Checked or Unchecked only when the distinct flags hold exactly one non-null value. For
  /// example, {true} gives Checked, while {true, false} or {null} gives Indeterminate.
  /// </summary>
  private CheckState GetCheckState(System.Collections.Generic.IEnumerable<bool?> flags)
  {
   if (System.Linq.Enumerable.Count<bool?>(flags) != 1 || !System.Linq.Enumerable.First<bool?>(flags).HasValue)
    return CheckState.Indeterminate;
   return System.Linq.Enumerable.First<bool?>(flags).Value ? CheckState.Checked : CheckState.Unchecked;
  }

  /// <summary>
  /// Runs the action once for each entry in _selection, including -1 in whole-part mode, then
  /// redraws once at the end. With an empty selection it only redraws.
  /// </summary>
  private void UpdateShape(System.Action<int> action)
  {
   foreach (int selection in this._selection)
    action(selection);
   this._gfxView.Redraw(true, false);
  }

  private void UpdateMeshInfo()
  {
   MeshInfo meshInfo = this._shape.GetMeshInfo();
   // Bytes are shown in kilobytes using integer division, so 5000 bytes shows as 4.
   this.labelMeshInfo.Text = string.Format(GraphicCommandsResource.MeshInfo, (object) meshInfo.NumberOfDetailLevels, (object) meshInfo.NumberOfFaces, (object) meshInfo.NumberOfVertices, (object) (meshInfo.PersistentBytes / 1024));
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
   this.components = (IContainer) new System.ComponentModel.Container();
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
   resources.ApplyResources((object) this.tabControl1, "tabControl1");
   this.tabControl1.Controls.Add((Control) this.tabPage1);
   this.tabControl1.Controls.Add((Control) this.tabPage2);
   this.tabControl1.Name = "tabControl1";
   this.tabControl1.SelectedIndex = 0;
   this.tabPage1.Controls.Add((Control) this.materialCtrl1);
   this.tabPage1.Controls.Add((Control) this.btnSaveMaterial);
   this.tabPage1.Controls.Add((Control) this.btnApplyMaterial);
   resources.ApplyResources((object) this.tabPage1, "tabPage1");
   this.tabPage1.Name = "tabPage1";
   this.tabPage1.UseVisualStyleBackColor = true;
   resources.ApplyResources((object) this.materialCtrl1, "materialCtrl1");
   this.materialCtrl1.Name = "materialCtrl1";
   this.materialCtrl1.MaterialChanged += new Action<RobotStudio.API.Internal.GfxMaterialFilter>(this.materialCtrl1_MaterialChanged);
   resources.ApplyResources((object) this.btnSaveMaterial, "btnSaveMaterial");
   this.btnSaveMaterial.Name = "btnSaveMaterial";
   this.btnSaveMaterial.UseVisualStyleBackColor = true;
   this.btnSaveMaterial.Click += new EventHandler(this.btnSaveMaterial_Click);
   resources.ApplyResources((object) this.btnApplyMaterial, "btnApplyMaterial");
   this.btnApplyMaterial.Name = "btnApplyMaterial";
   this.btnApplyMaterial.UseVisualStyleBackColor = true;
   this.btnApplyMaterial.Click += new EventHandler(this.btnApplyMaterial_Click);
   this.tabPage2.Controls.Add((Control) this.groupBoxOptimize);
   this.tabPage2.Controls.Add((Control) this.groupBoxTexCoords);
   this.tabPage2.Controls.Add((Control) this.groupBoxSurf);
   resources.ApplyResources((object) this.tabPage2, "tabPage2");
   this.tabPage2.Name = "tabPage2";
   this.tabPage2.UseVisualStyleBackColor = true;
   resources.ApplyResources((object) this.groupBoxOptimize, "groupBoxOptimize");
   this.groupBoxOptimize.Controls.Add((Control) this.labelMeshInfo);
   this.groupBoxOptimize.Controls.Add((Control) this.checkKeepWireframe);
   this.groupBoxOptimize.Controls.Add((Control) this.checkKeepTexCoords);
   this.groupBoxOptimize.Controls.Add((Control) this.checkMergeVertices);
   this.groupBoxOptimize.Controls.Add((Control) this.buttonOptimizeGfx);
   this.groupBoxOptimize.Name = "groupBoxOptimize";
   this.groupBoxOptimize.TabStop = false;
   resources.ApplyResources((object) this.labelMeshInfo, "labelMeshInfo");
   this.labelMeshInfo.Name = "labelMeshInfo";
   resources.ApplyResources((object) this.checkKeepWireframe, "checkKeepWireframe");
   this.checkKeepWireframe.Name = "checkKeepWireframe";
   this.checkKeepWireframe.UseVisualStyleBackColor = true;
   resources.ApplyResources((object) this.checkKeepTexCoords, "checkKeepTexCoords");
   this.checkKeepTexCoords.Name = "checkKeepTexCoords";
   this.checkKeepTexCoords.UseVisualStyleBackColor = true;
   this.checkKeepTexCoords.CheckedChanged += new EventHandler(this.checkKeepTexCoords_CheckedChanged);
   resources.ApplyResources((object) this.checkMergeVertices, "checkMergeVertices");
   this.checkMergeVertices.Checked = true;
   this.checkMergeVertices.CheckState = CheckState.Checked;
   this.checkMergeVertices.Name = "checkMergeVertices";
   this.checkMergeVertices.UseVisualStyleBackColor = true;
   this.checkMergeVertices.CheckedChanged += new EventHandler(this.checkMergeVertices_CheckedChanged);
   resources.ApplyResources((object) this.buttonOptimizeGfx, "buttonOptimizeGfx");
   this.buttonOptimizeGfx.Name = "buttonOptimizeGfx";
   this.buttonOptimizeGfx.UseVisualStyleBackColor = true;
   this.buttonOptimizeGfx.Click += new EventHandler(this.buttonOptimizeGfx_Click);
   resources.ApplyResources((object) this.groupBoxTexCoords, "groupBoxTexCoords");
   this.groupBoxTexCoords.Controls.Add((Control) this.label11);
   this.groupBoxTexCoords.Controls.Add((Control) this.btnShiftR);
   this.groupBoxTexCoords.Controls.Add((Control) this.btnShiftL);
   this.groupBoxTexCoords.Controls.Add((Control) this.btnShrink);
   this.groupBoxTexCoords.Controls.Add((Control) this.btnStretch);
   this.groupBoxTexCoords.Controls.Add((Control) this.checkV);
   this.groupBoxTexCoords.Controls.Add((Control) this.btnFlip);
   this.groupBoxTexCoords.Controls.Add((Control) this.checkU);
   this.groupBoxTexCoords.Controls.Add((Control) this.btnSwap);
   this.groupBoxTexCoords.Controls.Add((Control) this.btnNormalize);
   this.groupBoxTexCoords.Name = "groupBoxTexCoords";
   this.groupBoxTexCoords.TabStop = false;
   resources.ApplyResources((object) this.label11, "label11");
   this.label11.Name = "label11";
   resources.ApplyResources((object) this.btnShiftR, "btnShiftR");
   this.btnShiftR.Name = "btnShiftR";
   this.btnShiftR.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources((object) this.btnShiftL, "btnShiftL");
   this.btnShiftL.Name = "btnShiftL";
   this.btnShiftL.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources((object) this.btnShrink, "btnShrink");
   this.btnShrink.Name = "btnShrink";
   this.btnShrink.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources((object) this.btnStretch, "btnStretch");
   this.btnStretch.Name = "btnStretch";
   this.btnStretch.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources((object) this.checkV, "checkV");
   this.checkV.Checked = true;
   this.checkV.CheckState = CheckState.Checked;
   this.checkV.Name = "checkV";
   this.checkV.CheckedChanged += new EventHandler(this.checkUV_CheckedChanged);
   resources.ApplyResources((object) this.btnFlip, "btnFlip");
   this.btnFlip.Name = "btnFlip";
   this.btnFlip.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources((object) this.checkU, "checkU");
   this.checkU.Checked = true;
   this.checkU.CheckState = CheckState.Checked;
   this.checkU.Name = "checkU";
   this.checkU.CheckedChanged += new EventHandler(this.checkUV_CheckedChanged);
   resources.ApplyResources((object) this.btnSwap, "btnSwap");
   this.btnSwap.Name = "btnSwap";
   this.btnSwap.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources((object) this.btnNormalize, "btnNormalize");
   this.btnNormalize.Name = "btnNormalize";
   this.btnNormalize.Click += new EventHandler(this.btnTexCoords_Click);
   resources.ApplyResources((object) this.groupBoxSurf, "groupBoxSurf");
   this.groupBoxSurf.Controls.Add((Control) this.buttonGenerateNormals);
   this.groupBoxSurf.Controls.Add((Control) this.buttonInvert);
   this.groupBoxSurf.Controls.Add((Control) this.checkBoxRenderBackFaces);
   this.groupBoxSurf.Name = "groupBoxSurf";
   this.groupBoxSurf.TabStop = false;
   resources.ApplyResources((object) this.buttonGenerateNormals, "buttonGenerateNormals");
   this.buttonGenerateNormals.Name = "buttonGenerateNormals";
   this.buttonGenerateNormals.UseVisualStyleBackColor = true;
   this.buttonGenerateNormals.Click += new EventHandler(this.buttonGenerateNormals_Click);
   resources.ApplyResources((object) this.buttonInvert, "buttonInvert");
   this.buttonInvert.Name = "buttonInvert";
   this.buttonInvert.UseVisualStyleBackColor = true;
   this.buttonInvert.Click += new EventHandler(this.buttonInvert_Click);
   resources.ApplyResources((object) this.checkBoxRenderBackFaces, "checkBoxRenderBackFaces");
   this.checkBoxRenderBackFaces.Name = "checkBoxRenderBackFaces";
   this.checkBoxRenderBackFaces.UseVisualStyleBackColor = true;
   this.checkBoxRenderBackFaces.CheckedChanged += new EventHandler(this.checkBoxRenderBackFaces_CheckedChanged);
   resources.ApplyResources((object) this.panelGfx, "panelGfx");
   this.panelGfx.Name = "panelGfx";
   resources.ApplyResources((object) this.flowLayoutPanel1, "flowLayoutPanel1");
   this.flowLayoutPanel1.Controls.Add((Control) this.label13);
   this.flowLayoutPanel1.Controls.Add((Control) this.radioAll);
   this.flowLayoutPanel1.Controls.Add((Control) this.radioBody);
   this.flowLayoutPanel1.Controls.Add((Control) this.radioFace);
   this.flowLayoutPanel1.Name = "flowLayoutPanel1";
   resources.ApplyResources((object) this.label13, "label13");
   this.label13.Name = "label13";
   resources.ApplyResources((object) this.radioAll, "radioAll");
   this.radioAll.Name = "radioAll";
   this.radioAll.UseVisualStyleBackColor = true;
   this.radioAll.CheckedChanged += new EventHandler(this.radioSelMode_CheckedChanged);
   resources.ApplyResources((object) this.radioBody, "radioBody");
   this.radioBody.Name = "radioBody";
   this.radioBody.TabStop = true;
   this.radioBody.UseVisualStyleBackColor = true;
   this.radioBody.CheckedChanged += new EventHandler(this.radioSelMode_CheckedChanged);
   resources.ApplyResources((object) this.radioFace, "radioFace");
   this.radioFace.Name = "radioFace";
   this.radioFace.TabStop = true;
   this.radioFace.UseVisualStyleBackColor = true;
   this.radioFace.CheckedChanged += new EventHandler(this.radioSelMode_CheckedChanged);
   resources.ApplyResources((object) this.flowLayoutPanel2, "flowLayoutPanel2");
   this.flowLayoutPanel2.Controls.Add((Control) this.label14);
   this.flowLayoutPanel2.Controls.Add((Control) this.checkAdvLighting);
   this.flowLayoutPanel2.Controls.Add((Control) this.checkBoxHighLightBackFaces);
   this.flowLayoutPanel2.Name = "flowLayoutPanel2";
   resources.ApplyResources((object) this.label14, "label14");
   this.label14.Name = "label14";
   resources.ApplyResources((object) this.checkAdvLighting, "checkAdvLighting");
   this.checkAdvLighting.Name = "checkAdvLighting";
   this.checkAdvLighting.UseVisualStyleBackColor = true;
   this.checkAdvLighting.CheckedChanged += new EventHandler(this.checkAdvLighting_CheckedChanged);
   resources.ApplyResources((object) this.checkBoxHighLightBackFaces, "checkBoxHighLightBackFaces");
   this.checkBoxHighLightBackFaces.Name = "checkBoxHighLightBackFaces";
   this.checkBoxHighLightBackFaces.UseVisualStyleBackColor = true;
   this.checkBoxHighLightBackFaces.CheckedChanged += new EventHandler(this.checkBoxHighLightBackFaces_CheckedChanged);
   resources.ApplyResources((object) this, "$this");
   this.AutoScaleMode = AutoScaleMode.Font;
   this.Controls.Add((Control) this.flowLayoutPanel2);
   this.Controls.Add((Control) this.flowLayoutPanel1);
   this.Controls.Add((Control) this.panelGfx);
   this.Controls.Add((Control) this.tabControl1);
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
