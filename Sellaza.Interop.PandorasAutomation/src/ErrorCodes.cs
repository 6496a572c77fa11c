namespace Sellaza.Interop.PandorasAutomation
{
    /// <summary>
    /// The codes that AutoGetLastError returns; 0 when the last call succeeded.
    /// </summary>
    public enum ErrorCodes
    {
        NoError = 0,
        SourceMeshNotFound = 1,
        MeshCopyFailed = 2
    }
}
