namespace Talneren.Common
{
    public class Result
    {
        public bool Success { get; protected set; }

        public string Error { get; protected set; }

        public static Result Ok() => new Result { Success = true };

        public static Result Fail(string error) => new Result { Error = error };

        public static Result<T> Fail<T>(string error) => new Result<T> { Error = error };
    }

    public class Result<T> : Result
    {
        public T Data { get; protected set; }

        public static implicit operator Result<T>(T data) => new Result<T> { Success = true, Data = data };
    }
}
