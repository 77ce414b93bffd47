using System;

namespace OBDALIA.Renrevel.Message
{
    public class MessagesResponse<TServerMessage> where TServerMessage : class
    {
        public MessagesResponse()
        {

        }

        /// <summary>
        /// The element type is left to the game, which supplies its own message class.
        /// </summary>
        public TServerMessage[] Messages { get; protected set; }
    }

    public class MessageUpdateResponse
    {
        public MessageUpdateResponse()
        {

        }

        public bool Updated { get; protected set; }
    }

    public class ServerMessageClient<TServerMessage> : BaseClient<TServerMessage>, IServerMessageClient<TServerMessage> where TServerMessage : class
    {
        public ServerMessageClient() 
        {
 
        }

        /// <summary>
        /// Request new messages from the server.  The server persists a game message that represents a 
        /// "write-once" objective for the act of delivering new card packs to the user, 
        /// a tournament registration ("getting the game ball") or any other system process 
        /// that requires an in-game interaction. 
        /// </summary>
        public IAsyncAPICall<MessagesResponse<TServerMessage>> GetMessages(Action<MessagesResponse<TServerMessage>> callback, Action<APIError> errorCallback) 
        {
            return _connection.GetObject("messages", callback, errorCallback, OnGetMessagesComplete);
        }

        /// <summary>
        /// Once a message has been read and processed by the game, call this API to mark the message as   
        /// accessed by the user (the end-user can then delete the message).  
        /// </summary>
        public IAsyncAPICall<MessageUpdateResponse> AcceptMessage(string messageId, Action<MessageUpdateResponse> callback, Action<APIError> errorCallback)
        {
            // Accepting is the only public operation; UpdateMessage stays protected so subclasses
            // can send other op strings.
            return UpdateMessage(messageId, "accept", callback, errorCallback);
        }


        protected IAsyncAPICall<MessageUpdateResponse> UpdateMessage(string messageId, string op, Action<MessageUpdateResponse> callback, Action<APIError> errorCallback) 
        {
            string action = string.Format("messages/{0}", messageId);
            // The PATCH body is an array of {Op} objects, matching the single-element array form
            // used for opening packs.
            var ops = new MessageOperation[1]{ new MessageOperation(op) };
            return _connection.UploadObject(action, "PATCH", ops, callback, errorCallback, OnUpdateMessageComplete);
        }

        protected virtual void OnGetMessagesComplete(MessagesResponse<TServerMessage> response){}
        protected virtual void OnUpdateMessageComplete(MessageUpdateResponse response){}

        /// <summary>
        /// Body shape for message PATCH calls; Op is serialized from the property name.
        /// </summary>
        protected class MessageOperation
        {
            public MessageOperation(string op)
            {
                Op = op;
            }

            public string Op { get; protected set; }
        }
    }

}
