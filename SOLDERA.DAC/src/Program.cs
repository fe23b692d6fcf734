/*
 * Declares an empty Program class in the SOLDERA.DAC namespace.
 */
namespace SOLDERA.DAC
{
    class Program
    {
    }
}
