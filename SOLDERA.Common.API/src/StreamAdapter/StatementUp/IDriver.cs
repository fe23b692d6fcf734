/*
 * Declares small contracts for exposing a driven object, injecting one, and reporting extrusion.
 */
namespace SOLDERA.Common.API.StreamAdapter.StatementUp
{
    public interface IDriver
    {
        object Drivee { get;}

    }

    public interface IDriverInject
    {
        void Inject(object drivee);
    }

    public interface IExtrusable
    {
        bool IsExtrusion { get;}

    }
}
