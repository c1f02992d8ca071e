/*
 * Handler signature for animation events, each identified by an integer ID.
 */
namespace Cavemen.Engine
{
    public delegate void AnimationEventHandler(int eventID);
}
