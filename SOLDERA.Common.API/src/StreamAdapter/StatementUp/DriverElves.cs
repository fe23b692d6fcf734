/*
 * Holds a driven object, which is read through Drivee and can be replaced through the explicit
 * IDriverInject.Inject or through the public drivee field.
 */
namespace SOLDERA.Common.API.StreamAdapter.StatementUp
{
    public class DriverElves : IDriver, IDriverInject
    {
        public object Drivee {
            get {
                return drivee;
            }
        }
        public object drivee;
        public DriverElves(object drivee) {
            this.drivee = drivee;
        }

        void IDriverInject.Inject(object drivee)
        {
            this.drivee = drivee;
        } 
    }
}
