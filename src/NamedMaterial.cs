using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.UI.Graphics
{
    /// <summary>
    /// A material saved under a name: one button of the material gallery. Enabled and Checked are
    /// that button's state, set by the MaterialButtonUpdate listeners.
    /// </summary>
    class NamedMaterial
    {
        public NamedMaterial(string name, Material material)
        {
            this.Name = name;
            this.Material = material;
        }

        public string Name { get; }
        public Material Material { get; }
        public bool Enabled { get; set; }
        public bool Checked { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
