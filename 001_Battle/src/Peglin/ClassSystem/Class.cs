/*
 * Three classes numbered 0 to 2, with Peglin as the default.
 */
namespace Peglin.ClassSystem
{
    public enum Class
    {
        Peglin,
        Balladin,
        Roundrel
    }
}
