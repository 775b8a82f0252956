// Stand-in for RpsCommon.Files of the outside RpsCommon library: the service that owns the recording
// files' OS handles. The stand-in keeps no handle open between calls, so it has nothing to hold.
namespace RpsCommon.Files;

public interface IRpsFileHandleService
{
}

public class RpsFileHandleService : IRpsFileHandleService
{
}
