// Stand-in for the maker's Sellaza.Net.Util: the reply and feedback texts of the remote control,
// each in the "(PbRemoting,<address>,<Command>,<fields…>)" form the parsers read.
using System.Collections.Generic;
using System.Net;

namespace Sellaza.Net.Util
{
    public enum PbApplications
    {
        PandorasBox,
        WidgetDesigner,
        VNC
    }

    public class PbRemoteMessageUtil
    {
        private static string Message(IPAddress address, string command, params object[] fields)
        {
            return $"(PbRemoting,{address},{command}{(fields.Length > 0 ? "," + string.Join(",", fields) : "")})";
        }

        public string GetPbDeviceDetailsReplyMessage(IPAddress target, string json) =>
            Message(target, "PBDeviceDetailsReply", json);

        /// <summary>
        /// The version names of each application are joined with ';'.
        /// </summary>
        public string GetPbInstalledVersionsReplyMessage(IPAddress target, IPAddress local, List<string> pbVersions, List<string> wdVersions) =>
            Message(target, "PBInstalledVersionsReply", local, string.Join(";", pbVersions), string.Join(";", wdVersions));

        public string GetPbInstallerFeedbackMessage(IPAddress remote, IPAddress local, string fileName, long receivedBytes) =>
            Message(remote, "PbInstallerFeedback", local, fileName, receivedBytes);

        public string GetPbVerifyInstallerFeedbackMessage(IPAddress remote, IPAddress local, string fileName, long fileSize) =>
            Message(remote, "PbVerifyInstallerFeedback", local, fileName, fileSize);

        public string GetPbInstallerReceivedFeedbackMessage(IPAddress remote, IPAddress local, string fileName, long fileSize) =>
            Message(remote, "PbInstallerReceivedFeedback", local, fileName, fileSize);

        public string GetPbInstallationCompleteFeedbackMessage(IPAddress remote, IPAddress local, int exitCode, string installer, long fileSize) =>
            Message(remote, "PbInstallationCompleteFeedback", local, exitCode, installer, fileSize);

        public string GetCloseConnectionMessage(IPAddress remote, IPAddress local, int code) =>
            Message(remote, "CloseConnection", local, code);

        public string GetGatherLogCloseConnectionMessage(IPAddress remote, IPAddress local, string reason, int code) =>
            Message(remote, "GatherLogCloseConnection", local, reason, code);

        public string GetPbSendLogCompleteMessage(IPAddress remote, IPAddress local, string logPath, long fileSize) =>
            Message(remote, "PbSendLogComplete", local, logPath, fileSize);

        public string GetUninstallRequestReceivedMessage(IPAddress local, PbApplications app, string version) =>
            Message(local, "UninstallRequestReceived", app, version);

        public string GetUninstallingFeedbackMessage(IPAddress local, PbApplications app, string version) =>
            Message(local, "UninstallingFeedback", app, version);

        public string GetUninstallationCompleteFeedbackMessage(IPAddress local, PbApplications app, string version, bool success) =>
            Message(local, "UninstallationCompleteFeedback", app, version, success);
    }
}
