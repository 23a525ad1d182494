/*
 * Declares BlVessel, a MonoBehaviour component type with no members.
 */
namespace ElnoTix.Sections.Blasphemous
{
    public class BlVessel : UnityEngine.MonoBehaviour
    {
    }
}
