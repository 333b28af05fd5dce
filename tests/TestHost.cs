/*
 * Helpers shared by every test class. NewStation starts the add-in once per run and gives each
 * test a fresh station with one graphic window. The other helpers add boxes, replace the
 * selection, run commands, read a command's enabled and checked flags, flatten a control tree and
 * answer modal dialogs. Because this state is static and shared across tests, including the
 * started flag, active project, selection and windows, test parallelization is turned off for the
 * assembly.
 */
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
    /// <summary>Does the host's part: one start per run, before any station, then a fresh station with a view per test.</summary>
    static class TestHost
    {
        /// <summary>
        /// Set on the first NewStation, so the FileClose handlers and the two Main initializations
        /// are installed only once per run.
        /// </summary>
        static bool _started;

        /// <summary>The host's FileClose fails (the user cancels it) while set.</summary>
        internal static bool KeepProject;

        internal static Station NewStation()
        {
            if (!_started)
            {
                _started = true;
                // FileClose is enabled while a project is open, and it closes that project unless
                // KeepProject is set.
                CommandBarButton.FromID("FileClose").UpdateCommandUI += (s, e) => e.Enabled = Project.ActiveProject != null;
                CommandBarButton.FromID("FileClose").ExecuteCommand += (s, e) => { if (!KeepProject) Project.ActiveProject.Close(); };
                // Both initializations run, Free and then Full, before any test station exists.
                Main.InitializeFree();
                Main.InitializeFull();
            }
            // The previous test's windows are closed before the new station becomes the active
            // project. A graphic window is then opened on the station, so there is an active view.
            foreach (Window w in UIEnvironment.Windows.ToList())
                w.Close();
            var station = new Station { Name = "Station1" };
            Project.ActiveProject = station;
            UIEnvironment.Windows.Add(new GraphicWindow(station));
            Selection.SelectedObjects.Clear();
            return station;
        }

        internal static Part AddPart(Station station, string name, Vector3 size, Vector3 position)
        {
            var part = new Part { Name = name };
            part.AddBox(size);
            // The box is placed by the part's transform; for example, a 0.2 m box at (1, 0, 0.5)
            // spans 0.9..1.1 in X.
            part.Transform.Matrix = new Matrix4(position);
            station.GraphicComponents.Add(part);
            return part;
        }

        /// <summary>The part's shape as the renderer keeps it.</summary>
        internal static RobotStudio.API.Internal.GfxGeoShape Shape(Part part) =>
            (RobotStudio.API.Internal.GfxGeoShape)((RobotStudio.API.Internal.PartDef)RobotStudio.API.Internal.StationsApiExtensionMethods.GetDefinition(part)).GfxPart.Shape;

        /// <summary>
        /// Replaces the whole selection, so a call with no arguments just clears it.
        /// </summary>
        internal static void Select(params object[] objects)
        {
            Selection.SelectedObjects.Clear();
            foreach (object o in objects)
                Selection.SelectedObjects.Add(o);
        }

        internal static void Execute(string id) => CommandBarButton.FromID(id).Execute();

        /// <summary>
        /// Raises the command's UpdateUI as the host would and returns the enabled flag; Checked
        /// below returns the check flag of the same call.
        /// </summary>
        internal static bool Enabled(string id)
        {
            bool enabled, check;
            ABBInternal.EnvironmentAPI.EventDispatcher.RaiseUpdateUI(CommandBarButton.FromID(id), out enabled, out check);
            return enabled;
        }

        /// <summary>
        /// Depth first, each control before its children; c itself is not in the list.
        /// </summary>
        internal static List<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k))).ToList();

        /// <summary>Runs open; each modal dialog it shows is acted on, as a person would, then answered.</summary>
        internal static void Answer(DialogResult result, Action<Form> act, Action open)
        {
            // An exception thrown by act inside the dialog is held here and rethrown, wrapped,
            // after open returns, so a failing action fails the test.
            Exception error = null;
            var answered = new HashSet<Form>();
            // Ticks are handled on the UI thread only while a message loop runs, which the modal
            // dialog shown inside open provides. Every 50 ms the newest modal form not yet
            // answered is taken.
            var timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && !answered.Contains(x));
                if (f == null)
                    return;
                // Each form is answered only once. Setting DialogResult on a modal form closes it
                // and lets open continue.
                answered.Add(f);
                try { act?.Invoke(f); } catch (Exception ex) { error = ex; }
                f.DialogResult = result;
            };
            timer.Start();
            open();
            timer.Dispose();
            if (error != null)
                throw new Exception("in the dialog", error);
        }

        internal static bool Checked(string id)
        {
            bool enabled, check;
            ABBInternal.EnvironmentAPI.EventDispatcher.RaiseUpdateUI(CommandBarButton.FromID(id), out enabled, out check);
            return check;
        }
    }
}
