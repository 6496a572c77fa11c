/*
 * Carries out menu-level remote commands: resetting the menu, shutting down or rebooting the
 * machine, resetting the VNC server, moving the running master or client window into or out of
 * fullscreen, and opening Task Manager. ProcessPbRemotingCommand matches the command string
 * exactly and returns true when it acted, or false so the caller can offer the message elsewhere.
 * Fullscreen changes check the injected health callback for the current windowed state before
 * acting, so a repeated request does nothing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Sellaza.Core;
using Sellaza.Log;
using Sellaza.Net.Protocol.PbRemoting;
using PB_Menu.Util.PbRemote.RequestHandlers;

namespace PB_Menu.Util.PbRemote.RequestHandlers
{
    public class PbMenuRequestHandler : IPbRemotingCommandHandler
    {
        private readonly string _assemblyPath;
        private readonly PandorasBoxUtil _pbUtil;
        private readonly VncServerUtil _vncUtil;
        /// <summary>
        /// Called on every fullscreen request, so the windowed state is read fresh each time rather
        /// than cached.
        /// </summary>
        private readonly Func<PbHealthItem> _getPbHealthInfo;

        public PbMenuRequestHandler(string assemblyPath,
            PandorasBoxUtil pbUtil,
            VncServerUtil vncUtil,
            Func<PbHealthItem> getPbHealthInfo)
        {
            _assemblyPath = assemblyPath;
            _pbUtil = pbUtil;
            _vncUtil = vncUtil;
            _getPbHealthInfo = getPbHealthInfo;
        }

        public bool ProcessPbRemotingCommand(PbRemotingMessage msg)
        {
            switch (msg.Command)
            {
                // Each command and its All variant run the same action here; this handler does not
                // distinguish between them.
                case "PBResetMenu":
                    Shutdown.ResetMenu(_assemblyPath);
                    return true;
                case "PBResetMenuAll":
                    Shutdown.ResetMenu(_assemblyPath);
                    return true;
                case "PBShutDown":
                    Shutdown.Shut();
                    return true;
                case "PBShutDownAll":
                    Shutdown.Shut();
                    return true;
                case "PBReboot":
                    Shutdown.Restart();
                    return true;
                case "PBRebootAll":
                    Shutdown.Restart();
                    return true;
                case "PBResetVNCServer":
                    _vncUtil.ResetVncServer(VncServerUtil.RunVNCSource.ResetCommand);
                    return true;
                case "EnterFullscreen":
                    EnterFullScreen();
                    return true;
                case "LeaveFullscreen":
                    LeaveFullScreen();
                    return true;
                case "CTRL+ALT+DEL":
                    RunTaskManager();
                    return true;
                default:
                    return false;
            }
        }

        private void RunTaskManager()
        {
            try
            {
                // A start failure is logged at Info and not rethrown, so the command is still
                // reported as handled.
                Process.Start("taskmgr.exe");
            }
            catch (Exception e)
            {
                Log.Info("Failed to run TaskManager. Error: {0}", e);
            }
        }

        /// <summary>
        /// Acts only when a master or client process is running and the window is windowed; the
        /// master is preferred when both are running.
        /// </summary>
        private void EnterFullScreen()
        {
            if (!_pbUtil.IsPbMasterRunning()
                && !_pbUtil.IsPbClientRunning()) return;
            if (!_getPbHealthInfo().IsWindowed) return;

            if (_pbUtil.IsPbMasterRunning())
            {
                try
                {
                    // String Equals is ordinal and case-sensitive; FirstOrDefault takes the first
                    // matching process in enumeration order, and a null result ends the request
                    // silently.
                    var pbProcess = Process.GetProcesses().FirstOrDefault(p => p.ProcessName.Equals("PandorasBox"));

                    if (pbProcess == null) return;

                    // The window is addressed by its main window title; failures while querying
                    // processes or sending are logged at Info and swallowed.
                    SendMessageToWindow.PbToFullScreenWithCtrlF(pbProcess.MainWindowTitle);
                }
                catch (Exception e)
                {
                    Log.Info(e.Message);
                }
            }
            else if (_pbUtil.IsPbClientRunning())
            {
                try
                {
var pbProcess = Process.GetProcesses().FirstOrDefault(p => p.ProcessName.Equals("PandorasBoxClient"));

                    if (pbProcess == null) return;

                    SendMessageToWindow.PbToFullScreenWithCtrlF(pbProcess.MainWindowTitle);
                }
                catch (Exception e)
                {
                    Log.Info(e.Message);
                }
            }
        }

        private void LeaveFullScreen()
        {
            if (!_pbUtil.IsPbMasterRunning()
                && !_pbUtil.IsPbClientRunning()) return;
            // Returning when the window is already windowed stops ToggleFullScreen from flipping a
            // windowed display into fullscreen.
            if (_getPbHealthInfo().IsWindowed) return;

            // Unlike the enter path, no process or window title is passed here.
            SendMessageToWindow.ToggleFullScreen();
        }

        /// <summary>
        /// Although declared last, this static logger is initialised before any instance method
        /// runs.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLog(typeof(PbMenuRequestHandler));
     }
}
