/*
 * Uniform envelope of State, Message and Data. Every constructor chains to the three-argument one.
 * With no message given, Message is the ResponseType member's name from ToString(), and Data
 * defaults to default(TEntity). The non-generic ApiResponse fixes TEntity to object.
 */
namespace Performance.DtoModels
{
    /// <summary>
    /// 接口统一返回
    /// </summary>
    public class ApiResponse<TEntity>
    {
        public ResponseType State { get; set; }
        public string Message { get; set; }
        public TEntity Data { get; set; }

        public ApiResponse()
        {
        }

        public ApiResponse(ResponseType type) : this(type, type.ToString(), default(TEntity))
        {
        }

        public ApiResponse(ResponseType type, string message) : this(type, message, default(TEntity))
        {
        }

        public ApiResponse(ResponseType type, TEntity entity) : this(type, type.ToString(), entity)
        {
        }

        public ApiResponse(ResponseType type, string message, TEntity entity)
        {
            State = type;
            Message = message;
            Data = entity;
        }
    }

    public class ApiResponse : ApiResponse<object>
    {
        public ApiResponse()
        {
        }

        public ApiResponse(ResponseType type) : base(type)
        {
        }

        public ApiResponse(ResponseType type, string message) : base(type, message)
        {
        }

        /// <summary>
        /// With a string argument, overload resolution picks the (type, message) constructor over
        /// this one, so string data must go through the three-argument form.
        /// </summary>
        public ApiResponse(ResponseType type, object entity) : base(type, entity)
        {
        }

        public ApiResponse(ResponseType type, string message, object entity) : base(type, message, entity)
        {
        }
    }
}
