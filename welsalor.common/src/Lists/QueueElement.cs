namespace welsalor.common.Lists
{
    /// <summary>
    /// An entry of the non-generic IPriorityQueue: the value and the priority it is ordered by.
    /// </summary>
    public class QueueElement
    {
        public object Value;

        public float Priority;

        public QueueElement(object value, float priority)
        {
            Value = value;
            Priority = priority;
        }
    }
}
