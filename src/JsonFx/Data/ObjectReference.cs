using TC.Data;

namespace JsonFx.Data
{
    /// <summary>
    /// A reference held by Id that resolves through the DataCache.
    /// </summary>
    public class ObjectReference<T> : ObjectAccessor<T> where T : class, IIdReferenceable
    {
        private string _id;

        public override string Id
        {
            get { return _id; }
        }

        public override T Get()
        {
            return DataCache.Find<T>(_id);
        }

        public override void Set(T obj)
        {
            _id = obj == null ? null : obj.Id;
        }
    }
}
