/*
 * Registers the factory the VR layer uses to build a session's user interface: an OpenVrSession
 * gets an OpenVRCubeUI, and any other session gets null.
 */
using RobotStudio.Services.Graphics;
using RobotStudio.API.Internal;

namespace RobotStudio.UI.Graphics.VR
{
    public static class VrSetup
    {
        public static void Initialize()
        {
            VrInternal.UserInterfaceServiceFactory = session =>
            {
                var openvr = session as OpenVrSession;
                if (openvr == null)
                    return null;
                return new OpenVRCubeUI(openvr);
            };
        }
    }
}
