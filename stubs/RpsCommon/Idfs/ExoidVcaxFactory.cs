// Stand-in for RpsCommon.Idfs.Vcax.Exoid of the outside RpsCommon library: the creator factory of the
// Exoid VCAX variant, registered for DI but not used by the program.
namespace RpsCommon.Idfs.Vcax.Exoid;

public interface IExoidVcaxCreatorFactory
{
}

public class ExoidVcaxFactory : IExoidVcaxCreatorFactory
{
}
