/*
 * Takes remote commands that install, uninstall and configure the applications named in
 * PbApplications, and that send their log folders back as zip files. ProcessPbRemotingCommand
 * parses each message's arguments and then does one of two things: it acts at once (settings,
 * versions, closing connections), or it starts a task. An install opens a
 * TcpFileReceiverConnection that writes the installer into the Versions folder. Its completion
 * handler checks the Authenticode signature, runs the installer silently, and can delete it and
 * record the version, reporting each stage back over the same connection. A log request zips the
 * resolved log folder and pushes it through a TcpFileTransferConnection. At most one receiver and
 * one sender exist at a time; they are held in fields that the completion handlers and the Close
 * commands reset to null, and a shared timestamp drops requests that arrive less than two seconds
 * after the previous one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Sellaza.Core;
using Sellaza.Core.Models;
using Sellaza.Log;
using Sellaza.Net.Protocol.PbRemoting;
using Sellaza.Net.Util;
using PB_Menu.Util.Models;

namespace PB_Menu.Util.PbRemote.RequestHandlers
{
    /// <summary>
    /// Stateful handler; install and log requests run on background tasks but share the connection
    /// fields, the cancel flag and the timestamp with the synchronous commands.
    /// </summary>
    public class PbInstallHandler : IPbRemotingCommandHandler
    {
        private static readonly ILog Log = LogManager.GetLog(typeof(PbInstallHandler));
        private readonly PbRemoteMessageUtil _messageUtil = new PbRemoteMessageUtil();

        private readonly PandorasBoxUtil _pbUtil;
        private readonly WidgetDesignerUtil _wdUtil;
        /// <summary>
        /// Callback for replies that cannot go over a transfer connection, because none exists yet
        /// or it failed; each message is paired with the local address it concerns.
        /// </summary>
        private readonly Action<IEnumerable<(string message, IPAddress localAddress)>> _sendPbStatusReply;
        /// <summary>
        /// Derived in the constructor as "&lt;contentPath&gt;\Versions"; installers are written
        /// here and must resolve inside it.
        /// </summary>
        private readonly string _contentPath;
        /// <summary>
        /// Derived as "&lt;contentPath&gt;\Temp_Log"; zips built for log requests are placed here
        /// and overwritten per name.
        /// </summary>
        private readonly string _tempLogLocation;

        /// <summary>
        /// Outgoing log connection; non-null means a log transfer is in progress and new log
        /// requests are refused.
        /// </summary>
        private TcpFileTransferConnection _fileTransferConnection;
        /// <summary>
        /// Incoming installer connection; non-null means an install is in progress and another
        /// install request gets a close message.
        /// </summary>
        private TcpFileReceiverConnection _fileReceiverConnection;
        /// <summary>
        /// Address of the last accepted log request, used only to decide whether a debounced
        /// request from another address gets a close reply.
        /// </summary>
        private IPAddress _logConnectionAddress;

        /// <summary>
        /// Address of the last accepted install request, used the same way for debounced install
        /// requests.
        /// </summary>
        private IPAddress _installRequestAddress;
        /// <summary>
        /// Full path of the current installer, read by the completion handler, by
        /// CloseInstallerConnection and when the housekeeper batch is written.
        /// </summary>
        private string _installerPath;
        /// <summary>
        /// Set by CloseInstallerConnection and reset at the start of each install; the completion
        /// handler reads it once, just before starting the installer process.
        /// </summary>
        private bool _installCancelRequested;

        /// <summary>
        /// Each entry must equal one line of the decoded signer subject for ValidateSignature to
        /// accept this list; the other list below is an alternative, and either list passing is
        /// enough.
        /// </summary>
        private string[] _zenrolioCanadaCertificate =
        {
            "CN=Zenrolio Digital Systems Canada Inc.",
            "O=Zenrolio Digital Systems Canada Inc.",
            "L=Kitchener",
            "S=Ontario",
            "C=CA"
        };

        private string[] _zenrolioGermanyCertificate =
        {
            "CN=Zenrolio Digital Systems Germany GmbH",
            "O=Zenrolio Digital Systems Germany GmbH",
            "L=Köln",
            "S=Nordrhein-Westfalen",
            "C=DE"
        };

        /// <summary>
        /// Shared by all request kinds for the two-second debounce; it starts at construction time,
        /// so a request that arrives within two seconds of construction is also dropped.
        /// </summary>
        private DateTime _time = DateTime.Now;


        /// <summary>
        /// Building the handler also runs any housekeeper batch left in the Versions folder, on a
        /// background task.
        /// </summary>
        public PbInstallHandler(PandorasBoxUtil pbUtil,
            WidgetDesignerUtil wdUtil,
            string contentPath,
            Action<IEnumerable<(string message, IPAddress localAddress)>> sendPbStatusReply)
        {
            _pbUtil = pbUtil;
            _wdUtil = wdUtil;
            _sendPbStatusReply = sendPbStatusReply;
            _contentPath = Path.Combine(contentPath, "Versions");
            _tempLogLocation = Path.Combine(contentPath, "Temp_Log");
            KeepHouse();
        }

        /// <summary>
        /// Runs the Get-AuthenticodeSignature cmdlet in a fresh PowerShell runspace and accepts the
        /// file only when the status is Valid and the signer subject matches one of the two entry
        /// lists in full. Any exception, including an empty result that makes results[0] throw, is
        /// logged and yields false.
        /// </summary>
        private bool ValidateSignature(string installerPath)
        {
            try
            {
                Log.Debug("Verify digital signature of the Installer.");

                var runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
                runspace.Open();

                var pipeline = runspace.CreatePipeline();
                var command = new Command("Get-AuthenticodeSignature");
                command.Parameters.Add("FilePath", installerPath);
                pipeline.Commands.Add(command);

                var results = pipeline.Invoke();
                runspace.Close();

                // A result of any other type falls through to the final return false.
                if (results[0].BaseObject is Signature signature)
                {
                    if (signature.Status != SignatureStatus.Valid) return false;

                    // One entry per relative name, each compared whole.
                    var certificateSubject = signature.SignerCertificate.SubjectName
                        .Decode(X500DistinguishedNameFlags.UseNewLines).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                    // Contains on the string array compares whole entries, so extra subject
                    // entries on the certificate are ignored, but any listed entry missing or
                    // spelled differently rejects that list.
                    var germanCertificate = _zenrolioGermanyCertificate.All((subjectEntry) => certificateSubject.Contains(subjectEntry));
                    var canadianCertificate = _zenrolioCanadaCertificate.All((subjectEntry) => certificateSubject.Contains(subjectEntry));

                    return germanCertificate || canadianCertificate;
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error when trying to check if file is signed. Error {e.Message}");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Sends the final reply over the installer connection, then waits half a second before
        /// disposing, so that the message is written before the socket goes away. Clearing the
        /// field lets the next install request be accepted.
        /// </summary>
        private void FinishInstallerReceiverConnection(TcpFileReceiverConnection tcpConn, string replyMessage)
        {
            tcpConn.Send(replyMessage);
            Thread.Sleep(500);
            tcpConn.Dispose();
            _fileReceiverConnection = null;
        }

        /// <summary>
        /// Runs on a task started by ProcessPbRemotingCommand. It rejects the request when an
        /// install is already running or when the name does not resolve inside the Versions folder,
        /// and otherwise creates the receiver. All further work happens in its completion event.
        /// The exit code -100 marks a failure before the installer ran.
        /// </summary>
        private void HandlePbAppInstallRequest(IPAddress localAddress, IPAddress remoteIp, int remotePort,
            string installer, long fileSize, PbApplications pbApp, bool deleteInstaller, bool setVersion, 
            int domain, bool isFullscreen, string vncPassword)
        {
            if (_fileReceiverConnection != null)
            {
                Log.Error("Already a connection to receive installer exists");
                var msg = _messageUtil.GetCloseConnectionMessage(remoteIp, localAddress, 1);
                _sendPbStatusReply((msg, localAddress).ToSingleItemEnumerable());
                return;
            }

            // The null-coalesce keeps Path.Combine from throwing, so that a missing name reaches
            // the rejection below and gets a reply.
            var installerPath = Path.Combine(_contentPath, installer ?? string.Empty);
            // A name such as "..\x.exe" resolves above the folder, and an absolute name replaces
            // the folder entirely in Path.Combine; both fail IsInContentPath and are answered with
            // -100.
            if (string.IsNullOrWhiteSpace(installer) || !IsInContentPath(installerPath))
            {
                Log.Error("Installer name does not resolve to a file in the versions folder: " + installer);
                var replyMessage =
                    _messageUtil.GetPbInstallationCompleteFeedbackMessage(remoteIp, localAddress, -100, installer, fileSize);
                _sendPbStatusReply((replyMessage, localAddress).ToSingleItemEnumerable());
                return;
            }

            // Stored in a field rather than a local because CloseInstallerConnection and KeepHouse
            // read it as well.
            _installerPath = installerPath;

            // The receiver writes directly to _installerPath, so the folder must exist first.
            Directory.CreateDirectory(_contentPath);
            _installCancelRequested = false;
            try
            {
                Log.Debug("Starting Tcp FileReceiver Connection");

                // Port 0 on the local endpoint lets the operating system pick a free port.
                _fileReceiverConnection = new TcpFileReceiverConnection(new IPEndPoint(remoteIp, remotePort),
                    new IPEndPoint(localAddress, 0), _installerPath, fileSize);
                // Parameters: s is the finished connection, which all feedback goes over; e is the
                // transfer status.
                _fileReceiverConnection.FileTransferCompleteEvent +=
                    (s, e) =>
                    {
                        // Without a connection there is nothing to reply on, so nothing else is
                        // done.
                        if (s == null) return;

                        string replyMessage;
                        // Stays -100 for every failure reported before the installer process runs.
                        int exitCode = -100;

                        // A failed transfer leaves a partial file, which is deleted after the
                        // reply is sent.
                        if (e == Status.Error)
                        {
                            Log.Debug("File Transfer Complete with error");
                            replyMessage = _messageUtil.GetPbInstallationCompleteFeedbackMessage(remoteIp, localAddress,
                                exitCode, _installerPath, fileSize);
                            FinishInstallerReceiverConnection(s, replyMessage);
                            DeleteFile(_installerPath);
                            return;
                        }

                        Log.Debug(" ===> File Transfer Complete successfully");

                        // No delete here, since there is no file to remove.
                        if (!File.Exists(_installerPath))
                        {
                            Log.Error("Can't find Pandoras Box Installer.");
                            replyMessage = _messageUtil.GetPbInstallationCompleteFeedbackMessage(remoteIp, localAddress,
                                exitCode, _installerPath, fileSize);
                            FinishInstallerReceiverConnection(s, replyMessage);
                            return;
                        }

                        Log.Debug(" ===> Validate Signature");
                        var installerFileName = Path.GetFileName(_installerPath);
                        var installerFileSize = new FileInfo(_installerPath).Length;

                        // The verify notice goes out before the check, which can take a while
                        // because it starts a PowerShell runspace.
                        replyMessage = _messageUtil.GetPbVerifyInstallerFeedbackMessage(remoteIp, localAddress, installerFileName, installerFileSize);
                        s.Send(replyMessage);

                        // An unsigned or foreign installer is deleted so that it cannot be run
                        // later from the folder.
                        if (!ValidateSignature(_installerPath))
                        {
                            Log.Error("Can't verify digital signature of the Installer.");
                            replyMessage = _messageUtil.GetPbInstallationCompleteFeedbackMessage(remoteIp, localAddress, exitCode, _installerPath, fileSize);
                            FinishInstallerReceiverConnection(s, replyMessage);
                            DeleteFile(_installerPath);
                            return;
                        }

                        Log.Debug(" ===> Installing");
                        // This notice tells the remote side that verification passed and
                        // installation is starting.
                        replyMessage = _messageUtil.GetPbInstallerReceivedFeedbackMessage(remoteIp, localAddress,
                            installerFileName, installerFileSize);
                        s.Send(replyMessage);

                        bool isOfflineInstaller = false;

                        var installerProcess = new Process();
                        
                        // "/S" is passed to every installer; the "runas" verb requests an elevated
                        // start. App-specific switches are appended below.
                        var startInfo = new ProcessStartInfo
                        {
                            FileName = _installerPath,
                            Arguments = "/S",
                            Verb = "runas"
                        };

                        // Example: for PbApplications.PandorasBox with the file
                        // "PB_Installer_VX_Offline.exe", domain 3 and isFullscreen true, the
                        // arguments become "/S /VERSIONTYPE=Offline /DOMAIN=3 /FULLSCREEN=true".
                        switch (pbApp)
                        {
                            case PbApplications.PandorasBox:
                                // Only the name without its extension is tested, so
                                // "..._Offline.exe" counts as offline and any other name as
                                // regular.
                                if (Path.GetFileNameWithoutExtension(_installerPath).EndsWith("Offline"))
                                {
                                    isOfflineInstaller = true;
                                    startInfo.Arguments += " /VERSIONTYPE=Offline";
                                }
                                else
                                {
                                    startInfo.Arguments += " /VERSIONTYPE=Regular";
                                }

                                // A domain of 0 or below adds no switch.
                                if (domain > 0) startInfo.Arguments += $" /DOMAIN={domain}";
                                if (isFullscreen) startInfo.Arguments += $" /FULLSCREEN=true";
                                break;
                            case PbApplications.VNC:
                                // Both addresses are passed in their IPAddress.ToString form; the
                                // password switch is added only when the password is not blank.
                                startInfo.Arguments += $" /remoteaddress={remoteIp} /localaddress={localAddress}";

                                if (!string.IsNullOrWhiteSpace(vncPassword))
                                    startInfo.Arguments += $" /vncpassword={vncPassword}";

                                break;
                            case PbApplications.WidgetDesigner:
                                break;
                            default:
                                throw new ArgumentOutOfRangeException(nameof(pbApp), pbApp, null);
                        }

                        // Catches a CloseInstallerConnection that arrived during transfer or
                        // verification. The connection was already disposed by that command, so no
                        // reply is sent and only the file is removed.
                        if (_installCancelRequested)
                        {
                            DeleteFile(_installerPath);
                            return;
                        }

                        installerProcess.StartInfo = startInfo;

                        try
                        {
                            // For VNC with deleteInstaller, a batch that deletes the installer is
                            // written before the process starts, so the next construction of this
                            // handler removes the file even if the DeleteFile call below is never
                            // reached.
                            if ((pbApp == PbApplications.VNC) && deleteInstaller)
                                KeepHouse(true);
                            installerProcess.Start();
                            installerProcess.WaitForExit();
                            // ExitCode is read only after WaitForExit; if the start or the wait
                            // throws, the code becomes -101 instead.
                            exitCode = installerProcess.ExitCode;
                            Log.Info($"Installer exit with code {exitCode}");
                        }
                        catch (Exception ex)
                        {
                            exitCode = -101;
                            Log.Error($"Error on PB Installation. Error {ex.Message}");
                        }

                        // The installer is deleted whatever the exit code was.
                        if (deleteInstaller)
                        {
                            DeleteFile(_installerPath);
                        }

                        // A version is recorded only after an exit code of 0; every failure here
                        // is reported as -99.
                        if (exitCode == 0 && setVersion)
                        {
                            try
                            {
                                Log.Debug(" ===> Setting Version");

                                // Uses the name sent in the request, not the full path. Example:
                                // "PB_Installer_VX_Offline.exe" becomes "PB_Installer_VX_Offline",
                                // then "PB_Installer_VX", and the "PB_Installer_V" prefix is
                                // replaced by the offline display prefix.
                                var versionName = Path.GetFileNameWithoutExtension(installer);

                                if (versionName.Contains("_Offline"))
                                {
                                    versionName = versionName.Replace("_Offline", "");
                                }

                                bool success = false;
                                // VNC has no case here, so success stays false and a requested
                                // version save for it reports -99.
                                switch (pbApp)
                                {
                                    case PbApplications.PandorasBox:
                                        // The versions are re-read first so that the version just
                                        // installed can be found when it is saved by name.
                                        _pbUtil.ReadPbVersions();
                                        versionName = isOfflineInstaller
                                            ? versionName.Replace("PB_Installer_V", "Pandoras Box Offline License ")
                                            : versionName.Replace("PB_Installer_V", "Pandoras Box ");
                                        success = _pbUtil.SavePandorasBoxVersion(versionName);
                                        break;
                                    case PbApplications.WidgetDesigner:
                                        // The same refresh, for the widget versions that
                                        // SetWidgetDesignerVersion searches by name.
                                        _wdUtil.ReadWidgetVersions();
                                        versionName = versionName.Replace("WD_Installer_v", "Widget Designer ");
                                        success = SetWidgetDesignerVersion(versionName);
                                        break;
                                }

                                if (!success) exitCode = -99;
                            }
                            catch (Exception ex)
                            {
                                exitCode = -99;
                                Log.Error($"Error on Set version. Error {ex.Message}");
                            }
                        }

                        Log.Debug(" ===> Complete Installation");
                        // The full installer path is reported here, whereas the earlier stage
                        // notices used only the file name.
                        replyMessage = _messageUtil.GetPbInstallationCompleteFeedbackMessage(remoteIp, localAddress,
                            exitCode, _installerPath, fileSize);
                        FinishInstallerReceiverConnection(s, replyMessage);
                    };
            }
            catch (Exception e)
            {
                // Reached when creating the receiver or attaching the handler throws; the partly
                // built receiver is disposed and the field is cleared so that a later request can
                // start.
                Log.Error($"Error creating Tcp FileReceiver Connection. Error {e.Message}");
                var replyMessage =
                    _messageUtil.GetPbInstallationCompleteFeedbackMessage(remoteIp, localAddress, -100, _installerPath, fileSize);
                _sendPbStatusReply((replyMessage, localAddress).ToSingleItemEnumerable());
                _fileReceiverConnection?.Dispose();
                _fileReceiverConnection = null;
            }
        }

        /// <summary>
        /// With initialize true, writes a one-line batch that deletes the current installer.
        /// Without it, runs an existing batch on a background task and deletes the batch only when
        /// it exits with 0, so a failed batch is tried again the next time the handler is built.
        /// </summary>
        void KeepHouse(bool initialize = false)
        {
            if (initialize)
            {
                using (StreamWriter sw = File.CreateText(HousekeeperFile))
                {
                    // The path is quoted so that folders with spaces still form a single del
                    // argument.
                    sw.WriteLine("del \"" + _installerPath + "\"");
                }
            }
            else
            {
                if (File.Exists(HousekeeperFile))
                {
                    // Runs off the constructor's thread, so construction does not wait for the
                    // batch.
                    Task.Run(() =>
                    {
                        try
                        {
                            var housekeepProcess = Process.Start(HousekeeperFile);

                            housekeepProcess?.WaitForExit();

                            if(housekeepProcess?.ExitCode == 0)
                            {
                                File.Delete(HousekeeperFile);
                            }
                        }
                        catch(Exception ex)
                        {
                            Log.Debug($"Housekeeping the last installed PB Menu installer file was not successful: {ex}");
                        }
                    });
                }
            }
        }

        private string HousekeeperFile
        {
            // Lives in the Versions folder, which is why IsInContentPath refuses this exact path
            // as an installer name.
            get { return Path.Combine(_contentPath, "housekeeper.bat"); }
        }

        /// <summary>
        /// True when path resolves strictly inside the Versions folder and is not the housekeeper
        /// batch. The base gets a single trailing separator, so for the base "D:\c\Versions\" the
        /// path "D:\c\VersionsOld\a.exe" does not match, and neither does the folder itself.
        /// Comparison ignores case. Invalid paths throw and yield false.
        /// </summary>
        private bool IsInContentPath(string path)
        {
            try
            {
                var basePath = Path.GetFullPath(_contentPath)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
                       && !string.Equals(fullPath, Path.GetFullPath(HousekeeperFile), StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Null or empty paths are skipped; delete errors are only logged, so callers continue with
        /// their reply.
        /// </summary>
        private void DeleteFile(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error on delete file. Error {e.Message}");
            }
        }
        
        /// <summary>
        /// Runs on a task. It resolves the log folder for the app, zips it into Temp_Log and pushes
        /// the zip to the requester. Every failure is answered with a gather-log close message
        /// through the status callback, since no transfer connection exists yet.
        /// </summary>
        private void HandlePbLogRequest(IPAddress localAddress, IPAddress remoteIp, int remotePort, PbApplications app)
        {
            string logPath;
            if (_fileTransferConnection != null)
            {
                Log.Debug("Already a connection to sent log exists");
                var closeConnectionMsg =
                    _messageUtil.GetGatherLogCloseConnectionMessage(remoteIp, localAddress, "Connection exists", 1);
                _sendPbStatusReply((closeConnectionMsg, localAddress).ToSingleItemEnumerable());
                return;
            }

            switch (app)
            {
                case PbApplications.PandorasBox:
                    logPath = GetPbLogFilePath();
                    break;
                case PbApplications.WidgetDesigner:
                    logPath = GetWdLogFilePath();
                    break;
                case PbApplications.VNC:
                    // The VNC case, used by PbMenuLogRequest, always points at one fixed folder.
                    logPath = @"C:\ProgramData\Zenrolio\PB_Menu\logs";
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(app), app, null);
            }
            if (string.IsNullOrEmpty(logPath))
            {
                Log.Debug("Cannot find Log Path.");
                var closeConnectionMsg =
                    _messageUtil.GetGatherLogCloseConnectionMessage(remoteIp, localAddress, "Log path empty", 1);
                _sendPbStatusReply((closeConnectionMsg, localAddress).ToSingleItemEnumerable());
                return;
            }

            // The zip is named after the log folder's parent. For "D:\Apps\Foo\logs" and a local
            // address A, the file is "A-Foo.zip". A root folder has no parent, which leaves the
            // name as just "A-".
            var name = Path.GetFileName(Directory.GetParent(logPath)?.FullName);

            string filename = localAddress + "-" + name;

            // An empty result means zipping failed; the exception was already logged inside
            // GetLogZip.
            string zipFile = GetLogZip(logPath, filename);
            if (string.IsNullOrEmpty(zipFile))
            {
                var closeConnectionMsg =
                    _messageUtil.GetGatherLogCloseConnectionMessage(remoteIp, localAddress, "Connection Error", 1);
                _sendPbStatusReply((closeConnectionMsg, localAddress).ToSingleItemEnumerable());
                return;
            }

            // The size is read now, before sending, and reported in the completion message.
            var logFileSize = new FileInfo(zipFile).Length;

            var remoteEp = new IPEndPoint(remoteIp, remotePort);



            // Checked again after zipping, which can take time; an existing connection to the same
            // remote endpoint makes this request back off.
            if (_fileTransferConnection != null)
            {
                if (_fileTransferConnection.RemoteEndPoint.Equals(remoteEp))
                {
                    Log.Debug("A send log connection exists");
                    var closeConnectionMsg =
                        _messageUtil.GetGatherLogCloseConnectionMessage(remoteIp, localAddress, "Connection exists", 1);
                    _sendPbStatusReply((closeConnectionMsg, localAddress).ToSingleItemEnumerable());
                    return;
                }
            }

            try
            {
                _fileTransferConnection =
                    new TcpFileTransferConnection(remoteEp, new IPEndPoint(localAddress, 0), zipFile);
                // Status arrives as a string and only "Error" counts as failure. The result goes
                // both to the status callback and over the connection itself, and then, after half
                // a second for it to be sent, the connection is closed and the field is cleared
                // for the next request.
                _fileTransferConnection.FileTransferCompleteEvent +=
                    (conn, ep, status) =>
                    {
                        Log.Debug("Log Transfer " + status + ".");
                        var statusMessage = status.Equals("Error") ? _messageUtil.GetGatherLogCloseConnectionMessage(remoteIp, localAddress, "Connection Error", 1) : _messageUtil.GetPbSendLogCompleteMessage(remoteEp.Address, localAddress, logPath, logFileSize);
                        _sendPbStatusReply((statusMessage, localAddress).ToSingleItemEnumerable());

                        conn.Send(statusMessage);
                        Thread.Sleep(500);
                        conn.Disconnect();
                        conn.Dispose();
                        _fileTransferConnection = null;
                    };
                // The transfer starts only here, after the completion handler is attached, so
                // completion cannot be missed.
                _fileTransferConnection.Connect();
            }
            catch (Exception e)
            {
                // A failed connect also disconnects and disposes whatever was built, so the field
                // never keeps a dead connection.
                Log.Error("Error while creating Tcp FileTransfer Connection. Error:" + e.Message);
                var closeConnectionMsg =
                        _messageUtil.GetGatherLogCloseConnectionMessage(remoteIp, localAddress, "Connection exists", 1);
                _sendPbStatusReply((closeConnectionMsg, localAddress).ToSingleItemEnumerable());
                _fileTransferConnection?.Disconnect();
                _fileTransferConnection?.Dispose();
                _fileTransferConnection = null;
            }
        }

        /// <summary>
        /// Creating a WSH shortcut object for an existing .lnk path loads that file, so TargetPath
        /// returns where the shortcut points. Nothing is saved back.
        /// </summary>
        private string GetTargetPath(string filePath)
        {

            var shell = new IWshRuntimeLibrary.WshShell();
            var shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(filePath);
            return shortcut.TargetPath;

        }


        /// <summary>
        /// Looks for a "logs" folder next to the selected executable and, when it contains
        /// "Logs.lnk", follows that shortcut instead. Every miss or error returns "", which
        /// HandlePbLogRequest treats as no log folder.
        /// </summary>
        private string GetPbLogFilePath()
        {
            string appPath = _pbUtil.GetSelectedPbPath();

            if (string.IsNullOrEmpty(appPath)) return "";
            try
            {
                string directoryPath = Path.GetDirectoryName(appPath);
                if (string.IsNullOrEmpty(directoryPath)) return "";
                string logPath = Path.Combine(directoryPath, "logs");

                if (Directory.Exists(logPath))
                {
                    string logShortcutPath = Path.Combine(logPath, "Logs.lnk");
                    if (File.Exists(logShortcutPath))
                    {
                        return GetTargetPath(logShortcutPath);
                    }

                    return logPath;
                }
            }
            catch (Exception e)
            {
                Log.Error("Cannot get PB log Folder Path. Error: " + e.Message);
            }

            Log.Debug("Cannot get PB log Folder Path.");
            return "";
        }
        
        private string GetWdLogFilePath()
        {
            // Tries a "Logs" folder beside the selected executable first, then a "logs" folder
            // under common application data named after the install folder. Example:
            // "D:\Apps\WD1\x.exe" falls back to "<CommonApplicationData>\<fixed
            // subfolder>\WD1\logs". Otherwise it returns "".
            string appPath = _wdUtil.GetSelectedWdPath();

            if (string.IsNullOrEmpty(appPath)) return "";
            try
            {
                string directoryPath = Path.GetDirectoryName(appPath);
                if (string.IsNullOrEmpty(directoryPath)) return "";

                string logsPath = Path.Combine(directoryPath, "Logs");
                if (Directory.Exists(logsPath))
                {
                    return logsPath;
                }
                
                var folder = Path.GetFileName(directoryPath);
                if (string.IsNullOrEmpty(folder)) return "";
                string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zenrolio", folder, "logs");
                if (Directory.Exists(logPath))
                {
                    return logPath;
                }

            }
            catch (Exception e)
            {
                Log.Error("Cannot get PB log Folder Path. Error: " + e.Message);
            }

            Log.Debug("Cannot get PB log Folder Path.");
            return "";
        }

        /// <summary>
        /// Any earlier zip with the same name is removed first, because ZipFile.CreateFromDirectory
        /// throws when the destination exists. A failure is logged at Info level and returns "".
        /// </summary>
        private string GetLogZip(string path, string name)
        {
            try
            {
                Directory.CreateDirectory(_tempLogLocation);

                string outPath = Path.Combine(_tempLogLocation, name + ".zip");

                if (File.Exists(outPath))
                {
                    File.Delete(outPath);
                }

                ZipFile.CreateFromDirectory(path, outPath);

                return outPath;
            }
            catch (Exception e)
            {
                Log.Info(e.Message);
                return "";
            }
        }


        /// <summary>
        /// The literal "None" stores a not-installed entry with the given settings. Any other name
        /// must exactly match a VersionName in WdInstallationInfo, or nothing is saved. The last
        /// three settings are always false, false and "".
        /// </summary>
        private void SetWidgetDesigner(string versionName, int mode, int delay, bool autoStart)
        {
            //widget version
            if (!String.IsNullOrEmpty(versionName) &&  versionName.Equals("None"))
            {
                var item = new WidgetInfo("None", "", "", WdVersion.NotInstalled);
                _wdUtil.SaveWidgetDesignerSettings(item, mode, autoStart, delay, false, false, "");
                return;
            }

            var widgetInfo = _wdUtil.WdInstallationInfo.Values.FirstOrDefault(x => x.VersionName.Equals(versionName));

            if (widgetInfo == null)
            {
                Log.Info("Failed to set Pandoras Box version " + versionName + ". ");
                return;
            }

            _wdUtil.SaveWidgetDesignerSettings(widgetInfo, mode, autoStart, delay, false, false, "");
        }

        /// <summary>
        /// Same lookup, but it saves only the version for a match, whereas "None" saves fixed
        /// settings (3, false, 10). The result feeds the install path's -99 code, while the
        /// SetWidgetDesignerVersion command ignores it.
        /// </summary>
        private bool SetWidgetDesignerVersion(string versionName)
        {
            //widget version
            if (!String.IsNullOrEmpty(versionName) && versionName.Equals("None"))
            {
                var item = new WidgetInfo("None", "", "", WdVersion.NotInstalled);
                _wdUtil.SaveWidgetDesignerSettings(item, 3, false, 10, false, false, "");
                return true;
            }

            var widgetInfo = _wdUtil.WdInstallationInfo.Values.FirstOrDefault(x => x.VersionName.Equals(versionName));

            if (widgetInfo == null)
            {
                Log.Info("Failed to set Widget Designer version " + versionName + ". ");
                return false;
            }

            _wdUtil.SaveWidgetDesignerVersion(widgetInfo);
            return true;
        }

        /// <summary>
        /// Handle Incoming pb remote message.
        /// </summary>
        /// <param name="msg">Incoming pb remote message.</param>
        /// <returns>Return <c>true</c> if the message has been handled.</returns>
        public bool ProcessPbRemotingCommand(PbRemotingMessage msg)
        {
            // Argument layout: 0 remote IP, 1 port, 2 installer file name, 3 size, 4
            // deleteInstaller, 5 setVersion, 6 PbApplications value, 8 domain, 9 fullscreen, and
            // an optional 10 VNC password.
            if (msg.Command == "PbAppInstallRequest")
            {
                Log.Info("PbApp Install Request Received");
                // Returning true for a rejected message means "recognized", not "succeeded", so no
                // other handler gets it.
                if (msg.Arguments.Length < 10)
                {
                    Log.Error(msg.Command + " : Wrong number of Arguments");
                    return true;
                }

                if (!IPAddress.TryParse(msg.Arguments[0], out var remoteIp))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemoteIp)");
                    return true;
                }

                if (!int.TryParse(msg.Arguments[1], out var remotePort))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemotePort)");
                    return true;
                }

                var installer = msg.Arguments[2];

                if (!long.TryParse(msg.Arguments[3], out var fileSize))
                {
                    Log.Error(msg.Command + " : Arguments type error (FileSize)");
                    return true;
                }

                if (!bool.TryParse(msg.Arguments[4], out var deleteInstaller))
                {
                    Log.Error(msg.Command + " : Arguments type error (deleteInstaller)");
                    return true;
                }

                if (!bool.TryParse(msg.Arguments[5], out var setVersion))
                {
                    Log.Error(msg.Command + " : Arguments type error (setVersion)");
                    return true;
                }

                // Enum.TryParse accepts the member name or its numeric text, and is case-sensitive
                // here.
                if (!Enum.TryParse(msg.Arguments[6], out PbApplications pbApp))
                {
                    Log.Error(msg.Command + " : Arguments type error (pbApp)");
                    return true;
                }

                if (!int.TryParse(msg.Arguments[8], out var domain))
                {
                    Log.Error(msg.Command + " : Arguments type error (domain)");
                    return true;
                }

                if (!bool.TryParse(msg.Arguments[9], out var isFullscreen))
                {
                    Log.Error(msg.Command + " : Arguments type error (isFullscreen)");
                    return true;
                }

                var vncPassword = String.Empty;
                if (msg.Arguments.Length > 10)
                {
                    vncPassword = msg.Arguments[10];
                }

                // The message's own IPAddress becomes the local address for replies and for the
                // receiver's local endpoint.
                var localAddress = msg.IPAddress;


                var currTime = DateTime.Now;
                // Debounce: a request less than two seconds after the last one is dropped, and the
                // timestamp is refreshed even then. Requests 1.5 s apart therefore keep being
                // dropped. Only a drop from a different address than the last accepted one gets a
                // close message.
                if (currTime.Subtract(_time).TotalSeconds < 2)
                {
                    _time = DateTime.Now;
                    if (_installRequestAddress != null && !_installRequestAddress.ToString().Equals(msg.IPAddress.ToString()))
                    {
                        var closeConnectionMsg = _messageUtil.GetCloseConnectionMessage(remoteIp, localAddress, 1);
                        _sendPbStatusReply((closeConnectionMsg, localAddress).ToSingleItemEnumerable());
                    }
                    return true;
                }

                _time = DateTime.Now;
                _installRequestAddress = msg.IPAddress;

                // Runs on a separate task so that receiving the installer does not block message
                // processing; ProcessPbRemotingCommand returns at once.
                var task =
                    new Task(
                        () => HandlePbAppInstallRequest(localAddress, remoteIp, remotePort, installer, fileSize, pbApp,
                            deleteInstaller, setVersion, domain, isFullscreen, vncPassword));
                task.Start();
                return true;
            }

            // Needs exactly four arguments: 0 remote IP, 1 feedback port, 2 PbApplications value,
            // 3 version name. It runs synchronously, and its result is returned as the handled
            // flag.
            if (msg.Command == "PbAppUninstallRequest")
            {
                Log.Info("PbApp Uninstall Request Received");

                if (msg.Arguments.Length != 4)
                {
                    Log.Error(msg.Command + " : Wrong number of Arguments");
                    return true;
                }

                if (!IPAddress.TryParse(msg.Arguments[0], out var remoteIp))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemoteIp)");
                    return true;
                }

                if (!int.TryParse(msg.Arguments[1], out var remotePort))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemotePort)");
                    return true;
                }

                if (!Enum.TryParse(msg.Arguments[2], out PbApplications pbApp))
                {
                    Log.Error(msg.Command + " : Arguments type error (pbApp)");
                    return true;
                }

                var version = msg.Arguments[3];
                if (string.IsNullOrEmpty(version))
                {
                    Log.Error(version + " : Argument empty (version)");
                    return true;
                }

                return HandlePbAppUninstallRequest(msg.IPAddress, remoteIp, remotePort, pbApp, version);
            }

            if (msg.Command == "SetPandorasBoxVersion")
            {
                if (msg.Arguments.Length < 1)
                {
                    Log.Error(msg.Command + " : Wrong number of Arguments");
                    return true;
                }

                // Argument 0 is passed straight through as the version name; its boolean result is
                // ignored.
                _pbUtil.SavePandorasBoxVersion(msg.Arguments[0]);
                return true;
            }

            if (msg.Command == "SetPandorasBoxSettings")
            {
                // Argument layout: 0 version name, 1 mode, 2 domain, 3 delay, 4 autoStart, 5
                // checkProcess. The logged labels on the checks below do not name these arguments.
                if (msg.Arguments.Length < 6)
                {
                    Log.Error(msg.Command + " : Wrong number of Arguments");
                    return true;
                }

                if (!int.TryParse(msg.Arguments[1], out var mode))
                {
                    Log.Error(msg.Command + " : Arguments type error (FileSize)");
                    return true;
                }
                if (!int.TryParse(msg.Arguments[2], out var domain))
                {
                    Log.Error(msg.Command + " : Arguments type error (FileSize)");
                    return true;
                }
                if (!int.TryParse(msg.Arguments[3], out var delay))
                {
                    Log.Error(msg.Command + " : Arguments type error (FileSize)");
                    return true;
                }
                if (!bool.TryParse(msg.Arguments[4], out var autoStart))
                {
                    Log.Error(msg.Command + " : Arguments type error (deleteInstaller)");
                    return true;
                }
                if (!bool.TryParse(msg.Arguments[5], out var checkProcess))
                {
                    Log.Error(msg.Command + " : Arguments type error (deleteInstaller)");
                    return true;
                }

                // Mode travels as an int but is saved as a flag that is true only for 0; 1 and 2
                // both give false.
                _pbUtil.SavePandorasBoxSettings(msg.Arguments[0], domain, mode == 0, autoStart, delay, checkProcess);
                return true;
            }

            if (msg.Command == "SetWidgetDesignerVersion")
            {
                if (msg.Arguments.Length < 1)
                {
                    Log.Error(msg.Command + " : Wrong number of Arguments");
                    return true;
                }
                SetWidgetDesignerVersion(msg.Arguments[0]);
                return true;
            }

            if (msg.Command == "SetWidgetDesignerSettings")
            {
                // Argument layout: 0 version name or "None", 1 mode, 2 delay, 3 autoStart; they
                // are handed to SetWidgetDesigner.
                if (msg.Arguments.Length < 4)
                {
                    Log.Error(msg.Command + " : Wrong number of Arguments");
                    return true;
                }

                if (!int.TryParse(msg.Arguments[1], out var mode))
                {
                    Log.Error(msg.Command + " : Arguments type error (FileSize)");
                    return true;
                }

                if (!int.TryParse(msg.Arguments[2], out var delay))
                {
                    Log.Error(msg.Command + " : Arguments type error (FileSize)");
                    return true;
                }

                if (!bool.TryParse(msg.Arguments[3], out var autoStart))
                {
                    Log.Error(msg.Command + " : Arguments type error (deleteInstaller)");
                    return true;
                }
                SetWidgetDesigner(msg.Arguments[0], mode, delay, autoStart);
                return true;
            }

            if (msg.Command == "PbLogRequest")
            {
                Log.Info("Pb Log Request Received");
                // Argument 0 is the remote IP and argument 1 the port. The same two-second
                // debounce applies, and it shares _time with install requests, so a log request
                // right after an install request is dropped as well.
                if (msg.Arguments.Length < 3)
                {
                    Log.Error(msg.Command + " : Wrong number of Arguments");
                    return true;
                }

                if (!IPAddress.TryParse(msg.Arguments[0], out var remoteIp))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemoteIp)");
                    return true;
                }

                if (!int.TryParse(msg.Arguments[1], out var remotePort))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemotePort)");
                    return true;
                }

                var localAddress = msg.IPAddress;

                var currTime = DateTime.Now;
                if (currTime.Subtract(_time).TotalSeconds < 2)
                {
                    _time = DateTime.Now;
                    if (_logConnectionAddress != null &&
                        !_logConnectionAddress.ToString().Equals(msg.IPAddress.ToString()))
                    {
                        var closeConnectionMsg =
                            _messageUtil.GetGatherLogCloseConnectionMessage(remoteIp, localAddress, "Connection exists",1);
                        _sendPbStatusReply((closeConnectionMsg, localAddress).ToSingleItemEnumerable());
                    }

                    return true;
                }

                _time = DateTime.Now;
                // Recorded so that a debounced request from another address can be told a
                // connection exists.
                _logConnectionAddress = localAddress;
                var task = new Task(() => HandlePbLogRequest(localAddress, remoteIp, remotePort, PbApplications.PandorasBox));
                task.Start();
                return true;
            }

            if (msg.Command == "WdLogRequest")
            {
                Log.Info("WD Log Request Received");
                if (msg.Arguments.Length < 3)
                {
                    Log.Error(msg.Command + " : Wrong number of Arguments");
                    return true;
                }

                if (!IPAddress.TryParse(msg.Arguments[0], out var remoteIp))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemoteIp)");
                    return true;
                }

                if (!int.TryParse(msg.Arguments[1], out var remotePort))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemotePort)");
                    return true;
                }

                var localAddress = msg.IPAddress;

                var currTime = DateTime.Now;
                if (currTime.Subtract(_time).TotalSeconds < 2)
                {
                    _time = DateTime.Now;
                    if (_logConnectionAddress != null &&
                        !_logConnectionAddress.ToString().Equals(msg.IPAddress.ToString()))
                    {
                        var closeConnectionMsg =
                            _messageUtil.GetGatherLogCloseConnectionMessage(remoteIp, localAddress, "Connection exists",1);
                        _sendPbStatusReply((closeConnectionMsg, localAddress).ToSingleItemEnumerable());
                    }

                    return true;
                }

                _time = DateTime.Now;
                _logConnectionAddress = localAddress;
                // Same flow as PbLogRequest, but the folder comes from GetWdLogFilePath.
                var task = new Task(() => HandlePbLogRequest(localAddress, remoteIp, remotePort, PbApplications.WidgetDesigner));
                task.Start();
                return true;
            }


            if (msg.Command == "PbMenuLogRequest")
            {
                Log.Info("PB Menu Log Request Received");
                if (msg.Arguments.Length < 3)
                {
                    Log.Error(msg.Command + " : Wrong number of Arguments");
                    return true;
                }

                if (!IPAddress.TryParse(msg.Arguments[0], out var remoteIp))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemoteIp)");
                    return true;
                }

                if (!int.TryParse(msg.Arguments[1], out var remotePort))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemotePort)");
                    return true;
                }

                var localAddress = msg.IPAddress;

                var currTime = DateTime.Now;
                if (currTime.Subtract(_time).TotalSeconds < 2)
                {
                    _time = DateTime.Now;
                    if (_logConnectionAddress != null &&
                        !_logConnectionAddress.ToString().Equals(msg.IPAddress.ToString()))
                    {
                        var closeConnectionMsg =
                            _messageUtil.GetGatherLogCloseConnectionMessage(remoteIp, localAddress, "Connection exists",1);
                        _sendPbStatusReply((closeConnectionMsg, localAddress).ToSingleItemEnumerable());
                    }

                    return true;
                }

                _time = DateTime.Now;
                _logConnectionAddress = localAddress;
                var task =
                    new Task(() => HandlePbLogRequest(localAddress, remoteIp, remotePort, PbApplications.VNC));
                task.Start();
                return true;
            }

            if (msg.Command == "CloseInstallerConnection")
            {
                if (msg.Arguments.Length < 1)
                {
                    Log.Error(msg.Command + " : Wrong number of Arguments");
                    return true;
                }

                if (!IPAddress.TryParse(msg.Arguments[0], out var remoteIp))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemoteIp)");
                    return true;
                }

                // The flag is set before the receiver is torn down, so a completion handler that
                // is already running stops before it starts the installer.
                _installCancelRequested = true;
                _fileReceiverConnection?.Disconnect();
                _fileReceiverConnection?.Dispose();
                _fileReceiverConnection = null;

                // The one-second pause lies between tearing down the receiver and deleting the
                // file; File.Exists also covers a null or missing _installerPath.
                Thread.Sleep(1000);

                try
                {
                    if (File.Exists(_installerPath))
                    {
                        File.Delete(_installerPath);
                    }
                }
                catch (Exception e)
                {
                    // A delete failure, such as a file that is still open, is only logged; the
                    // command still counts as handled.
                    Log.Error(e.Message);
                }

                Log.Debug("Remote Installer Connection close on interrupt");
                return true;
            }

            if (msg.Command == "CloseGatherLogConnection")
            {
                if (msg.Arguments.Length < 1)
                {
                    Log.Error(msg.Command + " : Wrong number of Arguments");
                    return true;
                }

                if (!IPAddress.TryParse(msg.Arguments[0], out var remoteIp))
                {
                    Log.Error(msg.Command + " : Arguments type error (RemoteIp)");
                    return true;
                }

                // The remote IP is parsed only to validate it; whichever log connection exists is
                // closed.
                _fileTransferConnection?.Disconnect();
                _fileTransferConnection?.Dispose();
                _fileTransferConnection = null;
                Log.Debug("Gather Log Connection close on interrupt");
                return true;
            }

            // False tells the caller that this handler does not know the command, so another
            // handler may take it.
            return false;
        }


        /// <summary>
        /// Opens its own TCP connection back to the requester and sends three ASCII notices over
        /// it: received, uninstalling and complete. Before running the application's Uninstall.exe,
        /// it stops running processes of the matching version and clears the selection if it points
        /// into the removed folder. An unknown version returns false after only the first notice.
        /// </summary>
        private bool HandlePbAppUninstallRequest(IPAddress localIp, IPAddress remoteIp, int remotePort,
            PbApplications pbApp, string version)
        {
            if (String.IsNullOrEmpty(version))
            {
                Log.Error("Requested for deinstallation but does not live here (anymore): " + version);
                return false;
            }

            // A failed Connect throws out of this method, so no notice and no uninstall happen.
            using var tcpFeedbackConn = new TcpClient();
            tcpFeedbackConn.Connect(remoteIp, remotePort);
            var msg = _messageUtil.GetUninstallRequestReceivedMessage(localIp, pbApp, version);
            if (tcpFeedbackConn.Connected)
                tcpFeedbackConn.Client.Send(Encoding.ASCII.GetBytes(msg));


            var success = false;
            var processes = Process.GetProcesses();
            var regex = new Regex(@"\d\.\d\.\d");
            var versionStrMatch = regex.Match(version);
            var path = "";

            switch (pbApp)
            {
                case PbApplications.PandorasBox:
                    // Versions are matched by exact VersionName; null means this version is not
                    // installed, and false is returned.
                    var pb = _pbUtil.GetInstalledPbVersions().FirstOrDefault(x => x.VersionName.Equals(version));

                    if (pb == null)
                    {
                        return false;
                    }

                    if (versionStrMatch.Success)
                    {
                        foreach (var pbProcess in processes.Where(prc => prc.ProcessName.Contains("PandorasBox")))
                        {
                            // A process whose module can't be read (another bitness or user) is skipped.
                            string versionStr;
                            try
                            {
                                // MainModule is read per process; any exception there skips just
                                // that process.
                                versionStr = pbProcess.MainModule?.FileVersionInfo.FileVersion;
                            }
                            catch (Exception e)
                            {
                                Log.Trace($"Cannot read the version of {pbProcess.ProcessName}. Error: {e.Message}");
                                continue;
                            }

                            if (!string.IsNullOrEmpty(versionStr) && versionStr.Contains(versionStrMatch.Value))
                            {
                                // We found a PB client or a PB master or both using the version we are about to delete.
                                // We need to close those.

                                if (_pbUtil.IsPbClientRunning())
                                {
                                    _pbUtil.KillPandorasBoxClient();
                                }

                                if (_pbUtil.IsPbMasterRunning())
                                {
                                    _pbUtil.KillPandorasBoxMaster();
                                }
                            }
                        }
                    }

                    // If the selected executable lies inside the folder being removed, the
                    // selection is reset to "None" so that it does not point at deleted files.
                    if (_pbUtil.GetSelectedPbPath().Contains(pb.FolderPath))
                    {
                        _pbUtil.SavePandorasBoxVersion("None");
                    }

                    path = pb.FolderPath;
                    break;
                case PbApplications.WidgetDesigner:
                    var wd = _wdUtil.GetInstalledWidgetVersions().FirstOrDefault(x => x.VersionName.Equals(version));

                    if (wd == null)
                    {
                        return false;
                    }

                    if (versionStrMatch.Success)
                    {
                        foreach (var wdProcess in processes
                            .Where(prc => prc.ProcessName.Contains("WidgetDesigner")))
                        {
                            // Only the instance of this version is stopped; one whose module can't be
                            // read (another bitness or user) is skipped.
                            try
                            {
                                var versionStr = wdProcess.MainModule?.FileVersionInfo.FileVersion;
                                if (!string.IsNullOrEmpty(versionStr) && versionStr.Contains(versionStrMatch.Value))
                                {
                                    // Only the matched process is killed; a failure is traced and
                                    // the loop goes on.
                                    wdProcess.Kill();
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Trace($"Cannot stop WidgetDesigner. Error: {e.Message}");
                            }
                        }
                    }

                    // Same rule as above: a selection inside the removed folder is replaced by the
                    // not-installed entry.
                    if (_wdUtil.GetSelectedWdPath().Contains(wd.FolderPath))
                    {
                        _wdUtil.SaveWidgetDesignerVersion(new WidgetInfo("None", "", "", WdVersion.NotInstalled));
                    }

                    path = wd.FolderPath;
                    break;
            }

            msg = _messageUtil.GetUninstallingFeedbackMessage(localIp, pbApp, version);
            if (tcpFeedbackConn.Connected)
                tcpFeedbackConn.Client.Send(Encoding.ASCII.GetBytes(msg));

            // Runs "Uninstall.exe" from the version's folder with the silent flag and the folder
            // path passed as "_?=", and requests an elevated start.
            var processStartInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(path, "Uninstall.exe"),
                Verb = "runas",
                Arguments = "/S _?=" + path
            };
            using var process = new Process {StartInfo = processStartInfo};
            try
            {
                process.Start();
                process.WaitForExit();

                // Success requires exit code 0; a start failure leaves success false.
                success = process.ExitCode == 0;
            }
            catch (Exception ex)
            {
                Log.Error($"Error on uninstallation. Error {ex.Message}");
            }

            // The folder is deleted recursively whether or not the uninstaller succeeded, so
            // leftovers are removed either way.
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }

            // The final notice carries the success flag, which is also this method's result.
            msg = _messageUtil.GetUninstallationCompleteFeedbackMessage(localIp, pbApp, version, success);
            if (tcpFeedbackConn.Connected)
                tcpFeedbackConn.Client.Send(Encoding.ASCII.GetBytes(msg));

            tcpFeedbackConn.Close();
            tcpFeedbackConn?.Dispose();
            return success;
        }
    }
}
