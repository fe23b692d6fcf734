/*
 * Plain holder of a name and two counters, without behavior.
 */
namespace SOLDERA.API.TORLENO.AbstractCollider
{
    public class ShapeMutexCounter
    {
        public string MutexSwingTo;
        public int PendulumCount;
        public int InterfaceEncounter;
    }
}
