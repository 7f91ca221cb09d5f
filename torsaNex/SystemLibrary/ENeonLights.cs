/*
 * Enumerates four neon light sides, numbered zero through three.
 */
namespace torsaNex.SystemLibrary
{
    public enum ENeonLights
    {
        Left = 0,
        Right,
        Front,
        Back
    }
}
