namespace game
{
    /// <summary>
    /// A place that a client walks to: told of the client on the way, then of its arrival.
    /// </summary>
    public interface IClientPlace
    {
        void AssignClient(Client client, int count);
        void ArrivalClient(Client client);
    }

    /// <summary>
    /// A place that a worker is sent to: told of the worker on the way, then of its arrival.
    /// </summary>
    public interface IWorkerInteraction
    {
        void AssignWorker(Worker w);
        void ArrivedWorker(Worker w);
    }

    /// <summary>
    /// A bought upgrade, applied when the level starts.
    /// </summary>
    public interface IUpgradable
    {
        void Upgrade();
    }

    /// <summary>
    /// An order of two counts: value / 8 and value % 8.
    /// </summary>
    public enum OrderType
    {
        None = 0
    }

    /// <summary>
    /// A way between two points of a Graph, by their indexes.
    /// </summary>
    [System.Serializable]
    public class Edge
    {
        public int start;
        public int end;
    }
}
