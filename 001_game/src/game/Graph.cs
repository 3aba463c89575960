/*
 * Scene component storing a named graph as serializable vertices, each a point with a property
 * string, plus a list of edges.
 */
namespace game
{
    using System;
    using System.Collections.Generic;

    using UnityEngine;

    [Serializable]
    public class GraphVertice
    {
        public Vector3 point;
        public string property = ""; 
    }

    public class Graph : MonoBehaviour
    {
        public string graphName = "";

        public List<GraphVertice> points = new List<GraphVertice>();
        public List<Edge> edges = new List<Edge>();

    }
}
