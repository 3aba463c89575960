/*
 * Builds a navigation graph at Awake from the sibling Graph component. Each graph point becomes a
 * Point in world space whose index matches its place in the points list, and each edge links two
 * points in both directions. Points whose property contains "isHome" are also grouped by their
 * full property string. ReadWay runs a cheapest-cost search that writes weight and search_parent
 * onto the shared Point objects, so each search overwrites the one before. GetPath and
 * GetNearHomePoint read those values back, while SpleetEdges and AddLeaf grow the graph at
 * runtime.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace game
{
    public class CWaypoints : MonoBehaviour
    {
        public static int MaxCount = 1000;

        /// <summary>
        /// Set by the first instance to wake; a later instance logs an error and leaves it and its
        /// own points untouched.
        /// </summary>
        public static CWaypoints Instance { get; private set; }
        private Graph _graph;

        public List<Point> points = new List<Point>();

        /// <summary>
        /// Keys are whole property strings, so two home properties that differ anywhere get
        /// separate lists.
        /// </summary>
        private Dictionary<string, List<Point>> HomePoints = new Dictionary<string, List<Point>>(4);

    #region Unity Functions

        void Awake()
        {
            if (Instance != null)
            {
                Debug.LogError("Cwaypoints Instance was already created!");
                return;
            }
            Instance = this;
            _graph = GetComponent<Graph>();

            if (!_graph)
            {
                Debug.LogError("Cwaypoints missing Graph Component!");
                return;
            }

            InitWaypointsList();
        }

        private void InitWaypointsList()
        {
            points.Clear();
            int i = 0;
            foreach (var p in _graph.points)
            {
                // The running index i equals the point's position in points, which CalcNeighbours
                // relies on when it looks up edge ends by index; TransformPoint moves graph-local
                // coordinates into world space.
                var point = new Point(transform.TransformPoint(p.point), i++, p.property);
                points.Add(point);
                string property = p.property;
                if (property.Contains("isHome"))
                {
                    if(!HomePoints.ContainsKey(property))
                        HomePoints.Add(property, new List<Point>(10));
                    HomePoints[property].Add(point);
                }
            }
            CalcNeighbours();
        }

        class PointComparer : IComparer<Point>
        {
            public int Compare(Point x, Point y)
            {
                return x.weight.CompareTo(y.weight);
            }
        }

        /// <summary>
        /// Calc neighbours for every waypoints
        /// </summary>
        private void CalcNeighbours()
        {
            // Each edge adds a link at both ends, so an edge listed twice gives each end a
            // duplicate neighbour entry.
            foreach (var e in _graph.edges)
            {
                int start = e.start;
                int end = e.end;
                points[start].neighbours.Add(points[end]);
                points[end].neighbours.Add(points[start]);
            }
        }

       
    #endregion

        /// <summary>
        /// Inserts a new point between two linked points. If b is not a neighbour of a, nothing
        /// changes and a is returned; otherwise one a-b link is replaced by a-new and new-b links.
        /// </summary>
        public Point SpleetEdges(Point a, Point b, Vector3 newPointPlace)
        {
            var bIndex = a.neighbours.FindIndex(x => x == b);
            if (bIndex < 0)
            {
                return a;
            }
            a.neighbours.RemoveAt(bIndex);
            b.neighbours.Remove(a);
            var newPoint = AddLeaf(a, newPointPlace);
            newPoint.neighbours.Add(b);
            b.neighbours.Add(newPoint);
            return newPoint;
        }

        public Point AddLeaf(Point a, Vector3 newPointPlace)
        {
            // Index continues the list sequence, and the empty property means entering this point
            // costs 1.
            var newPoint = new Point(newPointPlace, points.Count, "");
            points.Add(newPoint);
            newPoint.neighbours.Add(a);
            a.neighbours.Add(newPoint);
            return newPoint;
        }

        /// <summary>
        /// Weights start at int.MaxValue, and the start gets 0. The list stays sorted by weight, so
        /// the cheapest pending point is expanded first.
        /// </summary>
        private void ReadWay(Point from, Point to)
        {

            List<Point> weightedList = new List<Point>();
         
            foreach (var weightedPoint in points)
            {
                weightedPoint.weight = int.MaxValue;
            }

            from.weight = 0;
            weightedList.Add(from);

            while (weightedList.Count > 0)
            {
                var p = weightedList[0];
                weightedList.RemoveAt(0);
                foreach (var point in p.neighbours)
                {
                    // Entering a point marked "!" costs 1000 instead of 1. Example: with a-b-c
                    // where b is "!", c gets 1001, but a route a-d-e-c over plain points gives c
                    // weight 3, which replaces it.
                    var moveWeight = point.property == "!" ? 1000 : 1;
                    if (point.weight > p.weight + moveWeight)
                    {
                        point.weight = p.weight + moveWeight;
                        point.search_parent = p;
                        AddToList(weightedList, point);
                    }

                    // The search stops the first time to appears among an expanded point's
                    // neighbours; with a null to it runs until the list is empty, so every
                    // reachable point keeps its weight.
                    if (point == to)
                    {
                         return;
                    }
                }
            }
        }

        /// <summary>
        /// Removing first keeps the item from appearing twice after its weight drops, and keeps the
        /// list sorted for BinarySearch. Example: weights [1,3,5] and item 4 give ~2, so it is
        /// inserted at index 2, giving [1,3,4,5].
        /// </summary>
        void AddToList(List<Point> l, Point item)
        {
            l.Remove(item);
            int j = l.BinarySearch(item, new PointComparer());
            if (j < 0)
            {
                l.Insert(~j, item);
            }
            else
            {
                l.Insert(j, item);
            }
        }

        /// <summary>
        /// Get path from one point to other
        /// </summary>
        /// <param name="from">start point</param>
        /// <param name="to">end point</param>
        /// <returns></returns>
        public List<Point> GetPath(Point from, Point to)
        {

           if (from == null || to == null)
            {
                return null;
            }
            var path = new List<Point>();
            // Searching from to makes each search_parent step toward to, so walking parents from
            // from yields the path in travel order; if from equals to, the path is just [to].
            ReadWay(to, from);
            for (var p = from; p != to; p = p.search_parent)
            {
                // A null parent means from was not reached. search_parent is never cleared between
                // searches, so the length limit ends a walk over an old chain that loops; both
                // cases return an empty list, not null.
                if (p == null || path.Count > points.Count)
                {
                    return new List<Point>();
                }
                path.Add(p);
            }
            path.Add(to);
            return path;
        }

        /// <summary>
        /// Get point near next vec
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        public Point GetNearPoint(Vector3 vec)
        {
            if(points.Count == 0)
            {
                return null;
            }
            Point nearPoint = null;
            double minDistance = double.MaxValue;
            for(int j = 0; j < points.Count; j++)
            {
                // The Vector2 cast drops z, so only x and y distance counts; on ties the earlier
                // point is kept.
                var dist = ((Vector2)(points[j].position - vec)).SqrMagnitude();
                if(minDistance > dist)
                {
                    nearPoint = points[j];
                    minDistance = dist;
                }
            }
            return nearPoint;
        }

        /// <summary>
        /// Get free points from startPoint to specefed propertyPoint
        /// </summary>
        /// <param name="startPoint"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        public Point GetNearHomePoint(Point startPoint, string property)
        {
            if (!HomePoints.ContainsKey(property))
            {
                return null;
            }
            MarkAllReachablePointFrom(startPoint);
            // Aggregate seeds with the first home point and replaces it only on a strictly lower
            // weight; unreached points keep int.MaxValue, so any reached point beats them.
            return HomePoints[property].Aggregate((curMin, n) => curMin == null || n.weight < curMin.weight ? n : curMin);
        }

        public void MarkAllReachablePointFrom(Point startPoint)
        {
            ReadWay(startPoint, null);
        }

        public Point GetRandomFreePoint()
        {
            // The upper bound of the int Random.Range is exclusive, so any index in the list can
            // be returned.
            return points[Random.Range(0, points.Count)];
        }
    }
}
