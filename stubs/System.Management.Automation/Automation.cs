// Stand-in for the PowerShell host (System.Management.Automation), only what
// PbInstallHandler.ValidateSignature calls: a pipeline that runs Get-AuthenticodeSignature. A file
// is Valid only when its Authenticode signature is trusted by what the runtime offers (Mono's
// AuthenticodeDeformatter) and the file still matches its signed hash; a changed signed file is
// HashMismatch, every other file NotSigned.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography.X509Certificates;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public enum SignatureStatus
    {
        Valid,
        UnknownError,
        NotSigned,
        HashMismatch,
        NotTrusted,
        NotSupportedFileFormat,
        Incompatible
    }

    public class Signature
    {
        internal Signature(SignatureStatus status, X509Certificate2 signerCertificate)
        {
            Status = status;
            SignerCertificate = signerCertificate;
        }

        public SignatureStatus Status { get; }
        public X509Certificate2 SignerCertificate { get; }

        internal static Signature Of(string filePath)
        {
            var type = Type.GetType("Mono.Security.Authenticode.AuthenticodeDeformatter, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            if (type == null) return new Signature(SignatureStatus.NotSigned, null);
            try
            {
                var deformatter = Activator.CreateInstance(type, filePath);
                // Reason as read from the file: 0 when it matches its signed hash, 2 when the
                // content was changed (IsTrusted can still be true then, or overwrite it).
                var reason = (int)type.GetProperty("Reason").GetValue(deformatter);
                var trusted = (bool)type.GetMethod("IsTrusted").Invoke(deformatter, null);
                if (reason == 2)
                    return new Signature(SignatureStatus.HashMismatch, null);
                if (!trusted || reason != 0)
                    return new Signature(SignatureStatus.NotSigned, null);
                var signer = type.GetProperty("SigningCertificate").GetValue(deformatter);
                var raw = (byte[])signer.GetType().GetProperty("RawData").GetValue(signer);
                return new Signature(SignatureStatus.Valid, new X509Certificate2(raw));
            }
            catch (Exception)
            {
                return new Signature(SignatureStatus.NotSigned, null);
            }
        }
    }

    public class PSObject
    {
        public PSObject(object baseObject)
        {
            BaseObject = baseObject;
        }

        public object BaseObject { get; }
    }
}

namespace System.Management.Automation.Runspaces
{
    public class RunspaceConfiguration
    {
        public static RunspaceConfiguration Create() => new RunspaceConfiguration();
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace(RunspaceConfiguration configuration) => new Runspace();
    }

    public class Runspace
    {
        public void Open()
        {
        }

        public void Close()
        {
        }

        public Pipeline CreatePipeline() => new Pipeline();
    }

    public class Pipeline
    {
        public List<Command> Commands { get; } = new List<Command>();

        /// <summary>
        /// Knows Get-AuthenticodeSignature -FilePath only; any other command is refused.
        /// </summary>
        public Collection<PSObject> Invoke()
        {
            var results = new Collection<PSObject>();
            foreach (var command in Commands)
            {
                if (command.CommandText != "Get-AuthenticodeSignature" || !(command.Parameters.Get("FilePath") is string path))
                    throw new NotSupportedException(command.CommandText);
                results.Add(new PSObject(Signature.Of(path)));
            }
            return results;
        }
    }

    public class Command
    {
        public Command(string command)
        {
            CommandText = command;
        }

        public string CommandText { get; }
        public CommandParameterCollection Parameters { get; } = new CommandParameterCollection();
    }

    public class CommandParameterCollection
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void Add(string name, object value) => _values[name] = value;

        internal object Get(string name) => _values.TryGetValue(name, out var value) ? value : null;
    }
}
