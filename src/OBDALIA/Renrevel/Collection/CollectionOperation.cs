/*
 * Typed operations on a card collection, each made of an op, a path and a string value. Subclasses
 * fix the op and path so callers supply only the value. For example, new
 * RemoveCardInstanceOperation("c1") gives op "remove", path "/card_instances", value "c1". new
 * RenameCollectionOperation("Deck") gives op "rename", path "/name", value "Deck".
 */
using JsonFx.Json;

namespace OBDALIA.Renrevel.Collection
{
    /// <summary>
    /// Value is typed as a string, so each operation carries an id or a name rather than an object.
    /// </summary>
    public abstract class CollectionOperation
    {
        public CollectionOperation(string op, string path, string value)
        {
            this.Op = op;
            this.Path = path;
            this.Value = value;
        }

        public string Op
        {
            get;
            protected set;
        }

        public string Path
        {
            get;
            protected set;
        }

        public string Value
        {
            get;
            protected set;
        }
    }

    // Add card
    public class AddCardOperation : CollectionOperation
    {
        public AddCardOperation(string cardId) : base("add", "/cards", cardId)
        {
        }
    }

    // Add/Remove card instance
    public abstract class CollectionCardInstanceOperation : CollectionOperation
    {
        /// <summary>
        /// Shares the "/card_instances" path between add and remove, so only the op differs.
        /// </summary>
        public CollectionCardInstanceOperation(string op, string cardId) : base(op, "/card_instances", cardId)
        {
        }
    }

    public class AddCardInstanceOperation : CollectionCardInstanceOperation
    {
        public AddCardInstanceOperation(string cardId) : base("add", cardId)
        {
        }
    }

    public class RemoveCardInstanceOperation : CollectionCardInstanceOperation
    {
        public RemoveCardInstanceOperation(string cardId) : base("remove", cardId)
        {
        }
    }

    // Rename collection
    public class RenameCollectionOperation : CollectionOperation
    {
        public RenameCollectionOperation(string name) : base("rename", "/name", name)
        {
        }
    }
}
