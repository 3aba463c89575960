/*
 * Vertex of the waypoint graph: a position, a number, neighbour links, a property tag and the
 * InteractableObjects placed on it. weight and search_parent are scratch fields that a path search
 * fills in. A vertex counts as unreachable once its weight exceeds CWaypoints.MaxCount.
 */
using System.Collections.Generic;
using UnityEngine;
using Interactable;

namespace game
{
    //Вершина графа
    public class Point
    {
        public Vector3 position;
        public int point_number;

        public int weight;
        public Point search_parent;

        public List<Point> neighbours;
        public List<InteractableObject> objects { get; private set; }
        public string property;

        public bool IsUnreachable()
        {
            return weight > CWaypoints.MaxCount;
        }

        public Point(Vector3 pos, int number, string prop)
        {
            position = pos;
            point_number = number;
            weight = 0;
            search_parent = null;
            neighbours = new List<Point>();
            property = prop;
            objects = new List<InteractableObject>();
        }
        //Тупиковая вершина - вершина в строго одним ребром
        public bool IsListNode()
        {
            // A vertex with no neighbours also counts.
            return neighbours.Count <= 1;
        }

        //Наследуемый ToString
        public override string ToString()
        {
            return point_number.ToString() + " w: " + weight.ToString();
        }
        //Добавление объекта в вершину

        public Point AddObject(InteractableObject obj)
        {
            objects.Add(obj);
            return this;
        }

        public Point RemoveObject(InteractableObject obj)
        {
            objects.Remove(obj);
            return this;
        }


        public bool IsLadderUpPoint() { return property == "isLadderUp"; }
    }
}
