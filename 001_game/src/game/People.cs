/*
 * Moves a character over the waypoint graph. MoveTo, MoveNearTo, MoveFromTo and RandomMove fill
 * the road of points and start a single Move coroutine, which walks segment by segment at Speed
 * times speedMultyply, crosses portal points instantly and, at the end of the road, calls Arrived.
 * lastRoadPoint and nextRoadPoint track the segment being walked, so a new move can start from it
 * mid-way. Subclasses react through NextDirection, SetRoadProperty, Arrived and Update, and
 * ForceStop pauses the walk without cancelling it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace game
{
    public class People : MonoBehaviour
    {
        /// <summary>
        /// Animator parameter hashes are computed once and shared by all people.
        /// </summary>
        public static readonly int floatSpeed = Animator.StringToHash("Speed");
        public static readonly int floatDirectionX = Animator.StringToHash("DirectionX");
        public static readonly int floatDirectionY = Animator.StringToHash("DirectionY");
        public static readonly int boolPortal = Animator.StringToHash("isPortal");

        public virtual float Speed { get; set;} = 4;
        [HideInInspector]
        public float speedMultyply = 1f;
        [System.NonSerialized] protected bool isFly;

        private List<Point> road = new List<Point>();
        /// <summary>
        /// -1 means no road point has been taken yet; NextTargetRoad increments before reading.
        /// </summary>
        private int currentRoadIndex = -1;
        private string activRoadProperty = "";
        private bool isRandomMove;
        private Coroutine lastMove;
        public virtual Point lastRoadPoint { get; protected set; }
        public Point nextRoadPoint { get; protected set; }
        public bool isMoving { get; private set; }
        public bool isForceStop { get; private set; }
        public bool isArrived { get; private set; }

        public Point homePoint { get; set; }

        /// <summary>
        /// Time already spent past the end of the previous segment, carried into the next one so
        /// per-frame overshoot doesn't slow the walk.
        /// </summary>
        private float startShift;
        private readonly List<Renderer> AllRenderer = new List<Renderer>();

        //Resolve conflicts when a person moves near his homepoint
        private Vector3 finalPointOffset;

        /// <summary>
        /// The home point is looked up at once and, if none was found, again one frame later when
        /// CWaypoints.Instance exists.
        /// </summary>
        protected IEnumerator Start()
        {
            isMoving = false;
            isForceStop = false;
            isArrived = true;
            ResetHomePoint();

            yield return null;

            if (homePoint == null && CWaypoints.Instance)
            {
                ResetHomePoint();
            }
        }

        private void ResetHomePoint()
        {
            // The nearest waypoint becomes home, and the person is snapped onto it with both
            // segment ends set to it.
            homePoint = CWaypoints.Instance.GetNearPoint(transform.position);
            if (homePoint == null)
                return;
            SetCurrentPosition(homePoint);
            lastRoadPoint = homePoint;
            nextRoadPoint = homePoint;
        }

        protected void Awake()
        {
            // Needs a child named "image"; its renderers, inactive ones included, are gathered so
            // SetVisibility can toggle them all.
            Transform childTransform = transform.Find("image");
            AllRenderer.AddRange(childTransform.GetComponentsInChildren<Renderer>(true));
            Renderer renderer = childTransform.GetComponent<Renderer>();
            if (renderer)
            {
                AllRenderer.Add(renderer);
            }
        }

        protected void SetVisibility(bool isVisible)
        {
            AllRenderer.ForEach((Renderer r) => r.enabled = isVisible);
        }

        protected virtual void Update()
        {
        }

        public void SetCurrentPosition(Point point)
        {
            lastRoadPoint = point;
            nextRoadPoint = point;
            Vector3 pointWold = point.position;
            // Depth follows height: z grows by y times PlaneAngle, the same adjustment
            // GetNextTarget makes, so placed and walked positions agree.
            pointWold.z += pointWold.y * CommonIncludes.PlaneAngle;
            transform.position = pointWold;
        }

        private void StartCoroutineMove()
        {
            // Only one Move coroutine runs at a time; a new move cancels the previous one
            // mid-segment, and walks the road unless RandomMove sets random mode again.
            StopCoroutineMove();
            isRandomMove = false;
            lastMove = StartCoroutine(Move());
        }

        private void StopCoroutineMove()
        {
            if (lastMove != null)
            {
                StopCoroutine(lastMove);
            }
        }

        private IEnumerator Move()
        {
          this.StartMoving();
          // Waiting one frame before the first target lets the caller finish setup, such as
          // RandomMove switching on random mode after starting this coroutine.
          yield return null;
          Vector3 target = this.GetNextTarget();
          while (!this.isArrived)
          {
            this.NextDirection(target);
            this.CheckRoadProperty();
            // A portal point is crossed instantly: the person is placed on the target and the next
            // target is fetched without waiting a frame.
            if (this.activRoadProperty == "isPortal")
            {
              this.transform.position = target;
              target = this.GetNextTarget();
            }
            else
            {
              Vector3 position = target - this.transform.position;
              // The z difference is replaced by the height difference times PlaneAngle, so the
              // timing distance includes the depth change tied to height.
              position.z = position.y * CommonIncludes.PlaneAngle;
              float magnitude = position.magnitude;
              // Zero-length steps skip the timed move and go straight to the next target.
              if (magnitude > float.Epsilon)
              {
                float moveTime = magnitude / (this.Speed * this.speedMultyply);
                yield return this.MoveDirectlyTo(target, moveTime);
              }
              target = this.GetNextTarget();
            }
          }
        }

        /// <summary>
        /// A property is applied only when the last point has a non-empty one and the person is
        /// between two different points; activRoadProperty keeps the last value applied.
        /// </summary>
        private void CheckRoadProperty()
        {
            if (lastRoadPoint == null)
            {
                return;
            }

            if (lastRoadPoint.property.Length <= 0)
            {
                return;
            }

            if (lastRoadPoint == nextRoadPoint)
            {
                return;
            }

            activRoadProperty = lastRoadPoint.property;
            SetRoadProperty(activRoadProperty);
        }

        private IEnumerator MoveDirectlyTo(Vector3 targetPos, float moveTime)
        {
            Vector3 startPos = transform.position;
            float allTime = moveTime;

            // If the time left over from earlier segments already covers this one, the segment is
            // skipped at once; e.g. moveTime 0.1 with startShift 0.15 leaves startShift 0.05 for
            // the next segment.
            if (moveTime <= startShift)
            {
                startShift -= moveTime;
                transform.position = targetPos;
                yield break;
            }

            moveTime -= startShift;
            // Position is lerped from the target back to the start by the share of time still
            // left, after subtracting the carried-over time.
            transform.position = Vector3.Lerp(targetPos, startPos, moveTime / allTime);
            yield return null;
            while (moveTime > Time.deltaTime)
            {
                if (!isFly)
                {
                    SearchColliders();
                }
                moveTime -= Time.deltaTime;
                transform.position = Vector3.Lerp(targetPos, startPos, moveTime / allTime);
                // While force-stopped or not moving, the loop waits frame by frame without using
                // up moveTime, so the walk resumes where it paused.
                do
                {
                    yield return null;
                } while (isForceStop || !isMoving);
            }
            transform.position = targetPos;
            // The unspent part of the last frame becomes startShift for the next segment.
            startShift = Time.deltaTime - moveTime;
        }

        /// <summary>
        /// Resets the walk and chooses where to begin on the new road from the current segment:
        /// with one point or fewer the index stays at -1; standing on a point skips road[0]; being
        /// mid-way from road[0] to road[1] continues toward road[1].
        /// </summary>
        private void StartMoving()
        {
            currentRoadIndex = -1;
            isMoving = true;
            isArrived = false;
            startShift = 0;

            if (road.Count <= 1) return;

            if (lastRoadPoint.property.Length > 0 && nextRoadPoint == road[0]) {                
                return;
            }

            if (lastRoadPoint == nextRoadPoint) {
                currentRoadIndex++;
                return;
            }

            if (road[0].property.Length > 0 && lastRoadPoint == road[1]) {
                currentRoadIndex++;
                nextRoadPoint = lastRoadPoint;
                return;
            }

            if (lastRoadPoint == road[0] && nextRoadPoint == road[1]) {
                currentRoadIndex++;
                lastRoadPoint = nextRoadPoint;
                return;
            }

        }

        private Vector3 GetNextTarget()
        {
            Vector3 target;
            if (isRandomMove)
            {
                target = NextTargetRandom();
            }
            else
            {
                target = NextTargetRoad();
            }

            target.z += target.y * CommonIncludes.PlaneAngle;

            // A target equal to the current position is dropped by asking again, so a zero-length
            // step isn't returned.
            if (target == transform.position)
            {
                return GetNextTarget();
            }
            return target;
        }

        protected virtual void SetRoadProperty(string property)
        {
        }

        private Vector3 NextTargetRoad()
        {
            currentRoadIndex++;
            if (currentRoadIndex >= road.Count)
            {
                isMoving = false;
                isArrived = true;
                lastRoadPoint = nextRoadPoint;
                Arrived();
                return transform.position;
            }
            // For indexes 0 and 1 the segment's start is taken from nextRoadPoint, the point
            // approached last, instead of from the road list.
            lastRoadPoint = currentRoadIndex > 1 ? road[currentRoadIndex - 1] : nextRoadPoint;
            nextRoadPoint = road[currentRoadIndex];

            // Only the last point of the road gets finalPointOffset, which MoveTo with an offset
            // sets and StartMove resets to zero.
            if (currentRoadIndex < road.Count - 1)
                return road[currentRoadIndex].position;
            else
                return road[currentRoadIndex].position + finalPointOffset;
        }

        private Vector3 NextTargetRandom()
        {
            // In random mode road[0] holds the current point; each step picks one of its
            // neighbours at random and stores it back, so every point reached needs at least one
            // neighbour.
            Point point = road[0];
            if (road[0] != null)
            {
                lastRoadPoint = road[0];
            }

            Point newPoint = point.neighbours[Random.Range(0, point.neighbours.Count)];

            road[0] = newPoint;
            nextRoadPoint = newPoint;
            return newPoint.position;
        }

        public void MoveFromTo(Point from, Point to)
        {
            // Plans from the given start, not from where the person currently is.
            road = CWaypoints.Instance.GetPath(from, to);
            if (road.Count > 0)
            {
                StartCoroutineMove();
            }
        }

        public void MoveTo(Point to, Vector2 offset, Vector3 targetPosition)
        {
            MoveTo(to);
            // The offset is measured from the final road point toward targetPosition: offset.y
            // goes along that direction and offset.x to its left. E.g. direction (1,0) with offset
            // (0.2, -0.5) gives (-0.5, 0.2). It is set after MoveTo because StartMove zeroes it.
            var targetDirection = (Vector2) (targetPosition - road[road.Count - 1].position);
            targetDirection.Normalize();
            Debug.Log("Normal " + targetDirection);
            var targetDirection90Left = new Vector2(-targetDirection.y, targetDirection.x);
            finalPointOffset = offset.x * targetDirection90Left + offset.y * targetDirection;
            Debug.Log("Offset " + finalPointOffset);
        }

        public void MoveNearTo(Point to)
        {
            if (!StartMove(to))
            {
                return;
            }

            if (road.Count > 1)
            {
                // Dropping the last point stops the person one waypoint short of the target,
                // unless the path has a single point.
                road.RemoveAt(road.Count - 1);
            }

            if (road.Count > 0)
            {
                StartCoroutineMove();
            }
        }

        public void MoveTo(Point to)
        {
            if (!StartMove(to))
            {
                return;
            }

            if (road.Count > 0)
            {
                StartCoroutineMove();
            }
        }

        private bool StartMove(Point to)
        {
            road.Clear();

            // Planning starts from the point being approached, so a new path begins where the
            // current segment ends.
            Point start = nextRoadPoint != null ? nextRoadPoint : lastRoadPoint;

            // Standing at the target already counts as arriving, and no coroutine starts.
            if (start == to)
            {
              Arrived();
              return false;
            }

            road = CWaypoints.Instance.GetPath(start, to);

            finalPointOffset = Vector3.zero;

            return true;
        }

        protected void RandomMove()
        {
          road.Clear();
          road.Add(this.lastRoadPoint);
          this.StartCoroutineMove();
          // Random mode is set after StartCoroutineMove, which clears it; this works because Move
          // waits a frame before asking for its first target.
          this.isRandomMove = true;
        }

        public virtual void NextDirection(Vector3 nextPosition)
        {
        }

        public void SetEffectByName(string _name, bool isActive)
        {
          Transform child = this.transform.Find(_name);
          if (!child)
            return;
          child.gameObject.SetActive(isActive);
        }

        protected virtual void Arrived()
        {
        }

        private void SearchColliders()
        {
            if (road.Count == 0)
                return;
            if (currentRoadIndex < 0)
                return;
        }

        /// <summary>
        /// The running walk pauses at its next frame check in MoveDirectlyTo; the road and
        /// coroutine are kept.
        /// </summary>
        public void ForceStop(bool isStop)
        {
            isForceStop = isStop;
        }
    }
}
