/*
 * Lists the states of a mirror-ball run; the enum is visible only inside its assembly.
 */
namespace MirrorBall
{
    internal enum RunState { Flying, EditingMirror, Won }
}
