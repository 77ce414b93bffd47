/*
 * One operation on server-side data: an op type plus an optional path and value. The one-argument
 * constructor leaves Path and Value null; the three-argument one chains to it and then sets both.
 */
using OBDALIA.Serialization;

namespace OBDALIA.Renrevel
{
    public class ServerDataOperation
    {
        public ServerDataOperation(OperationType op)
        {
            this.Op = op;
        }

        public ServerDataOperation(OperationType op, string path, object value): this(op)
        {
            this.Path = path;
            this.Value = value;
        }

        public OperationType Op
        {
            get;
            protected set;
        }

        public string Path
        {
            get;
            protected set;
        }

        public object Value
        {
            get;
            protected set;
        }
    }
}
