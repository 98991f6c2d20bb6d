using M6Geometry.Persistence;
using Messenger_CSharp;

namespace Scaffold_CSharp
{
    /// <summary>
    /// What the Scaffold managers need from their host: the network, the diff queue, the record
    /// tables and the local persistence manager.
    /// </summary>
    public interface Managers
    {
        NetworkManager NetworkManager { get; }
        NetworkManagerCallback NetworkManagerCallback { get; }
        ProjectDiffManager ProjectDiffManager { get; }
        RecordTableManager RecordTableManager { get; }
        PersistenceManagerInterop PersistenceManagerInterop { get; }
    }
}
