/*
 * Holds a drivee object, set at construction and replaceable through the explicit
 * IDriverInject.Inject, and exposed through the Drivee property.
 */
namespace SOLDERA.API.TORLENO.StatementUp
{
    public class DriverElves : IDriver, IDriverInject
    {//tripple reference

        public object drivee;
        public object Drivee { get { return drivee; } }

        public DriverElves(object drivee)
        {
            this.drivee = drivee;
        }

        void IDriverInject.Inject(object drivee)
        {
            this.drivee = drivee;
        }
    }
}
