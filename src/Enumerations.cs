/*
 * Movement states a caveman can be in, and the kinds of surface a collision can involve, including
 * none.
 */
namespace Cavemen
{
    public enum CavemanMovementState
    {
        None,
        StopClear,
        StopObstacle,
        WalkLeft,
        WalkRight,
        Fall,
        ClimbLeft,
        ClimbRight,
        GlideLeft,
        GlideRight,
        SoarLeft,
        SoarRight
    }

    public enum CollisionSurfaceType
    {
        Ground,
        Water,
        Level,
        NoSurface
    }
}
