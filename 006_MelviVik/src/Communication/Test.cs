/*
 * Declares an empty internal class Test with no members.
 */
namespace MelviVik.Communication
{
    class Test
    {
        
    }
}
