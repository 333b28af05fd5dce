using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ABB.Robotics.Math;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.UI.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GraphicCommands.Tests
{
    /// <summary>Does the host's part: one start per run, a fresh station with a view per test.</summary>
    static class TestHost
    {
        static bool _started;

        /// <summary>The host's FileClose fails (the user cancels it) while set.</summary>
        internal static bool KeepProject;

        internal static Station NewStation()
        {
            foreach (Window w in UIEnvironment.Windows.ToList())
                w.Close();
            var station = new Station { Name = "Station1" };
            Project.ActiveProject = station;
            UIEnvironment.Windows.Add(new GraphicWindow(station));
            if (!_started)
            {
                _started = true;
                CommandBarButton.FromID("FileClose").UpdateCommandUI += (s, e) => e.Enabled = Project.ActiveProject != null;
                CommandBarButton.FromID("FileClose").ExecuteCommand += (s, e) => { if (!KeepProject) Project.ActiveProject.Close(); };
                Main.InitializeFree();
                Main.InitializeFull();
            }
            Selection.SelectedObjects.Clear();
            return station;
        }

        internal static Part AddPart(Station station, string name, Vector3 size, Vector3 position)
        {
            var part = new Part { Name = name };
            part.AddBox(size);
            part.Transform.Matrix = new Matrix4(position);
            station.GraphicComponents.Add(part);
            return part;
        }

        internal static void Select(params object[] objects)
        {
            Selection.SelectedObjects.Clear();
            foreach (object o in objects)
                Selection.SelectedObjects.Add(o);
        }

        internal static void Execute(string id) => CommandBarButton.FromID(id).Execute();

        internal static bool Enabled(string id)
        {
            bool enabled, check;
            ABBInternal.EnvironmentAPI.EventDispatcher.RaiseUpdateUI(CommandBarButton.FromID(id), out enabled, out check);
            return enabled;
        }

        internal static List<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k))).ToList();

        /// <summary>Answers the next modal dialog after acting in it, as a person would.</summary>
        internal static void Answer(DialogResult result, Action<Form> act = null)
        {
            var timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                timer.Stop();
                Form f = Application.OpenForms.Cast<Form>().Last(x => x.Modal);
                try { act?.Invoke(f); }
                finally { f.DialogResult = result; }
            };
            timer.Start();
        }

        internal static bool Checked(string id)
        {
            bool enabled, check;
            ABBInternal.EnvironmentAPI.EventDispatcher.RaiseUpdateUI(CommandBarButton.FromID(id), out enabled, out check);
            return check;
        }
    }
}
