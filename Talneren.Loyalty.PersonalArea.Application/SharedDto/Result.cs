/*
 * Outcome types for operations: success with an optional value, or failure with an error code and,
 * for Result<T>, optionally a value.
 */
namespace Talneren.Loyalty.PersonalArea.Application.SharedDto
{
	/// <summary>
	/// As a struct, default(Result&lt;T&gt;) reads as a failure with a null ErrorCode; the private
	/// setters leave the factories as the only way to set fields.
	/// </summary>
	public struct Result<T>
	{
		public T Value { get; private set; }

		public bool IsSuccess { get; private set; }

		public string ErrorCode { get; private set; }

		public static Result<T> Fail(string errorCode)
		{
			return new Result<T> { ErrorCode = errorCode, IsSuccess = false };
		}

		public static Result<T> Fail(string errorCode, T value)
		{
			return new Result<T> { ErrorCode = errorCode, IsSuccess = false, Value = value };
		}

		public static Result<T> Success(T value)
		{
			return new Result<T> { IsSuccess = true, Value = value };
		}
	}

	public struct Result
	{
		public bool IsSuccess { get; private set; }

		public string ErrorCode { get; private set; }

		public static Result Fail(string errorCode)
		{
			return new Result { ErrorCode = errorCode, IsSuccess = false };
		}

		public static Result Success()
		{
			return new Result { IsSuccess = true };
		}
	}
}
