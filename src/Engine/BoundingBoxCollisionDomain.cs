/*
 * Holds a list of obstacle boxes and tests one box against all of them, either for an overlap now
 * or along a swept path. Obstacles come in through the add and remove methods or straight through
 * the exposed list. Both queries walk the list in insertion order and hand each pairwise test to
 * BoundingBox.
 */
using System.Collections;
using System.Drawing;

namespace Cavemen.Engine {
  /// <summary>
  /// Processes collision detection amongst a list of BoundingBoxes
  /// or AABBs (axis aligned bounding boxes).
  /// </summary>
  public class BoundingBoxCollisionDomain {
    /// <summary>
    /// The list is untyped, and every entry is cast to BoundingBox during queries, so any other
    /// object added through ObstaclesRef makes them throw InvalidCastException.
    /// </summary>
    private ArrayList obstacles = null;

    /// <summary>
    /// Hands out the live list rather than a copy, so changes made through it affect later queries.
    /// </summary>
    public ArrayList ObstaclesRef {
      get { return obstacles; }
    }

    public BoundingBoxCollisionDomain() {
      obstacles = new ArrayList();
    }

    public BoundingBoxCollisionDomain(int capacity) {
      obstacles = new ArrayList(capacity);
    }

    public void AddObstacle(BoundingBox obstacle) {
      obstacles.Add(obstacle);
    }

    /// <summary>
    /// Removes only the first matching entry and does nothing if the box is not in the list.
    /// </summary>
    public void RemoveObstacle(BoundingBox obstacle) {
      obstacles.Remove(obstacle);
    }

    public void Clear() {
      obstacles.Clear();
    }

    /// <summary>
    /// Detects whether or not an AABB (axis aligned bounding box) has collided with any of the other AABBs in this domain.
    /// </summary>
    /// <param name="obstacle">AABB to test collisions on, out holds the found obstacle AABB, if a collision is found.</param>
    /// <returns>true to indicate the given AABB has collided with an AABB in the list, out will hold the reference to the second AABB.</returns>
    public bool CollideWithBox(BoundingBox collider, out BoundingBox obstacle) {
      obstacle = null;
      BoundingBox testObstacle = null;

      // Returns the first overlapping obstacle in list order, not the closest one. The out value
      // stays null when nothing collides or the list is empty.
      for (int i = 0; i < obstacles.Count; i++) {
        testObstacle = (BoundingBox)obstacles[i];

        if (testObstacle.CollideWithBox(collider)) {
          obstacle = testObstacle;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Detects whether or not an AABB is about to collide with any of the other AABBs in this domain.
    /// This function sweeps a collider over a 2D line to detect the earliest detection of a collision. 
    /// </summary>
    /// <param name="start">The starting point of the sweep.</param>
    /// <param name="end">The ending point of the sweep.</param>
    /// <param name="sweepBox">The collider AABB (axis aligned bounding box).</param>
    /// <param name="time">First collision detected. time = (obstacle.X - box.X) / end.X. 2, if no collisions found.</param>
    /// <param name="obstacle">Reference to the first obstacle the sweepBox will collide with.</param>
    /// <param name="collisionSide">In relation to the given sweepBox.</param>
    public bool CollideWithBoxSweep(Point start, Point end, BoundingBox sweepBox, out float time, out BoundingBox obstacle, out BoundingBoxSide collisionSide) {
      // 2 acts as a sentinel, so any hit that reports a time below 2 replaces it. It is also the
      // time reported when nothing is hit.
      time = 2;
      obstacle = null;
      collisionSide = BoundingBoxSide.None;

      float tempTime = 2;
      BoundingBoxSide tempSide;
      BoundingBox tempObstacle = null;
      for (int i = 0; i < obstacles.Count; i++) {
        tempObstacle = (BoundingBox)obstacles[i];
        if (sweepBox.CollideWithBoxSweep(start, end, tempObstacle, out tempTime, out tempSide)) {
          // Keeps the earliest hit, and on equal times the earlier obstacle in the list wins
          // because the comparison is strict. Example: hits at 0.7 and then 0.3 leave time 0.3
          // with the second obstacle.
          if (tempTime < time) {
            obstacle = tempObstacle;
            time = tempTime;
            collisionSide = tempSide;
          }
        }
      }

      // Success depends on whether an obstacle was kept, so a hit whose reported time is not below
      // 2 counts as no collision.
      return obstacle != null;
    }
  }
}
