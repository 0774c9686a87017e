/*
 * Carries an operation's outcome without exceptions: Ok sets Success and Value, Fail leaves
 * Success false and sets ErrorMessage, and any unset field keeps its default.
 */
namespace eJudgeController.Models
{
    internal class ApiResult<T>
    {
        public bool Success { get; set; }
        public T Value { get; set; }
        public string ErrorMessage { get; set; }

        public static ApiResult<T> Ok(T value)
            => new ApiResult<T> { Success = true, Value = value };
        public static ApiResult<T> Fail(string message)
            => new ApiResult<T> { Success = false, ErrorMessage = message };

    }
}
