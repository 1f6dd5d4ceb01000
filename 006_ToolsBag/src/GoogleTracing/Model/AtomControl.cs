/*
 * Holds an int whose every read and write takes a lock shared by all AtomControl instances.
 * GoogleDataManger uses it to mark a running send thread.
 */
namespace ToolsBag.GoogleTracing.Model
{
    public class AtomControl
    {
        private static readonly object lockControl=new object();
        private int _control;
        public int Control
        {
            get
            {
                lock (lockControl)
                {
                    return this._control;
                }
            }
            set
            {
                lock (lockControl)
                {
                    this._control = value;
                }
            }
        }
    }
}
