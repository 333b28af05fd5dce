/*
 * Saves the active station's lights as numbered presets and lists them in a command group.
 * Choosing a preset replaces the station's lights with clones of the preset's lights. The presets
 * live in a static list, and the edit dialog can only remove entries from it.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABBInternal.GUISupport;

namespace RobotStudio.UI.Graphics
{
    /// <summary>
    /// Light presets: named copies of a station's lights, kept for this session
    /// </summary>
    static class LightManager
    {
        class Preset
        {
            internal string Name;
            internal Light[] Lights;
            /// <summary>
            /// The list box in EditPresets shows each preset by this name.
            /// </summary>
            public override string ToString() { return Name; }
        }

        static readonly List<Preset> _presets = new List<Preset>();

        internal static void Init()
        {
            CommandBarButtonGroup group = CommandBarButtonGroup.FromID("LightPresets");
            group.DisplayCommandGroup += new DisplayCommandGroupEventHandler(group_DisplayCommandGroup);
            group.ExecuteCommand += new CommandGroupExecuteCommandEventHandler(group_ExecuteCommand);
        }

        private static void group_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
        {
            foreach (Preset preset in _presets)
                e.AddItem(preset.Name, preset, null, false, Station.ActiveStation != null);
        }

        private static void group_ExecuteCommand(object sender, CommandGroupExecuteCommandEventArgs e)
        {
            Station stn = Station.ActiveStation;
            stn.Lights.Clear();
            // Lights are cloned here and in SavePreset, so the preset's own Light objects are
            // never added to the station.
            foreach (Light light in ((Preset)e.Tag).Lights)
                stn.Lights.Add(light.Clone());
            LightCommands.UpdateMaxLights(stn, null);
        }

        internal static void SavePreset()
        {
            // Picks the lowest free number: with Preset 1 and Preset 3 saved, n=1 is taken and n=2
            // is free, giving Preset 2.
            int n = 1;
            while (_presets.Any(p => p.Name == "Preset " + n))
                n++;
            _presets.Add(new Preset { Name = "Preset " + n, Lights = Station.ActiveStation.Lights.Select(l => l.Clone()).ToArray() });
        }

        internal static void EditPresets()
        {
            using (UserControl page = new UserControl { Text = "Light Presets", Size = new Size(240, 160) })
            {
                ListBox list = new ListBox { Dock = DockStyle.Fill };
                list.Items.AddRange(_presets.ToArray());
                Button delete = new Button { Text = "Delete", Dock = DockStyle.Bottom };
                // Delete only changes the list box; _presets is updated after OK, so Cancel keeps
                // every preset.
                delete.Click += delegate { list.Items.Remove(list.SelectedItem); };
                page.Controls.Add(list);
                page.Controls.Add(delete);
                if (DialogBox.Show(UIEnvironment.MainWindow, page) == DialogResult.OK)
                    _presets.RemoveAll(p => !list.Items.Contains(p));
            }
        }
    }
}
